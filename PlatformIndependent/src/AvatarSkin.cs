/*
 * Holds one avatar skin's catalog data (ids, names, bonuses, helm offsets). It also has two live
 * checks, Owned and Equipped, that compare the skin's Id with the current user's data in
 * GWGameState; both are kept out of JSON.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;

public class AvatarSkin
{
	public int Id;
	public string Name;
	public string Type;				// Species to show (Human, Grimly, Halforc, Lizard_Brute)
	public string ReferenceName;
	public string FileBase;
	[DefaultValue(0)] public int Bonus_Gold;
	[DefaultValue(0)] public int Bonus_Souls;
	[DefaultValue(0)] public int Bonus_XP;
	[DefaultValue(3000)] public int KingdomId = 3000;
	[DefaultValue(0)] public int HelmXOffset_Male;
	[DefaultValue(0)] public int HelmYOffset_Male;
	[DefaultValue(0)] public int HelmXOffset_Female;
    [DefaultValue(0)] public int HelmYOffset_Female;
	
	/// <summary>
	/// Sorts ascending by Id; the signature fits Comparison&lt;AvatarSkin&gt;, so it can be passed
	/// to List.Sort.
	/// </summary>
	public static int CompareSkinsByID(AvatarSkin a, AvatarSkin b)
	{
		return a.Id.CompareTo(b.Id);
	}

	[JsonIgnore]
	public bool Owned
	{
		get
		{
			GWUserData userData = (GWGameState.Inst == null) ? null : GWGameState.Inst.UserData;
			// False when no game state or user data exists yet; otherwise true if Id appears
			// anywhere in SkinsOwned.
			return (userData == null) ? false : (Array.IndexOf(userData.SkinsOwned, Id) >= 0);
		}
	}

	[JsonIgnore]
	public bool Equipped
	{
		get
		{
			GWUserData userData = (GWGameState.Inst == null) ? null : GWGameState.Inst.UserData;
			return (userData == null) ? false : (userData.Skin_Body == Id);
		}
	}
}

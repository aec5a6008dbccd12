/*
 * Builds a snapshot of the player's hero state for server requests and uses it in the sell_troop
 * call. ParseRequestHeroData copies fields from GWGameState's UserData when it is constructed, and
 * several loaders create one inside SetupRequestData. GWSellTroopLoader.DoRequest waits for any
 * running load, looks the troop up, sends its id and full amount, and then replaces user data with
 * the server's hero data.
 */
using Dalnorex.Core;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ParseRequestHeroData
{
	public int Skin_Body;
	public int Skin_Head;

	public int[] ArenaTroops;
	public long LastDefendCheckTime;
	public int CurrentKingdomId;
	public int SelectedKingdomId;
	public Dictionary<string, bool> ProgressTutorial;
	public int CurrentBattleIndex;
	public int Gender;
	public int Race;
	public int RaceAlt;
	public int Skin_Costume;
	public int Skin_FaceFeature;
	public int Skin_FaceFeatureColor;
	public int Skin_Hair;
	public int Skin_HairColor;
	public int CurrentQuestId;
	public int CurrentObjectiveIndex;
	public Dictionary<string, int> KingdomWeapon;
	public Dictionary<string, int?[]> KingdomTroops;

	public Team[] Teams;
	public int LastSelectedTeam;

	public int DefenseTeam;

	public int Difficulty;
	public string Class;
	public string ChatRoomName;

	public long OfferShownTime;
	public bool HasViewedAlertsPrompt;
	public List<int> CalloutsDismissed;

	public long ChatFirstMessageTimestamp;
	public long ChatFirstEmojiTimestamp;

	public int HasLinkedAccount;

	/// <summary>
	/// Reads UserData with no null check, so user data must exist before any request builds this
	/// snapshot. SelectedKingdomId is not assigned here and is sent as 0.
	/// </summary>
	public ParseRequestHeroData()
	{
		var ud = GWGameState.Inst.UserData;
		
		Skin_Head = ud.Skin_Head;
		Skin_Body = ud.Skin_Body;
		Skin_Costume = ud.Skin_Costume;
		Skin_FaceFeature = ud.Skin_FaceFeature;
		Skin_FaceFeatureColor = ud.Skin_FaceFeatureColor;
		Skin_Hair = ud.Skin_Hair;
		Skin_HairColor = ud.Skin_HairColor;
		Race = ud.Race;
		RaceAlt = ud.RaceAlt;
		Gender = ud.Gender;
		ArenaTroops = ud.ArenaTroops;
		CurrentKingdomId = ud.CurrentKingdomId;
		ProgressTutorial = ud.ProgressTutorial;
		CurrentBattleIndex = ud.CurrentBattleIndex;
		CurrentQuestId = ud.CurrentQuestId;
		CurrentObjectiveIndex = ud.CurrentObjectiveIndex;
		KingdomWeapon = ud.KingdomWeapon;
		KingdomTroops = ud.KingdomTroops;
		LastDefendCheckTime = ud.LastDefendCheckTime;
		Teams = ud.Teams;
		LastSelectedTeam = ud.LastSelectedTeam;
		OfferShownTime = ud.OfferShownTime;
		
		DefenseTeam = ud.DefenseTeam;

		Difficulty = ud.Difficulty;
		// The request field Class carries UserData.RecentClass.
		Class = ud.RecentClass;
		ChatRoomName = ud.ChatRoomName;
		HasViewedAlertsPrompt = ud.HasViewedAlertsPrompt;
		CalloutsDismissed = ud.CalloutsDismissed;

		ChatFirstMessageTimestamp = ud.ChatFirstMessageTimestamp;
		ChatFirstEmojiTimestamp = ud.ChatFirstEmojiTimestamp;

		HasLinkedAccount = ud.HasLinkedAccount;
	}
}

public class GWSellTroopLoader : GWParseLoader<GWSellTroopLoader.Data>
{
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
	}
	
	public override string FunctionName { get { return "sell_troop"; } }
	public int Amount;
	public int TroopId;

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		pData.Set("HeroData", new ParseRequestHeroData());
		pData.Set("Amount", Amount);
		pData.Set("TroopId", TroopId);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// Expects a non-null result; the server's hero data replaces the client's user data.
		yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
	}
	
	public static GWSellTroopLoader Inst{get {return (GWSellTroopLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWSellTroopLoader);}}
	
	public static Coroutine DoRequest(int troopId)
	{
		return Inst.StartCoroutine(Inst.DoRequestAsync(troopId));
	}
	
	private IEnumerator DoRequestAsync(int troopId)
	{
		while(Loading)
		{
			yield return null;
		}


		// Troops is keyed by the troop id as a string, so id 42 is looked up under "42".
		var troop = GWGameState.Inst.UserData.Troops[troopId.ToString()];
		if (troop != null)
		{
			// The full held amount is sent, so a troop held 3 times goes out with Amount 3.
			Amount = troop.Amount;
			TroopId = troopId;
			yield return Load();
		}
		else
		{
			// No request is made in this case, and the coroutine ends without loading.
			Debug.LogError("GWSellTroopLoader: No troop " + troopId + " found.");
		}
	}
}

/*
 * Requests another user's profile from the get_hero_profile server function and keeps the parsed
 * GWUserData in ProfileData. The static DoRequest finds the registered instance, waits until no
 * load is running, and then calls Load. SetupRequestData clears ProfileData while it builds the
 * request, and OnLoadFinished stores the new profile and refreshes its avatar data.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;


public class GWGetHeroProfileLoader : GWParseLoader<GWGetHeroProfileLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "get_hero_profile";
		}
	}

	/// <summary>
	/// Set this before DoRequest; it is sent as the request's Id field.
	/// </summary>
	public string userID;
	
	public GWUserData ProfileData
	{
		get;
		private set;
	}

	public static GWGetHeroProfileLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetHeroProfileLoader) as GWGetHeroProfileLoader;
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		ProfileData = null;
		pData.Set("Id", this.userID);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		ProfileData = loadResult.result.ProfileData;
		// Avatar data is refreshed as soon as the profile is stored, so readers of ProfileData get
		// it already refreshed.
		ProfileData.RefreshAvatarData();
		yield break;
	}
	
	public class Data
	{
		public string error;
		public Result result;
	}
	
	public class Result
	{
		public GWUserData ProfileData;
	}
	
	
	public static Coroutine DoRequest(int keyType)
	{
		GWGetHeroProfileLoader inst = Inst;
		return inst.StartCoroutine(inst.DoRequestAsync());
	}
	
	private IEnumerator DoRequestAsync()
	{
		while (this.Loading)
		{
			yield return null;
		}
		
		yield return Load();
	}
}

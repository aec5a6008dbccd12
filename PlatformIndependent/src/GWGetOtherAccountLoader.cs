/*
 * Fetches the hero data of a second account, identified by email and password, through
 * get_other_account, and keeps the reply on the loader. DoRequest waits for any running load to
 * end before it writes the credentials, so a request already in flight keeps the values it was
 * built with. SetupRequestData clears OtherHeroData, so HasOtherHeroData reads false until a
 * result arrives.
 */
using System.Collections;
using Dalnorex;
using UnityEngine;


public class GWGetOtherAccountLoader : GWParseLoader<GWGetOtherAccountLoader.Data>
{
	public override string FunctionName
	{
		get
		{
			return "get_other_account";
		}
	}


	public string EmailAddress;
	public string Password;
	/// <summary>
	/// Filled from the response as OtherUsername; it is not sent.
	/// </summary>
	public string OtherUserName;
	public GWUserData OtherHeroData;
	public int CurrentOwnedPercentage;
	public int OtherOwnedPercentage;
	
	public bool HasOtherHeroData
	{
		get
		{
			return OtherHeroData != null;
		}
	}

	protected override void SetupRequestData(Port.GenericObject pData)
	{
		OtherHeroData = null;

		pData.Set("Email", EmailAddress);
		// The password field travels under the key OtherPassword.
		pData.Set("OtherPassword", Password);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		// A null result leaves every field as it was, so OtherHeroData stays null after the clear
		// in SetupRequestData.
		if (loadResult == null)
		{
			yield break;
		}
		OtherHeroData = loadResult.result.OtherHeroData;
		OtherUserName = loadResult.result.OtherUsername;
		CurrentOwnedPercentage = loadResult.result.CurrentOwnedPercentage;
		OtherOwnedPercentage = loadResult.result.OtherOwnedPercentage;
	}

	public static GWGetOtherAccountLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWGetOtherAccountLoader) as GWGetOtherAccountLoader;
		}
	}
	
	public class Data
	{
		public string error;
		public Result result;
	}
	
	public class Result
	{
		public GWUserData OtherHeroData;
		public string OtherUsername;
		public int CurrentOwnedPercentage;
		public int OtherOwnedPercentage;
	}

	public Coroutine DoRequest(string email, string password)
	{
		return StartCoroutine(DoRequestAsync(email, password));
	}

	private IEnumerator DoRequestAsync(string email, string password)
	{
		while (this.Loading)
		{
			yield return null;
		}
		
		EmailAddress = email;
		Password = password;
		
		yield return Load();
	}
}

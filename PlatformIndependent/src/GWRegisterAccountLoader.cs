/*
 * Links an email to the current hero through link_email, sending the address, its confirmation
 * copy and a ParseRequestHeroData snapshot. Both flags are cleared each time a request is built.
 * On a reply, AlreadyExists is copied from the server. When NewHeroData is present, the game state
 * is updated and Success is set to the opposite of AlreadyExists.
 */
using System.Collections;
using System.Collections.Generic;

public class GWRegisterAccountLoader : GWParseLoader<GWRegisterAccountLoader.Data>
{
	public bool AlreadyExists { get; protected set; }
	public bool Success { get; protected set; }

	public string EmailAddress;
	public string ValidatedEmailAddress;

	public GWRegisterAccountLoader()
	{
	}

	public override string FunctionName { get { return "link_email"; } }
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		AlreadyExists = false;
		Success = false;

		pData.Set("Email", EmailAddress);
		pData.Set("EmailAgain", ValidatedEmailAddress);
		pData.Set("HeroData", new ParseRequestHeroData());
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult == null) {
			yield break;
		}

		// Example: AlreadyExists true with NewHeroData present gives Success false, but the
		// returned hero data is still applied.
		AlreadyExists = loadResult.result.AlreadyExists;

		if (loadResult.result.NewHeroData != null) {
			Success = !AlreadyExists;
			yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
		}
	}

	#region Instance and automated request

	public static GWRegisterAccountLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWRegisterAccountLoader) as GWRegisterAccountLoader;
		}
	}

	public UnityEngine.Coroutine DoRequest(string email, string validateEmail)
	{
		return StartCoroutine(DoRequestAsync(email, validateEmail));
	}

	private IEnumerator DoRequestAsync(string email, string validateEmail)
	{
		while (Loading) {
			yield return null;
		}

		EmailAddress = email;
		ValidatedEmailAddress = validateEmail;

		yield return Load();
	}

	#endregion
	public class Data
	{
		public string error;
		public Result result;
	}

	public class Result
	{
		public object NewHeroData;
		public bool AlreadyExists;
	}
}

/*
 * Asks the recover_account function to recover an account by email. DoRequest waits until no load
 * is running, stores EmailAddress and then calls Load; SetupRequestData sends the address and
 * clears Success. OnLoadFinished sets Success only when a non-null result arrives, and it does not
 * read the reply's Result fields.
 */
using System.Collections;
using System.Collections.Generic;

public class GWRecoverAccountLoader : GWParseLoader<GWRecoverAccountLoader.Data>
{
	public bool Success { get; protected set; }

	public string EmailAddress;

	public GWRecoverAccountLoader()
	{
	}

	public override string FunctionName { get { return "recover_account"; } }
	protected override void SetupRequestData(Port.GenericObject pData)
	{
		Success = false;
		pData.Set("Email", EmailAddress);
	}

	protected override IEnumerator OnLoadFinished(Data loadResult)
	{
		if (loadResult == null) {
			yield break;
		}

		Success = true;
	}

	#region Instance and automated request

	public static GWRecoverAccountLoader Inst
	{
		get
		{
			return GWLoaderMgr.Inst.Loaders.Find(el => el is GWRecoverAccountLoader) as GWRecoverAccountLoader;
		}
	}

	public UnityEngine.Coroutine DoRequest(string email)
	{
		return StartCoroutine(DoRequestAsync(email));
	}

	private IEnumerator DoRequestAsync(string email)
	{
		while (Loading) {
			yield return null;
		}

		EmailAddress = email;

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

/*
 * Sends "override_user" with the original username, password, chosen hero and environment. On a
 * valid reply it replaces the current user data and credentials. DoRequest is an instance method;
 * it waits for any load in progress, stores its arguments, then runs Load. SetupRequestData resets
 * Succeeded to false before each request. OnLoadFinished sets it to true only when both hero data
 * and an object id came back, so callers read Succeeded after the coroutine ends.
 */
using System;
using System.Collections;
using Port;
using UnityEngine;

public class GWOverrideUserLoader : GWParseLoader<GWOverrideUserLoader.Data>
{
	public static GWOverrideUserLoader Inst
	{
		get
		{
			return (GWOverrideUserLoader)GWLoaderMgr.Inst.Loaders.Find((GWLoader el) => el is GWOverrideUserLoader);
		}
	}

	public override string FunctionName
	{
		get
		{
			return "override_user";
		}
	}

	public string UsernameOriginal { get; set; }

	public string PasswordOriginal { get; set; }

	public string Environment { get; set; }

	public int HeroChosen { get; set; }

	public bool Succeeded { get; set; }

	public Coroutine DoRequest(string username, string password, int heroChosen, string environment = null)
	{
		return base.StartCoroutine(this.DoRequestAsync(username, password, heroChosen, environment));
	}

	private IEnumerator DoRequestAsync(string username, string password, int heroChosen, string environment = null)
	{
		while (Loading)
		{
			yield return null;
		}
		this.UsernameOriginal = username;
		this.PasswordOriginal = password;
		this.HeroChosen = heroChosen;
		this.Environment = environment;
		yield return this.Load();
		yield break;
	}

	protected override void SetupRequestData(GenericObject pData)
	{
		pData.Set("UsernameOriginal", this.UsernameOriginal);
		pData.Set("PasswordOriginal", this.PasswordOriginal);
		pData.Set("HeroChosen", this.HeroChosen);
		pData.Set("Environment", this.Environment);
		this.Succeeded = false;
	}

	protected override IEnumerator OnLoadFinished(GWOverrideUserLoader.Data loadResult)
	{
		// A missing response or result shows the not-found dialog and leaves Succeeded false.
		if (loadResult == null || loadResult.result == null)
		{
			MessageDialog.ShowMessage("[ERROR]", "[ERROR_COULD_NOT_FIND_PLAYER]", "[OK]", null, null, null, null, null);
		}
		else
		{
			bool errorFound = false;
			string errorCodes = string.Empty;
			if (loadResult.result.NewHeroData == null)
			{
				// Codes are formatted to four digits and joined with commas. Missing hero data
				// alone gives "0283", and missing both fields gives "0283, 0284".
				errorCodes = errorCodes + ((!string.IsNullOrEmpty(errorCodes)) ? ", " : string.Empty) + 283.ToString("0000");
				errorFound = true;
			}
			if (string.IsNullOrEmpty(loadResult.result.objectId))
			{
				errorCodes = errorCodes + ((!string.IsNullOrEmpty(errorCodes)) ? ", " : string.Empty) + 284.ToString("0000");
				errorFound = true;
			}
			string sessionToken = loadResult.result.sSessionToken;
			// A reply without a session token keeps the token from the current credentials.
			if (string.IsNullOrEmpty(sessionToken))
			{
				sessionToken = GWGameState.Inst.UserCredentials.sessionToken;
			}
			if (errorFound)
			{
				string message = LocalizationMgr.GetText("[ERROR_COULD_NOT_FIND_PLAYER]", new object[0]) + "\n" + LocalizationMgr.GetText("[ERROR_CODE]", new object[0]) + ": " + errorCodes;
				MessageDialog.ShowMessage("[ERROR]", message, "[OK]", null, null, null, null, null);
			}
			else
			{
				// User data is replaced first, and the credentials are updated only after that
				// step completes.
				yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
				GoWUtilities.SendEvent("accountLinked", new GenericObject(new object[]
				{
					"accountUserID",
					this.UsernameOriginal,
					"deviceModel",
					GoWUtilities.GetDeviceName()
				}), false, true, false);
				// The new object id is stored with the original username and password entered for
				// this request.
				GWGameState.Inst.UpdateCredentials(loadResult.result.objectId, this.UsernameOriginal, sessionToken, this.PasswordOriginal);
				this.Succeeded = true;
			}
		}
		yield break;
	}

	public class Data
	{
		public string error;

		public GWOverrideUserLoader.Result result;
	}

	public class Result
	{
		public object NewHeroData;

		public string objectId;

		public string sSessionToken;
	}
}

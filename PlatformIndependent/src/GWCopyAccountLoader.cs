/*
 * Copies another account onto this device. The name code, password, master password, environment
 * and version are stored on the instance and sent by SetupRequestData. If the reply contains hero
 * data, it replaces the local user data; otherwise a localized error dialog is shown. Succeeded
 * tells the caller which outcome occurred. Unlike most loaders here, DoRequest is an instance
 * method, so callers reach it through Inst.
 */
using System.Collections;

public class GWCopyAccountLoader : GWParseLoader<GWCopyAccountLoader.Data>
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

    public GWCopyAccountLoader() : base() { }

    public override string FunctionName { get { return "copy_account"; } }

    public string NameCode { get; set; }
    public string Password { get; set; }
    public string MasterPassword { get; set; }
    public string Environment { get; set; }
    public string Version { get; set; }
    /// <summary>
    /// False from the start of each request until OnLoadFinished has applied new hero data, so read
    /// it after the DoRequest coroutine ends.
    /// </summary>
    public bool Succeeded { get; set; }

    public static new GWCopyAccountLoader Inst
    {
        get
        {
            return (GWCopyAccountLoader)GWLoaderMgr.Inst.Loaders.Find(
                delegate (GWLoader el)
                {
                    return el is GWCopyAccountLoader;
                });
        }
    }

    protected override void SetupRequestData(Port.GenericObject pData)
    {
        pData.Set("NameCode", NameCode);
        // The password is sent under the key OtherPassword, even though the property is named
        // Password.
        pData.Set("OtherPassword", Password);
        pData.Set("MasterPassword", MasterPassword);
        pData.Set("Environment", Environment);
        pData.Set("Version", Version);

        // Reset here so that a failed or error reply leaves it false instead of keeping an earlier
        // success.
        Succeeded = false;
    }

    protected override IEnumerator OnLoadFinished(Data loadResult)
    {
        // If we didn't get any response, error out
        if (loadResult == null || loadResult.result == null)
        {
            MessageDialog.ShowMessage("[ERROR]", "[ERROR_COULD_NOT_FIND_PLAYER]", "[OK]");
            yield break;
        }

        // Checks to see if the other account returns null, if so err out
        bool errorFound = false;
        // Error codes are joined with a comma and a space; 283.ToString("0000") gives "0283", so
        // missing hero data yields the code text 0283.
        string errorCodes = string.Empty;
        if (loadResult.result.NewHeroData == null)
        {
            errorCodes += (string.IsNullOrEmpty(errorCodes) ? string.Empty : ", ") + 283.ToString("0000");
            errorFound = true;
        }

        // Show the error if present
        if (errorFound)
        {
            string errCodeStr = LocalizationMgr.GetText("[ERROR_COULD_NOT_FIND_PLAYER]") + "\n" + LocalizationMgr.GetText("[ERROR_CODE]") + ": " + errorCodes;
            MessageDialog.ShowMessage("[ERROR]", errCodeStr, "[OK]");
            yield break;
        }

        // Set the User Data
        yield return GWGameState.Inst.SetUserData(loadResult.result.NewHeroData);
        Succeeded = true;
    }

    public UnityEngine.Coroutine DoRequest(
        string nameCode,
        string password,
        string masterPassword,
        string environment,
        string version
        )
    {
        return StartCoroutine(DoRequestAsync(nameCode, password, masterPassword, environment, version));
    }

    IEnumerator DoRequestAsync(
        string nameCode,
        string password,
        string masterPassword,
        string environment,
        string version
        )
    {
        while (Loading) yield return null;

        NameCode = nameCode;
        Password = password;
        Environment = environment;
        MasterPassword = masterPassword;
        Version = version;

        yield return Load();
    }
}

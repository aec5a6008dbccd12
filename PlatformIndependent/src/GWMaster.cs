using Dalnorex.Utility;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;
using UnityEngine.SceneManagement;
#if UNITY_IOS
using UnityEngine.iOS;
#endif

public class GWMaster : MonoBehaviour {
    // Singleton instance.
	private static GWMaster _Inst = null;
    public static GWMaster Inst {
        get {
            if ( _Inst == null ) {
                return UnityEngine.Object.FindObjectOfType<GWMaster>();
            }
            return _Inst;
        }
    }
    
    public GWFacebook Facebook { get; private set; }

	public GWGameState GameState;
	public GameInput GameInput;
	public GameObject XboxOnePrefab;
    public GoWConfigComponent Config;
    
    public GoWServerConfig ServerConfig { get; set; }
    public ServerStatus[] ServerStatus { get; set; }
    public float LastServerStatusReceivedTime { get; set; }
    
    public GWLocalSave LocalSave;
    public MusicManager MusicManager;
    public SoundManager SoundManager;
    public GWMusicStateManager MusicStateManager;
    
    public Camera UICamera { get; set; }
    
    public Material BlurMaterial;
    public Shader[] BlurShaders;

    
    
    public bool MimicDisabledNetwork;
    public bool WorldMapIsEntered;
    public bool RequestUserSignOut;
    
    Coroutine requestServerStatusCoroutine = null;
    
    private static void ReportUnhandledException( string logString, string stackTrace, LogType logType ) {
        if ( logType == LogType.Exception ) {
            Port.GoWUtilities.SendError( logString, stackTrace, "report_error" );
        }
    }
    
    private void Awake() {
        _Inst = this;
        Application.logMessageReceived += GWMaster.ReportUnhandledException;

        if ( PlayerPrefs.GetInt( "Enable_LogReporter", 0 ) == 1 ) {
            HelperFunctions.EnableReporter( false );
        }

        Application.lowMemory += OnLowMemoryMessageReceived;
        
        Application.logMessageReceived -= GWMaster.ReportUnhandledException;
        
        GWMenuSystem.DisableSettingsMenu = true;
    }
    
    private void OnDestroy() {
        Application.lowMemory -= OnLowMemoryMessageReceived;
        if ( Facebook != null ) {
            Facebook.Cleanup();
        }
    }
    
    public Coroutine OnMainSceneLoad() {
        if ( FirstLoad ) {
            return OnMainSceneFirstLoad();
        } else {
            return OnMainSceneReload();
        }
    }
    
    public Coroutine OnMainSceneFirstLoad() {
        return StartCoroutine( OnMainSceneFirstLoadAsync() );
    }
    
    public Coroutine OnMainSceneReload() {
        return StartCoroutine( OnMainSceneReloadAsync() );
    }

    IEnumerator OnMainSceneFirstLoadAsync() {
        while ( GWMenuSuperSystem.Inst == null ) {
            yield return null;
        }
        GWMenuSuperSystem.Inst.LaunchEngagementMenu();

        FirstLoad = false;

        SetDeviceSpecificSettings();
    }
    
    IEnumerator OnMainSceneReloadAsync() {
        while ( GWMenuSuperSystem.Inst == null ) {
            yield return null;
        }
        GWMenuSuperSystem ss = GWMenuSuperSystem.Inst;
        ss.PrimaryMenuSystem.PushMenu( ss.WorldMapPrefab, null, false, false );
    }
    
    bool FirstLoad = true;
    
    public string UserConsoleId { get; private set; }
    
    public IEnumerator DetermineUser() {
        yield return null;
    }
    
    private string HashString( string value ) {
        var input = value;

        // Use input string to calculate MD5 hash
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] hashBytes = md5.ComputeHash(inputBytes);

        // Convert the byte array to hexadecimal string
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < hashBytes.Length; i++) {
            sb.Append( hashBytes[i].ToString( "x2" ) );
        }
        
        return sb.ToString();
    }
    
    public IEnumerator ConsoleLogin() {
		yield return null;
    }
    
    public IEnumerator DetermineConsoleId() {
        UserConsoleId = SystemInfo.deviceUniqueIdentifier;
        StartCoroutine( GetConsoleIDFromUserAccount() );
        yield break;
    }
    
    IEnumerator GetConsoleIDFromUserAccount() {
        while ( PlatformIndependent.UserManager.Inst == null || !PlatformIndependent.UserManager.Inst.IsInitialised || !PlatformIndependent.UserManager.Inst.LoggedIn) {
            yield return null;
        }
        
        UserConsoleId = PlatformIndependent.UserManager.Inst.GetUniqueUserID();
    }
    
    
    public static string GetMD5HashedString( string inputString ) {
        var input = inputString;

        // Use input string to calculate MD5 hash
        MD5 md5 = System.Security.Cryptography.MD5.Create();
        byte[] inputBytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] hashBytes = md5.ComputeHash(inputBytes);

        // Convert the byte array to hexadecimal string
        StringBuilder sb = new StringBuilder();

        for (int i = 0; i < hashBytes.Length; i++) {
            sb.Append( hashBytes[i].ToString( "x2" ) );
        }
        
        return sb.ToString();
    }
    
    public IEnumerator DetermineCredentials() {
        GWGameState.Inst.UserCredentials = new Credentials();
        GoWConfigData config = GoWConfig.Inst.Data;
        if ( config.LoginToMainConfigUser ) {
            GWGameState.Inst.UserCredentials.username = GoWConfig.Inst.ActiveEntry.Username;
            GWGameState.Inst.UserCredentials.password = GoWConfig.Inst.ActiveEntry.Password;
        } else if ( config.LoginToMainLocalUser ) {
            LocalUser localUser = GWLocalSave.Inst.UserList.GetLocalUser();
            if ( localUser != null ) {
                GWGameState.Inst.UserCredentials.username = localUser.Username;
                GWGameState.Inst.UserCredentials.password = localUser.Password;            
            }
        }

        GoWApplication.SetEnvironment( config.DefaultNewUserEnvironment );

        Facebook = new GWFacebook( GoWApplication.FACEBOOK_APPID );
        yield break;
    }
    
    public void OnUserSignOut() {
        GWMenuSuperSystem.Inst.OnUserSignOut();
        GWGameState.Inst.ResetUserData();
        GWLoaderMgr.Inst.ClearAllLoadersStatus();
        GWMenuSuperSystem.Inst.LaunchEngagementMenu();
    }
    
    public Coroutine LaunchLocalMain() {
        return StartCoroutine( LaunchLocalMainAsync() );
    }
    
    IEnumerator LaunchLocalMainAsync() {
        while ( GWLocalSave.Inst == null || GWLocalSave.Inst.UserList == null || GWLocalSave.Inst.UserList.UserList == null ) {
            yield return null;
        }
        LocalUser lastlocaluser = GWLocalSave.Inst.UserList.GetLocalUser();
        if ( lastlocaluser == null ) {
            if ( GWLocalSave.Inst.UserList.UserList.Count > 0 ) {
                lastlocaluser = GWLocalSave.Inst.UserList.UserList[ 0 ] as LocalUser;
                lastlocaluser.Main = true;
            }
        }

        if ( lastlocaluser != null ) {
            GWGameState.Inst.UserCredentials = new Credentials();
            GWGameState.Inst.UserCredentials.username = lastlocaluser.Username;
            GWGameState.Inst.UserCredentials.password = lastlocaluser.Password;
            GoWApplication.SetEnvironment( lastlocaluser.Environment );
            GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_WORLDMAP;
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu(true);
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu( GWMenuSuperSystem.Inst.WorldMapPrefab, null );
        }
    }

    
    public Coroutine CreateNewUser() {
        return StartCoroutine( CreateNewUserAsync() );
    }
    
    IEnumerator CreateNewUserAsync() {
        if ( !GoWServerManager.ServerStatusReceived ) {
            yield return GoWServerManager.LoadServerData( "https://status.example/gemsofwar_pcmobunity_status_v2.txt", false );
        }
        while ( GWLocalSave.Inst == null || GWLocalSave.Inst.UserList == null || GWLocalSave.Inst.UserList.UserList == null || !GoWServerManager.ServerStatusReceived ) {
            yield return null;
        }
        
        yield return GWNewUserLoader.DoRequest();
        
        SceneManager.LoadSceneAsync( "Main" );
    }

    bool hasSentSessionEvent = false;
    public void OnUserLoaded( bool bIsNew ) {
        GWLocalSave.Inst.SaveUsers();
		
		Port.DeltaDNA.Init( GWGameState.Inst.UserCredentials.username );
		
        GWUserData userdata = GWGameState.Inst.UserData;
        if ( bIsNew ) {
            Port.GoWUtilities.InitServerLoadSegment( "newPlayer" );
            
            Port.GoWUtilities.SendEvent( "newPlayer", new Port.GenericObject( new object[]{
                "userCountry",      GoWApplication.LOCALE,
                "deviceModel",      Port.GoWUtilities.GetDeviceName()
            } ), doSendTime:false );
            GWLocalSave.TotalSessions = 1;
        } else {
            Port.GoWUtilities.InitServerLoadSegment( "gameStarted" );
        }
        
        AdjustPushNotificationTags();

        bool isProduction = GoWApplication.EnvironmentID == GoWApplication.eEnvironment.Production;
        com.adjust.sdk.Adjust.Init( isProduction, isProduction ? com.adjust.sdk.AdjustLogLevel.Suppress : com.adjust.sdk.AdjustLogLevel.Debug, true, true, true, "YOUR_ADJUST_APP_TOKEN" );

        if(GWLocalSave.TotalSessions == 3 && !hasSentSessionEvent) {
            com.adjust.sdk.Adjust.SendEvent( com.adjust.sdk.Adjust.AdjustTrackingEvents.session_3 );
            hasSentSessionEvent = true;
        }
    }
    
	public static IEnumerator CallAfterDelay( Action action, float delay ) {
		yield return new WaitForSeconds( delay );
		action();
	}

    
    public enum VibrationMagnitude : int {
        Tiny = 0,
        Small = 1,
        Moderate = 2,
        Large = 3,
        Huge = 4,
    }
    
    public static void VibrateController( GWMaster.VibrationMagnitude vibration, float duration, float delay = 0.0f ) {
        GWMaster.Inst.StartCoroutine( GWMaster.Inst.VibrateControllerAsync( vibration, duration, delay ) );
    }
    
    IEnumerator VibrateControllerAsync( GWMaster.VibrationMagnitude vibration, float duration, float delay = 0.0f ) {
        if ( !GWGameState.Inst.UseVibration ) {
            yield break;
        }
        if ( delay > 0.0001f ) {
            yield return new WaitForSeconds( delay );
        }

    }

    public static void DisplayErrorAndReturnToTitleScreen( string title, string errorCode ) {
        MessageDialog.ShowError( title, errorCode, "[OK]", null, result => { HelperFunctions.ReloadMainSceneSafe(); } );
    }
    

    public void SetBlurShaderQuality( int blurShaderQualityIndex, bool saveChange = true ) {
        blurShaderQualityIndex = Mathf.Clamp( blurShaderQualityIndex, 0, BlurShaders.Length - 1 );
        BlurMaterial.shader = BlurShaders[ blurShaderQualityIndex ];
        if ( saveChange ) {
            GWLocalSave.BlurQuality = blurShaderQualityIndex;
        }
    }
    
    public void SetPowerSavingMode( bool enabled, bool saveChange = true ) {
        HelperFunctions.SetPowerSavingSettings( enabled );
        if ( saveChange ) {
            GWLocalSave.PowerSavingMode = enabled;
        }
    }

    void OnApplicationPause( bool pause ) {
        if ( pause ) {
            UrbanAirshipUtilities.SendEvent( "app_paused" );
        } else {
            if ( GWGameState.Inst.UserData != null ) {
                UrbanAirshipUtilities.SendEvent( "app_resumed" );
            }
        }
        
        if ( GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.NotificationsEnabled != null ) {
            UrbanAirshipUtilities.ToggleNotifications( GWGameState.Inst.UserData.NotificationsEnabled[0] == 1 );
        }
    }

    void OnApplicationFocus( bool hasFocus ) {
        if ( hasFocus ) {
            GWMenuSuperSystem mss = GWMenuSuperSystem.Inst;
            if ( mss != null && mss.PrimaryMenuSystem != null ) {
                var settingMenu = mss.PrimaryMenuSystem.FindMenuByType(typeof(SettingsMenu)) as SettingsMenu;
                if ( settingMenu != null ) {
                    settingMenu.Refresh();
                }
            }
        }
    }
    
    void OnApplicationQuit() {
        NotificationMgr.ScheduleRetentionNotifications();
    }

    public bool ShouldDisplayServerStatus()
    {
        if(ServerStatus == null)
        {
            return false;
        }
        for (int i = 0; i < ServerStatus.Length; i++)
        {
            if (ServerStatus[i].nType > 0)
            {
                return true;
            }
        }
        return false;
    }

    public Coroutine RequestServerStatus(bool forceDownload = false, bool testBestServer = false)
    {
        if(requestServerStatusCoroutine != null)
        {
            return requestServerStatusCoroutine;
        }
        return StartCoroutine(RequestServerStatusAsync( forceDownload, testBestServer ) );
    }
    protected IEnumerator RequestServerStatusAsync(bool forceDownload, bool testBestServer)
    {
        if(!forceDownload && ServerStatusRequiresDownload() == false)
        {
            requestServerStatusCoroutine = null;
            yield break;
        }

        bool didDownload = testBestServer;
        yield return GoWServerManager.LoadServerData("https://status.example/gemsofwar_pcmobunity_status_v2.txt", didDownload);

        requestServerStatusCoroutine = null;
    }

    public bool ServerStatusRequiresDownload()
    {
        if(ServerStatus == null)
        {
            return true;
        }

        int timeCheck = 60 * 60;
        if (GWGameState.Inst != null && GWGameState.Inst.Features != null)
        {
            timeCheck = GWGameState.Inst.Features.DynamicDataCheck_Time;
        }

        if (LastServerStatusReceivedTime + timeCheck > Time.realtimeSinceStartup)
            return false;
        return true;
    }

    private void OnEnable()
    {
        SetIPhoneXOrientationChange();
    }

    private void AdjustPushNotificationTags()
    {
        var userdata = GWGameState.Inst.UserData;
        if (userdata != null)
        {
            if (userdata.Id != null)
            {
                UrbanAirshipUtilities.ToggleTag(userdata.Id, true);

                string environment = GoWApplication.EnvironmentID.ToString().ToLower();

                if (environment == "dev")
                    environment = "development";

                UrbanAirshipUtilities.ToggleTag(environment, true);

				UrbanAirshipUtilities.AssociateNamedUser(userdata.Id);
            }

            string[] playerLevelTags = new string[]
            {
                "LevelAbove50",
                "LevelAbove100",
                "LevelAbove200",
                "LevelAbove500",
                "LevelAbove1000",
                "LevelBetween1And50",
                "LevelBetween51And100",
                "LevelBetween101And200",
                "LevelBetween201And500",
                "LevelBetween501And1000"
            };
            if (userdata.Level >= 1001)
            {
                string[] enableTags = new string[] { "LevelAbove1000" };
                UrbanAirshipUtilities.EnableNotificationTags(playerLevelTags, enableTags);
            }
            else if (userdata.Level >= 501)
            {
                string[] enableTags = new string[] { "LevelAbove500", "LevelBetween501And1000" };
                UrbanAirshipUtilities.EnableNotificationTags(playerLevelTags, enableTags);
            }
            else if (userdata.Level >= 201)
            {
                string[] enableTags = new string[] { "LevelAbove200", "LevelBetween201And500" };
                UrbanAirshipUtilities.EnableNotificationTags(playerLevelTags, enableTags);
            }
            else if(userdata.Level >= 101)
            {
                string[] enableTags = new string[] { "LevelAbove100", "LevelBetween101And200" };
                UrbanAirshipUtilities.EnableNotificationTags(playerLevelTags, enableTags);
            }
            else if(userdata.Level >= 51)
            {
                string[] enableTags = new string[] { "LevelAbove50", "LevelBetween51And100" };
                UrbanAirshipUtilities.EnableNotificationTags(playerLevelTags, enableTags);
            }

            string[] vipTags = new string[]
            {
                "VIP0",
                "VIPBetween1And5",
                "VIPBetween6And10",
                "VIPBetween11And15",
                "VIPAbove5",
                "VIPAbove10"
            };
            if(userdata.VIPLevel >= 1 && userdata.VIPLevel <= 5)
            {
                string[] enableTags = new string[] { "VIPBetween1And5" };
                UrbanAirshipUtilities.EnableNotificationTags(vipTags, enableTags);
            }
            else if (userdata.VIPLevel >= 6 && userdata.VIPLevel <= 10)
            {
                string[] enableTags = new string[] { "VIPBetween6And10", "VIPAbove5" };
                UrbanAirshipUtilities.EnableNotificationTags(vipTags, enableTags);
            }
            else if (userdata.VIPLevel >= 11 && userdata.VIPLevel <= 15)
            {
                string[] enableTags = new string[] { "VIPBetween11And15", "VIPAbove10" };
                UrbanAirshipUtilities.EnableNotificationTags(vipTags, enableTags);
            }

            string[] guildRankTags = new string[] 
            {
                "GuildRank1",
                "GuildRank2",
                "GuildRank3",
                "GuildRank4",
                "GuildRank5"
            };
            string[] guildRankTagToEnable = new string[1];
                
            if(GWGameState.Inst.GuildData != null)
            {
                guildRankTagToEnable[0] = "GuildRank"+GWGameState.Inst.GuildData.Rank;
            }
            
            UrbanAirshipUtilities.EnableNotificationTags(guildRankTags, guildRankTagToEnable);

            string[] localizationTags = new string[LocalizationMgr.CountLanguagesAvailable()];
            string localizationTagToEnable = "enUS";

            for (int i = 0; i < localizationTags.Length; ++i)
            {
                if(LocalizationMgr.LanguagesAvailable[i])
                {
                    string localizationCode = LocalizationMgr.GetLocalizationCodeForLanguage((LocalizationMgr.Languages)i);
                    localizationCode = localizationCode.Replace("-", string.Empty);
                    localizationTags[i] = localizationCode;

                    if(i == (int)LocalizationMgr.Inst.Language)
                    {
                        localizationTagToEnable = localizationCode;
                    }
                }
            }
            UrbanAirshipUtilities.EnableNotificationTags(localizationTags, new string[]{ localizationTagToEnable });


        }
    }

    public static void QuitApplication()
    {
        string title = "[QUIT_TO_DESKTOP]";
        string message = "[REALLY_QUIT_TO_DESKTOP]";
        string quitLabel = "[NO_THANKS]";
#if UNITY_ANDROID && !HACK_PC_ANDROID
        title = "[QUIT_TO_ANDROID]";
        message = "[REALLY_QUIT_TO_ANDROID]";
        quitLabel = "[NO]";
#endif

        MessageDialog.ShowMessage(title,
                                  message,
                                  quitLabel, "[QUIT]",
                                  delegate(int result) {
                                      if (result == 1)
                                      {
                                          Application.Quit();
                                      }
                                  });

    }

	public static void SetDeviceSpecificSettings() {
		SetScreenOrientationForIPhoneX();
	}

	static void SetScreenOrientationForIPhoneX() {
	}

	static void SetupScreenForSafezoneiPhoneX( float widthFinalPercent = IPHONE_X_WIDTH_PERCENT ) {
	}

	const float IPHONE_X_WIDTH_PERCENT = 0.92f;
	const float IPHONE_X_HEIGHT_PERCENT = 0.96f;
	const float IPHONE_X_WITHOUT_NOTCH_PERCENT = 0.96f;

	public static Coroutine SetIPhoneXOrientationChange() {
		if ( HelperFunctions.IsiPhoneX() == false ) {
			return null;
		}

		return Inst.StartCoroutine( SetIPhoneXOrientationChangeAsync() );
	}

	protected static IEnumerator SetIPhoneXOrientationChangeAsync() {
		DeviceOrientation prevOrientation = DeviceOrientation.Unknown;

		while ( HelperFunctions.GetUIMainCamera() == null ) {
			yield return null;
		}

		while ( true ) {
			DeviceOrientation currentOrientation = Input.deviceOrientation;

			if ( currentOrientation != prevOrientation ) {
				if ( currentOrientation == DeviceOrientation.LandscapeLeft || currentOrientation == DeviceOrientation.LandscapeRight ) {
					SetupScreenWithOrientationiPhoneX( currentOrientation );
				}
			}

			prevOrientation = currentOrientation;

			yield return HelperFunctions.WaitTenthSecond;
		}
	}

	static void SetupScreenWithOrientationiPhoneX( DeviceOrientation orientation ) {
		
	}

	void OnLowMemoryMessageReceived() {
		QualitySettings.DecreaseLevel();
	}
}
public class GWObjectPropertyReflector : MonoBehaviour {
    
    public Component TargetObject;
    public Type TargetType { get; private set; }
    
    [HideInInspector]
    public string _propertyName;
    
    public System.Type CompType { get; set; }
    public string PropertyName { 
        get {
            return _propertyName;
        }
        set {
            if ( _propertyName != value ) {
                _propertyName = value;
                RefreshPropInfo();
            }
        }
    }
    
    public float UpdateInterval;
    
    
    // Store these values locally for easy access in any struct/class UI element. No op with other values.
    public object Value { get; private set; }
    public string StringValue { get; private set; }
    public float FloatValue { get; private set; }
    public int IntValue { get; private set; }
    public bool BoolValue { get; private set; }
    public void SetFloatValuePercent( float newPercent ) {
        if ( TargetSetMethod != null ) {
            TargetSetMethod.Invoke( TargetObject, new object[] { newPercent } );
            UpdateValues();
        }
    }
    public void SetBoolValue( bool val ) {
        if ( TargetSetMethod != null ) {
            TargetSetMethod.Invoke( TargetObject, new object[] { val } );
            UpdateValues();
        }
    }
    public bool HasChanged { get; set; }
    
    public virtual bool DetermineTargetObject() {
        return TargetObject != null;
    }
    
    PropertyInfo PropInfo { get; set; }
    public Type PropType { get; private set; }
    private MethodInfo TargetGetMethod { get; set; }
    private MethodInfo TargetSetMethod { get; set; }
    
    void RefreshPropInfo() {
        TargetType = TargetObject.GetType();
        PropInfo = TargetType.GetProperty( PropertyName );
        TargetGetMethod = PropInfo == null ? null : PropInfo.GetGetMethod();
        TargetSetMethod = PropInfo == null ? null : PropInfo.GetSetMethod();
        PropType = PropInfo == null ? null : PropInfo.PropertyType;
    }
    
    private void UpdateValues() {
        HasChanged = true;
        if ( Value == null ) {
            StringValue = string.Empty;
            FloatValue = 0f;
            IntValue = 0;
            BoolValue = false;
            return;
        }
        StringValue = Value.ToString();
        if ( PropType == typeof( float ) ) {
            FloatValue = (float)Value;
            IntValue = (int)FloatValue;
            BoolValue = Mathf.Abs( FloatValue ) > Mathf.Epsilon;
        } else if ( PropType == typeof( double ) ) {
            FloatValue = (float)(double)Value;
            IntValue = (int)(double)Value;
            BoolValue = Mathf.Abs( FloatValue ) > Mathf.Epsilon;
        } else if ( PropType == typeof( int ) ) {
            IntValue = (int)Value;
            FloatValue = IntValue;
            BoolValue = IntValue != 0;
        } else if ( PropType == typeof( bool ) ) {
            BoolValue = (bool)Value;
            FloatValue = BoolValue ? 1f : 0f;
            IntValue = BoolValue ? 1 : 0;
        }
    }
    
    private Coroutine updateReflectorCoroutine;
    
    private void StopUpdateCoroutine() {
        if ( updateReflectorCoroutine != null ) {
            StopCoroutine( updateReflectorCoroutine );
            updateReflectorCoroutine = null;
        }
    }
    
     private void OnEnable() {
        StopUpdateCoroutine();
        updateReflectorCoroutine = StartCoroutine( UpdateReflector() );
     }
     
     private void OnDisable() {
        StopUpdateCoroutine();
     }
    
    WaitForSeconds intervalYield;
    WaitForEndOfFrame endOfFrameYield = HelperFunctions.waitForEndOfFrame;
    
    IEnumerator UpdateReflector() {
        intervalYield = new WaitForSeconds( UpdateInterval + UnityEngine.Random.Range(0f, UpdateInterval * 0.1f) );
        
        while ( true ) {
            yield return endOfFrameYield;
            if ( !DetermineTargetObject() ) {
                continue;
            }
            

            
            if ( PropInfo == null ) {
                RefreshPropInfo();
            }
            if ( TargetGetMethod != null ) {
                var prevStringValue = StringValue;
                string targetGetMethodName = TargetGetMethod.Name;
                if (PropType == typeof(float) && targetGetMethodName.EndsWith("ManaSurgeChance"))
                {
                    if (targetGetMethodName.Contains("_Blue"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Blue);
                    }
                    else if (targetGetMethodName.Contains("_Green"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Green);
                    }
                    else if (targetGetMethodName.Contains("_Red"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Red);
                    }
                    else if (targetGetMethodName.Contains("_Yellow"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Yellow);
                    }
                    else if (targetGetMethodName.Contains("_Purple"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Purple);
                    }
                    else if (targetGetMethodName.Contains("_Brown"))
                    {
                        Value = GWHeroDataProgress.HeroProgress.ManaSurgeChance(GemColor.Brown);
                    }
                }
                else
                {
                    Value = TargetGetMethod.Invoke(TargetObject, new object[0]);
                }
                StringValue = Value == null ? string.Empty : Value.ToString();
                if ( StringValue != prevStringValue ) {
                    UpdateValues();
                }
            }
            if ( UpdateInterval > 0f ) {
                yield return intervalYield;
            }
        }
    }
}

public class GWSubscription {
    public int Amount;
    public string Code;
    public int DaysLeft;
    public int RewardType;
        
    public GWShopData.RewardTypes GetRewardType() {
        return (GWShopData.RewardTypes)RewardType;
    }
}

public class GWGrowthPack {
    public int Owned;
    public int[] Rewards;
}

public class GWPCMobLimitData {
    public string Code;
    public int PurchasedQuantity;
}

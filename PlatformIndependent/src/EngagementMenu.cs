/*
 * Startup screen that takes the game from launch to the first real menu. Start shows the splash
 * background and runs EngagementInit: console login, config, server status, language, and entry
 * setup, in order. It then runs Login on GWGameState. Login resolves the user and credentials,
 * checks maintenance, and sends the login request. A missing result offers a retry, an unknown
 * user shows the login group, and a known user calls Continue to start asset loading.
 * ContinueLoading then pushes the world map or the initial menu and pops this menu. LoginStarted,
 * ChangingUser and HasInitialised block controller input while this runs.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using PlatformIndependent;
using System;
using Dalnorex.Utility;

public class EngagementMenu : GWMenu
{
	public UILabel StartText;
	public GameObject UsernameGroup;
	public UILabel Username;
	public UISprite LoginButtonPrompt;
	public UITexture BackgroundUI;
	public Texture[] BackgroundTextures;
	public UISprite Spinner;
	public GameObject LoginGroup;
	public GameObject ConsoleGroup;
	public GameObject CopyAccountButton;

	private string ErrorID = "[CONNECTION_ERROR]";
	private bool LoginStarted = false;
	private bool ChangingUser = false;
	private bool HasInitialised = false;
	private GWLocalize StartLocalize;
	private float UsernameGroupOriginalX;

	private bool IsCheckingForAvailabilityAsync = false;

	void Start()
	{
		ActivateRandomBackground();
		StartText.text = string.Empty;
		this.StartCoroutine( EngagementInit() );
	}

	IEnumerator EngagementInit()
	{
		bool initLanguageImmediately = false;
		HasInitialised = false;
		GWMaster.Inst.WorldMapIsEntered = false;
		GWMenuSystem.DisableChatMenu = true;
		UsernameGroup.SetActive( false );
		ConsoleGroup.SetActive( false );

		// Every step is awaited in turn, because language and entry setup rely on config and
		// server status being ready.
		yield return GWMaster.Inst.ConsoleLogin();

		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.Config.InitAsync() );

		yield return GWMaster.Inst.RequestServerStatus( true, true );
		yield return StartCoroutine( InitLanguage( initLanguageImmediately ) );

		Vector3 newPos = UsernameGroup.transform.localPosition;
		// Records the resting x before moving the group off-screen. ChangeUsernameAsync flies the
		// group back to this value, so it must run after this step.
		this.UsernameGroupOriginalX = newPos.x;
		this.LoginButtonPrompt.gameObject.SetActive( false );
		newPos.x += 600.0f;
		UsernameGroup.transform.localPosition = newPos;

		this.StartLocalize = StartText.GetComponent<GWLocalize>();

		yield return GWMaster.Inst.Config.DetermineCurrentEntry();

		// Started on GWGameState rather than this menu, so the login chain's lifetime follows that
		// object.
		GWGameState.Inst.StartCoroutine( InitAndroid() );
		HasInitialised = true;
	}

	public IEnumerator InitAndroid()
	{
		yield return GWGameState.Inst.StartCoroutine( Login() );
	}

	public override bool OnControllerEvent( ControllerEvent controllerEvent )
	{
		// All input is swallowed until setup finishes and while login or a user change is running.
		if( LoginStarted || ChangingUser || !HasInitialised )
			return true;

		if( GWGameState.Inst.AllowAccountCopying && controllerEvent.Button == GameController.Buttons.North )
		{
			OpenCopyAccount();
			return true;
		}

		// South continues and West opens account linking only while the login group is showing.
		// The event still passes to the base class afterwards.
		if( LoginGroup.activeInHierarchy )
		{
			if( controllerEvent.Button == GameController.Buttons.South )
			{
				Continue();
			}
			else if( controllerEvent.Button == GameController.Buttons.West )
			{
				OnAccountLinkButton();
			}
		}

		return base.OnControllerEvent( controllerEvent );
	}

	IEnumerator ChangeUser()
	{
		if( LoginStarted || ChangingUser )
			yield break;

		ChangingUser = true;

		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.DetermineUser() );

		ChangingUser = false;
	}

	IEnumerator ChangeUsernameAsync( string newUsername )
	{
		if( this.Username.text != newUsername )
		{
			// Fly Username Group off to the right
			Vector3 pos = UsernameGroup.transform.localPosition;
			pos.x += 600.0f;
			// The group moves 600 units right over 0.25 s. The text is swapped while it is
			// off-screen, then it flies back with easeOutBack. Nothing happens when the name is
			// unchanged.
			iTween.MoveTo( UsernameGroup, iTween.Hash( "islocal", true, "position", pos,
				"time", 0.25f, "easetype", iTween.EaseType.linear ) );
			yield return(new WaitForSeconds( 0.25f ));

			this.Username.text = newUsername;
			pos.x = this.UsernameGroupOriginalX;

			// Fly Username Group back in
			iTween.MoveTo( UsernameGroup, iTween.Hash( "islocal", true, "position", pos,
				"time", 0.25f, "easetype", iTween.EaseType.easeOutBack ) );
		}
	}

	#region Login Procedures

	#region Load Current Entry View

	IEnumerator Login()
	{
		LoginStarted = true;

		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.DetermineUser() );

		while( !GoWConfig.Ready )
			yield return null;

		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.LocalSave.InitAsync() );

		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.DetermineConsoleId() );
		yield return GWMaster.Inst.StartCoroutine( GWMaster.Inst.DetermineCredentials() );

		if( GWMaster.Inst.ServerStatusRequiresDownload() )
			yield return GWMaster.Inst.RequestServerStatus( true, false );

		yield return GWCheckMaintenanceLoader.DoRequest();

		yield return GWMaster.Inst.StartCoroutine( LoginUser() );

		// A null result is treated as a timeout and offers a retry that restarts this whole
		// coroutine.
		if( GWLoginLoader.Inst.LoadResult.result == null )
		{
			this.ShowTimeoutError();
		}
		else if( GWLoginLoader.Inst.LoadResult.result.ExistingUserFound == 0 || GWLoginLoader.Inst.LoadResult.result.pUser == null
			|| GWLoginLoader.Inst.LoadResult.result.pUser.Name == "unknown" )
		{
			// A result with no existing user, no user object, or the name "unknown" stops here and
			// shows the login group. Continue is then called later by the South button.
			this.LoginStarted = false;
			this.LoginGroup.SetActive( true );
			this.Spinner.gameObject.SetActive( false );
			GWMenuSystem.DisableSettingsMenu = false;
		}
		else
		{
			this.LoginStarted = false;
			Continue();
		}

		CopyAccountButton.SetActive( GWGameState.Inst.AllowAccountCopying );
	}

	private void ShowTimeoutError()
	{
		MessageDialog.ShowError( "[ERROR]", "[CONNECTION_TIMEOUT]", "[RETRY]", null, (int results) =>
		{
			GWGameState.Inst.StartCoroutine( Login() );
		} );
	}

	public void Continue()
	{
		LoginGroup.SetActive( false );
		Spinner.gameObject.SetActive( true );
		CopyAccountButton.SetActive( false );
		GWAssetManager.Inst.InitAssets();
	}

	public void ContinueLoading()
	{
		GWMaster.Inst.StartCoroutine( ContinueToNextMenu() );
	}

	IEnumerator ContinueToNextMenu()
	{
		// Asset loading is started with a 1 second delay before the next menu is pushed.
		LoadAssetsWithLoadScreen( 1.0f );

		GWMenuSuperSystem superSystem = GWMenuSuperSystem.Inst;
		if( GoWConfig.Inst.Data.ShowWorldMap )
		{
			GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_WORLDMAP;
			yield return superSystem.PrimaryMenuSystem.PushMenu( superSystem.WorldMapPrefab, null, false, false );
		}
		else
		{
			yield return superSystem.PrimaryMenuSystem.PushMenu( superSystem.PrimaryMenuSystem.InitialMenu, null, false, false );
			GWMenuSystem.DisableSettingsMenu = false;
		}

		// This menu is looked up by type and popped as a background menu once the next menu is
		// pushed.
		GWMenu engagementMenu = superSystem.PrimaryMenuSystem.FindMenuByType( typeof( EngagementMenu ) );
		if( null != engagementMenu )
		{
			superSystem.PrimaryMenuSystem.PopBackgroundMenu( engagementMenu );
		}
		yield return null;
	}

	public void OnAccountLinkButton()
	{
		GWMenuSuperSystem.Inst.LaunchLinkAccountMenu();
	}

	IEnumerator LoginUser()
	{
		yield return GWLoginLoader.DoRequest();
	}

	private void LoadAssetsWithLoadScreen( float delay )
	{
		GWAssetManager.Inst.LoadAssetsOnLoadScreen( delay, false );
	}

	IEnumerator InitLanguage( bool initImmediately = false )
	{
		int currentLanguageInt = -1;

		if( !initImmediately )
		{
			// Waits for the save, storage and remote-asset managers, but for at most
			// PlatformManager.TimeOutTime seconds. After that it carries on even if some are still
			// not ready.
			float timer = PlatformManager.TimeOutTime;
			while( SaveDataManager.Inst == null || !SaveDataManager.Inst.Initialised ||
				StorageManager.Inst == null || !StorageManager.Inst.IsInitialised || GWAssetManager.Inst == null || !GWAssetManager.Inst.HasLoadedRemoteAssets )
			{
				yield return null;

				timer -= Time.deltaTime;
				if( timer < 0 )
					break;
			}

			yield return LocalizationMgr.UpdateCurrentLanguage( true );
		}

		if( SaveDataManager.Inst != null )
		{
			currentLanguageInt = SaveDataManager.Inst.GetInt( "SetLanguage", -1 );
		}

		LocalizationMgr.Languages currentLanguage;
		// A saved "SetLanguage" value is used if available. Otherwise the system language is used,
		// and if that is also unavailable, English.
		if( LocalizationMgr.IsLanguageAvailable( currentLanguageInt ) )
		{
			currentLanguage = (LocalizationMgr.Languages)currentLanguageInt;
		}
		else
		{
			currentLanguage = LocalizationMgr.GetSystemLanguage();
		}

		if( !LocalizationMgr.IsLanguageAvailable( currentLanguage ) )
			currentLanguage = LocalizationMgr.Languages.English;

		// if app is not on default language
		if( GWLocalizationMgr.Inst.Language == LocalizationMgr.Languages.Count )
		{
			// set current language to default
			GWLocalizationMgr.Inst.Language = currentLanguage;
		}

		// updates and loads to current targeted language
		do
		{
			// Repeats until the chosen language is both active and loaded, setting the language
			// again whenever it has not yet taken effect.
			yield return LocalizationMgr.UpdateNewLanguage( currentLanguage, true );

			if( GWLocalizationMgr.Inst.Language == currentLanguage && LocalizationMgr.Inst.LocalizationLoaded )
			{
				// load localization for current targeted language
				LocalizationMgr.Inst.LoadLanguage();
			}
			else
			{
				GWLocalizationMgr.Inst.Language = currentLanguage;
			}

		} while( GWLocalizationMgr.Inst.Language != currentLanguage || !LocalizationMgr.Inst.LocalizationLoaded );

		yield break;
	}

	#endregion

	#endregion

	private void ActivateRandomBackground()
	{
		BackgroundUI.mainTexture = Resources.Load<Texture>( "Data/Graphics/3/LoadingSplash/LoadingSplash" + StartupSplash.BackgroundIndex );

		Vector2 winSize = Panel.GetWindowSize();
		float aspectRatio = winSize.x / winSize.y;
		// The background is square. At an aspect of 1.58 or wider its side is the window width;
		// otherwise it is 1.58 times the height. Example: 1024x768 (1.33) gives a 1213 side, so it
		// is shifted by (768 - 1213) / 2 = -222.5; 1920x1080 gives a 1920 side and -420.
		if( aspectRatio >= 1.58f )
		{
			BackgroundUI.width = BackgroundUI.height = (int)winSize.x;
		}
		else
		{
			BackgroundUI.width = BackgroundUI.height = (int)(winSize.y * 1.58f);
		}

		float topBorderHeight = (winSize.y - BackgroundUI.height) / 2;
		BackgroundUI.transform.localPosition = new Vector3( BackgroundUI.transform.localPosition.x, topBorderHeight, BackgroundUI.transform.localPosition.z );
	}

	public void OpenSettings()
	{
		GWMenuSuperSystem.Inst.TryLaunchSettingsMenu( true, SettingsMenu.TabType.General );
	}

	public void OpenCopyAccount()
	{
		GWMenuSuperSystem.Inst.LaunchCopyAccount();
	}
}

using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AlertPromptMenu : GWMenu
{
	private const string TROOP_FILENAME = "K03_Char";

	private GWEconomyModel Economy
	{
		get { return GWGameState.Inst.EconomyModel; }
	}

	public PlatformIndependent.PlatformManager PlatformManager;

	// Background graphic
	public UITexture BackgroundGraphic;
	// The troop portrait
	public UITexture Troop;

	// Example date is only visual and does not impact functionality
	public UILabel ExampleDateLabel;

	public override void OnPush()
	{
		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");

		// The prompt is flagged as viewed as soon as it shows, so it counts as seen even when it
		// is dismissed without a choice; it is saved only on decline.
		GWGameState.Inst.UserData.HasViewedAlertsPrompt = true;
		this.StartCoroutine(this.SetupUI());
	}

	private IEnumerator SetupUI()
	{
		List<Coroutine> coroutineList = new List<Coroutine>();

		// Set the background
		this.BackgroundGraphic.ClearAnchors();
		coroutineList.Add(this.BackgroundGraphic.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath("Arena"),
			"Arena", false, false, default(Rect), () =>
			{
				// The Arena background starts too high, scale it down to show only the desired portion
				this.BackgroundGraphic.uvRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.46f));
			}, true));

		// Example date for how long ago and alert was sent
		this.ExampleDateLabel.TextId("[ROSTER_MINUTES_AGO]", 3);

		// Set the troop portrait
		this.Troop.ClearAnchors();
		string imageName = string.Format("Graphics/{0}/Conversation/{1}.png",
				GWAssetManager.ASSETS_QUALITY, TROOP_FILENAME);
		coroutineList.Add(this.Troop.SetTextureName(imageName, TROOP_FILENAME));

		// Wait for these calls to finish
		for (int i = 0; i < coroutineList.Count; i++)
		{
			yield return coroutineList[i];
		}

		// Post analytic data
		Port.GenericObject eventToSend = this.GenerateBaseEvent();
		eventToSend.Set("messageAction", "Impression");
		eventToSend.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
		Port.GoWUtilities.SendEvent("popup", eventToSend);
	}

	private Port.GenericObject GenerateBaseEvent()
	{
		Port.GenericObject playerBannedCheatingEvent = new Port.GenericObject(
			"messageAsset", string.Format("Conversation/{0}.png", AlertPromptMenu.TROOP_FILENAME),
			// Get the subtitle and both subtext lines, separated by spaces
			"messageBody", LocalizationMgr.Inst.GetEntry("[ALERT_PROMPT_SUBTITLE]") + " " +
				LocalizationMgr.Inst.GetEntry("[ALERT_PROMPT_SUBTEXT_0]") + " " +
				LocalizationMgr.Inst.GetEntry("[ALERT_PROMPT_SUBTEXT_1]"),
			"messageHeaderId", "[ALERT_PROMPT_TITLE]",
			"messageHeaderText", LocalizationMgr.Inst.GetEntry("[ALERT_PROMPT_TITLE]"),
			"messageType", "AlertPrompt",
            "vipPoints", GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.VIPPoints : 0,
			"notificationEnrolledPlayer", GWGameState.Inst.UserData.AreNotificationsEnabledForPlayer(),
			"notificationEnrolledDevice", GWGameState.Inst.UserData.AreNotificationsEnabledForDevice()
		);
		return playerBannedCheatingEvent;
	}

	public void ShowAlertPrompt()
	{
		Port.GenericObject eventToSend = this.GenerateBaseEvent();
		eventToSend.Set("messageAction", "Accept");
		eventToSend.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
		Port.GoWUtilities.SendEvent("popup", eventToSend);

		GWMenuSuperSystem.Inst.TryLaunchSettingsMenu(false, SettingsMenu.TabType.Alert);
		this.CloseMenu();
	}

	public void CloseMenuDecline()
	{
		Port.GenericObject eventToSend = this.GenerateBaseEvent();
		eventToSend.Set("messageAction", "Decline");
		eventToSend.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
		Port.GoWUtilities.SendEvent("popup", eventToSend);

		this.StartCoroutine(this.SaveHasViewdAsync());
		this.CloseMenu();
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// When the user presses B on this menu, it should treat it like dismissing the menu.
		if (controllerEvent.Button == GameController.Buttons.East)
		{
			Port.GenericObject eventToSend = this.GenerateBaseEvent();
			eventToSend.Set("messageAction", "Decline");
			eventToSend.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
			Port.GoWUtilities.SendEvent("popup", eventToSend);

			this.StartCoroutine(this.SaveHasViewdAsync());
		}

		return base.OnControllerEvent(controllerEvent);
	}

	private IEnumerator SaveHasViewdAsync()
	{
		GWGameState.Inst.UserData.HasViewedAlertsPrompt = true;
		// A save request records the flag on the server, and a loading screen is shown while it
		// runs.
		yield return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest());
	}
}

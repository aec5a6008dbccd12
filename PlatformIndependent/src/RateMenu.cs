/*
 * Shows the rate-the-game prompt with an optional gem reward, and reports each step as a "popup"
 * analytics event built from GenerateBaseEvent. OnPush starts SetupUI, which loads the textures
 * and sends Impression once they are done; the accept, decline and East-button paths send Accept,
 * Decline or Dismiss. Accepting claims the reward through GWClaimRateRewardLoader, asks
 * UtilityManager for the platform rate popup, and closes the menu.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Port;

public class RateMenu : GWMenu
{
    private const string TROOP_FILENAME = "K00_Char";

    // Prefabs
    public PlatformIndependent.PlatformManager PlatformManager;

    public UITexture BackgroundGraphic;
    public UITexture Troop;

    public UITexture GemBackground;
    public UITexture[] Stars;

    public UILabel GemAmount;
    public GameObject GemGroup;

    public GWButton RateButton;

    private GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }

    public override void OnPush()
    {
        SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
        StartCoroutine(SetupUI());
    }

    /// <summary>
    /// All texture loads are started first and awaited afterwards, so they run side by side;
    /// Impression is sent only after every started load has finished.
    /// </summary>
    private IEnumerator SetupUI()
    {
        List<Coroutine> coroutineList = new List<Coroutine>();
        BackgroundGraphic.ClearAnchors();
        coroutineList.Add(BackgroundGraphic.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath("Guild"), "Guild", false, false, default(Rect), delegate
        {
            // Applied once the Guild background loads: shows the part of the texture starting 18%
            // across and 46% up, 46% wide and 46% tall.
            BackgroundGraphic.uvRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.46f));
        }, true));

        string imageName = string.Format("Graphics/{0}/Conversation/{1}.png", GWAssetManager.ASSETS_QUALITY, TROOP_FILENAME);
        coroutineList.Add(Troop.SetTextureName(imageName, TROOP_FILENAME, false, false, default(Rect), null, false));

        for (int i = 0; i < Stars.Length; i++)
        {
            coroutineList.Add(Stars[i].SetTextureName(string.Format("Graphics/{0}/Shop/Shop_Icons.png", GWAssetManager.ASSETS_QUALITY), "rating_star", false, true, default(Rect), null, true));
        }

        bool showReward = false;

        // The gem group is shown only when the economy grants more than zero gems and the
        // RateRewardShowAndroid feature is on; otherwise its active state is left as it was.
        if (Economy.Rating_Gems > 0 && GWGameState.Inst.Features.RateRewardShowAndroid)
        {
            showReward = true;
        }

        if (showReward)
        {
            GemGroup.SetActive(true);
            GemAmount.TextId(string.Format("{0} {1}", LocalizationMgr.Inst.LocalizeInt(Economy.Rating_Gems), LocalizationMgr.Inst.GetEntry("[GEMS]")));
            GemBackground.ClearAnchors();
            string background = RewardTypeHelperFunctions.GetResourceCardFileBaseFromType(RewardType.Gems, 0);
            coroutineList.Add(GemBackground.SetTextureName(RewardTypeHelperFunctions.GetResourceCardFilename(), background, false, true, default(Rect), null, true));
        }

        for (int i = 0; i < coroutineList.Count; i++)
        {
            yield return coroutineList[i];
        }
        
        GenericObject thisEvent = GenerateBaseEvent();
        thisEvent.Set("messageAction", "Impression");
        thisEvent.Set("deviceModel", GoWUtilities.GetDeviceName());
        GoWUtilities.SendEvent("popup", thisEvent, false, true, false);
    }

    private IEnumerator ClaimRateRewardAsync()
    {
        GWClaimRateRewardLoader claimRateRewardLoader = GWClaimRateRewardLoader.Inst;

        // The claim comes first, then the platform popup, then the close; the popup is skipped
        // when no UtilityManager instance exists.
        yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(claimRateRewardLoader.Load());

        if (PlatformIndependent.UtilityManager.Inst != null )
        {
            PlatformIndependent.UtilityManager.Inst.ShowRateUsPopup(true);
        }

        CloseMenu();
    }
    
    /// <summary>
    /// Fields shared by every prompt event; the three player fields fall back to 0 when UserData is
    /// not loaded yet.
    /// </summary>
    private GenericObject GenerateBaseEvent()
    {
        return new GenericObject(
            "messageAsset", string.Format("Conversation/{0}.png", TROOP_FILENAME),
            "messageBody", LocalizationMgr.Inst.GetEntry("[RATE_PROMPT_SUBTITLE]") + " " + LocalizationMgr.Inst.GetEntry("[RATE_PROMPT_SUBTEXT_0]") + " " + LocalizationMgr.Inst.GetEntry("[RATE_PROMPT_SUBTEXT_1]"),
            "messageHeaderId", "[RATE_PROMPT_TITLE]",
            "messageHeaderText", LocalizationMgr.Inst.GetEntry("[RATE_PROMPT_TITLE]"),
            "messageType", "ReviewPrompt",
            "vipPoints", GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.VIPPoints : 0, // For when sending event before initial data load
            "notificationEnrolledPlayer", GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.AreNotificationsEnabledForPlayer() : 0,
            "notificationEnrolledDevice", GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.AreNotificationsEnabledForDevice() : 0
            );
    }

    public void ShowRatePrompt()
    {      
        GenericObject thisEvent = GenerateBaseEvent();
        thisEvent.Set("messageAction", "Accept");
        thisEvent.Set("deviceModel", GoWUtilities.GetDeviceName());
        GoWUtilities.SendEvent("popup", thisEvent, false, true, false);

        StartCoroutine(ClaimRateRewardAsync());
    }

    public void CloseMenuDecline()
    {
        GenericObject thisEvent = GenerateBaseEvent();
        thisEvent.Set("messageAction", "Decline");
        thisEvent.Set("deviceModel", GoWUtilities.GetDeviceName());
        GoWUtilities.SendEvent("popup", thisEvent, false, true, false);

        CloseMenu();
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // East sends Dismiss but does not consume the event, so the base class still handles it.
        if (controllerEvent.Button == GameController.Buttons.East)
        {
            GenericObject thisEvent = GenerateBaseEvent();
            thisEvent.Set("messageAction", "Dismiss");
            thisEvent.Set("deviceModel", GoWUtilities.GetDeviceName());
            GoWUtilities.SendEvent("popup", thisEvent, false, true, false);
        }
        return base.OnControllerEvent(controllerEvent);
    }
}

/*
 * Prompts the player to link an account, showing a background, a troop image and, when the economy
 * grants gems for linking, the gem reward. Opening loads all textures in parallel, waits for them,
 * then sends a popup Impression event. Decline and the East button send their own events built on
 * the same base fields. Closing through CloseMenu, unless ShowAccountLinking started it, records
 * the prompt as ignored by setting HasLinkedAccount to 2 and saving through GWSaveHeroLoader.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using PlatformIndependent;
using Port;

public class LinkPromptMenu : GWMenu {

    const string TROOP_FILENAME = "K01_06";
    public PlatformManager PlatformManager;

    public UITexture BackgroundGraphic;
    public UITexture Troop;

    public UITexture GemBackground;
    public UILabel GemAmount;
    public GameObject GemGroup;

    bool ShowingAccountLinking;

    public override void OnPush() {
        SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
        StartCoroutine(SetupUI());
    }

    IEnumerator SetupUI() {
        List<Coroutine> coroutineList = new List<Coroutine>();

        BackgroundGraphic.ClearAnchors();
        // The callback crops the background to part of the texture once it has loaded.
        coroutineList.Add(BackgroundGraphic.SetTextureName(HelperFunctions.GetBackgroundTextureFilePath("K01"), "K01", false, false, default(Rect), () => {
            BackgroundGraphic.uvRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.46f));
        }, true));

        string imageName = string.Format("Graphics/{0}/Troops/Troop_{1}.png", GWAssetManager.ASSETS_QUALITY, TROOP_FILENAME);
        coroutineList.Add(Troop.SetTextureName(imageName, TROOP_FILENAME));

        var economy = GWGameState.Inst.EconomyModel;

        // The gem group appears only for a positive Link_Account_Gems; otherwise it is left as it
        // was.
        if (economy.Link_Account_Gems > 0) {
            GemGroup.SetActive(true);
            GemAmount.TextId(string.Format("{0} {1}", LocalizationMgr.Inst.LocalizeInt(economy.Link_Account_Gems), LocalizationMgr.Inst.GetEntry("[GEMS]")));

            GemBackground.ClearAnchors();
            string resourceCardBase = RewardTypeHelperFunctions.GetResourceCardFileBaseFromType(RewardType.Gems, 0);
            coroutineList.Add(GemBackground.SetTextureName(RewardTypeHelperFunctions.GetResourceCardFilename(), resourceCardBase, false, true, default(Rect), null, true));
        }


        // All loads are awaited before the Impression event goes out, so it is sent only after the
        // prompt's images are ready.
        for (int i = 0; i < coroutineList.Count; i++) {
            yield return coroutineList[i];
        }

        Port.GenericObject thisEvent = GenerateBaseEvent();
        thisEvent.Set("messageAction", "Impression");
        thisEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
     
        GoWUtilities.SendEvent("popup", thisEvent);
    }

    Port.GenericObject GenerateBaseEvent() {
        // Fields shared by the Impression, Decline and Dismiss events, given as alternating key
        // and value arguments.
        return new Port.GenericObject(
                "messageAsset", string.Format("Conversation/{0}.png", TROOP_FILENAME),
                "messageBody", LocalizationMgr.Inst.GetEntry("[LINK_PROMPT_SUBTITLE]") + " " + LocalizationMgr.Inst.GetEntry("[LINK_PROMPT_SUBTEXT_0]") + " " + LocalizationMgr.Inst.GetEntry("[LINK_PROMPT_SUBTEXT_1]"),
                "messageHeaderId", "[LINK_PROMPT_TITLE]",
                "messageHeaderText", LocalizationMgr.Inst.GetEntry("[LINK_PROMPT_TITLE]"),
                "messageType", "LinkPrompt",
                "vipPoints", GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.VIPPoints : 0,
                "notificationEnrolledPlayer", GWGameState.Inst.UserData.AreNotificationsEnabledForPlayer(),
                "notificationEnrolledDevice", GWGameState.Inst.UserData.AreNotificationsEnabledForDevice()
            );
    }

    public void ShowAccountLinking() {
        // Set before CloseMenu so the close does not save the prompt as ignored; HasLinkedAccount
        // becomes 1 instead.
        ShowingAccountLinking = true;
        GWGameState.Inst.UserData.HasLinkedAccount = 1;
        CloseMenu();
        GWMenuSuperSystem.Inst.LaunchRegisterDeviceMenuMenu();
    }

    public override void CloseMenu() {
        if (!ShowingAccountLinking) {
            StartCoroutine(SaveIgnorePrefenceAsync());
        }
        
        base.CloseMenu();
    }

    public void CloseMenuDecline() {
        // Declining sends its event, then closes through CloseMenu, which saves the ignored state.
        Port.GenericObject thisEvent = GenerateBaseEvent();
        thisEvent.Set("messageAction", "Decline");
        thisEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
        GoWUtilities.SendEvent("popup", thisEvent);

        CloseMenu();
    }

    IEnumerator SaveIgnorePrefenceAsync() {
        GWGameState.Inst.UserData.HasLinkedAccount = 2;
        // The loader gets the same value before the request is sent, so the save carries 2.
        GWSaveHeroLoader.Inst.HasLinkedAccount = GWGameState.Inst.UserData.HasLinkedAccount;
        yield return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest());
    }

    private GWEconomyModel Economy {
        get {
            return GWGameState.Inst.EconomyModel;
        }
    }


    #region Controller Input

    public override bool OnControllerEvent(ControllerEvent controllerEvent) {
        if (controllerEvent.Button == GameController.Buttons.East) {
            // East saves the ignored state and sends Dismiss, then still passes the event on to
            // the base menu.
            StartCoroutine(SaveIgnorePrefenceAsync());

            Port.GenericObject thisEvent = GenerateBaseEvent();
            thisEvent.Set("messageAction", "Dismiss");
            thisEvent.Set("deviceModel", Port.GoWUtilities.GetDeviceName());
            GoWUtilities.SendEvent("popup", thisEvent);
        }
        return base.OnControllerEvent(controllerEvent);
    }
    #endregion
}

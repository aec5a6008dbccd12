/*
 * Shows the unlock screen for a kingdom or faction and runs its purchase. InitialiseMenuData or
 * Init stores the KingdomData and starts SetupUI, which picks between purchase and
 * not-yet-unlockable modes, fills the texts and gold price, and loads the background. StartUnlock
 * runs UnlockNewKingdom, which checks gold, calls the unlock loader, records the transaction,
 * pushes KingdomRevealMenu and removes this menu. Both coroutines compute the price the same way,
 * so the price shown and the gold checked stay in step.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Port;
using System.Linq;

public class ConquestMenu : GWMenu
{
    public const int                    MAX_RETRIES                 = 10;
  
    public Modes                      UIMode;
    public UITexture                    KingdomBackground;
    public UISprite                     Frame;
    public UILabel                      Heading;
    public UILabel                      Title;
    public UILabel                      SubTitle;
    public UILabel                      Description;
    public GWButton                     PurchaseButton;
    public UILabel                      PurchasePrice;
    public GameObject					CannotUnlockButon;
    public UILabel                      CannotUnlockYetText;
    public KingdomRevealMenu KingdomRevealPrefab;

    /// <summary>
    /// Set by Init; every other method here reads it, so Init must run before SetupUI, StartUnlock
    /// or ShowHelp.
    /// </summary>
    KingdomData							KingdomData;
    GWUserData UserData                 { get { return GWGameState.Inst.UserData; } }
    GWEconomyModel Economy              { get { return GWGameState.Inst.EconomyModel; } }

    public enum Modes
    {
        CannotUnlockYet = 0,
        PurchaseKingdom = 1
    }

    //InitData is sent in to InitialiseMenuData which sets us up with all the correct data.
    public class InitData : GWMenuData
    {
		public KingdomData Kingdom;

		public InitData(KingdomData kingdom)
		{
			Kingdom = kingdom;
		}
    }
    
    void Start()
    {
        UIMode = Modes.PurchaseKingdom;
        KingdomDataMgr.CheckKingdomCountTrophies();
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Data of any other type, or null, is ignored and the menu stays unset.
        InitData kingdomData = menuData as InitData;
        if (kingdomData == null)
        { return; }

        Init(kingdomData.Kingdom);
    }

    public void Init(KingdomData kingdomData)
    {
        KingdomData = kingdomData;
        StartCoroutine(SetupUI());
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Pressing the left stick opens help, but the event still goes on to the base handler.
        if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            ShowHelp();
        }

        return base.OnControllerEvent(controllerEvent);
    }

    IEnumerator SetupUI()
    {
        UpdateUIMode();

        PurchaseButton.gameObject.SetActive(UIMode == Modes.PurchaseKingdom);
		CannotUnlockButon.gameObject.SetActive(UIMode == Modes.CannotUnlockYet);

		// MapIndex 0 counts as a kingdom and any other map as a faction, giving the text id
		// [UNLOCK_KINGDOM] or [UNLOCK_FACTION].
		string kingdomType = KingdomData.MapIndex == 0 ? "KINGDOM" : "FACTION";

		Heading.TextId(string.Format("[UNLOCK_{0}]", kingdomType));
		Title.TextId(KingdomData.Name);
		SubTitle.TextId(KingdomData.ByLine);

		CannotUnlockYetText.TextId(LocalizationMgr.Inst.GetEntry("[UNLOCKS_AT_LEVEL]") + " " + KingdomData.LevelRequired);
		int[] unlockCosts = Economy.UnlockKingdom_Gold;
		// The cost tier is the owned count minus one, clamped to the table. With five costs,
		// owning 3 kingdoms gives index 2, owning none gives -1 clamped to 0, and owning 10 gives
		// 4.
		int unlockIndex = Mathf.Clamp(UserData.GetKingdomsOwned(-1).Count - 1, 0, unlockCosts.Length - 1);
		PurchasePrice.TextId(unlockCosts[unlockIndex].LocalizeInt());

		// HighlightActiveButton has no case for CannotUnlockYet, so the selection is cleared here
		// instead.
		if (UIMode == Modes.CannotUnlockYet)
			SelectedElement = null;
		HighlightActiveButton();

        yield return HelperFunctions.SetTextureAndCalculateUVs(KingdomBackground, HelperFunctions.GetBackgroundTextureFilePath(KingdomData.FileBase), KingdomData.FileBase);

        while (MenuSystem.Transitioning)
        {
            yield return null;
        }
        // The colour is set only after the menu system stops transitioning; a missing texture
        // leaves the background black.
        KingdomBackground.color = KingdomBackground.mainTexture == null ? Color.black : Color.white;
    }

    public void UpdateUIMode()
    {
        bool kingdomUnlocked = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomData.Id).CanUnlockKingdom();
        UIMode = kingdomUnlocked ? Modes.PurchaseKingdom : Modes.CannotUnlockYet;
    }

    void HighlightActiveButton()
    {
        switch (UIMode)
        {
            case Modes.PurchaseKingdom:
                SelectedElement = PurchaseButton;
                break;
        }
    }

    public void StartUnlock()
    {
        StartCoroutine(UnlockNewKingdom());
    }

    IEnumerator UnlockNewKingdom()
    {
		int[] unlockCosts = Economy.UnlockKingdom_Gold;
		int unlockIndex = Mathf.Clamp(UserData.GetKingdomsOwned(-1).Count - 1, 0, unlockCosts.Length - 1);
		int nGoldCost = unlockCosts[unlockIndex];

		// Gold is checked here before any request. On failure a dialog is shown and nothing else
		// changes.
		if (UserData.Gold < nGoldCost)
		{
			MessageDialog.ShowMessage("[NOT_ENOUGH_GOLD]", "[NOT_ENOUGH_GOLD_UNLOCK]", "[OK]");
			yield break;
		}

		GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_UNLOCKKINGDOM;
        GWMenuSuperSystem.Inst.LaunchConnectingMenu("[CONNECTING...]", false);

		GWUnlockKingdomLoader unlockKingdom = GWLoaderMgr.Inst.GetLoader(typeof(GWUnlockKingdomLoader)) as GWUnlockKingdomLoader;
		unlockKingdom.KingdomId = KingdomData.Id;
		unlockKingdom.LootTableId = KingdomData.LootTableId;
		// The connecting menu stays up until this load finishes.
		yield return unlockKingdom.Load();

		GWMenuSuperSystem.Inst.PopConnectingMenu();
        KingdomDataMgr.CheckKingdomCountTrophies();

        GoWUtilities.SendTransactionEvent(
			new GenericObject
			{
				{ "virtualCurrencies", new List<GenericObject>() { Port.DeltaDNA.CreateGoldVirtualCurrencyObject(nGoldCost) } }
			}, new GenericObject(), "Map", "KINGDOM_UNLOCK",
			"Unlock " + KingdomData.Id + " " + KingdomData.ReferenceName,
			new GenericObject {
				{ "mapID", ((WorldMapManager.MapType)KingdomData.MapIndex).SafeToString() },
				{ "kingdomName", KingdomData.ReferenceName },
			});

		GWFacebook.MakeFBPostAvailable_KingdomsOwned();
		GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(KingdomData);
		yield return null;
		// The new menu is expected to be on top right after PushMenu. It gets the unlocked kingdom
		// id and is reset before this menu removes itself.
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(KingdomRevealPrefab);
		var menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as KingdomRevealMenu;
		menu.StartCoroutine(menu.SetKingdom(unlockKingdom.KingdomId));
		menu.ResetSequence();
		MenuSystem.RemoveMenu(this);

		// The chat announcement passes the player name and the unlocked kingdom's name as
		// arguments for the text id.
		Chat.SendMessage("[CHAT_UNLOCKED_KINGDOM]", NewChat.ChatType.All, new string[] { UserData.Name, GWGameState.Inst.KingdomDataMgr.GetKingdomData(unlockKingdom.KingdomId).Name }, NewChat.MessageType.Special);
	}

    public void ShowHelp()
    {
        // Chooses the kingdom or faction help page by the same MapIndex rule as the heading.
        if (KingdomData.MapIndex == 0)
        {
            GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("kingdom_overview"));
        }
        else
        {
            GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("faction_overview"));
        }
    }
}

/*
 * Drives the chest-opening screen for one key type. It builds three open buttons, prices each one
 * from the player's key count or the chest's currency, and runs the open request, the reward
 * reveal and the analytics. InitialiseMenuData takes the key type and kingdom and calls
 * SetKeyType, which reloads ChestData, the button amounts, reward card navigation and the currency
 * display. SetKeyType runs again after every opening so counts stay current. TryToOpenChests
 * checks affordability, may ask for confirmation, and then starts the OpenChestsAsync coroutine.
 * That coroutine keeps OpeningChests true while the request and reveal run, and it records the
 * transaction before the reveal plays.
 */
using Port;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using static Port.GoWUtilities;


public class ChestsMenu : GWMenu
{
    public OpenChestButton OpenChestButtonPrefab;
    public GameObject OpenChestButtonParent;
    public ChestTypePanel ChestPanel;
    public UILabel FooterHelpText;

    public UITexture CurrencyIcon;
    public UILabel CurrencyAmount;

    public GWButton SkipChestOpeningButton;

    protected OpenChestButton[] OpenButtons;

    protected GWMenuElement LastMenuElement;

    protected ChestData ChestData;

    /// <summary>
    /// Break points for the open buttons. Entry 0 is the floor, and button i covers the range from
    /// entry i to entry i+1, so the three buttons open up to 1, 10 and 50. Awake sizes the button
    /// array from this length, and SetKeyType compares key counts with the last entry.
    /// </summary>
    private static int[] MAX_CHESTS_OPEN_PER_BUTTON = new int[4] { 0, 1, 10, 50 };

    /// <summary>
    /// Defaults to -1 and is passed through to GetKingdomData lookups. OnPush only sets a backdrop
    /// when that lookup returns data.
    /// </summary>
    protected int KingdomId = -1;

    public GWButton debugAmount;
    /// <summary>
    /// Toggled by DebugChangeChestAmounts; it decides whether the next call asks SetKeyType for the
    /// cheat amounts.
    /// </summary>
    bool debug = false;

    public ControlSchemeButton debugControlSchemeButton;

    /// <summary>
    /// Set at the start of OpenChestsAsync and cleared at its end. OnControllerEvent uses it to
    /// send the back button to the skip-animation handler.
    /// </summary>
    public bool OpeningChests { get; protected set; }

    /// <summary>
    /// Menu data consumed by InitialiseMenuData; KingdomId defaults to -1.
    /// </summary>
    public class InitData : GWMenuData
    {
        public RewardKeyType KeyType;
        public int KingdomId;

        public InitData(RewardKeyType keyType, int kingdomId = -1)
        {
            KeyType = keyType;
            KingdomId = kingdomId;
        }
    }

    private RewardKeyType _KeyType;
    public RewardKeyType KeyType { get { return _KeyType; } protected set { _KeyType = value; } }

    public override bool InputBlocked
    {
        get { return base.InputBlocked; }
    }

    /// <summary>
    /// Creates one button per range in MAX_CHESTS_OPEN_PER_BUTTON, which is three buttons for the
    /// four entries. Each is named by its upper bound and placed 450 units apart, at x 0, 450 and
    /// 900. The left/right links are written for exactly indices 0 to 2, so changing the array
    /// length means changing them too. The first button becomes the initial selection.
    /// </summary>
    public virtual void Awake()
    {
        int chestIndex = 0;
        OpeningChests = false;
        OpenButtons = new OpenChestButton[MAX_CHESTS_OPEN_PER_BUTTON.Length - 1];
        for (int i = 1; i < MAX_CHESTS_OPEN_PER_BUTTON.Length; ++i)
        {
            chestIndex = i - 1;
            OpenButtons[chestIndex] = OpenChestButtonParent.InstantiateChild(OpenChestButtonPrefab, "Chest Button " + MAX_CHESTS_OPEN_PER_BUTTON[i]);
            OpenButtons[chestIndex].transform.localPosition = new Vector3(450f * (float)chestIndex, 0, 0);
        }

        OpenButtons[0].LinkRight = OpenButtons[1];
        OpenButtons[1].LinkRight = OpenButtons[2];
        OpenButtons[1].LinkLeft = OpenButtons[0];
        OpenButtons[2].LinkLeft = OpenButtons[1];

        InitialSelectedElement = OpenButtons[0];
    }

    /// <summary>
    /// Any menu data that isn't InitData is logged as an error and the method returns, leaving the
    /// key type unset. Otherwise it stores the key type and kingdom and fills the menu via
    /// SetKeyType. The debug amount button is shown, and the control scheme button reacts to
    /// changes, only when cheats are enabled.
    /// </summary>
    public override void InitialiseMenuData(GWMenuData menuData)
    {
        InitData inData = menuData as InitData;
        if (inData == null)
        {
            Debug.LogError("Failed to initialize Keys menu! No menu data");
            return;
        }
        KeyType = inData.KeyType;
        KingdomId = inData.KingdomId;

        SetKeyType(KeyType, KingdomId);

        debugAmount.gameObject.SetActive(GoWApplication.CHEATS);
        debugControlSchemeButton.IgnoreChanges = !GoWApplication.CHEATS;
    }

    /// <summary>
    /// Hides the skip button on every push, since ShowSkipButton only shows it during a reveal.
    /// When the kingdom id resolves to data, the shared kingdom backdrop is set directly and this
    /// object's SetKingdomBackdrop component is disabled. Tutorials are checked in a coroutine so
    /// they can wait out the menu transition.
    /// </summary>
    public override void OnPush()
    {
        base.OnPush();

        SkipChestOpeningButton.gameObject.SetActive(false);

        KingdomData data = GWGameState.Inst.KingdomDataMgr.GetKingdomData(KingdomId);
        if (data != null)
        {
            GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(data);
            SetKingdomBackdrop kingdomBackdrop = this.gameObject.GetComponent<SetKingdomBackdrop>();
            if (kingdomBackdrop != null)
            {
                kingdomBackdrop.enabled = false;
            }

        }

        StartCoroutine(TryShowTutorials());
    }

    /// <summary>
    /// Blocked input is reported as handled. Confirm on a selected TroopCard opens that troop's
    /// info, and back while chests are opening skips the reveal animations instead of leaving the
    /// menu. Everything else falls through to the base menu.
    /// </summary>
    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked) { return true; }

        if (controllerEvent.IsConfirmButton
            && SelectedElement is TroopCard)
        {
            TroopCard card = SelectedElement as TroopCard;
            GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(card.TroopId);
            return true;
        }

        if (controllerEvent.IsBackButton && OpeningChests)
        {
            ChestPanel.OnSkipChestAnimationsBtn();
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Waits until the menu system stops transitioning. It then shows the free gem key tutorial
    /// only when all of these hold: the player has reached the tutorial level, has done the world
    /// map gem chest step but not the gem chest open step, owns at least the tutorial number of gem
    /// keys, and this menu shows gem keys.
    /// </summary>
    IEnumerator TryShowTutorials()
    {
        while (MenuSystem.Transitioning) yield return null;
        var userData = GWGameState.Inst.UserData;
        var economy = GWGameState.Inst.EconomyModel;
        bool gemKeyTutorialCondition =
               userData.Level >= economy.TutorialFreeGemKeysLevel
            && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WorldMapGoToGemChests)
            && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.GemChestsOpen)
            && userData.KeyTypes[(int)RewardKeyType.GemKeys] >= economy.TutorialFreeGemKeys
            && this.KeyType == RewardKeyType.GemKeys
            ;

        if (gemKeyTutorialCondition)
        {
            // The tutorial points at the middle button. That button is set to open exactly the
            // tutorial key count, paid with gem keys at a cost of that count, which overrides what
            // SetKeyType gave it. The panel x is the button's x moved left by its background
            // width.
            OpenChestButton btn = OpenButtons[1];
            float chestPanelX = btn.transform.localPosition.x - btn.Background.width;
            float chestPanelY = btn.transform.localPosition.y;
            GWButton btnRef = btn;

            btn.SetData(economy.TutorialFreeGemKeys, RewardType.Keys, (int)RewardKeyType.GemKeys, economy.TutorialFreeGemKeys);
            GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.GemChestsOpen, ref btnRef, chestPanelX, chestPanelY);
        }
    }

    /// <summary>
    /// Rebuilds everything that depends on the key type: chest data for the kingdom, the three open
    /// buttons, reward card navigation, the currency icon and amount, and the footer hint. It is
    /// called from InitialiseMenuData, after every opening, and from the debug toggle, so repeated
    /// calls must leave the menu consistent.
    /// </summary>
    public virtual void SetKeyType(RewardKeyType newKeyType, int kingdomId = -1, bool refresh = false)
    {
        this.KeyType = newKeyType;
        KingdomId = kingdomId;
        int rewardType = (int)newKeyType;

        ChestData = GWGameState.Inst.GetChestData(KeyType, KingdomDataMgr.Inst.GetKingdomData(KingdomId));

        int[] chestAmounts;

        if (GoWApplication.CHEATS && refresh)
        {
            chestAmounts = new int[] { 0, 50, 500, 5000 };
        }
        else
        {
            // With 50 keys or fewer the buttons use the fixed 0/1/10/50 ranges; above that, the
            // feature-configured amounts are used instead. Either array is read at indices 0 to 3,
            // one pair per button.
            chestAmounts = GWGameState.Inst.UserData.KeyTypes[rewardType] <= MAX_CHESTS_OPEN_PER_BUTTON[MAX_CHESTS_OPEN_PER_BUTTON.Length - 1] ? MAX_CHESTS_OPEN_PER_BUTTON : GWGameState.Inst.Features.OpenChestAmountWithKeys;
        }

        // Button i gets the range (chestAmounts[i], chestAmounts[i+1]]. With the fixed amounts
        // that is (0,1], (1,10] and (10,50].
        for (int i = 0; i < OpenButtons.Length; i++)
        {
            UpdateOpenButton(OpenButtons[i], rewardType, chestAmounts[i], chestAmounts[i + 1]);
        }

        ChestPanel.SetKeyType(KeyType, KingdomId);

        if (ChestPanel.RewardCards != null)
        {
            for (int i = 0; i < ChestPanel.RewardCards.Length; i++)
            {
                if (ChestPanel.RewardCards[i] != null)
                {
                    // Every reward card navigates in all four directions to one open button: the
                    // first for chaos keys, the middle one otherwise.
                    ChestPanel.RewardCards[i].LinkUp = ChestPanel.RewardCards[i].LinkDown = ChestPanel.RewardCards[i].LinkRight = ChestPanel.RewardCards[i].LinkLeft = OpenButtons[(newKeyType == RewardKeyType.ChaosKeys) ? 0 : 1];
                }
            }
        }

        RewardType currencyType = RewardType.Gold;

        int currencyValue = 0;
        // Shows the player's balance of the chest's purchase currency. An unrecognised
        // ChestData.Type leaves the gold icon with an amount of 0.
        switch (ChestData.Type)
        {
            case "Gold":
                currencyType = RewardType.Gold;
                currencyValue += GWGameState.Inst.UserData.Gold;
                break;
            case "Glory":
                currencyType = RewardType.Glory;
                currencyValue += GWGameState.Inst.UserData.WeeklyTokens.Amount;
                break;
            case "Seals":
                currencyType = RewardType.GuildSeals;
                currencyValue += GWGameState.Inst.UserData.Seals;
                break;
            case "Gems":
                currencyType = RewardType.Gems;
                currencyValue += GWGameState.Inst.UserData.Gems;
                break;
            case "ChaosShards":
                currencyType = RewardType.ChaosShards;
                currencyValue += GWGameState.Inst.UserData.ChaosShards;
                break;
        }

        IconTextureHelper.SetTextureFromType(currencyType, 0, CurrencyIcon, null);

        CurrencyAmount.text = currencyValue.LocalizeInt();

        // The footer help text is enabled only for gem and chaos keys.
        FooterHelpText.enabled = (newKeyType == RewardKeyType.GemKeys || newKeyType == RewardKeyType.ChaosKeys);
    }

    /// <summary>
    /// Decides whether a button opens with keys or with currency. When the player holds more keys
    /// than previousMax, it opens min(currentMax, keys) at a cost of that many keys; otherwise it
    /// opens currentMax chests at ChestData.Cost each. Example with 7 keys and the fixed ranges:
    /// button (0,1] opens 1 with keys, (1,10] opens 7 with keys, and (10,50] offers 50 chests
    /// bought with currency.
    /// </summary>
    protected virtual void UpdateOpenButton(OpenChestButton openButton, int keyTypeIndex, int previousMax, int currentMax)
    {
        int chestCount = GWGameState.Inst.UserData.KeyTypes[keyTypeIndex];
        int openCost = 0;
        int openCount = 0;
        RewardType openWithType = RewardType.Keys;

        bool useKeys = (chestCount > previousMax);
        if (useKeys)
        {
            openCount = Mathf.Min(currentMax, chestCount);
            openCost = openCount;
        }
        else
        {
            openWithType = this.ChestData.Type.ToRewardType();
            openCount = currentMax;
            openCost = this.ChestData.Cost * openCount;
            // Gem purchases get the 50-chest percentage discount from 50 chests up and the
            // 10-chest discount from 10 up. Example: Cost 50, 10 chests and a discount of 10 give
            // 500 × 0.9 = 450. The added 0.01 pushes an exact .5 result upward before rounding.
            if (this.ChestData.Type == "Gems")
            {
                int discountAmnt = 0;
                if (openCount >= 50)
                {
                    discountAmnt = GWGameState.Inst.EconomyModel.Chest50_Discount;
                }
                else if (openCount >= 10)
                {
                    discountAmnt = GWGameState.Inst.EconomyModel.Chest10_Discount;
                }

                var f = (float)openCost * ((float)(100 - discountAmnt) / 100f);
                openCost = Mathf.RoundToInt(f + 0.01f);
            }
        }

        // The VIP requirement appears only for currency opening of VIP chests without VIP chest
        // access. The guild requirement appears for guild keys whenever there is no guild data or
        // the player isn't in a guild, even when paying with keys. Only otherwise does the button
        // get its count and cost.
        if (!useKeys && KeyType == RewardKeyType.VIPKeys && !GWGameState.Inst.UserData.VIPChests)
        {
            openButton.SetNeedsVIP();
        }
        else if (KeyType == RewardKeyType.GuildKeys && (GWGameState.Inst.GuildData == null || !GWGameState.Inst.UserData.IsInGuild))
        {
            openButton.SetNeedsGuild();
        }
        else
        {
            openButton.SetData(openCount, openWithType, (int)KeyType, openCost);
        }
    }

    /// <summary>
    /// Clears the game state's unlock data, which OpenChestsAsync reads as its fallback reward
    /// list, before the base close.
    /// </summary>
    public override void CloseMenu()
    {
        GWGameState.Inst.ClearUnlockData();
        base.CloseMenu();
    }

    /// <summary>
    /// Cheat toggle: the first call refreshes with the 0/50/500/5000 amounts, and the next restores
    /// the normal ones. It passes kingdom -1 rather than the stored KingdomId.
    /// </summary>
    public void DebugChangeChestAmounts()
    {
        SetKeyType(KeyType, -1, !debug);
        debug = !debug;
    }

    /// <summary>
    /// Keys are used only when the player holds at least quantity of them; with fewer, the whole
    /// quantity is priced in the chest's currency. Only gems get the 10/50 discount, using the same
    /// formula as UpdateOpenButton, and an unknown currency type leaves canAfford false. Currency
    /// openings of 10 or more ask for confirmation first, and the coroutine starts only when the
    /// dialog result is 1.
    /// </summary>
    public void TryToOpenChests(int quantity)
    {
        int keyType = (int)KeyType;

        int existingCount = GWGameState.Inst.UserData.KeyTypes[keyType];
        bool useCurrencyToOpen = existingCount < quantity;

        bool canAfford = true;

        if (useCurrencyToOpen)
        {
            canAfford = false;

            int openCost = this.ChestData.Cost * quantity;

            switch (this.ChestData.Type)
            {
                case "Gold":
                    canAfford = GWGameState.Inst.UserData.Gold >= openCost;
                    break;
                case "Glory":
                    canAfford = GWGameState.Inst.UserData.WeeklyTokens.Amount >= openCost;
                    break;
                case "Seals":
                    canAfford = GWGameState.Inst.GuildSeals >= openCost;
                    break;
                case "Gems":
                    int discountAmnt = 0;
                    if (quantity >= 50)
                    {
                        discountAmnt = GWGameState.Inst.EconomyModel.Chest50_Discount;
                    }
                    else if (quantity >= 10)
                    {
                        discountAmnt = GWGameState.Inst.EconomyModel.Chest10_Discount;
                    }

                    var f = (float)openCost * ((float)(100 - discountAmnt) / 100f);
                    openCost = Mathf.RoundToInt(f + 0.01f);

                    canAfford = GWGameState.Inst.UserData.Gems >= openCost;
                    break;
                case "ChaosShards":
                    canAfford = GWGameState.Inst.UserData.ChaosShards >= openCost;
                    break;
            }
        }

        if (canAfford)
        {
            if (useCurrencyToOpen && quantity >= 10)
            {
                MessageDialog.ShowMessage("[BUY_" + (KeyType == RewardKeyType.ChaosKeys ? "PORTALS" : "KEYS") + "_WARNING]"
                , LocalizationMgr.GetText("[BUY_" + (KeyType == RewardKeyType.ChaosKeys ? "PORTALS" : "KEYS") + "_WARNING_MESSAGE]", quantity)
                , "[NO_THANKS]"
                , "[CONFIRM]"
                , delegate (int results)
                {
                    if (results == 1)
                    {
                        StartCoroutine(OpenChestsAsync(quantity, useCurrencyToOpen));
                    }
                });
            }
            else
            {
                StartCoroutine(OpenChestsAsync(quantity, useCurrencyToOpen));
            }
        }
        else
        {
            // The not-enough message keys are built from the upper-cased currency type, with GEMS
            // replaced by CRYSTALS in the body key.
            string chestName = this.ChestData.Type.ToUpper();
            string generationCurrencyName = (this.ChestData.Type.ToUpper() == "GEMS") ? "CRYSTALS" : this.ChestData.Type.ToUpper();

            MessageDialog.ShowMessage("[MORE_" + chestName + "]", "[NOT_ENOUGH_" + generationCurrencyName + "]", "[OK]");
        }
    }

    /// <summary>
    /// Plays the open sound, resets the chest icon unless the key type is chaos, and jiggles the
    /// chest while the open request runs behind the loading screen. Afterwards SetKeyType refreshes
    /// key counts and balances. Rewards then come from the loader result when it has a SimpleReward
    /// array, otherwise from the game state's unlock list. Either path records the transaction,
    /// announces qualifying troops in chat, and shows the skip button only while the reveal
    /// coroutine runs.
    /// </summary>
    protected virtual IEnumerator OpenChestsAsync(int quantity, bool usedCurrencyToOpen)
    {
        OpeningChests = true;

        SoundManager.Inst.PlayByPath("Sounds/FX/OpenChest.mp3");

        if (KeyType != RewardKeyType.ChaosKeys)
        {
            ChestPanel.ChestIcon.transform.localPosition = Vector3.zero;
        }

        int keyTypeNumber = (int)KeyType;

        ChestPanel.JiggleChestIconUntilStopped();
        ChestPanel.FadeChestInfo(0f, 0.25f);
        yield return DoWithLoadingScreen(GWOpenKeysLoader.DoRequest(keyTypeNumber, quantity));

        ChestPanel.StopJigglingChests();

        SetKeyType(KeyType, KingdomId, false);

        GWOpenKeysLoader keysLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWOpenKeysLoader)) as GWOpenKeysLoader;

        SimpleReward[] simpleRewards = (keysLoader != null) && (keysLoader.LoadResult != null) &&
            (keysLoader.LoadResult.result != null) ? keysLoader.LoadResult.result.SimpleRewardArray: null;

        UnlockData[] unlocks = (GWGameState.Inst.UnlockData != null) ? GWGameState.Inst.UnlockData.ToArray() : null;

        if (simpleRewards != null)
        {
            RecordChestOpening(KeyType, quantity, usedCurrencyToOpen, simpleRewards, unlocks);
            GWTroopData troopData = null;
            string heroName = GWGameState.Inst.UserData.Name;
            int troopRarityIndex = 0;

            foreach (var reward in simpleRewards)
            {
                if (reward.AsRewardTypeContainer.RewardType == RewardType.Troop)
                {
                    if (reward.AsRewardTypeContainer.Id > 0)
                    {
                        troopData = GWTroopDataMgr.Inst.GetTroopData(reward.AsRewardTypeContainer.Id);
                        troopRarityIndex = troopData.GetRarityIndex();
                        // A troop of exactly Rare uses the standard found-troop message, and
                        // Mythic and above use the mythic one. Any other rarity sends nothing. The
                        // rarity index is also cast to the chat message type.
                        if (troopRarityIndex == (int)TroopRarity.Rare)
                        {
                            Chat.SendMessage("[CHAT_FOUND_TROOP]", NewChat.ChatType.All, new string[] { heroName, troopData.Name }, (NewChat.MessageType)troopRarityIndex);
                        }
                        else if ((int)TroopRarity.Mythic <= troopRarityIndex)
                        {
                            Chat.SendMessage("[CHAT_FOUND_TROOP_MYTHIC]", NewChat.ChatType.All, new string[] { heroName, troopData.Name }, (NewChat.MessageType)troopRarityIndex);
                        }
                    }
                }
            }

            DebugCompareChestRewardDisplay(simpleRewards, unlocks);

            ShowSkipButton(true);

            yield return ChestPanel.ShowChestUnlocks(simpleRewards);
            ShowSkipButton(false);
            // The full unlock summary is shown only after the per-chest reveal coroutine has
            // returned.
            GWMenuSuperSystem.Inst.ShowAllUnlocks(simpleRewards);

            ChestPanel.FadeChestInfo(1f, 0.25f);
        }
        else
        {
            if (unlocks == null)
            {
                unlocks = new UnlockData[0];
            }
            RecordChestOpening(KeyType, quantity, usedCurrencyToOpen, null, unlocks);
            GWTroopData troopData = null;
            string heroName = GWGameState.Inst.UserData.Name;
            int troopRarityIndex = 0;

            // Missing unlock data is treated as an empty list above, so the reveal still finishes
            // when no rewards came back.
            foreach (var troop in unlocks)
            {
                if (troop.TroopId > 0)
                {
                    troopData = GWTroopDataMgr.Inst.GetTroopData(troop.TroopId);
                    troopRarityIndex = troopData.GetRarityIndex();
                    if (troopRarityIndex == (int)TroopRarity.Rare)
                    {
                        Chat.SendMessage("[CHAT_FOUND_TROOP]", NewChat.ChatType.All, new string[] { heroName, troopData.Name }, (NewChat.MessageType)troopRarityIndex);
                    }
                    else if ((int)TroopRarity.Mythic <= troopRarityIndex)
                    {
                        Chat.SendMessage("[CHAT_FOUND_TROOP_MYTHIC]", NewChat.ChatType.All, new string[] { heroName, troopData.Name }, (NewChat.MessageType)troopRarityIndex);
                    }
                }
            }

            ShowSkipButton(true);

            yield return ChestPanel.ShowChestUnlocks(unlocks);
            ShowSkipButton(false);
            GWMenuSuperSystem.Inst.ShowAllUnlocks();
            ChestPanel.FadeChestInfo(1f, 0.25f);
        }

        OpeningChests = false;
    }

    static void DebugCompareChestRewardDisplay(SimpleReward[] simpleRewards, UnlockData[] unlocks)
    {
    }

    /// <summary>
    /// Sends one analytics "transaction" event for an opening. Spent is either openCount keys or
    /// ChestData.Cost × openCount of the chest currency, tagged PREMIUM for gems and GRIND
    /// otherwise. Received comes from newData when present, else from oldUnlocks, which must then
    /// be non-null. The name is "Chaos Portal" for chaos keys, otherwise the key type name with
    /// "Keys" removed plus " Chest" (for example, GemKeys gives "Gem Chest").
    /// </summary>
    public void RecordChestOpening(RewardKeyType keyType, int openCount, bool useCurrencyToOpen, SimpleReward[] newData, UnlockData[] oldUnlocks, string transactorId = "ChestMenu")
    {
        GenericObject eventParamaters = new GenericObject();
        GenericObject productsSpent = new GenericObject();

        List<GenericObject> virtualCurrencies = new List<GenericObject>();
        if (useCurrencyToOpen == false)
        {
            virtualCurrencies.DeltaAddVirtualCurrencyKeyType(keyType, openCount);
        }
        else
        {
            virtualCurrencies.Add(Port.DeltaDNA.CreateVirtualCurrencyObject(this.ChestData.Type, this.ChestData.Cost * openCount, (this.ChestData.Type == "Gems" ? "PREMIUM" : "GRIND")));
        }

        productsSpent.Set("virtualCurrencies", virtualCurrencies);

        GenericObject unlockProducts = new GenericObject();

        if (newData != null)
        {
            newData.GetAllProductsFromSimpleReward(unlockProducts);

            unlockProducts.DebugCompareProductsSimpleRewardUnlockData(oldUnlocks);
        }
        else
        {
            oldUnlocks.GetProductsFromUnlocks(unlockProducts);
        }

        string country = "US";

        eventParamaters.Set("productsSpent", productsSpent);
        eventParamaters.Set("productsReceived", unlockProducts);
        eventParamaters.Set("vipPoints", GWGameState.Inst.UserData.VIPPoints);
        eventParamaters.Set("transactorID", transactorId);
        eventParamaters.Set("transactionType", "STANDARD_GACHA");
        eventParamaters.Set("paymentCountry", country.ToUpper());
        eventParamaters.Set("transactionName", keyType == RewardKeyType.ChaosKeys ? "Chaos Portal" : (keyType.ToString().Replace("Keys", string.Empty) + " Chest"));
        eventParamaters.Set("transactionCount", openCount);
        // A fresh 10-character random string for each event.
        eventParamaters.Set("uniqueTracking", Utilities.GenerateRandomString(10));
        eventParamaters.Set("soulForgeLevel", GWGameState.Inst.UserData.SoulForgeLevelForAnalytics);

        // Event and chaos openings add the kingdom name when KingdomId resolves. Chaos openings
        // also add renown and, when progress data exists, the treasure hoard level and quality.
        if (keyType == RewardKeyType.EventKeys || keyType == RewardKeyType.ChaosKeys)
        {
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomId);
            if (kingdomData != null)
            {
                eventParamaters.Set("kingdomName", kingdomData.ReferenceName);

                if (keyType == RewardKeyType.ChaosKeys)
                {
                    eventParamaters.Set("factionRenown", GWGameState.Inst.UserData.GetKingdomRenown(KingdomId));
                    GWProgress kingdomProgress = GWGameState.Inst.UserData.GetKingdomProgressData(KingdomId);
                    if (kingdomProgress != null)
                    {
                        eventParamaters.Set("hoardLevel", kingdomProgress.TreasureHoardLevel);
                        eventParamaters.Set("hoardQuality", kingdomProgress.TreasureHoardQuality);
                    }
                }
            }
        }

        SendEvent("transaction", eventParamaters);
        HelperFunctions.SendXboxTroopGainedEvents();

        return;
    }

    /// <summary>
    /// While the skip button is shown, the open buttons are hidden and selection moves to the skip
    /// button, remembering the previous selection. Hiding it restores that selection, or the first
    /// open button if none was stored.
    /// </summary>
    private void ShowSkipButton(bool show)
    {
        SkipChestOpeningButton.gameObject.SetActive(show);
        OpenChestButtonParent.SetActive(!show);
        if (show)
        {
            LastMenuElement = SelectedElement;
            SelectedElement = SkipChestOpeningButton;
        }
        else
        {
            SelectedElement = (LastMenuElement != null ? LastMenuElement : OpenButtons[0]);
        }
    }
}

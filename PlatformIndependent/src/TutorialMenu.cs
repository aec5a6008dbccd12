using System.Collections.Generic;
using System.Collections;
using System;

using UnityEngine;


/// <summary>
/// Defines a Tutorial Menu
/// To use: Add to the ingame menu system and call the correct ShowTutorial() method.
/// This will automatically close itself.
/// </summary>
public partial class TutorialMenu : GWMenu
{
    /// <summary>
    /// The numeric values matter in two ways. They are embedded in localisation keys, and the show
    /// methods compare them with CurrentID. Keep existing numbers stable and leave gaps for
    /// inserting steps.
    /// </summary>
    public enum TutorialStep
    {
        MatchAvailable = 10,
        MatchAvailable2 = 13,
        MatchAvailable3 = 16,

        SkullMatchAvailable = 20,

        ManaMatchAvailable = 40,
        ManaMatchAvailable2 = 45,

        SpellReady = 50,
        SpellCast = 60,

        FirstEnemy = 70,
        FirstEnemyMana = 80,

        Match4AvailableNoEnemy = 90,
        Match4Available = 100,

        MatchKeepPlaying = 150,

        NameAppearance = 200,

        GemsGained = 250,
        GemsShop = 260,

        WorldTapLocation = 300,
        WorldMoreKingdoms = 320,
        WorldMoreQuests = 340,
        WorldUIMode = 345,
        WorldInvasion = 350,
        WorldGoldCollect = 360,

        LocationQuests = 400,
        LocationInvade = 410,
        LocationChallenges = 420,
        LocationArena = 430,

        ChallengesOverview = 500,

        WeaponMorePowerful = 550,
        WeaponSelectTab = 555,
        WeaponSelect = 560,
        WeaponEquip = 563,
        WeaponEquipped = 565,
        // The troops menu's weapon walkthrough goes through the same steps.
        TroopsMenuWeaponGoToTab = WeaponSelectTab,
        TroopsMenuWeaponSelectWeapon = WeaponSelect,
        TroopsMenuWeaponEquip = WeaponEquip,
        TroopsMenuWeaponComplete = WeaponEquipped,

        PuzzleIntroOverview = 600,
        PuzzleIntroAddTroop = 610,
        TroopMenuAddTroop = 615,
        TroopMenuTroopRecruited = 616,
        TroopMenuTroopRecruit = 617,
        TroopsMenuPetRecruit = 618,

        PuzzleIntroAddTroop2 = 620,
        TroopMenuAddTroop2 = 625,
        TroopMenuTroopRecruited2 = 626,
        TroopMenuTroopRecruit2 = 627,

        WeaponNew = 700,

        WeaponSpell = 800,

        GuildIntro = 900,
        GuildSearch = 910,

        InvasionDone = 1030,

        TreasureMapIntroLocked = 1150,
        TreasureMapIntroUnlocked = 1155,
        TreasureMapLocation = 1160,

        TreasureMapGameIntro = 1170,
        TreasureMapGameMatch4 = 1171,
        TreasureMapGameMatch5 = 1172,
        TreasureMapGameVault = 1173,

        Facebook = 1200,

        HeroClassIntro = 1300,
        HeroClassTab = 1310,
        HeroClassConfirm = 1330,

        EventMenuIntro = 1400,
        EventMenuSummary = 1410,
        EventMenuProgress1 = 1420,
        EventMenuProgress2 = 1430,

        FirstBattleMatch1 = 2000,
        FirstBattleMatch2 = 2010,
        FirstBattleSkullMatch1 = 2020,
        FirstBattleSkullsBreakdown = 2030,
        FirstBattleSkullMatch2 = 2040,
        FirstBattleManaMatch1 = 2050,
        FirstBattleManaMatch2 = 2060,
        FirstBattleWeaponReady = 2070,
        FirstBattleWeaponCast = 2080,
        FirstBattleSkullMatch3 = 2090,

        SecondBattleIntro = 2100,
        SecondBattle4Match = 2110,
        SecondBattleTroopReady = 2120,
        SecondBattleTroopCast1 = 2130,
        SecondBattleTroopCast2 = 2140,
        SecondBattleTroopCast3 = 2150,
        SecondBattleAIMatch = 2160,
        SecondBattleSkullMatch = 2170,
        SecondBattleBlueMatch = 2180,
        SecondBattlePurpleMatch = 2190,
        SecondBattleBrownMatch = 2200,
        SecondBattleManaSurge = 2210,
		SecondBattleUseSpellReminder = 2220,
		SecondBattleTroopInfo = 2230,
		SecondBattleFreePick = 2240,

        // World Map - Select The Broken Spire
        // Broken Spire Menu - Quests
        // Broken Spire Menu - Gems Chests
        // Gems Menu - Go to Chests Tab
        // Gems Menu - Open Gem Chests
        WorldMapSelectBrokenSpire = 2300,
        WorldMapBrokenSpireQuests = 2310,
        WorldMapGoToGemChests = 2320,
        GemChestsGoTo = 2325,
        GemChestsOpen = 2330,

        CriticalHit = 2400,
        Match5Line = 2410,
        Match5LShape = 2420,

        StatusEffectBurning = 2430,
        StatusEffectFrozen = 2440,
        StatusEffectPoison = 2450,
        StatusEffectDiseased = 2460,
        StatusEffectDeathMark = 2470,
        StatusEffectWebbed = 2480,
        StatusEffectEntangled = 2490,
        StatusEffectSilenced = 2500,
        StatusEffectStunned = 2510,
        StatusEffectSubmerged = 2520,
        StatusEffectEnraged = 2530,
        StatusEffectBarrier = 2540,
        StatusEffectEnchanted = 2550,
        StatusEffectHuntersMark = 2560,
        StatusEffectFaerieFire = 2570,
        StatusEffectBlessed = 2572,
        StatusEffectCursed = 2574,
        StatusEffectBleed = 2576,

        DungeonToBeUnlocked = 2600,
        SoulforgeToBeUnlocked = 2610,
        SoulforgeUnlockedDungeonNotUnlocked = 2620,

        TreasureGnomeSpawn = 2630,
        GnomeSpawn = TreasureGnomeSpawn,
        EnergyGnomeSpawn = 2635,
        DuelGnomeSpawn = EnergyGnomeSpawn,
        PetGnomeSpawn = 2640,

        PvPHelp = 2700,
        PvPChooseOpponent = 2705,

        GuildHelp = 2710,

        PuzzleBoardDoomskull = 2800,

        DailyTasks = 2900,

        HeroInfo = 3000,

        Underworld = 3010,
        FactionUnlock = 3015,
        Delve = 3020,
        ChaosPortal = 3025,
        TreasureHoard = 3030,
        DelveHelpPopup = 3035,

        WorldMapGoToTroops = 3040,
        TroopMenuLevelTroopSelectTroop = 3042,
        TroopMenuLevelTroopSelectCrafting = 3044,
        UpgradeMenuLevelTroopsUpgradeGeneral = 3046,
        UpgradeMenuLevelTroopsUpgradeTraits = 3048,
        UpgradeMenuLevelTroopsUpgradeAscension = 3050,
        UpgradeMenuLevelTroopsLevelUp = 3052,
        UpgradeMenuLevelTroopsHighestAffordableLevel = 3054,
        UpgradeMenuLevelTroopsLevelMet = 3055,
        UpgradeMenuLevelTroopsComplete = 3056,

        PuzzleBoardStoneBlock = 3060,

        WorldMapGoToTroopsTrait = 3070,
        TroopMenuTraitTroopSelectTroop = 3072,
        TroopMenuTraitTroopSelectCrafting = 3073,
        UpgradeMenuTraitTroopSelectTraits = 3074,
        UpgradeMenuTraitTroopTraitsGeneral = 3075,
        UpgradeMenuTraitTroopTraitsDescription = 3076,
        UpgradeMenuTraitTroopTraitsCost = 3077,
        UpgradeMenuTraitTroopUpgradeTrait = 3078,
        UpgradeMenuTraitTroopComplete = 3079,

        WorldMapGoToTroopsAscend = 3080,
        TroopMenuAscendTroopSelectTroop = 3082,
        TroopMenuAscendTroopSelectCrafting = 3083,
        UpgradeMenuAscendTroopSelectAscension = 3084,
        UpgradeMenuAscendTroopAscensionGeneral = 3085,
        UpgradeMenuAscendTroopAscensionCost = 3086,
        UpgradeMenuAscendTroopAlreadyAscended = 3087,
        UpgradeMenuAscendTroopUpgradeAscension = 3088,
        UpgradeMenuAscendTroopComplete = 3089,

        KingdomSelectInfo = 3090,
        KingdomInfoGeneral1 = 3092,
        KingdomInfoGeneral2 = 3094,
        KingdomInfoTribute = 3096,
        KingdomInfoMastery = 3098,
        KingdomInfoSkillPoint = 3100,
        KingdomInfoLevelUp = 3102,
        KingdomInfoPower = 3104,

        KingdomPowerGeneral = 3106,
        KingdomPowerTasks = 3108,
        KingdomPowerViewBonuses = 3110,
        KingdomPowerComplete = 3112,

        WorldMapGoToTroopsWeapon = 3120,
        WorldMapGoToTroopsWeaponOfferPurchased = 3121,
        TroopMenuWeaponUpgradeSelect = 3122,
        TroopMenuWeaponUpgradeSelectCrafting = 3124,
        WeaponUpgradeMenuGeneral = 3126,
        WeaponUpgradeMenuAlreadyUpgraded = 3127,
        WeaponUpgradeMenuUpgradeWeapon = 3128,
        WeaponUpgradeMenuComplete = 3130,

        TowerOfDoomHelpPopup = 3135,

        SoulGnomeSpawn = 3140,
        GloryGnomeSpawn = 3141,
        JewelGnomeSpawn = 3142,

        HijackTroopSpawn = 3145,

        WorldMapGoToTroopsClass = 3180,
        TroopsMenuClassGoToTab = 3182,
        TroopsMenuClassSelectClass = 3184,
        TroopsMenuClassEquip = 3186,
        TroopsMenuClassComplete = 3188,

        WorldMapGoToMail = 3190,
        TributeMenuHonorsReceived = 3200,
        TributeMenuHonorLevel = 3202,

        TrainingPanelUnmaskTroop = 3210,

        /// <summary>
        /// Sentinel larger than every real step, so the "id &gt;= CurrentID" gate lets any first
        /// step through.
        /// </summary>
        Unset = 99999,
    }

    public enum HorizontalAlignments
    {
        Automatic = -1,
        Left,
        Right,
        Center
    }

    public enum VerticalAlignments
    {
        Automatic = -1,
        Above = 2,
        Below = 3,
        Center = 4
    }

    /// <summary>
    /// Used for the delegate signature of the OnControllerEvent
    /// functions to show custom UX through various ShowTutorial...
    /// functions.
    /// </summary>
    /// <param name="controllerEvent">The input event triggered by the user.</param>
    /// <returns>True if the event was handled; otherwise, false.</returns>
    public delegate bool OnTutorialControllerEventDelegate(ControllerEvent controllerEvent);

    public class HighlightObjectData
    {
        /// <summary>
        /// A SiblingIndex of -1 means the order is not restored on return. A null LocalPosition
        /// leaves the position untouched.
        /// </summary>
        public HighlightObjectData(Transform parent, int siblingIndex = -1, Vector3? localPosition = null)
        {
            Parent = parent;
            LocalPosition = localPosition;
            SiblingIndex = siblingIndex;
        }

        public Transform Parent;
        public Vector3? LocalPosition;
        public int SiblingIndex;
    }

    public float ArrowXOffset = 10.0f;
    public float ArrowYOffset = 30.0f;

    /// <summary>
    /// Half of a 1920x1080 virtual UI space, centred on (0,0). This matches SCREEN_LEFT,
    /// SCREEN_RIGHT, SCREEN_TOP and SCREEN_BOTTOM below.
    /// </summary>
    private static Vector2 SCREEN_EXTENTS = new Vector2(960.0f, 540.0f);
    private static Vector2 MESSAGE_BOX_EXTENTS = Vector2.one;

    public static bool TutorialActive { get; private set; }

    public const float MINIMUM_TOUCH_DURATION = 0.2f;

    public const float SCREEN_LEFT = -960.0f;
    public const float SCREEN_RIGHT = 960.0f;
    public const float SCREEN_TOP = 540.0f;
    public const float SCREEN_BOTTOM = -540.0f;

    private HorizontalAlignments HorizontalAlignment;
    private VerticalAlignments VerticalAlignment;

    public GWSizerBox MessageBox;
    public UISprite Arrow;
    public UISprite BoxBackground;
    public UISprite FadeBlocker;

    public UILabel Heading;
    public UILabel Description;

    private GameController.Buttons[] ExtraTutorialDismissButtons = null;

    private OnTutorialControllerEventDelegate onControllerEventDelegate = null;

    public float timeStarted = float.MaxValue;

    [NonSerialized]
    public float MessageBoxToArrowOffsetLeft = 20;
    [NonSerialized]
    public float MessageBoxToArrowOffsetRight = 20;
    [NonSerialized]
    public float MessageBoxToArrowOffsetAbove = 60;
    [NonSerialized]
    public float MessageBoxToArrowOffsetBelow = -60;
    
    /// <summary>
    /// Keep track of the current highlighted objects and
    /// their parent we need to reset when the tutorial
    /// is closed.
    /// </summary> 
    private Dictionary<GameObject, HighlightObjectData> HighlightedObjectsParents = null;
    /// <summary>
    /// Optional action to let the tutorial invoke right before it closes.
    /// </summary>
    private Action OnTutorialClose = null;
    /// <summary>
    /// Optional action run after the player closes the tutorial with confirm (not with back).
    /// </summary>
    private Action OnConfirm = null;
    /// <summary>
    /// Whether the presses the tutorial does not take go on to the menus beneath it.
    /// </summary>
    public bool InteractiveTutorial { get; private set; } = true;

    /// <summary>
    /// Current tutorial tip displaying.
    /// </summary>
    private TutorialStep CurrentID = TutorialStep.Unset;
    private Vector2 TargetPosition = new Vector2();

    private bool CloseMenuCalled = false;

    private bool _SendConfirmButtonEventOnClick = false;

    // Menu and elements the player must interact with to close the tutorial.
    private GWMenu InteractingMenu = null;
    private GWButton[] InteractionButtons = null;
    private GWToggle[] InteractionToggles = null;

    bool SendConfirmButtonEventOnClick
    {
        get
        {
            return _SendConfirmButtonEventOnClick;
        }

        set
        {
            _SendConfirmButtonEventOnClick = value;
        }
    }

    private void Awake()
    {
        // MESSAGE_BOX_EXTENTS is static and Vector2.one marks it as not yet computed. Only the
        // first instance to wake measures the box, and every later instance reuses that value. For
        // example, Size (400, 200) with Offset (0, 10) gives extents of (200, 110).
        if (MESSAGE_BOX_EXTENTS == Vector2.one)
        {
            MESSAGE_BOX_EXTENTS = new Vector2(MessageBox.Size.x / 2 + MessageBox.Offset.x, MessageBox.Size.y / 2 + MessageBox.Offset.y);
        }
        // Matched by OnDestroy, which re-enables the settings menu.
        GWMenuSystem.DisableSettingsMenu = true;

        TutorialActive = true;
    }

    private void OnDestroy()
    {
        // A step that goes with its menu (the next menu to open closed it) was not seen through,
        // so it is not flagged as completed and shows again when it is reached.
        CurrentID = TutorialStep.Unset;
        CloseMenu();

        GWMenuSystem.DisableSettingsMenu = false;
    }

    /// <summary>
    /// Show a Tutorial Text Bubble
    /// </summary>
    public bool ShowTutorial(TutorialStep id, float posX = 0f, float posY = 0f, HorizontalAlignments horizontalAlignment = HorizontalAlignments.Automatic, VerticalAlignments verticalAlignment = VerticalAlignments.Automatic, bool showArrow = false, GameController.Buttons[] TutorialDismissButtons = null, Action onTutorialClose = null, bool fadeEnabled = false, bool interactiveTutorial = true, Action onConfirm = null)
    {
        // Both early-outs skip setup, so a refused call leaves the menu
        // untouched. CurrentID starts at Unset (99999), so the first step always passes this
        // check, and later calls are accepted only with a strictly smaller id than the one already
        // shown.
        if (id >= CurrentID || GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        onControllerEventDelegate = DefaultTutorialOnControllerEvent;

        CurrentID = id;
        
        // Localisation keys are built from the enum's numeric value, e.g. SpellReady (50) gives
        // "[TUTORIAL_HEADING_50]" and "[TUTORIAL_DESCRIPTION_50]". Renumbering a step therefore
        // changes which text it shows.
        string baseLoc = ((int)CurrentID).ToString();
        string headingID = "[TUTORIAL_HEADING_" + baseLoc + "]";
        string descriptionID = "[TUTORIAL_DESCRIPTION_" + baseLoc + "]";

		OnTutorialClose = onTutorialClose;
		OnConfirm = onConfirm;
		InteractiveTutorial = interactiveTutorial;

		SetupTutorial(headingID, descriptionID, posX, posY, horizontalAlignment, verticalAlignment, showArrow, TutorialDismissButtons, fadeEnabled);

        return true;
    }

    /// <summary>
    /// Setup the Tutorial Menu text, position and arrow indicator
    /// </summary>
    private void SetupTutorial(string headingID, string descriptionID, float posX = 0f, float posY = 0f, HorizontalAlignments horizontalAlignment = HorizontalAlignments.Automatic, VerticalAlignments verticalAlignment = VerticalAlignments.Automatic, bool showArrow = false, GameController.Buttons[] TutorialDismissButtons = null, bool fadeEnabled = false)
    {
        SetupCommonTutorial(headingID, descriptionID, posX, posY, fadeEnabled, showArrow, horizontalAlignment, verticalAlignment);

        ExtraTutorialDismissButtons = TutorialDismissButtons;

        UpdateArrow();

        SendConfirmButtonEventOnClick = true;

        timeStarted = Time.time;
    }

    /// <summary>
    /// Updates the HorizontalAlignment and VerticalAlignment of the TutorialMenu.
    /// </summary>
    /// <param name="horizontalAlignment">Horizontal alignment of message box in relation to the target.</param>
    /// <param name="verticalAlignment">Vertical alignment of message box in relation to the target.</param>
    private void UpdateAlignment(HorizontalAlignments horizontalAlignment = HorizontalAlignments.Automatic, VerticalAlignments verticalAlignment = VerticalAlignments.Automatic)
    {
        if (horizontalAlignment != HorizontalAlignments.Automatic)
            HorizontalAlignment = horizontalAlignment;
        else
            UpdateHorizontalAlignment();

        if (verticalAlignment != VerticalAlignments.Automatic)
            VerticalAlignment = verticalAlignment;
        else
            UpdateVerticalAlignment();
    }

    /// <summary>
    /// Near an edge, the box goes to the side with room. Elsewhere it goes toward the screen
    /// centre. For example, with extents x = 200 the right limit is 760, so a target at x = 800
    /// gives Left. A target at x = -100 gives Right.
    /// </summary>
    private void UpdateHorizontalAlignment()
    {
        var leftLimit = -SCREEN_EXTENTS.x + MESSAGE_BOX_EXTENTS.x;
        var rightLimit = SCREEN_EXTENTS.x - MESSAGE_BOX_EXTENTS.x;

        if (TargetPosition.x >= rightLimit)
            HorizontalAlignment = HorizontalAlignments.Left;
        else if (TargetPosition.x <= leftLimit)
            HorizontalAlignment = HorizontalAlignments.Right;
        else
            HorizontalAlignment = TargetPosition.x <= 0 ? HorizontalAlignments.Right : HorizontalAlignments.Left;
    }

    /// <summary>
    /// A target on or below the centre line puts the box above it, and a target above the line puts
    /// the box below.
    /// </summary>
    private void UpdateVerticalAlignment()
    {
        VerticalAlignment = TargetPosition.y <= 0 ? VerticalAlignments.Above : VerticalAlignments.Below;
    }

    private void UpdateArrow()
    {
        // The arrow turns 90 degrees for Left, -90 for Right and 0 otherwise. This assumes the
        // sprite's resting orientation suits vertical placement.
        Vector3 arrowRotation = Arrow.gameObject.transform.localRotation.eulerAngles;
        if (HorizontalAlignment == HorizontalAlignments.Left)
            arrowRotation.z = 90.0f;
        else if (HorizontalAlignment == HorizontalAlignments.Right)
            arrowRotation.z = -90.0f;
        else
            arrowRotation.z = 0;
        Arrow.gameObject.transform.localRotation = Quaternion.Euler(arrowRotation);

        Vector3 arrowPosition = TargetPosition;
        // The arrow is pushed off the target along one axis only. Horizontal alignment takes
        // priority, and the vertical offset applies only when the horizontal alignment is Center.
        if (HorizontalAlignment == HorizontalAlignments.Left)
            arrowPosition.x -= ArrowXOffset;
        else if (HorizontalAlignment == HorizontalAlignments.Right)
            arrowPosition.x += ArrowXOffset;
        else if (VerticalAlignment == VerticalAlignments.Above)
            arrowPosition.y += ArrowYOffset;
        else if (VerticalAlignment == VerticalAlignments.Below)
            arrowPosition.y -= ArrowYOffset;

        Arrow.gameObject.transform.localPosition = arrowPosition;
    }

    /// <summary>
    /// Moves position (the highlighted object's centre) to where the arrow points at the sprite
    /// from beside it, and gives the arrow's rotation, as UpdateArrow does for the target: Left puts
    /// the arrow left of the sprite turned 90 degrees, Right puts it right turned -90, and Center
    /// puts it above, unturned. Automatic picks the side facing the screen centre. Without a sprite
    /// the position is kept and the rotation is zero.
    /// </summary>
    private void GetArrowHighlightedObjectLocation(UISprite sprite, ref Vector3 position, out Vector3 rotation, HorizontalAlignments hAlign = HorizontalAlignments.Automatic)
    {
        rotation = Vector3.zero;
        if (sprite == null)
            return;

        if (hAlign == HorizontalAlignments.Automatic)
            hAlign = position.x <= 0 ? HorizontalAlignments.Right : HorizontalAlignments.Left;

        float arrowWidth = Arrow != null ? Arrow.width : 0f;
        float arrowHeight = Arrow != null ? Arrow.height : 0f;
        if (hAlign == HorizontalAlignments.Left)
        {
            position.x -= sprite.width / 2f + arrowWidth / 2f + ArrowXOffset;
            rotation.z = 90.0f;
        }
        else if (hAlign == HorizontalAlignments.Right)
        {
            position.x += sprite.width / 2f + arrowWidth / 2f + ArrowXOffset;
            rotation.z = -90.0f;
        }
        else
        {
            position.y += sprite.height / 2f + arrowHeight / 2f + ArrowYOffset;
        }
    }

    /// <summary>
    /// The box is placed relative to the arrow's current position, so UpdateArrow must run first.
    /// The result is then clamped so the whole background stays on screen.
    /// </summary>
    private void UpdateMessageBoxPositionFromArrow()
    {
        var position = Arrow.gameObject.transform.localPosition;

        if (HorizontalAlignment == HorizontalAlignments.Left)
        {
            position.x += (MessageBoxToArrowOffsetLeft + Arrow.width / 2f);
        }
        else if (HorizontalAlignment == HorizontalAlignments.Right)
        {
            position.x += (MessageBoxToArrowOffsetRight + (Arrow.width - BoxBackground.width / 2f));
        }
        else
        {
            position.x += Arrow.width - BoxBackground.width / 2f;
        }

		if (VerticalAlignment == VerticalAlignments.Above)
        {
            position.y += (MessageBoxToArrowOffsetAbove + (Arrow.height + BoxBackground.height) / 2f);
        }
        else
        {
            position.y += (MessageBoxToArrowOffsetBelow - (Arrow.height / 2f));
        }

        // Clamping uses the actual BoxBackground size. For example, a height of 200 limits y to
        // the range -440 to 440.
        var minYExtent = SCREEN_BOTTOM + BoxBackground.height / 2f;
        var maxYExtent = SCREEN_TOP - BoxBackground.height / 2f;
        position.y = Mathf.Clamp(position.y, minYExtent, maxYExtent);

        var minXExtent = SCREEN_LEFT + BoxBackground.width / 2f;
        var maxXExtent = SCREEN_RIGHT - BoxBackground.width / 2f;
        position.x = Mathf.Clamp(position.x, minXExtent, maxXExtent);

        MessageBox.transform.localPosition = position;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Only process controller events if the minimum touch duration has elapsed.
        // This is necessary to stop the previous menu's click event from also
        // triggering the tutorial to close.
        return onControllerEventDelegate != null && timeStarted + MINIMUM_TOUCH_DURATION < Time.time ? onControllerEventDelegate(controllerEvent) : true;
    }

    /// <summary>
    /// Any confirm or back press closes the tutorial (confirm alone one that goes on when it is
    /// confirmed, so back cannot leave its walkthrough half run), as does any button in
    /// ExtraTutorialDismissButtons. The event is always reported as handled, so the menu underneath
    /// never sees it.
    /// </summary>
    private bool DefaultTutorialOnControllerEvent(ControllerEvent controllerEvent)
    {
        bool handleExtraButtons = false;
        if (ExtraTutorialDismissButtons != null)
        {
            // Stops at the first matching button.
            for (int i = 0; i < ExtraTutorialDismissButtons.Length && !handleExtraButtons; ++i)
            {
                handleExtraButtons = controllerEvent.Button == ExtraTutorialDismissButtons[i];
            }
        }

        // A step that goes on when confirmed closes on confirm alone, so back cannot leave its
        // walkthrough half run.
        if (controllerEvent.IsBackButton && OnConfirm != null && !controllerEvent.IsConfirmButton && !handleExtraButtons)
        {
            return true;
        }

        if (controllerEvent.IsConfirmButton || controllerEvent.IsBackButton || handleExtraButtons)
        {
            CloseMenu();
            if (controllerEvent.IsConfirmButton && OnConfirm != null)
            {
                OnConfirm();
            }
        }
        return true;
    }

    /// <summary>
    /// Necessary entry point for the translator to notify the menu was closed.
    /// </summary>
    public override void CloseMenu()
    {
        // Guard against double entry. OnDestroy, button OnClick callbacks, OnMatchMade and the
        // default handler can all reach here. Highlighted objects are returned to their parents
        // only once.
        if (CloseMenuCalled || !Parent.gameObject.activeInHierarchy)
            return;
        CloseMenuCalled = true;

        // Flag as completed: the step was shown until the player closed it. One replaced by
        // another before that was never closed, and shows again when it is reached. The hero is
        // saved at once, so the record keeps the step (a refresh of the hero takes the record's),
        // but not in the troops menu's steps: the save's answer is a new hero, which the menu takes
        // only after its steps, so the team that they change would be the old one. The menu saves
        // the hero, its steps with it, as it closes.
        if (CurrentID != TutorialStep.Unset)
        {
            GWGameState.Inst.UserData.SetTutorialComplete(CurrentID);
            TroopCollectionMenu troops = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<TroopCollectionMenu>();
            if (troops == null || !troops.IsShowingTutorial)
                GWSaveHeroLoader.DoRequest();
        }

        // Objects are reparented back before base.CloseMenu, while the FadeBlocker they were moved
        // under still exists.
        ReturnHighlightedObjects();

        // Unity's overloaded equality reports a destroyed component as null. This check avoids
        // calling StopAllCoroutines on one that is already gone.
        if (this != null)
        {
            StopAllCoroutines();
        }
        base.CloseMenu();

        // Flag as done, kind of weird because it can be two things.
        TutorialActive = false;

        if (OnTutorialClose != null)
        {
            // Runs last, after TutorialActive is cleared, so the callback may start another
            // tutorial.
            OnTutorialClose();
        }
    }

    private void Update()
    {
        // This will cause an event to trigger if we're showing a tutorial and have
        // clicked the left mouse button.
        if (SendConfirmButtonEventOnClick && Input.GetMouseButtonUp(0))
        {
            // A left mouse release is turned into a South button event so that a click or tap goes
            // down the same path as a controller confirm. It is still subject to the 0.2s guard in
            // OnControllerEvent.
            OnControllerEvent(new ControllerEvent(GameController.Buttons.South));
        }
    }

    /// <summary>
    /// Highlight and move the multiple specified objects onto the fade blocker.
    /// </summary>
    /// <param name="objs"></param>
    private void HighlightObjects(GameObject[] objs)
    {
        // A null array is logged and ignored. Null entries are logged and skipped, but the second
        // loop still passes them to HighlightObject, which logs them again.
        if (objs == null)
        {
            Debug.LogError("monoObjects is null!");
            return;
        }

        if (HighlightedObjectsParents == null)
        {
            HighlightedObjectsParents = new Dictionary<GameObject, HighlightObjectData>();
        }

        for (int i = 0; i < objs.Length; ++i)
        {
            if (objs[i] == null)
            {
                Debug.LogError("monoObjects is null!");
                continue;
            }
            // The first recorded parent wins. An object highlighted twice keeps its original
            // parent and index, not the FadeBlocker.
            if (!HighlightedObjectsParents.ContainsKey(objs[i]))
            {
                var data = new HighlightObjectData(objs[i].transform.parent, objs[i].transform.GetSiblingIndex());
                HighlightedObjectsParents.Add(objs[i], data);
            }
        }

        // Every original parent and index is recorded before any reparenting. Moving one object
        // first would shift the sibling indices of the others.
        for (int i = 0; i < objs.Length; ++i)
        {
            HighlightObject(objs[i]);
        }
    }

    /// <summary>
    /// Highlight and move a single object onto the fade blocker.
    /// </summary>
    /// <param name="obj"></param>
    private void HighlightObject(GameObject obj)
    {
        if (obj == null)
        {
            Debug.LogError("monoObject is null!");
            return;
        }

        if (HighlightedObjectsParents == null)
        {
            HighlightedObjectsParents = new Dictionary<GameObject, HighlightObjectData>();
        }

        if (!HighlightedObjectsParents.ContainsKey(obj))
        {
            HighlightedObjectsParents.Add(obj, new HighlightObjectData(obj.transform.parent, obj.transform.GetSiblingIndex()));
        }

        // Set the parent, call both because UI.
        obj.transform.SetParent(FadeBlocker.transform, true);
        // NGUI widgets cache their panel. ParentHasChanged makes them and their children
        // re-resolve it after the move.
        obj.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>
    /// Return highlighted objects to original parents and sibling order.
    /// </summary>
    private void ReturnHighlightedObjects()
    {
        if (HighlightedObjectsParents == null)
        {
            return;
        }

        // First we need to reparent everything...
        foreach (var kvp in HighlightedObjectsParents)
        {
            kvp.Key.transform.SetParent(kvp.Value.Parent, true);
            kvp.Key.BroadcastMessage("ParentHasChanged", SendMessageOptions.DontRequireReceiver);
        }

        // Sibling indices are set only after every object is back under its parent. Setting them
        // earlier could be undone by a later SetParent into the same parent.
        foreach (var kvp in HighlightedObjectsParents)
        {
            if (kvp.Value.SiblingIndex >= 0)
            {
                kvp.Key.transform.SetSiblingIndex(kvp.Value.SiblingIndex);
            }
        }

        // Cleared so a later close does not move the objects again.
        HighlightedObjectsParents.Clear();
    }

    /// <summary>
    /// The box is placed from TargetPosition and MESSAGE_BOX_EXTENTS, not from the arrow. For
    /// example, a Right alignment with target x = 0 and extents x = 200 gives x = 20 + 200 = 220.
    /// </summary>
    private void AlignMessageBoxPosition()
    {
        Vector3 position = TargetPosition;

        if (HorizontalAlignment == HorizontalAlignments.Left)
            position.x += MessageBoxToArrowOffsetLeft - MESSAGE_BOX_EXTENTS.x;
        else if (HorizontalAlignment == HorizontalAlignments.Right)
            position.x += MessageBoxToArrowOffsetRight + MESSAGE_BOX_EXTENTS.x;

        if (VerticalAlignment == VerticalAlignments.Above)
            position.y += MessageBoxToArrowOffsetAbove + MESSAGE_BOX_EXTENTS.y;
        else if (VerticalAlignment == VerticalAlignments.Below)
            position.y += MessageBoxToArrowOffsetBelow - MESSAGE_BOX_EXTENTS.y;

        ClampMessageBoxToScreen(ref position);

        MessageBox.transform.localPosition = position;
    }

    private void ClampMessageBoxToScreen(ref Vector3 position)
    {
        // The bottom limit uses BoxBackground's height, while the top and side limits use the
        // cached MESSAGE_BOX_EXTENTS.
        float minYExtent = -SCREEN_EXTENTS.y + BoxBackground.height / 2f;
        float maxYExtent = SCREEN_EXTENTS.y - MESSAGE_BOX_EXTENTS.y;
        position.y = Mathf.Clamp(position.y, minYExtent, maxYExtent);

        float minXExtent = -SCREEN_EXTENTS.x + MESSAGE_BOX_EXTENTS.x;
        float maxXExtent = SCREEN_EXTENTS.x - MESSAGE_BOX_EXTENTS.x;
        position.x = Mathf.Clamp(position.x, minXExtent, maxXExtent);
    }

    /// <summary>
    /// Mirror for the ShowTutorial() function, but takes in PuzzleUI.
    /// Show a Tutorial Text Bubble "hinting" at a should-be 'swap' between
    /// two gems on the specified puzzle board.
    /// </summary>
    public bool ShowGemMatchTutorial(TutorialStep id, PuzzleUI puzzleBoard, PuzzleUI.MatchData puzzleMatch, out Action OnMatchMade, float textBubblePosX = 0f, float textBubblePosY = 0f, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic)
    {
        OnMatchMade = null;

        // Same gate as ShowTutorial. A refused call returns false with OnMatchMade left null, so
        // callers must null-check it before invoking.
        if (id >= CurrentID || GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        CurrentID = id;

        string baseLoc = ((int)CurrentID).ToString();
        string headingID = "[TUTORIAL_HEADING_" + baseLoc + "]";
        string descriptionID = "[TUTORIAL_DESCRIPTION_" + baseLoc + "]";

        SetupGemMatchTutorial(headingID, descriptionID, puzzleBoard, puzzleMatch, out OnMatchMade, textBubblePosX, textBubblePosY, hAlign, vAlign);

        // Flag as completed.
        GWGameState.Inst.UserData.SetTutorialComplete(id);

        return true;
    }

    /// <summary>
    /// Mirror for the SetupTutorial() function, but takes in PuzzleUI.
    /// </summary>
    private void SetupGemMatchTutorial(string headingID, string descriptionID, PuzzleUI puzzleBoard, PuzzleUI.MatchData puzzleMatch, out Action OnMatchMade, float textBubblePosX = 0.0f, float textBubblePosY = 0.0f, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic)
    {
        // Fade and arrow are always on for gem tutorials, whatever the caller passes.
        SetupCommonTutorial(headingID, descriptionID, textBubblePosX, textBubblePosY, true, true, hAlign, vAlign);

        // Implicit Requirement: Puzzle is already generated.
        var gridLocs = puzzleMatch.Grids;
        for (int i = 0; i < gridLocs.Count; ++i)
        {
            PuzzleGem gemMatched = puzzleBoard.GetGem(gridLocs[i]);
            if (gemMatched != null)
            {
                HighlightObject(gemMatched.gameObject);
                gemMatched.UpdatePosition(true);
            }
        }

        PuzzleGem gemSwapped = puzzleBoard.GetGem(puzzleMatch.GridLoc);
        if (gemSwapped == null)
        {
            Debug.LogError("Failed to get swapped gem!");
        }

        // The box is shifted away by half the swapped gem's icon width, along the alignment axis
        // only, to clear the gem itself. For example, a width of 80 moves the box by 40.
        var swappedGemOffset = gemSwapped.Icon.width / 2f;

        Vector3 messageBoxPos = MessageBox.transform.localPosition;
        messageBoxPos.x += HorizontalAlignment == HorizontalAlignments.Left ? -swappedGemOffset :
                            HorizontalAlignment == HorizontalAlignments.Right ? swappedGemOffset : 0.0f;
        messageBoxPos.y += VerticalAlignment == VerticalAlignments.Above ? swappedGemOffset :
                            VerticalAlignment == VerticalAlignments.Below ? -swappedGemOffset : 0.0f;
        MessageBox.transform.localPosition = messageBoxPos;

        HighlightObject(gemSwapped.gameObject);
        gemSwapped.UpdatePosition(true);

        // Runs until StopAllCoroutines in CloseMenu.
        StartCoroutine(ShowSwapGemsHint(puzzleBoard, puzzleMatch));

        // The caller invokes this when the player makes the match, and it closes the tutorial.
        OnMatchMade = new Action(CloseMenu);

        timeStarted = Time.time;
    }

    /// <summary>
    /// Repeatedly move the arrow from one gem to the other to "hint" to the
    /// player where to swap the gems.
    /// </summary>
    private IEnumerator ShowSwapGemsHint(PuzzleUI puzzleBoard, PuzzleUI.MatchData matchData)
    {
        float duration = 1.0f;
        float initialDelay = 0.5f;
        // Each cycle lasts 0.5 + 1.0 + 0.8 = 2.3s: the delay before the tween, the tween itself,
        // then a 0.8s hold before the arrow snaps back.
        float delay = initialDelay + duration + 0.8f;
        // Positions are read once, so they reflect the gems after UpdatePosition has run.
        var fromGemPosition = (Vector2)puzzleBoard.GetGem(matchData.ToMatchGridLoc).transform.localPosition;
        var toGemPosition = (Vector2)puzzleBoard.GetGem(matchData.GridLoc).transform.localPosition;

        while (true)
        {
            // Snapping back to the start before each tween makes the hint repeat from the same
            // gem.
            Arrow.transform.localPosition = fromGemPosition;
            iTween.MoveTo(Arrow.gameObject, iTween.Hash("islocal", true,
                                                        "x", toGemPosition.x,
                                                        "y", toGemPosition.y,
                                                        "time", duration,
                                                        "delay", initialDelay,
                                                        "easetype", iTween.EaseType.easeOutSine));
            yield return new WaitForSeconds(delay);
        }
    }

    // This implementation is a bit backwards but we're using TutorialMenu as the input
    // tied to the interacting menu (when logic would normally be the other way around.)
    // So we set the menu, process input, and determine here if the selected button is
    // the tutorial button that needs confirmation. If it is, we return true so the
    // original menu will handle the event. Otherwise we handle it here.
    bool MustInteractTutorialOnControllerEvent(ControllerEvent controllerEvent)
    {
        // Not a button we care about.
        if (!controllerEvent.IsConfirmButton)
        {
            // Non-confirm input returns true, which OnControllerEvent passes on as handled, so
            // nothing else runs.
            return true;
        }

        if (InteractionButtons != null)
        {
            // The selection must match one of the listed buttons for input to pass through.
            bool buttonSelected = false;
            for (int i = 0; i < InteractionButtons.Length; ++i)
            {
                if (InteractingMenu.SelectedElement == InteractionButtons[i])
                {
                    buttonSelected = true;
                }
            }

            // If the chosen button isn't one of our tutorial buttons, just return and nothing happens.
            if (!buttonSelected)
            {
                return true;
            }
        }

        if (InteractionToggles != null)
        {
            for (int i = 0; i < InteractionToggles.Length; ++i)
            {
                // If the chosen button isn't our tutorial button, just return and nothing happens.
                if (InteractingMenu.SelectedElement != InteractionToggles[i])
                {
                    return true;
                }
            }
        }

        // Otherwise, just return the processed input. The player has pressed the step's button, so the
        // step is flagged as completed even when the menu that opens closes it.
        GWGameState.Inst.UserData.SetTutorialComplete(CurrentID);
        return InteractingMenu.OnControllerEvent(controllerEvent);
    }

    /// <summary>
    /// Show a Tutorial Text Bubble which forces the user to interact with a
    /// menu element.
    /// </summary>
    public bool ShowInteractionTutorial(TutorialStep id, ref GWButton[] interactionButtons, GameObject[] highlightObjects, float textBubblePosX = 0f, float textBubblePosY = 0f, bool showHighlightArrow = true, OnTutorialControllerEventDelegate controllerEventHandler = null, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic, Action OnTutorialCloseAction = null)
    {
        // Same gate as ShowTutorial. On refusal, interactionButtons is neither highlighted nor
        // given a close callback.
        if (id >= CurrentID || GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        CurrentID = id;

        string baseLoc = ((int)CurrentID).ToString();
        string headingID = "[TUTORIAL_HEADING_" + baseLoc + "]";
        string descriptionID = "[TUTORIAL_DESCRIPTION_" + baseLoc + "]";

        SetupInteractionTutorial<GWButton>(headingID, descriptionID, ref interactionButtons, highlightObjects, textBubblePosX, textBubblePosY, showHighlightArrow, hAlign, vAlign, OnTutorialCloseAction);

        // Set after setup, so a custom handler replaces the forced-interaction check entirely.
        onControllerEventDelegate = controllerEventHandler != null ? controllerEventHandler : MustInteractTutorialOnControllerEvent;

        return true;
    }

    /// <summary>
    /// Setup the Interaction Tutorial Text Bubble with the defined tutorial interactionButtons to be created as New Child of
    /// the FadeBlocker.
    /// </summary>
    private void SetupInteractionTutorial<T>(string headingID, string descriptionID, ref T[] interactionButtons, GameObject[] highlightObjects, float textBubblePosX = 0f, float textBubblePosY = 0f, bool showHighlightArrow = true, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic, Action OnTutorialCloseAction = null) where T : GWButton
    {
        SetupCommonTutorial(headingID, descriptionID, textBubblePosX, textBubblePosY, true, showHighlightArrow, hAlign, vAlign);

        // interactionButtons must be non-null with at least one element. The [0] accesses below
        // have no guard.
        for (int i = 0; i < interactionButtons.Length; ++i)
        {
            HighlightObject(interactionButtons[i].gameObject);
            // Inserted at index 0 so the tutorial closes and restores parents before the button's
            // own click handlers run.
            interactionButtons[i].OnClick.Insert(0, new EventDelegate(new EventDelegate.Callback(CloseMenu)));

            // The first button that has a Menu decides which menu receives forwarded input and
            // initial selection.
            if (InteractingMenu == null)
            {
                if (interactionButtons[i].Menu != null)
                    InteractingMenu = interactionButtons[i].Menu;
            }
        }

        if (highlightObjects != null)
        {
            HighlightObjects(highlightObjects);
        }

        if (OnTutorialCloseAction != null)
        {
            // Only replaces OnTutorialClose when one is given, so any earlier callback is
            // otherwise kept.
            OnTutorialClose = OnTutorialCloseAction;
        }

		if (interactionButtons.Length > 1)
		{
			// Several buttons get a cycling arrow. A single button gets a static arrow placed next
			// to its background.
			StartCoroutine(ShowButtonInteractionsHint(interactionButtons));
		}
		else
		{
			UISprite bg = interactionButtons[0].Background != null ? interactionButtons[0].Background : interactionButtons[0].GetComponent<UISprite>();
			Vector3 posAdjust = interactionButtons[0].transform.localPosition;
			Vector3 rotation = Vector3.zero;
			if (bg != null)
			{
				GetArrowHighlightedObjectLocation(bg, ref posAdjust, out rotation, hAlign);
			}
			Arrow.transform.localEulerAngles = rotation;
			Arrow.transform.localPosition = posAdjust;
		}
        

        if (InteractingMenu != null)
        {
            // Preselects the first required button so a controller confirm lands on it.
            InteractingMenu.SelectedElement = interactionButtons[0];
        }

        InteractionButtons = interactionButtons;

        timeStarted = Time.time;
    }

    /// <summary>
    /// Cycle the arrow between the interaction buttons to "hint" to the
    /// player which elements to use.
    /// </summary>
    private IEnumerator ShowButtonInteractionsHint(GWButton[] interactionButtons)
    {
        float duration = 1.0f;
        float initialDelay = 0.5f;
        // Same 2.3s cycle per hop as the gem hint.
        float delay = initialDelay + duration + 0.8f;

        // Cache approximate positions / rotations.
        Vector3[] localPositions = new Vector3[interactionButtons.Length];
        Vector3[] localRotations = new Vector3[interactionButtons.Length];

        UISprite buttonBackground = null;
        // Every entry is measured, including the last one.
        for (int i = 0; i < interactionButtons.Length; ++i)
        {
			buttonBackground = interactionButtons[i].Background != null ? interactionButtons[i].Background : interactionButtons[i].GetComponent<UISprite>();
            localPositions[i] = interactionButtons[i].transform.localPosition;
            GetArrowHighlightedObjectLocation(buttonBackground, ref localPositions[i], out localRotations[i]);
        }

        while (true)
        {
            // A single button gives no iterations, and the loop yields nothing. This method is
            // only started when there are more than one.
            for (int i = 0; i < interactionButtons.Length - 1; ++i)
            {
                Arrow.transform.localPosition = interactionButtons[i].transform.localPosition;
                iTween.MoveTo(Arrow.gameObject, iTween.Hash("islocal", true,
                                                            "x", localPositions[i + 1].x,
                                                            "y", localPositions[i + 1].y,
                                                            "time", duration,
                                                            "delay", initialDelay,
                                                            "easetype", iTween.EaseType.easeOutSine));
                iTween.RotateTo(Arrow.gameObject, iTween.Hash("islocal", true,
                                                            "x", localRotations[i + 1].x,
                                                            "y", localRotations[i + 1].y,
                                                            "z", localRotations[i + 1].z,
                                                            "time", duration,
                                                            "delay", initialDelay,
                                                            "easetype", iTween.EaseType.easeOutSine));

                yield return new WaitForSeconds(delay);
            }
        }
    }

    /// <summary>
    /// Highlight a single step situation. This does NOT tween between
    /// the position of the arrow and whatever you set as the object 
    /// to highlight.
    /// 
    /// i.e. We use it to show a character slot...
    /// 
    /// Note: This function does NOT contain callbacks.
    /// </summary>
    public bool ShowHighlightTutorial(TutorialStep id, ref GameObject[] highlightObjects, float textBubblePosX = 0f, float textBubblePosY = 0f, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic, Action OnTutorialCloseAction = null)
    {
        // No tween arguments are passed, so SetupCommonTutorial hides the arrow.
        return ShowHighlightTutorial(id, ref highlightObjects, null, null, null, textBubblePosX, textBubblePosY, hAlign, vAlign, OnTutorialCloseAction);
    }

    /// <summary>
    /// Highlight and transition in between a single number of steps.
    /// 
    /// Zip / Tween between a single number of arguments defined in both arrays!
    /// iTweenMoveToArgs.Length MUST == iTweenRotateToArgs.Length or the iTween will NOT function
    /// correctly.
    /// 
    /// Also, there should be exactly the same number of waitTimes as (highlightObjects.Length - 1)!
    /// 
    /// Note: This function does NOT contain callbacks.
    /// </summary>
    public bool ShowHighlightTutorial(TutorialStep id, ref GameObject[] highlightObjects, Hashtable[] iTweenMoveToArgs, Hashtable[] iTweenRotateToArgs, float[] waitTimes, float textBubblePosX = 0f, float textBubblePosY = 0f, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic, Action OnTutorialCloseAction = null, Action onConfirm = null)
    {
        // Same gate as ShowTutorial. On refusal, highlightObjects stay under their own parents.
        if (id >= CurrentID || GWGameState.Inst.UserData.HasCompletedTutorial(id))
        {
            return false;
        }

        CurrentID = id;

        string baseLoc = ((int)CurrentID).ToString();
        string headingID = "[TUTORIAL_HEADING_" + baseLoc + "]";
        string descriptionID = "[TUTORIAL_DESCRIPTION_" + baseLoc + "]";

        SetupHighlightTutorial(headingID, descriptionID, ref highlightObjects, textBubblePosX, textBubblePosY, hAlign, vAlign, iTweenMoveToArgs, iTweenRotateToArgs, waitTimes);

        // WeaponSelect and TroopMenuAddTroop tutorials require user input to process an event, but should not close the menu.
        if (id != TutorialStep.WeaponSelect && id != TutorialStep.TroopMenuAddTroop && id != TutorialStep.TroopMenuAddTroop2)
        {
            onControllerEventDelegate = DefaultTutorialOnControllerEvent;
            OnTutorialClose = OnTutorialCloseAction;
            OnConfirm = onConfirm;
            SendConfirmButtonEventOnClick = true;
        }

        // Flag as completed.
        GWGameState.Inst.UserData.SetTutorialComplete(id);

        return true;
    }

    /// <summary>
    /// HighlightObject the defined objects with respective offsets, place them onto the FadeBlocker
    /// layer and setup the tutorial with a text bubble and helper indicator.
    /// </summary> 
    private void SetupHighlightTutorial(string headingID, string descriptionID, ref GameObject[] highlightObjects, float textBubblePosX = 0f, float textBubblePosY = 0f, HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic, Hashtable[] iTweenMoveToArgs = null, Hashtable[] iTweenRotateToArgs = null, float[] waitTimes = null)
    {
        // The arrow appears only when move tweens are supplied.
        SetupCommonTutorial(headingID, descriptionID, textBubblePosX, textBubblePosY, true, iTweenMoveToArgs != null, hAlign, vAlign);

        HighlightObjects(highlightObjects);

        // Transition between each HighlightObject per index / tween with respective parameters.
        if (iTweenMoveToArgs != null && iTweenMoveToArgs.Length > 0 && waitTimes != null && waitTimes.Length > 0)
        {
            StartCoroutine(ShowObjectHighlightsHint(highlightObjects, iTweenMoveToArgs, iTweenRotateToArgs, waitTimes));
        }

        timeStarted = Time.time;
    }

    /// <summary>
    /// Cycle the arrow between the highlighted objects to "hint" to the
    /// player where to look.
    /// </summary>
    private IEnumerator ShowObjectHighlightsHint(GameObject[] interactionButtons)
    {
        float duration = 1.0f;
        float initialDelay = 0.5f;
        float delay = initialDelay + duration + 0.8f;

        // Cache positions / rotations.
        Vector3[] localPositions = new Vector3[interactionButtons.Length];
        Vector3[] localRotations = new Vector3[interactionButtons.Length];

        UISprite buttonBackground = null;
        for (int i = 0; i < interactionButtons.Length - 1; ++i)
        {
            buttonBackground = interactionButtons[i].GetComponent<UISprite>();
            GetArrowHighlightedObjectLocation(buttonBackground, ref localPositions[i], out localRotations[i]);
        }

        while (true)
        {
            for (int i = 0; i < interactionButtons.Length - 1; ++i)
            {
                Arrow.transform.localPosition = interactionButtons[i].transform.localPosition;
                iTween.MoveTo(Arrow.gameObject, iTween.Hash("islocal", true,
                                                            "x", localPositions[i + 1].x,
                                                            "y", localPositions[i + 1].y,
                                                            "time", duration,
                                                            "delay", initialDelay,
                                                            "easetype", iTween.EaseType.easeOutSine));
                iTween.RotateTo(Arrow.gameObject, iTween.Hash("islocal", true,
                                                            "x", localRotations[i + 1].x,
                                                            "y", localRotations[i + 1].y,
                                                            "z", localRotations[i + 1].z,
                                                            "time", duration,
                                                            "delay", initialDelay,
                                                            "easetype", iTween.EaseType.easeOutSine));

                yield return new WaitForSeconds(delay);
            }
        }
    }

    /// <summary>
    /// Cycle the arrow between the highlighted objects using the given
    /// iTween arguments and wait times.
    /// </summary>
    private IEnumerator ShowObjectHighlightsHint(GameObject[] interactionButtons, Hashtable[] iTweenMoveToArgs, Hashtable[] iTweenRotateToArgs, float[] waitTimes)
    {
        var position = interactionButtons[0].transform.localPosition;
        Vector3 rotation;
        
        // Fills in each hop's target from the next object's sprite. Caller-supplied "position" or
        // "z" keys are left as given. The Hashtables are modified in place, so reusing them keeps
        // the added keys.
        for (int i = 0; i < interactionButtons.Length - 1; ++i)
        {
            position = interactionButtons[i + 1].transform.localPosition;
            
            GetArrowHighlightedObjectLocation(interactionButtons[i + 1].GetComponent<UISprite>(), ref position, out rotation);

            // Note: Important, if they specify a "position" we will NOT override it.
            if (i < iTweenMoveToArgs.Length && iTweenMoveToArgs[i] != null && !iTweenMoveToArgs[i].ContainsKey("position"))
            {
                iTweenMoveToArgs[i].Add("position", position);
            }

            // Note: Also important, if they specify a z, we will not override it.
            // This allows message bubbles with angled arrows i.e.
            if (iTweenRotateToArgs != null && i < iTweenRotateToArgs.Length && iTweenRotateToArgs[i] != null && !iTweenRotateToArgs[i].ContainsKey("z"))
            {
                iTweenRotateToArgs[i].Add("x", rotation.x);
                iTweenRotateToArgs[i].Add("y", rotation.y);
                iTweenRotateToArgs[i].Add("z", rotation.z);
            }
        }

        while (true)
        {
            // Each cycle restarts the arrow at the first object, beside its sprite when it has
            // one.
            if (interactionButtons[0].GetComponent<UISprite>() != null)
            {
                GetArrowHighlightedObjectLocation(interactionButtons[0].GetComponent<UISprite>(), ref position, out rotation);
                Arrow.transform.localEulerAngles = rotation;
                Arrow.transform.localPosition = position;
            }
            else
            {
                Arrow.transform.localPosition = interactionButtons[0].transform.localPosition;
            }

            for (int i = 0; i < interactionButtons.Length - 1; ++i)
            {
                if (i < iTweenMoveToArgs.Length && iTweenMoveToArgs[i] != null)
                {
                    iTween.MoveTo(Arrow.gameObject, iTweenMoveToArgs[i]);
                }

                if (iTweenRotateToArgs != null && i < iTweenRotateToArgs.Length && iTweenRotateToArgs[i] != null)
                {
                    iTween.RotateTo(Arrow.gameObject, iTweenRotateToArgs[i]);
                }

                // waitTimes needs at least Length - 1 entries, or this indexes past the end.
                yield return new WaitForSeconds(waitTimes[i]);
            }
        }
    }

    /// <summary>
    /// Sets the Tutorial Text Bubble and helper indicator positions and texts.
    /// </summary> 
    /// <param name="headingID">ID of the text for the headline.</param>
    /// <param name="descriptionID">ID of the text for the description.</param>
    /// <param name="textBubblePosX">X-coordinate of the text bubble in screen space relative to the screen center (0, 0)).</param>
    /// <param name="textBubblePosY">Y-coordinate of the text bubble in screen space relative to the screen center (0, 0)).</param>
    /// <param name="enableHelperArrow">Show an arrow pointing from the text bubble to the screen positions?</param>
    /// <param name="hAlign">Horizontal alignment of message box in relation to the target.</param>
    /// <param name="vAlign">Vertical alignment of message box in relation to the target.</param>
    private void SetupCommonTutorial(string headingID, string descriptionID, float textBubblePosX = 0f, float textBubblePosY = 0f, bool fadeEnabled = true, bool enableHelperArrow = true,
                                HorizontalAlignments hAlign = HorizontalAlignments.Automatic, VerticalAlignments vAlign = VerticalAlignments.Automatic)
    {
        // The FadeBlocker sprite's enabled state controls only the dimming. Highlighted objects
        // are still reparented under it.
        FadeBlocker.enabled = fadeEnabled;

        Heading.TextId(headingID);
        Description.TextId(descriptionID);

        Arrow.gameObject.SetActive(enableHelperArrow);

        TargetPosition.x = textBubblePosX;
        TargetPosition.y = textBubblePosY;

        // Alignment must be resolved before the box is positioned, because AlignMessageBoxPosition
        // reads it.
        UpdateAlignment(hAlign, vAlign);
        AlignMessageBoxPosition();
    }
}

/*
 * Displays one chest type and plays its opening sequence. Awake records each card holder's
 * transform, creates a placeholder troop card per holder and one hidden resource card, and builds
 * the per-chest holder layout table; all of this must happen before SetKeyType, which reads those
 * arrays. SetKeyType fills the title, key count, overlay, two subtitles (a description and a
 * countdown) and reward icons, then picks preview troop cards with rules that vary by key type.
 * ShowChestUnlocks runs a coroutine that, for each reward, loads the shared resource card, jiggles
 * the chest icon and triggers the animator by rarity. It then waits until the
 * AnimEvent_AnimComplete animation event clears UnlockAnimationPlaying or a skip flag is set.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChestTypePanel : MonoBehaviour
{
    private const string CURRENCY_CHEST_OVERLAY_NAME = "chest_overlay_blue";
    private const string PREMIUM_CHEST_OVERLAY_NAME = "chest_overlay_gold";

    /// <summary>
    /// Indexed by guild chest level clamped to 0..5 in SetKeyType; level 0 adds no suffix
    /// ("prize_chest0_0") and level 2 gives "prize_chest0_0b".
    /// </summary>
    private static string[] GUILD_LEVEL_ICON_SUFFIXS = { "", "a", "b", "c", "d", "e" };

    /// <summary>
    /// Indexed directly by the integer value of the key type in SetKeyType, so entries must follow
    /// the key type order; it holds seven entries.
    /// </summary>
    private static string[] ChestBackgroundSpriteNamesForKeyTypes = 
    {
        CURRENCY_CHEST_OVERLAY_NAME,
        CURRENCY_CHEST_OVERLAY_NAME,
		PREMIUM_CHEST_OVERLAY_NAME,
		PREMIUM_CHEST_OVERLAY_NAME,
		PREMIUM_CHEST_OVERLAY_NAME,
		CURRENCY_CHEST_OVERLAY_NAME,
		PREMIUM_CHEST_OVERLAY_NAME
    };

    /// <summary>
    /// Each array lists indices into RewardCardHolders, one per preview card, and its length sets
    /// how many preview cards SetKeyType tries to fill for that chest.
    /// InitializeDisplayedRewardCardsPerChest places them in a table indexed by key type.
    /// </summary>
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_GOLD = { 0, 1 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_GLORY = { 0, 1, 4, 5 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_GEMS = { 0, 1, 4, 5 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_EVENT = { 0 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_VIP = { 0, 1, 2, 3 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_GUILD = { 2, 3 };
    private static int[] REWARD_CARDS_DISPLAYED_CHESTS_FACTION = { 0, 1 };

	/// <summary>
	/// Serializable so these settings can be edited in the inspector as a group on the panel.
	/// </summary>
	[Serializable]
	public struct OpenChestAnimationVariables
	{
		public float			InitialChestShakeTime;			//How long to hold the initial shaking of the chest at the beginning of the animation
		public Animator			ChestOpeningAnimator;			//the chest's animator controller
		public Transform		ParticleEffectParent;			//Where to spawn the particle effects that occur during the animation
		public int				ParticleEffectDepth;			//The rendering depth to spawn the above particle systems
	}

	public UISprite				ChestIcon;
	public UISprite				ChestBackgroundOverlay;
    public UILabel              Title;
    
    public UITexture            KeyIcon;
    public UILabel              KeyQuantity;
    
    /// <summary>
    /// One TroopCard per holder lives in RewardCards at the same index; Awake records each holder's
    /// local transform so it can be restored after a single-card enlargement.
    /// </summary>
    public GameObject[]         RewardCardHolders;
	public UIWidget				ChestInformationParent;

	public OpenChestAnimationVariables	ChestAnimationVariables;

	/// <summary>
	/// Parallel to RewardCardHolders. Awake creates an entry for every holder, so later code can
	/// toggle these cards without a null check.
	/// </summary>
	public TroopCard[]          RewardCards { get; private set;}

    /// <summary>
    /// Index 0 holds the chest description and index 1 the countdown or guild level text; subtitle
    /// cycling cross-fades between the two.
    /// </summary>
    public UILabel[]            SubtitleLabels    = new UILabel[2];

    /// <summary>
    /// The loops in SetKeyType null-check these entries, but the key-type branches index slots 0 to
    /// 2 directly and expect them to be assigned.
    /// </summary>
    public UILabel[]            RewardDescriptions      = new UILabel[3];
    public UISprite[]           RewardIcons             = new UISprite[3];
    public UITexture[]          RewardTextures          = new UITexture[3];

    /// <summary>
    /// Parent of the single resource card that every unlock in ShowChestUnlocksAsync reuses.
    /// </summary>
    public GameObject           UnlockItemParent;

    public ResourceCard         ResourceCardPrefab;

	public GWMenu				ParentMenu;

	private RewardKeyType _KeyType;

    public RewardKeyType KeyType
    {
        get { return _KeyType; }
        private set { _KeyType = value; }
    }

    /// <summary>
    /// Loop condition for CycleSubtitles. The coroutine handle is kept so StopSubtitleCycling can
    /// also end the coroutine directly.
    /// </summary>
    private bool                CyclingSubtitles;
    private Coroutine           cyclingSubtitlesCoroutine;

    /// <summary>
    /// True while label 0 is the visible subtitle; CycleSubtitles flips it after each cross-fade.
    /// </summary>
    private bool                showFirstSubtitle;

    /// <summary>
    /// Taken from the guild data in SetKeyType, or 0 when there is no guild data.
    /// </summary>
    private int                 GuildChestLevel;


	/// <summary>
	/// Length of one jiggle movement, and also the settling wait before a jiggle loop snaps the
	/// icon back.
	/// </summary>
	public float				JiggleAnimationTime = .25f;

    /// <summary>
    /// Shared by every running JiggleChestIconUntilStoppedAsync, so one StopJigglingChests call
    /// ends all of them.
    /// </summary>
    private bool                JigglingChests;

	/// <summary>
	/// Set in SetKeyType; its EndDateTime drives the countdown subtitle.
	/// </summary>
	private ChestData			ChestData;

    private ResourceCard        UnlockedResourceCard;

	/// <summary>
	/// Set to true just before the "Open" trigger and cleared only by AnimEvent_AnimComplete; the
	/// unlock wait loop polls it every frame.
	/// </summary>
	private bool				UnlockAnimationPlaying;

	/// <summary>
	/// Effects spawned by animation events, kept so ClearParticles can destroy them after each
	/// unlock.
	/// </summary>
	private List<ParticleEffect>		CreatedParticleEffects = new List<ParticleEffect>();

	/// <summary>
	/// SkipChestAnimations ends the whole unlock sequence, while SkipChestAnimationSingle only ends
	/// the wait for the current reward and is reset for each one.
	/// </summary>
	private bool				SkipChestAnimations;
	private bool				SkipChestAnimationSingle;

    //Index contains an array where the array index means the # of rewards displayed and the values in the array are the indexes in the RewardCardHolders, starting with the first card displayed in the hierarchy
    private int[][]             RewardCardsDisplayedPerChest;

    /// <summary>
    /// Snapshots taken in Awake; InitRewardCard copies them back onto a holder before reusing it.
    /// </summary>
    private Vector3[]           RewardCardHolderScales;
    private Vector3[]           RewardCardHolderPositions;
    private Quaternion[]        RewardCardHolderRotations;

    /// <summary>
    /// Information for displaying the existing troops that are each possible in a chest
    /// Index contains an array where the array index means the # of rewards displayed and the values in the array are the indexes in the RewardCardHolders, starting with the first card displayed in the hierarchy
    /// and then the 2nd and 3rd troops are listed in the order they show up in the hierarchy
    /// </summary>
    private void InitializeDisplayedRewardCardsPerChest()
    {
        // Slots are indexed by (int)KeyType in SetKeyType, so the slot order must follow the
        // integer values of RewardKeyType.
        RewardCardsDisplayedPerChest = new int[7][];
        RewardCardsDisplayedPerChest[0] = REWARD_CARDS_DISPLAYED_CHESTS_GOLD;
        RewardCardsDisplayedPerChest[1] = REWARD_CARDS_DISPLAYED_CHESTS_GLORY;
        RewardCardsDisplayedPerChest[2] = REWARD_CARDS_DISPLAYED_CHESTS_GEMS;
        RewardCardsDisplayedPerChest[3] = REWARD_CARDS_DISPLAYED_CHESTS_EVENT;
        RewardCardsDisplayedPerChest[4] = REWARD_CARDS_DISPLAYED_CHESTS_VIP;
        RewardCardsDisplayedPerChest[5] = REWARD_CARDS_DISPLAYED_CHESTS_GUILD;
        RewardCardsDisplayedPerChest[6] = REWARD_CARDS_DISPLAYED_CHESTS_FACTION;
    }

    
    /// <summary>
    /// Sizes every per-holder array to the holder count, then snapshots each transform before
    /// InitRewardCard runs, because InitRewardCard writes the snapshot back onto the holder. The
    /// troop id 6000 only forces a card object to exist, and it stays inactive because
    /// CreateTroopCard defaults to hidden.
    /// </summary>
    public void Awake()
    {
        RewardCards = new TroopCard[RewardCardHolders.Length];
        RewardCardHolderScales = new Vector3[RewardCardHolders.Length];
        RewardCardHolderPositions = new Vector3[RewardCardHolders.Length];
        RewardCardHolderRotations = new Quaternion[RewardCardHolders.Length];

        for (var i = 0; i < RewardCardHolders.Length; ++i)
        {
            var holderTransform = RewardCardHolders[i].transform;
            RewardCardHolderScales[i] = holderTransform.localScale;
            RewardCardHolderPositions[i] = holderTransform.localPosition;
            RewardCardHolderRotations[i] = holderTransform.localRotation;

            //put dummy data on them to start with
            InitRewardCard(i, 6000);
        }

        // Created once and hidden; each unlock re-runs SetupCard on this same instance.
        UnlockedResourceCard = CreateResourceCard(UnlockItemParent);
        UnlockedResourceCard.Disabled = true;

        // Must run before SetKeyType, which indexes this table by key type.
        InitializeDisplayedRewardCardsPerChest();
    }

    /// <summary>
    /// Initializes the troop card at the given index.  Overriding the card if it's of a different type
    /// </summary>
    /// <param name="rewardCardIndex"></param>
    /// <param name="troopId"></param>
    public void InitRewardCard(int rewardCardIndex, int troopId)
    {
        // The card style follows the troop id, and the holder's transform is restored first to
        // undo any earlier single-card enlargement.
        var newCardStyle = HelperFunctions.IsWeaponId(troopId) ? TroopCard.CardStyles.Weapon : TroopCard.CardStyles.LargeTroop;

        var holderTransform = RewardCardHolders[rewardCardIndex].transform;
        holderTransform.localScale = RewardCardHolderScales[rewardCardIndex];
        holderTransform.localPosition = RewardCardHolderPositions[rewardCardIndex];
        holderTransform.localRotation = RewardCardHolderRotations[rewardCardIndex];

        // A card whose style matches is reused as it is; this overload does not apply troopId to
        // it, so callers call Init afterwards. A card with the wrong style is destroyed and
        // replaced by a new, inactive one.
        if (RewardCards[rewardCardIndex] == null || RewardCards[rewardCardIndex].CardStyle != newCardStyle)
        {
            if (RewardCards[rewardCardIndex] != null)
            {
                Destroy(RewardCards[rewardCardIndex].gameObject);
            }

            RewardCards[rewardCardIndex] = CreateTroopCard(RewardCardHolders[rewardCardIndex], troopId);
        }
    }

    /// <summary>
    /// Initializes the troop card at the given index.  Overriding the card if it's of a different type, and setting it's local position and depth
    /// </summary>
    public void InitRewardCard(int rewardCardIndex, int troopId, int rewardCardDisplayIndex, ChestsMenu parentMenu, bool singleCardDisplay = false)
    {
        // Runs the style check and transform restore, then activates the card and calls Init with
        // the LargeTroop style whatever style the card object has.
        InitRewardCard(rewardCardIndex, troopId);

        var card = RewardCards[rewardCardIndex];
        card.gameObject.SetActive(true);
        card.Init(parentMenu, troopId, TroopCard.CardStyles.LargeTroop, 0, false, true);

        // Display indices 0, 1, 2 and 3 get depths 25, 0, 25 and 0, so neighbouring cards
        // alternate depth.
        card.SetUIDepth(rewardCardDisplayIndex % 2 == 0 ? 25 : 0); //even cards should be behind odd cards

        //If this is a single card display, scale the card up a bunch and center it
        if(singleCardDisplay)
        {
            var rewardCardTransform = RewardCardHolders[rewardCardIndex].transform;

            // This is applied to the holder rather than the card; the holder's original scale
            // and position are restored the next time a card is initialised in it.
            rewardCardTransform.localScale = new Vector3(0.35f, 0.35f);
            rewardCardTransform.localPosition = Vector3.zero;
            rewardCardTransform.localRotation = Quaternion.identity;
        }
    }

    /// <summary>
    /// create a new troop card and put it under the given parent
    /// </summary>
    /// <returns></returns>
    private TroopCard CreateTroopCard(GameObject parent, int troopId, bool setActive = false)
    {
		// The card is reset to the holder's origin at unit scale, so the holder's recorded
		// transform alone controls where it appears.
		TroopCard instance = TroopCardMgr.InitTroopCard(parent, troopId);

		var transform = instance.transform;
		transform.localPosition = Vector3.zero;
		transform.localScale = Vector3.one;
		transform.localRotation = Quaternion.identity;

		transform.gameObject.SetActive(setActive);
        
        return instance;
    }

    /// <summary>
    /// creates a new resource card and puts it under the given parent
    /// </summary>
    /// <param name="parent"></param>
    /// <returns></returns>
    private ResourceCard CreateResourceCard(GameObject parent, bool setActive = false)
    {
        // NGUITools.AddChild instantiates the prefab under the parent; the new card starts hidden
        // unless setActive is true.
        var instance = NGUITools.AddChild(parent, ResourceCardPrefab.gameObject).GetComponent<ResourceCard>();
        instance.gameObject.SetActive(setActive);

        return instance;
    }

    /// <summary>
    /// Rebuilds the whole panel for a key type. The shared header (overlay, title, key count,
    /// description, countdown, icons) is set first, then one branch chooses the preview cards:
    /// event, VIP, chaos, any chest with troop rarities (including guild), or none. The kingdom id
    /// defaults to -1 and is passed to GetKingdomData; kingdomData is null-checked later.
    /// </summary>
    public void SetKeyType(RewardKeyType newKeyType, int kingdomId = -1)
    {
        KeyType = newKeyType;
        var keyTypeInt = (int)KeyType;

		var kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);

		ChestData = GWGameState.Inst.GetChestData (KeyType, kingdomData);

        // The key count comes from UserData.KeyTypes, indexed by the key type's integer value.
        KeyQuantity.TextId("x" + HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.KeyTypes[keyTypeInt]));

        ChestBackgroundOverlay.spriteName = ChestBackgroundSpriteNamesForKeyTypes[keyTypeInt];

        // A one-based number used in localization keys and sprite names; a key type with value 2
        // gives "Chest3" and "[CHESTS_3]".
        var keyTypeNumber = (int)KeyType + 1;

        var isGuildKeys = KeyType == RewardKeyType.GuildKeys;

        GuildChestLevel = GWGameState.Inst.GuildData != null ? GWGameState.Inst.GuildData.ChestLevel : 0;
     
        // Chaos keys keep whatever chest icon sprite is already set.
        if (newKeyType != RewardKeyType.ChaosKeys)
        {
            ChestIcon.spriteName = "Chest" + keyTypeNumber;
        } 

        Title.TextId("[CHESTS_" + keyTypeNumber + "]");

        //Set the left prize icon to the appropriate icon
        IconTextureHelper.SetTextureFromType(RewardType.Keys, (int)KeyType, KeyIcon);


        // The kingdom name fills the description's parameter, or an empty string when there is no
        // kingdom data.
        SubtitleLabels[0].TextId("[CHESTS_" + keyTypeNumber + "_DESCRIPTION]", (kingdomData != null ? LocalizationMgr.GetText(kingdomData.Name) : string.Empty));

        //Figure out end time
        var endDateTime = ChestData.EndDateTime;
        // The countdown is measured against local time from DateTime.Now.
        var currDateTime = DateTime.Now;
        
        var timeSpan = (endDateTime - currDateTime);
        var timeString = string.Empty;

        bool timeSpanIs0 = false;

        // Uses the largest unit with at least one whole unit, and "N0" rounds, so 1 day 20 hours
        // (1.83 days) shows as 2 days. A span under one second, including a negative one, counts
        // as ended.
        if (timeSpan.TotalDays >= 1.0)
            timeString = LocalizationMgr.GetText("[N_DAYS_SHORT]", timeSpan.TotalDays.ToString("N0"));
        else if (timeSpan.TotalHours >= 1.0)
            timeString = LocalizationMgr.GetText("[N_HOURS_SHORT]", timeSpan.TotalHours.ToString("N0"));
        else if (timeSpan.TotalMinutes >= 1.0)
            timeString = LocalizationMgr.GetText("[N_MINUTES_SHORT]", timeSpan.TotalMinutes.ToString("N0"));
        else if (timeSpan.TotalSeconds >= 1.0)
            timeString = LocalizationMgr.GetText("[N_SECONDS_SHORT]", timeSpan.TotalSeconds.ToString("N0"));
        else timeSpanIs0 = true; 

        if (timeSpanIs0)
            SubtitleLabels[1].TextId("[CHEST_ENDED]");
        else
            SubtitleLabels[1].TextId("[CHANGES_IN]", timeString);
        
        // Label 1 starts hidden. Only subtitle cycling or StopSubtitleCycling change its alpha
        // again, and only the event, VIP and no-rarity branches call them.
        SubtitleLabels[1].alpha = 0;

        //initialize left and right rewards
        for (var i = 0; i < RewardIcons.Length; ++i)
        {
            if (RewardIcons[i] != null)
            {
                RewardIcons[i].gameObject.SetActive(true);
            }

            if (RewardDescriptions[i] != null)
            {
                // With keyTypeNumber 3 and i = 0, this gives "[CHESTS_3_HELP_1]".
                RewardDescriptions[i].TextId("[CHESTS_" + keyTypeNumber + "_HELP_" + (i + 1).ToString()+"]");
            }

            if (RewardIcons[i] != null)
            {
                // keyTypeNumber - 1 brings the number back to zero-based. Key type 2 with i = 1
                // gives "prize_chest2_1".
                RewardIcons[i].spriteName = "prize_chest" + (keyTypeNumber - 1) + "_" + i;
            }
        }

        //Turn off reward textures
        for (var i = 0; i < RewardTextures.Length; ++i)
        {
            if (RewardTextures[i] != null)
            {
                RewardTextures[i].gameObject.SetActive(false);
            }
        }


        // The fallback result is cast with "as ChestsMenu", so it is non-null only when the found
        // menu is a ChestsMenu. parentMenu is passed to every card Init below.
        ChestsMenu parentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(ChestsMenu)) as ChestsMenu;
        
        if(parentMenu == null)
        {
            parentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(ChaosPortalMenu)) as ChestsMenu;
        }


        var gameState = GWGameState.Inst;
        // GetUniqueRaritySortedTroopList supplies the candidate ids for the previews, and
        // chestRarities supplies the rarity values that the general branch iterates.
        var possibleTroops = gameState.GetPossibleTroopsForKeyType(newKeyType, kingdomData);
        var uniqueSortedTroops = gameState.GetUniqueRaritySortedTroopList(possibleTroops);

        var chestRarities = gameState.GetTroopRaritiesInTroopList(possibleTroops);
        
        // Hides every card, then shows element 0 of the rarity-sorted unique list alone, enlarged
        // in holder 0, with the kingdom shield in reward texture slot 1.
        if(newKeyType == RewardKeyType.EventKeys)
        {
            for (var i = 0; i < RewardCards.Length; ++i)
            {
                RewardCards[i].gameObject.SetActive(false);   
            }

            //Cycle the subtitles
            StartSubtitleCycling();

            //First reward card is a random troop from a list of possible troops   
            if (uniqueSortedTroops.Length > 0)
            {
                InitRewardCard(0, uniqueSortedTroops[0]);

                RewardIcons[0].gameObject.SetActive(false);
                RewardCards[0].gameObject.SetActive(true);

                // Repeats the style check, then activates the card, initialises it with the troop
                // id and applies the enlarged centred holder transform.
                InitRewardCard(0, uniqueSortedTroops[0], 0, parentMenu, true);

                // Reads the name from the card, so it must come after the Init above.
                RewardDescriptions[0].TextId(RewardCards[0].GetTroopName());
            }

            //The second card is already set to the kingdom prize, so just set some UI info for it
            if (kingdomData != null)
            {
                RewardDescriptions[1].TextId("[KINGDOM_NAME_TROOPS]", kingdomData.LocalizedName);

                RewardIcons[1].gameObject.SetActive(false);
                RewardTextures[1].gameObject.SetActive(true);

                // The completion callback fits the texture into its widget once it has loaded.
                RewardTextures[1].SetTextureName( HelperFunctions.GetShieldTextureFilePath(false), kingdomData.FileBase, false, true, default(Rect), 
                    () => RewardTextures[1].FitInWidget( HelperFunctions.GetShieldTextureFilePath(false), kingdomData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center));
            }
        }
        else if(newKeyType == RewardKeyType.VIPKeys)
        {
            //Cycle our subtitles
            StartSubtitleCycling();

            //Get the possible troops for our chests
            var troopsInRarity3 = gameState.GetUniqueTroopListInRarity(uniqueSortedTroops, 3);
            var troopsInRarity4 = gameState.GetUniqueTroopListInRarity(uniqueSortedTroops, 4);
            var troopsInRarity5 = gameState.GetUniqueTroopListInRarity(uniqueSortedTroops, 5);


            //Hide the prize reward cards since they're not applicable here
            RewardIcons[0].gameObject.SetActive(false);
            RewardIcons[1].gameObject.SetActive(false);
            
            // When there are no rarity-5 troops, slot 0 draws from the rarity-4 list instead.
            if (troopsInRarity5.Length <= 0)
                troopsInRarity5 = troopsInRarity4;

            // Slot 0 is a random rarity-5 id, or -1 when that list is empty. Slots 1 to 3 come
            // from GetUniqueIntInArray, which is given the ids chosen so far.
            var selectedTroopIds = new int[4];
            selectedTroopIds[0] = troopsInRarity5.Length > 0 ? troopsInRarity5[UnityEngine.Random.Range(0, troopsInRarity5.Length)] : -1;
            selectedTroopIds[1] = HelperFunctions.GetUniqueIntInArray(selectedTroopIds, troopsInRarity4, 15);
            selectedTroopIds[2] = HelperFunctions.GetUniqueIntInArray(selectedTroopIds, troopsInRarity3, 15);
            selectedTroopIds[3] = HelperFunctions.GetUniqueIntInArray(selectedTroopIds, troopsInRarity3, 15);


            //Initialize our displayed rewards
            for (int i = 0; i < selectedTroopIds.Length; ++i)
            {
                var troopId = selectedTroopIds[i];

                // A value of zero or below, including the -1 placeholder and an unfilled zero,
                // hides that holder's card.
                if (troopId <= 0)
                {
                    RewardCards[i].gameObject.SetActive(false);
                    continue;
                }

                InitRewardCard(i, troopId);

                RewardCards[i].gameObject.SetActive(true);
                RewardCards[i].Init(parentMenu, troopId, TroopCard.CardStyles.LargeTroop, 0, false, false);
                RewardCards[i].SetUIDepth(i % 2 == 0 ? 25 : 0); //even cards should be behind odd cards
            }
        }
        else if (newKeyType == RewardKeyType.ChaosKeys)
        {
            // Reads DisplayTroopIds from fresh chest data and needs at least two entries; ids 0
            // and 1 go to holders 0 and 1 at depths 25 and 0.
            var troopIds = gameState.GetChestData(KeyType, kingdomData);

            var troopIdOne = troopIds.DisplayTroopIds[0];
            var troopIdTwo = troopIds.DisplayTroopIds[1];

            for (int i = 0; i < RewardCards.Length; ++i)
            {
                RewardCards[i].gameObject.SetActive(false);
            }

            InitRewardCard(0, troopIdOne);
            RewardCards[0].gameObject.SetActive(true);
            RewardCards[0].Init(parentMenu, troopIdOne, TroopCard.CardStyles.LargeTroop, 0, false, false);
            RewardCards[0].SetUIDepth(25);

            InitRewardCard(1, troopIdTwo);
            RewardCards[1].gameObject.SetActive(true);
            RewardCards[1].Init(parentMenu, troopIdTwo, TroopCard.CardStyles.LargeTroop, 0, false, false);
            RewardCards[1].SetUIDepth(0);
        }
        else if(chestRarities.Length > 0)
        {            
            //hide all cards before initializing the displayed ones
            for (int i = 0; i < RewardCards.Length; ++i)
            {
                RewardCards[i].gameObject.SetActive(false);
            }

            // One entry per rarity in chestRarities, each filled below with that rarity's unique
            // troops.
            var displayTroops = new int[chestRarities.Length][];
            
            //Is a guild chest, initialize the left and right rewards
            if (isGuildKeys)
            {
                RewardIcons[0].gameObject.SetActive(false);
                RewardIcons[1].gameObject.SetActive(false);

                // Level -1 clamps to 0 (no suffix) and level 7 clamps to 5 (suffix "e").
                var iconSuffixIndex = Mathf.Clamp(Mathf.Max(0, GuildChestLevel), 0, GUILD_LEVEL_ICON_SUFFIXS.Length - 1);
                RewardIcons[1].spriteName = "prize_chest0_0" + GUILD_LEVEL_ICON_SUFFIXS[iconSuffixIndex];
                // Guild level 0 gives "[CHESTS_6_1_HELP_2]".
                RewardDescriptions[1].TextId(string.Format("[CHESTS_6_{0}_HELP_2]", GuildChestLevel+1));

                RewardIcons[2].spriteName = "prize_chest1_1";

                if (gameState.UserData.IsInGuild)
                {
                    SubtitleLabels[1].TextId("[CHEST_LEVEL_GIVES]", (GuildChestLevel+1));
                }

                //Set the right prize rewards display to random troop cards
                int[] redHawkTroopIds = { 6261, 6262, 6263, 6264, 6265, 6266 };

                // Starts as zeros; each pick is given the array so far, and the two ids go to
                // holders 0 and 1 at display indices 0 and 1.
                var guildCardOneId = new int[2];
                guildCardOneId[0] = HelperFunctions.GetUniqueIntInArray(guildCardOneId, redHawkTroopIds, 15);
                guildCardOneId[1] = HelperFunctions.GetUniqueIntInArray(guildCardOneId, redHawkTroopIds, 15);

                InitRewardCard(0, guildCardOneId[0], 0, parentMenu);
                InitRewardCard(1, guildCardOneId[1], 1, parentMenu);
            }

            for(var displayIndex = 0; displayIndex < displayTroops.Length; ++displayIndex)
            {
                displayTroops[displayIndex] = gameState.GetUniqueTroopListInRarity(uniqueSortedTroops, chestRarities[displayIndex]);
            }

            // Holds one entry per rarity, and this branch needs at least one rarity.
            if (displayTroops.Length > 0)
            {
                // Holder layout for this key type; its length is the number of preview cards.
                var desiredCardsDisplayedArray = RewardCardsDisplayedPerChest[(int)KeyType];
                var cardCount = desiredCardsDisplayedArray.Length;
                var displayTroopIds = new int[cardCount];


                // Slot 0 draws from the first rarity list, and later slots fill backwards from the
                // end. With 4 slots and 3 rarity lists: i=1 fills slot 3 from list 2, i=2 fills
                // slot 2 from list 1, and i=3 fills slot 1 from list 0 (clamped). With 2 slots,
                // slot 1 comes from the last list.
                for(var displayTroopIdIndex = 0; displayTroopIdIndex < displayTroopIds.Length; ++displayTroopIdIndex)
                {
                    if (displayTroopIdIndex == 0)
                        displayTroopIds[displayTroopIdIndex] = HelperFunctions.GetUniqueIntInArray(displayTroopIds, displayTroops[0], 15);


                    else
                        displayTroopIds[displayTroopIds.Length - displayTroopIdIndex] = HelperFunctions.GetUniqueIntInArray(displayTroopIds, displayTroops[Mathf.Clamp(displayTroops.Length - displayTroopIdIndex, 0, displayTroops.Length - 1)], 15);
                }

                for(var displayTroopIndex = 0; displayTroopIndex < displayTroopIds.Length; ++displayTroopIndex)
                {
                    // Turns the display position into the actual holder index through the layout
                    // table.
                    var rewardCardHolderIndex = desiredCardsDisplayedArray[displayTroopIndex];

                    if (displayTroopIds[displayTroopIndex] <= 0)
                    {
                        RewardCards[rewardCardHolderIndex].gameObject.SetActive(false);
                    }
                    else
                    {
                        // Holders are paired per reward icon: holders 0 and 1 hide icon 0, holders
                        // 2 and 3 hide icon 1, and holders 4 and 5 hide icon 2.
                        RewardIcons[Mathf.FloorToInt(rewardCardHolderIndex / 2f)].gameObject.SetActive(false);

                        //Initialize the troop card
                        InitRewardCard(rewardCardHolderIndex, displayTroopIds[displayTroopIndex], displayTroopIndex, parentMenu, false);
                    }
                }
            }
        }
        else
        {
            // With no rarities, the description is pinned visible, cycling stops and every card
            // stays hidden.
            StopSubtitleCycling(true);

            //no cards initialized in this chest type
            for (int i = 0; i < RewardCards.Length; ++i)
            {
                RewardCards[i].gameObject.SetActive(false);
            }
        }
    }

    #region Subtitle Cycling
    /// <summary>
    /// Stopping first cancels any running cycle, so only one coroutine exists at a time.
    /// Random.value is in [0, 1], so about 60% of starts show label 0 first.
    /// </summary>
    private void StartSubtitleCycling()
    {
        //Set with some nominal values
        StopSubtitleCycling((UnityEngine.Random.value > .4f));

        CyclingSubtitles = true;

        cyclingSubtitlesCoroutine = StartCoroutine(CycleSubtitles());
    }



    /// <summary>
    /// Every 4 seconds it fades the visible label out over 1 second while the hidden label fades in
    /// over 1 second after a 0.6 second delay. The loop flag is only checked after each 4-second
    /// wait.
    /// </summary>
    private IEnumerator CycleSubtitles()
    {
        var cycleDuration = new WaitForSeconds(4f);
        var delay = 0.6f;

        while (CyclingSubtitles)
        {
            yield return cycleDuration;

            // With showFirstSubtitle true, label 0 is showing, so label 1 fades in and label 0
            // fades out.
            var FadeInIndex = showFirstSubtitle ? 1 : 0;
            var FadeOutIndex = showFirstSubtitle ? 0 : 1;

            iTween.FadeTo(SubtitleLabels[FadeInIndex].gameObject, iTween.Hash("alpha", 1f, "time", 1f, "delay", delay));
            iTween.FadeTo(SubtitleLabels[FadeOutIndex].gameObject, iTween.Hash("alpha", 0f, "time", 1f));

            delay = 0.6f;

            showFirstSubtitle = !showFirstSubtitle;
        }
    }

    /// <summary>
    /// Stopping the iTween fades first keeps an in-flight fade from overriding the alphas set right
    /// after.
    /// </summary>
    private void StopSubtitleCycling(bool showFirst = true)
    {
        CyclingSubtitles = false;

        this.showFirstSubtitle = showFirst;
        
        iTween.Stop(SubtitleLabels[0].gameObject);
        iTween.Stop(SubtitleLabels[1].gameObject);

        SubtitleLabels[0].alpha = showFirstSubtitle ? 1f : 0f;
        SubtitleLabels[1].alpha = showFirstSubtitle ? 0f : 1f;


        if (cyclingSubtitlesCoroutine != null)
        {
            StopCoroutine(cyclingSubtitlesCoroutine);
            cyclingSubtitlesCoroutine = null;
        }
    }
    #endregion
	
    #region Chest Opening Animation
    /// <summary>
    /// Returns the Coroutine so a caller can yield until every reward has been shown.
    /// </summary>
    public Coroutine ShowChestUnlocks(UnlockData[] unlockData)
    {
        return StartCoroutine(ShowChestUnlocksAsync(unlockData));
    }

    /// <summary>
    /// Rewards whose texture bundle is already available play first, in their given order. The
    /// others get a bundle load request and are queued at the end, so they play after the ready
    /// ones. The Contains check drops duplicates only from the download list.
    /// </summary>
    private IEnumerator ShowChestUnlocksAsync(UnlockData[] chestUnlockData)
    {
        SkipChestAnimations = false;
        var chestUnlockDataList = new List<UnlockData>();
        var needsDownloadingChestUnlockDataList = new List<UnlockData>();

        for (var i = 0; i < chestUnlockData.Length; ++i)
        {
            var thisUnlockData = chestUnlockData[i];
            
            RewardType rewardType;
            int amount, id;

            ResourceCardManager.GetCardDataFromUnlockData(thisUnlockData, out rewardType, out amount, out id);
            
            var rewardTypeTextureFilePath = ResourceCardManager.GetRewardTypeTextureFilePath(rewardType, id);
            var assetBundleName = GWAssetManager.Inst.GetAssetBundleNameForAsset(rewardTypeTextureFilePath);
            
            if(GWAssetManager.Inst.AssetNeedsDownloading(assetBundleName))
            {
                if(needsDownloadingChestUnlockDataList.Contains(thisUnlockData) == false)
                {
                    GWAssetManager.Inst.LoadAssetBundle(assetBundleName, false);
                    needsDownloadingChestUnlockDataList.Add(thisUnlockData);
                }
            }
            else
            {
                chestUnlockDataList.Add(thisUnlockData);
            }
        }

        // With downloads queued as A then B, they play as B then A after every ready reward.
        needsDownloadingChestUnlockDataList.Reverse();
        chestUnlockDataList.AddRange(needsDownloadingChestUnlockDataList);

        for (var i = 0; i < chestUnlockDataList.Count; ++i)
        {
            SkipChestAnimationSingle = false;
            var thisUnlockData = chestUnlockDataList[i];
            RewardType rewardType;
            int amount, id;

            ResourceCardManager.GetCardDataFromUnlockData(thisUnlockData, out rewardType, out amount, out id);

            UnlockedResourceCard.transform.localPosition = Vector3.zero;
			// realtimeSinceStartup ignores Time.timeScale, so the shake time is measured in real
			// time.
			var startTime = Time.realtimeSinceStartup;


            JiggleChestIconUntilStopped();
            yield return UnlockedResourceCard.SetupCard(rewardType, amount, id, ParentMenu, thisUnlockData.New, null, null);
            // The setup time counts toward the shake: with InitialChestShakeTime 1.5 and a setup
            // of 0.4 seconds, it waits 1.1 more seconds. If setup took longer, it does not wait.
            var timeRemaining = ChestAnimationVariables.InitialChestShakeTime - (Time.realtimeSinceStartup - startTime);

            if (timeRemaining > 0)
            {
                yield return new WaitForSeconds(timeRemaining);
            }

            StopJigglingChests();

            // Set before "Open" so the completion event raised by that animation is what clears
            // it.
            UnlockAnimationPlaying = true;

			//Run the animation
			if(rewardType == RewardType.Troop || rewardType == RewardType.Weapon)
			{
				var unlockedTroopData = GWTroopDataMgr.Inst.GetTroopData(id);

				if(unlockedTroopData != null)
				{
					ChestAnimationVariables.ChestOpeningAnimator.SetBool("IsTroop", true);
					// Rarity index 3 gives the trigger "Rarity03". When the troop data is null,
					// neither IsTroop nor a rarity trigger is set and only "Open" fires.
					ChestAnimationVariables.ChestOpeningAnimator.SetTrigger(string.Format("Rarity{0}", unlockedTroopData.GetRarityIndex().ToString("00")));
				}
			}
			else
			{
				ChestAnimationVariables.ChestOpeningAnimator.SetBool("IsTroop", false);
				var rarity = ResourceCard.GetBorderSpriteRarity(rewardType, id);
				ChestAnimationVariables.ChestOpeningAnimator.SetTrigger(string.Format("Rarity{0}", ((int)rarity).ToString("D2")));
			}	
			
			ChestAnimationVariables.ChestOpeningAnimator.SetTrigger("Open");


			//So the character animated appropriately at our precise point on the timeline
			yield return null;
            // Shown one frame after "Open" fires.
            UnlockedResourceCard.gameObject.SetActive(true);
            //Wait until animation is done
            while (UnlockAnimationPlaying && !SkipChestAnimations && !SkipChestAnimationSingle)
            {
                yield return null;
            }

			// Particles are cleared and the animator is reset whether the animation finished or
			// was skipped.
			ClearParticles();

			//Make sure the animation is set to reset
			ChestAnimationVariables.ChestOpeningAnimator.SetTrigger("Reset");

			//Hide the resource card and break from the loop if we need to skip 
			UnlockedResourceCard.gameObject.SetActive(false);

            // A skip-all ends the loop after cleanup, so the remaining rewards are not shown.
            if (SkipChestAnimations)
            {
                break;
            }
		}
	}

    /// <summary>
    /// Same flow as the UnlockData overload, with the reward type, amount and id taken from each
    /// SimpleReward.
    /// </summary>
    public Coroutine ShowChestUnlocks(SimpleReward[] simpleRewards)
    {
        return StartCoroutine(ShowChestUnlocksAsync(simpleRewards));
    }

    private IEnumerator ShowChestUnlocksAsync(SimpleReward[] simpleRewards)
    {
        // Cleared on entry so a skip request from an earlier run does not cut this sequence short.
        SkipChestAnimations = false;
        var chestUnlockDataList = new List<SimpleReward>();
        var needsDownloadingChestUnlockDataList = new List<SimpleReward>();

        for (var i = 0; i < simpleRewards.Length; ++i)
        {
            var thisSimpleReward = simpleRewards[i];

            RewardType rewardType;
            int amount, id;

            rewardType = thisSimpleReward.AsRewardTypeContainer.RewardType;
            amount = thisSimpleReward.Amount;
            id = thisSimpleReward.AsRewardTypeContainer.Id;

            var rewardTypeTextureFilePath = ResourceCardManager.GetRewardTypeTextureFilePath(rewardType, id);
            var assetBundleName = GWAssetManager.Inst.GetAssetBundleNameForAsset(rewardTypeTextureFilePath);

            // Same partition as the UnlockData version: ready rewards first, then rewards needing
            // a download in reverse order, with duplicates dropped only among those.
            if (GWAssetManager.Inst.AssetNeedsDownloading(assetBundleName))
            {
                if (needsDownloadingChestUnlockDataList.Contains(thisSimpleReward) == false)
                {
                    GWAssetManager.Inst.LoadAssetBundle(assetBundleName, false);
                    needsDownloadingChestUnlockDataList.Add(thisSimpleReward);
                }
            }
            else
            {
                chestUnlockDataList.Add(thisSimpleReward);
            }
        }

        needsDownloadingChestUnlockDataList.Reverse();
        chestUnlockDataList.AddRange(needsDownloadingChestUnlockDataList);

        for (var i = 0; i < chestUnlockDataList.Count; ++i)
        {
            SkipChestAnimationSingle = false;
            var thisSimpleReward = chestUnlockDataList[i];

            RewardType rewardType;
            int amount, id;

            rewardType = thisSimpleReward.AsRewardTypeContainer.RewardType;
            amount = thisSimpleReward.Amount;
            id = thisSimpleReward.AsRewardTypeContainer.Id;

            UnlockedResourceCard.transform.localPosition = Vector3.zero;
            var startTime = Time.realtimeSinceStartup;


            JiggleChestIconUntilStopped();
            yield return UnlockedResourceCard.SetupCard(rewardType, amount, id, ParentMenu, thisSimpleReward.New, null, null);
            // The shake time counts the SetupCard time, as in the UnlockData version.
            var timeRemaining = ChestAnimationVariables.InitialChestShakeTime - (Time.realtimeSinceStartup - startTime);

            if (timeRemaining > 0)
            {
                yield return new WaitForSeconds(timeRemaining);
            }

            StopJigglingChests();

            // Cleared only by AnimEvent_AnimComplete; set here before the animator triggers fire.
            UnlockAnimationPlaying = true;

            //Run the animation
            if (rewardType == RewardType.Troop || rewardType == RewardType.Weapon)
            {
                var unlockedTroopData = GWTroopDataMgr.Inst.GetTroopData(id);

                if (unlockedTroopData != null)
                {
                    ChestAnimationVariables.ChestOpeningAnimator.SetBool("IsTroop", true);
                    ChestAnimationVariables.ChestOpeningAnimator.SetTrigger(string.Format("Rarity{0}", unlockedTroopData.GetRarityIndex().ToString("00")));
                }
            }
            else
            {
                ChestAnimationVariables.ChestOpeningAnimator.SetBool("IsTroop", false);
                var rarity = ResourceCard.GetBorderSpriteRarity(rewardType, id);
                ChestAnimationVariables.ChestOpeningAnimator.SetTrigger(string.Format("Rarity{0}", ((int)rarity).ToString("D2")));
            }

            ChestAnimationVariables.ChestOpeningAnimator.SetTrigger("Open");


            //So the character animated appropriately at our precise point on the timeline
            yield return null;
            UnlockedResourceCard.gameObject.SetActive(true);
            //Wait until animation is done
            while (UnlockAnimationPlaying && !SkipChestAnimations && !SkipChestAnimationSingle)
            {
                yield return null;
            }

            ClearParticles();

            //Make sure the animation is set to reset
            ChestAnimationVariables.ChestOpeningAnimator.SetTrigger("Reset");

            //Hide the resource card and break from the loop if we need to skip 
            UnlockedResourceCard.gameObject.SetActive(false);

            if (SkipChestAnimations)
            {
                break;
            }
        }
    }

	/// <summary>
	/// Fades ChestInformationParent from its current alpha. A fade to 1 or more also disables
	/// KeyQuantity for the fade's duration and re-enables it through a delayed action.
	/// </summary>
	public void FadeChestInfo(float alpha, float duration = 0.25f)
	{
		HelperFunctions.FadeWidget(ChestInformationParent, ChestInformationParent.alpha, alpha, duration);

		if(alpha >= 1.0f)
		{
			KeyQuantity.enabled = false;

			HelperFunctions.DoActionAfterDelay(() =>
			{
				KeyQuantity.enabled = true;
			}, duration);
		}
	}


	/// <summary>
	/// Polled every frame by the unlock wait loop and checked after each reward, so the current
	/// reward cuts short and the rest are skipped.
	/// </summary>
	public void OnSkipChestAnimationsBtn()
	{
		SkipChestAnimations = true;
	}

    public void SkipCurrentUnlock()
    {
    }


	#region Animation Events
	//Required for animation events
	public void AnimEvent_PlayParticleEffect(GameObject particleEffectPrefab)
	{
		// The prefab must carry a ParticleEffect component; without one it logs a warning and
		// spawns nothing.
		var particleEffect = particleEffectPrefab.GetComponent<ParticleEffect>();

		if(particleEffect == null)
		{
			Debug.LogWarning(particleEffectPrefab.name + " tried to spawn as a particle effect during chest opening animation event, but no particle effect component was found! Are you sure it's set correctly?");
			return;
		}

		// Spawned under the configured parent at the configured depth and tracked so
		// ClearParticles can destroy it.
		CreatedParticleEffects.Add(ParticleEffect.Create(particleEffect, ChestAnimationVariables.ParticleEffectParent, ChestIcon, ChestAnimationVariables.ParticleEffectDepth));
	}

	//Required for animation events
	public void AnimEvent_PlaySound(string soundEffectName)
	{
		// The event's string names a file under "Sounds/FX/".
		SoundManager.Inst.PlayByPath(string.Format("Sounds/FX/{0}", soundEffectName));
	}

	//Required for animation events
	public void AnimEvent_AnimComplete()
	{
		// Clearing the flag lets the unlock wait loop in ShowChestUnlocksAsync move to the next
		// reward.
		UnlockedResourceCard.gameObject.SetActive(false);

		UnlockAnimationPlaying = false;

		ClearParticles();
	}
	
	public void ClearParticles()
	{
		// Null entries are skipped, and the list is cleared afterwards so each unlock starts with
		// no tracked effects.
		for(var i = CreatedParticleEffects.Count - 1; i >= 0; --i)
		{
			if(CreatedParticleEffects[i] != null)
			{
				ParticleEffect.Destroy(CreatedParticleEffects[i]);
			}
		}
		
		CreatedParticleEffects.Clear();
	}	
	#endregion
	#endregion
	
    #region Icon Jiggle
    /// <summary>
    /// Chaos keys never jiggle and return null. Yielding a null result in a coroutine only waits
    /// one frame.
    /// </summary>
    public Coroutine JiggleChestIconUntilStopped()
    {
        if (KeyType == RewardKeyType.ChaosKeys)
            return null;

        return StartCoroutine(JiggleChestIconUntilStoppedAsync(this.ChestIcon.gameObject));
    }

	/// <summary>
	/// Runs one jiggle at a time until StopJigglingChests, then waits one more jiggle length and
	/// snaps the icon back to where it started.
	/// </summary>
	private IEnumerator JiggleChestIconUntilStoppedAsync(GameObject icon)
	{
		var originalPosition = icon.transform.localPosition;

		JigglingChests = true;

		while(JigglingChests)
		{
			// Yielding the nested coroutine waits until that single jiggle has finished.
			yield return JiggleChestIconOnce(icon, originalPosition);
        }

        yield return new WaitForSeconds(JiggleAnimationTime);

        icon.transform.localPosition = originalPosition;
	}

	public void StopJigglingChests()
	{
		JigglingChests = false;
	}

    public Coroutine JiggleChestIconForTimePeriod(float jiggleDuration)
    {
        return StartCoroutine(JiggleChestIconForTimePeriodAsync(ChestIcon.gameObject, jiggleDuration));
    }

    /// <summary>
    /// Counts the nominal JiggleAnimationTime for each jiggle, so a duration of 1 with 0.25 per
    /// jiggle gives 4 jiggles.
    /// </summary>
    private IEnumerator JiggleChestIconForTimePeriodAsync(GameObject icon, float jiggleDuration)
    {
        var originalPosition = icon.transform.localPosition;

        var timePassed = 0.0f;

        while(timePassed < jiggleDuration)
        {
            yield return JiggleChestIconOnce(icon, originalPosition);
            timePassed += JiggleAnimationTime;
        }

        yield return new WaitForSeconds(JiggleAnimationTime);

        icon.transform.localPosition = originalPosition;
    }

    private Coroutine JiggleChestIconOnce(GameObject icon, Vector3 jiggleCenter)
    {
        return StartCoroutine(JiggleChestIconOnceAsync(icon, jiggleCenter));
    }

    /// <summary>
    /// Moves linearly from the icon's current position toward a random point exactly 10 units from
    /// the centre. The last frame stops just short of the target, so the next jiggle starts from
    /// wherever this one ended.
    /// </summary>
    private IEnumerator JiggleChestIconOnceAsync(GameObject icon, Vector3 jiggleCenter)
    {
        var jiggleRange = 10f;

        // Normalizing the insideUnitCircle sample gives a unit direction, so every target lies on
        // the circle of radius jiggleRange.
        var newPos = jiggleCenter + (Vector3)(UnityEngine.Random.insideUnitCircle.normalized * jiggleRange);

        var startPos = icon.transform.localPosition;
        var toTarget = newPos - icon.transform.localPosition;

        // toTarget becomes a velocity per second, so multiplying it by the elapsed time gives the
        // offset from startPos.
        toTarget /= JiggleAnimationTime;

        var timeJiggling = 0f;
        
        while (timeJiggling < JiggleAnimationTime)
        {
            icon.transform.localPosition = startPos + (toTarget * timeJiggling);
            timeJiggling += Time.deltaTime;
            yield return null;
        }
    }

    #endregion

}

/*
 * Displays one reward as a card and plays its drop-in animation. SetupCard stores the reward data
 * and starts a coroutine on the parent menu or the game state, optionally after some frames. That
 * coroutine first returns any previously held pooled troop or pet card. It then either shows a
 * scaled troop, weapon or pet card in place of the resource visuals, or fills the resource card's
 * borders, background, image and text, and it also wires the click action. GetBorderSpriteRarity
 * maps a reward type and id to the rarity that colours the borders.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ResourceCard : GWButtonDraggable
{
    /// <summary>
    /// Length of the drop scale and fade tweens, and of the end fade.
    /// </summary>
    public const float CARD_DROP_TIME_SECS = 0.15f;
    /// <summary>
    /// Uniform scale applied to the pooled troop, weapon and pet cards shown inside this card.
    /// </summary>
    private const float TROOP_AND_WEAPON_CARD_SCALE = 0.717f;
    /// <summary>
    /// Live event scroll id for the boss-room unlock; cards with it count as special and
    /// unskippable.
    /// </summary>
    private const int UNLOCK_SCROLL_ID = 7;

    public UISprite TopBorder;
    public UISprite BottomBorder;
    public UITexture CardBackground;
    public UITexture Image;
    public UILabel Textbox;
    public GameObject Rule;
    public GameObject NewBanner;
    public GameObject NewBannerDiagonal;
    public UITexture TroopSilhouette;

    /// <summary>
    /// Pooled cards borrowed from the troop and pet card managers; each setup hands back any held
    /// card before taking a new one.
    /// </summary>
    private TroopCard RewardTroopCard;
    private PetCard RewardPetCard;

    /// <summary>
    /// Background size and rotation captured in Awake, so each background setup can restore them
    /// before loading a new texture.
    /// </summary>
    private Vector2 StartBackgroundWidthHeight;
    private Vector3 StartBackgroundRotation;

    /// <summary>
    /// World position saved before reparenting and restored by ObjectParentRestored.
    /// </summary>
    private Vector3 SetPosition;

    protected static IconTextureOptions EmptyOptions = new IconTextureOptions();
    /// <summary>
    /// Scale the tweens return to; captured in Init and again whenever a drop animation starts.
    /// </summary>
    private Vector3 AnimationStartScale = Vector3.one;

    /// <summary>
    /// Copy of the arguments from the last SetupCard call, read by the special-effect queries.
    /// </summary>
    public struct ResourceCardData
    {
        public RewardType type;
        public int amount;
        public int id;
        public bool isNew;
        public IconTextureOptions options;
        public string nameOverride;
        public int treasureTroopId;
    }
    private ResourceCardData _CardData;
    public ResourceCardData CardData
    {
        get { return _CardData; }
        private set { _CardData = value; }
    }

    private void Awake()
    {
        StartBackgroundRotation = new Vector3(CardBackground.transform.localEulerAngles.x, CardBackground.transform.localEulerAngles.y, CardBackground.transform.localEulerAngles.z);
        StartBackgroundWidthHeight = new Vector3(CardBackground.width, CardBackground.height);
    }

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        AnimationStartScale = new Vector3(transform.localScale.x, transform.localScale.y, transform.localScale.z);
    }

    public Coroutine SetupCard(RewardType type, int amount, int id = 0, GWMenu ParentMenu = null, bool isNew = false, IconTextureOptions options = null, string nameOverride = null, int numFramesDelay = 0, int treasureTroopId = 0, bool waitForImagesToDownload = false, bool clickable = true)
    {
        // Coroutines run on the parent menu when one is given, otherwise on the game state
        // singleton, so they stop with that owner rather than with this card.
        var menu = ParentMenu != null ? (MonoBehaviour)ParentMenu : GWGameState.Inst;

        // CardData is set right away, even when the visuals are delayed, so the queries see the
        // new reward at once.
        this.CardData = new ResourceCardData() 
        {
            type=type,
            amount = amount,
            id = id,
            isNew = isNew,
            options = options,
            nameOverride = nameOverride,
            treasureTroopId = treasureTroopId
        };
        
        // The delayed path waits the given frames, then calls SetupCard again with zero delay,
        // which starts SetupCardAsync.
        if (numFramesDelay > 0)
        {
            return menu.StartCoroutine(SetupCardDelayed(type, amount, id, ParentMenu, isNew, options, nameOverride, numFramesDelay, treasureTroopId, waitForImagesToDownload, clickable));
        }

        

        return menu.StartCoroutine(SetupCardAsync(type, amount, id, ParentMenu, isNew, options, nameOverride, 0, treasureTroopId, waitForImagesToDownload, clickable));
    }

    private IEnumerator SetupCardDelayed(RewardType type, int amount, int id, GWMenu ParentMenu, bool isNew, IconTextureOptions options, string nameOverride, int numFramesDelay, int treasureTroopId, bool waitForImagesToDownload, bool clickable)
    {
        for (int i = 0; i < numFramesDelay; i++)
        {
            yield return null;
        }

        // Yielding the returned Coroutine means this routine ends only after the setup routine
        // does.
        yield return SetupCard(type, amount, id, ParentMenu, isNew, options, nameOverride, 0, treasureTroopId, waitForImagesToDownload, clickable);
    }

    private IEnumerator SetupCardAsync(RewardType type, int amount, int id, GWMenu ParentMenu, bool isNew, IconTextureOptions options, string nameOverride, int numFramesDelay, int treasureTroopId, bool waitForImagesToDownload, bool clickable)
    {
        // Hand back cards held from an earlier setup to their pools before building a new card.
        if (RewardTroopCard != null)
        {
            TroopCardMgr.ReturnTroopCard(RewardTroopCard);
            RewardTroopCard = null;
        }

		if (RewardPetCard != null )
        {
            PetCardMgr.ReturnPetCard(RewardPetCard);
            RewardPetCard = null;
        }

		// Troops and weapons share one branch because both are shown through the pooled troop
		// card.
		bool isTroopOrWeapon = type == RewardType.Troop || type == RewardType.Weapon;

        // for troops, use troop mini card
        if (isTroopOrWeapon)
        {
            // activate troop card, deactivate resource card
            SetResourceCardActive(false);
            // Weapons take a troop card as well, but fill it through InitHeroWeapon.
            RewardTroopCard = TroopCardMgr.InitTroopCard(this.gameObject, id);

            bool isTroop = false;

            if (type == RewardType.Troop)
            {
                // Optionally blocks until the card texture has loaded, so the card appears with
                // its art.
                if (waitForImagesToDownload)
				{
					GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(id);
					yield return GWTextureManager.Inst.LoadTexture(HelperFunctions.GetTroopCardTextureFilePath(troopData.FileBase), null, waitTilLoadDone: true);
                }

                isTroop = true;

                // Only show the quantity if its greater than 0
                // This is for the unlock screen animations
                bool showQuantity = amount > 0;
                RewardTroopCard.Init(ParentMenu, id, TroopCard.CardStyles.LargeTroop, showQuantity: showQuantity, inspectEnabled: true);
				RewardTroopCard.DisableProfileUpdates();

                // The quantity is written only when the pooled card is the large variant.
                TroopCardLarge troopCardLarge = RewardTroopCard as TroopCardLarge;

                if(showQuantity && troopCardLarge)
                {
                    troopCardLarge.UpdateQuantity(amount);
                }
            }
            else if (type == RewardType.Weapon)
            {
                if (waitForImagesToDownload)
                {
                    // Since weapon uses spell textures
                    Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(id);
                    Spell weaponSpell = GWGameState.Inst.WorldData.GetSpell(weaponData.SpellId);

                    yield return GWTextureManager.Inst.LoadTexture(HelperFunctions.GetSpellCardTextureFilePath(weaponSpell.Id.ToString()), null, waitTilLoadDone: true);
                }

                RewardTroopCard.InitHeroWeapon(ParentMenu, id);
            }

            RewardTroopCard.transform.localScale = Vector3.one * TROOP_AND_WEAPON_CARD_SCALE;
			
            // Clearing first keeps a reused card from firing the click action of an earlier
            // reward.
            OnClick.Clear();
            if (clickable)
            {
                EventDelegate.Set(OnClick, () =>
                {
                    // isTroop selects the troop or spell view of the info menu, so weapons open as
                    // spells.
                    GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(id, TroopInfoMenu.ButtonFlags.Inspecting, 0, false, isTroop ? TroopInfoMenu.CardStates.Troop : TroopInfoMenu.CardStates.Spell);
                });
            }
        }
		else if(type == RewardType.Pet)
		{
			// Pets hide the resource visuals just as troops do, but take a card from the pet card
			// pool.
			SetResourceCardActive(false);

			if (waitForImagesToDownload)
            {
                PetData petData = PetDataMgr.Inst.GetPetData(id);
                
                yield return GWTextureManager.Inst.LoadTexture(HelperFunctions.GetPetCardTextureFilePath(petData.FileBase), null, waitTilLoadDone: true);
            }

            // Get the pet
			RewardPetCard = PetCardMgr.GetPetCard(gameObject, PetCard.CardStyles.Pet);

			// Only show the quantity if its greater than 0
			// This is for the unlock screen animations
			bool showQuantity = amount > 0;
			RewardPetCard.Init(ParentMenu);
			RewardPetCard.InitData(id, showQuantity);

			// The pet variant shows the amount whatever showQuantity was passed to InitData.
			PetCardPet petCardPet = RewardPetCard as PetCardPet;

			if(petCardPet != null)
			{
				petCardPet.ShowQuantityAmount(amount);
			}

			RewardPetCard.transform.localScale = Vector3.one * TROOP_AND_WEAPON_CARD_SCALE;
			
			OnClick.Clear();
			if (clickable)
			{
				EventDelegate.Set(OnClick, () =>
				{
					GWMenuSuperSystem.Inst.LaunchPetInfoMenu(id, PetCard.CardStyles.Pet, false);
				});
			}
		}
        else
        {
            if (waitForImagesToDownload)
            {
                // Loads the shared resource card texture before the resource visuals are turned
                // on.
                yield return GWTextureManager.Inst.LoadTexture(RewardTypeHelperFunctions.GetResourceCardFilename(), null, waitTilLoadDone: true);
            }

            // activate resource card, deactivate troop card
            SetResourceCardActive(true);

            // Set up the silhouette, if we've been passed a treasure troop id
            if (treasureTroopId >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
            {
                SetTreasureTroopDisplay(ParentMenu, treasureTroopId);
            } else
            {
				// Hidden explicitly, so a reused card drops a silhouette left from an earlier
				// setup.
				TroopSilhouette.enabled = false;
            }
            
            // Background loading runs as its own coroutine and is not waited on here.
            SetupBars(type, id);
            SetupBackground(type, id, ParentMenu);
            SetupImage(type, id, options);
            SetupText(type, amount, id, nameOverride);

            OnClick.Clear();
            if (clickable)
            {
                EventDelegate.Set(OnClick, () =>
                {
                    GWMenuSuperSystem.Inst.ToggleRewardHelpPopup(type, id, gameObject);
                });
            }
        }

		// Cards that are not clickable also hide the button highlight.
		if (!clickable && Highlight != null)
		{
			Highlight.gameObject.SetActive(false);
		}

        if (NewBanner != null)
        {
            // The upright banner marks new troop and weapon cards; the diagonal one marks new
            // resource and pet cards.
            NewBanner.SetActive(isNew && (isTroopOrWeapon));
        }

        if (NewBannerDiagonal != null)
        {
            NewBannerDiagonal.SetActive(isNew && !isTroopOrWeapon);
        }
    }

    public void SetTreasureTroopDisplay(GWMenu ParentMenu, int treasureTroopId)
    {
        GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(treasureTroopId);

        // An unknown troop id leaves the silhouette as it was.
        if (troopData == null)
        {
            return;
        }

        TroopSilhouette.enabled = true;

        HelperFunctions.SetTextureAndOffset(
            TroopSilhouette,
            HelperFunctions.GetTroopTextureFilePath(troopData.FileBase),
            troopData.FileBase);
    }

    private void SetResourceCardActive(bool active)
    {
        TopBorder.gameObject.SetActive(active);
        BottomBorder.gameObject.SetActive(active);
        Image.gameObject.SetActive(active);
        Textbox.gameObject.SetActive(active);
        CardBackground.gameObject.SetActive(active);
        Rule.gameObject.SetActive(active);
    }

    // legacy
    private void SetupBars(RewardType type, int id = 0)
    {
        // Maps the reward to a rarity, and the rarity decides the border tint.
        SetupBars(GetBorderSpriteRarity(type, id));
    }

    private void SetupBars(TroopRarity rarity)
    {
        string sprite_name_top = "troopcardtop_00";
        string sprite_name_bot = "troopcardbot_00";
        Color color = HelperFunctions.RarityToColor(rarity);
        Color bgColor = color;

        // Common rarity uses a fixed light grey instead of the rarity colour.
        if (rarity == TroopRarity.Common)
        {
            bgColor = new Color(0.77f, 0.77f, 0.77f);
        }

        if (TopBorder != null)
        {
            TopBorder.spriteName = sprite_name_top;
            TopBorder.color = bgColor;
        }

        if (BottomBorder != null)
        {
            BottomBorder.spriteName = sprite_name_bot;
            BottomBorder.color = bgColor;
        }
    }

    private void SetupText(RewardType type, int amount, int id = 0, string nameOverride = null)
    {
        if (Textbox == null)
        {
            return;
        }

        // A non-empty override replaces the generated reward text.
        var text = string.IsNullOrEmpty(nameOverride) ? RewardTypeHelperFunctions.GetTextFromType(type, amount, id) : nameOverride;

        Textbox.text = text;
    }

    private Coroutine SetupBackground(RewardType type, int id, GWMenu ParentMenu)
    {
        return SetupBackground(RewardTypeHelperFunctions.GetResourceCardFileBaseFromType(type, id), ParentMenu);
    }

    private Coroutine SetupBackground(string backgroundName, GWMenu ParentMenu)
    {
        var menu = ParentMenu != null ? (MonoBehaviour)ParentMenu : GWGameState.Inst;
        return menu.StartCoroutine(SetupBackgroundAsync(backgroundName));
    }

    private IEnumerator SetupBackgroundAsync(string backgroundName)
    {
        if (CardBackground != null)
        {
            // Size and rotation are reset first, because SetTextureName is asked to alter the
            // rotation but not the size.
            CardBackground.transform.localEulerAngles = StartBackgroundRotation;
            CardBackground.width = (int)StartBackgroundWidthHeight.x;
            CardBackground.height = (int)StartBackgroundWidthHeight.y;

            bool alterTextureSize = false;
            bool alterRotation = true;
            yield return CardBackground.SetTextureName(RewardTypeHelperFunctions.GetResourceCardFilename(), backgroundName, alterTextureSize, alterRotation, waitTilLoadDone: true);
        }
    }

    private void SetupImage(RewardType type, int id, IconTextureOptions options = null)
    {
        // Null options are replaced by one shared default IconTextureOptions instance.
        IconTextureHelper.SetTextureFromType(type, id, Image, options == null ? EmptyOptions : options);
    }

    /// <summary>
    /// Stops running tweens, waits one frame, then restores the saved scale and fades the card to
    /// full alpha.
    /// </summary>
    public IEnumerator EndAnimation()
    {
        iTween.Stop(gameObject);
        yield return null;
        transform.localScale = AnimationStartScale;
        iTween.FadeTo(gameObject, iTween.Hash("alpha", 1f, "time", CARD_DROP_TIME_SECS, "easetype", iTween.EaseType.easeInCubic, "includechildren", false));
    }

    /// <summary>
    /// Immediate variant of EndAnimation for restarting: there is no frame wait and no fade, and
    /// alpha is set directly on the widget.
    /// </summary>
    public void ResetDisplayForTweenRestart()
    {
        iTween.Stop(gameObject);
        transform.localScale = AnimationStartScale;

        // Alpha is reset only when the card itself has a UIWidget.
        UIWidget panel = GetComponent<UIWidget>();
        if (panel)
        {
            panel.alpha = 1f;
        }
    }

    /// <summary>
    /// Drop-in effect: after the delay, the card scales down from 1.4 times its size and fades in
    /// from zero alpha over CARD_DROP_TIME_SECS. The start callback receives index, and the
    /// complete callback is added only when both its target and its function are given.
    /// </summary>
    public void PlayDropAnimation(int index, float delay, GameObject onStartTarget, string onStartFunction, GameObject onCompleteTarget, string onCompleteFunction)
    {
        // Saved so that EndAnimation and ResetDisplayForTweenRestart return to this scale.
        AnimationStartScale = transform.localScale;

        Hashtable scaleParams = iTween.Hash("isLocal", true,
                                            "scale", transform.localScale * 1.4f,
                                            "time", CARD_DROP_TIME_SECS,
                                            "delay", delay,
                                            "easetype", iTween.EaseType.easeInBack,
                                            "onstart", onStartFunction,
                                            "onstarttarget", onStartTarget,
                                            "onstartparams", index);
        if (onCompleteFunction != null && onCompleteTarget != null)
        {
            scaleParams.Add("oncomplete", onCompleteFunction);
            scaleParams.Add("oncompletetarget", onCompleteTarget);
        }
        iTween.ScaleFrom(gameObject, scaleParams);
        // includechildren false fades only this object, not the nested cards.
        iTween.FadeFrom(gameObject, iTween.Hash("alpha", 0f, "time", CARD_DROP_TIME_SECS, "delay", delay, "easetype", iTween.EaseType.easeInCubic, "includechildren", false));
    }

    /// <summary>
    /// Chooses the border rarity for each reward type, and unmatched ids fall back to Common. For
    /// example, Keys id 4 gives UltraRare, while Keys id 9 reaches default and gives Common.
    /// </summary>
    public static TroopRarity GetBorderSpriteRarity(RewardType type, int id = 0)
    {
        switch (type)
        {
            case RewardType.JewelDiamond:
            case RewardType.VaultKeys:
                return TroopRarity.Epic;
            case RewardType.Jewel:
                return TroopRarity.Rare;
            case RewardType.Rune:
                // Rune rarity is the game state's index for that rune id, cast directly.
                return (TroopRarity)GWGameState.GetRuneRarityIndex(id);
            case RewardType.Keys:
                if (id == 1)
                {
                    return TroopRarity.Uncommon;
                }
                else if (id == 5 || id == 2 || id == 3)   // book of knowledge
                {
                    return TroopRarity.Rare;
                }
                else if (id == 4) //wheel pack
                {
                    return TroopRarity.UltraRare;
                }
                else
                {
                    goto default;
                }
            case RewardType.Orb:
                switch ((OrbType)id)
                {
                    case OrbType.GrowthMajor:
                    case OrbType.AscensionMajor:
                    case OrbType.WisdomMajor:
                    case OrbType.ClansMajor:
                    case OrbType.ChaosMajor:
                        return TroopRarity.Epic;
                    case OrbType.Power:
                        return TroopRarity.Mythic;
                    default:
                        return TroopRarity.Rare;
                }
            case RewardType.Ingots:
                // Ingot ids 0 to 5 cast straight to a rarity, so id 3 becomes the rarity with
                // value 3; any other id gives Common.
                if (id >= 0 && id < 6)    // plated, steel, ruby, sapphire, emerald, bank
                {
                    return (TroopRarity)id;
                }
                else
                {
                    goto default;
                }
			case RewardType.ChaosShards:
				return TroopRarity.UltraRare;
			case RewardType.DelveChestUpgrade:
				switch(id) {
					// values are based off World's types of chests
					case 8: // Dust
					case 9: // Fire
					case 10: // Forest
						return TroopRarity.Mythic;
					case 7: // TP
						return TroopRarity.Epic;
					case 6: // Serene
						return TroopRarity.UltraRare;
					case 5: // Shiny
						return TroopRarity.Rare;
					case 4: // Ouch
						return TroopRarity.Uncommon;
					// Ids that are not listed, such as 1 or 11, share the Common result with
					// Shallow and Deep.
					default:
					case 2: // Shallow
					case 3: // Deep
						return TroopRarity.Common;
				}
            case RewardType.LiveEventScroll:
                switch (id)
                {
					case 2:
					case 3:
						return TroopRarity.Uncommon;
					case 4:
					case 5:
						return TroopRarity.Rare;
					case 6:
					case 7:
						return TroopRarity.UltraRare;
					case 8:
					case 9:
						return TroopRarity.Epic;
					default:
						return TroopRarity.Common;
				}
			case RewardType.ForgeScroll:
				return TroopRarity.Mythic;
			case RewardType.ChatPortrait:
				return TroopRarity.Epic;
            case RewardType.ChatTitle:
                return TroopRarity.Common;
			case RewardType.ChatEmoji:
				return TroopRarity.Mythic;
			case RewardType.ChatSticker:
				return TroopRarity.UltraRare;
			case RewardType.LiveEventPotion:
				// Potion ids outside 0 to 5 fall through to Epic.
				switch (id)
				{
					case 0:
					case 1:
						return TroopRarity.Uncommon;
					case 2:
					case 3:
						return TroopRarity.Rare;
					case 4:
					case 5:
						return TroopRarity.UltraRare;
				}

				return TroopRarity.Epic;
			default:
                return TroopRarity.Common;
        }
    }


	/// <summary>
	/// Returns the caption for a special animation. Tower of Doom points (id 8) say complete when
	/// CurrentBattleIndex + 1 equals the ultimate floor, for example index 9 with floor 10, and say
	/// next level otherwise. The unlock scroll announces the boss room, and every other reward
	/// gives an empty string.
	/// </summary>
	public string GetSpecialEffectText()
	{
		if (CardData.type == RewardType.LiveEventPoints)
		{
			if (CardData.id == 8)
			{
				LiveEventsData roundUpEventData = GWGameState.Inst.GetLiveEventData(LiveEventsData.EventType.TowerOfDoom);
				if (roundUpEventData != null && roundUpEventData.CurrentBattleIndex + 1 == GWGameState.Inst.Features.TowerOfDoomUltimateDoomFloor)
				{
					return LocalizationMgr.GetText("[TOWER_OF_DOOM_ANIM_COMPLETE]");
				}
				else
				{
					return LocalizationMgr.GetText("[TOWER_OF_DOOM_ANIM_NEXT_LEVEL]");
				}
			}
		}
		if (CardData.type == RewardType.LiveEventScroll)
		{
			if (CardData.id == UNLOCK_SCROLL_ID)
			{
				return LocalizationMgr.GetText("[BOSS_ROOM_UNLOCKED]");
			}
		}
		return string.Empty;
	}

    /// <summary>
    /// Delve chest upgrades, points with id 8 and the unlock scroll get special animations, and
    /// IsUnskippable returns true for exactly this set.
    /// </summary>
    public bool IsSpecialAnimationCard()
    {
        return CardData.type == RewardType.DelveChestUpgrade ||
               (CardData.type == RewardType.LiveEventPoints && CardData.id == 8)
               || (CardData.type == RewardType.LiveEventScroll && CardData.id == UNLOCK_SCROLL_ID);
    }

    public bool IsUnskippable()
    {
        return IsSpecialAnimationCard();
    }

    /// <summary>
    /// Records the world position so ObjectParentRestored can put the card back; drag scrolling
    /// stays off while the card is reparented.
    /// </summary>
    public void ObjectAboutToGetNewParent()
    {
        SetPosition = transform.position;
    }

    public void ObjectHasNewParent()
    {
        if (ParentDragScrollView)
        {
            ParentDragScrollView.enabled = false;
        }
    }

    public void ObjectParentRestored()
    {
        if (ParentDragScrollView)
        {
            ParentDragScrollView.enabled = true;
        }
        // The position is restored in world space, undoing any shift caused by the temporary
        // parent.
        transform.position = SetPosition;
    }
}

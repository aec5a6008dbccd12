/*
 * Shows one troop as three large cards (troop, spell or weapon, traits) plus help panels, bonus
 * panels and the button hints for the actions the opener allows. The opener first calls one of the
 * data Init overloads, which store the troop, the ButtonFlags and the slot; RefreshUI then runs
 * the one-time Init(CardStates) and builds every face and panel, and it runs again whenever the
 * user data changes. Controller input or picking a card changes CardState through SetNewCardState,
 * which animates the cards and rebuilds the side help for the new face. Coroutines page through
 * help and bonus entries when there are more than the visible slots, while the buttons hand off to
 * other menus, to a TroopUsageHandler or to the arena team.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class TroopInfoMenu : GWMenu
{
	/// <summary>
	/// Bit flags from the opener that decide which actions the card offers. Several names share a
	/// value: Remove, Removing and Swapping are all 2, Crafting and Class are 4, and Casting and
	/// CastButton are 8, so any of them tests the same bit. RecruitAndCraft is 1|4 and
	/// RemoveAndCraft is 2|4. Inspecting and None are 0, so a test such as (flags &amp; None) ==
	/// None is true for every value.
	/// </summary>
	[Flags]
	public enum ButtonFlags
	{
		Inspecting = 0,
		None = 0,
		Recruiting = 1,
		Remove = 2,
		Removing = 2,
		Swapping = 2,
		Crafting = 4,
		Class = 4,
		Casting = 8,
		CastButton = 8,
		Recruited = 0x10,
		Bonuses = 0x20,
		RecruitAndCraft = 5,
		RemoveAndCraft = 6,

		/// <summary>
		/// Passed for cards opened from a battle; no button depends on it.
		/// </summary>
		HumanOnlyActions = 0x40
	}

	/// <summary>
	/// Which card is in front. Weapon aliases Spell and Upgrade aliases Traits, so the faces are 0,
	/// 1 and 2, and NumStates is 3, the count the controller cycling wraps over.
	/// </summary>
	public enum CardStates
	{
		Spell,
		Weapon = Spell,
		Troop,
		Traits,
		Upgrade = Traits,
		NumStates
	}

	/// <summary>
	/// One button hint: a sized container holding a controller icon and two labels. SetText writes
	/// the same localisation id to both labels.
	/// </summary>
	[Serializable]
	public class Callout
	{
		public GWSizerBox Parent;
		public ControllerIcon Icon;
		public UILabel Label;
		public UILabel TouchLabel;
		public UIWidget Blocker;

		/// <summary>
		/// Does nothing when Parent is unset. Hiding returns right after deactivating; showing also
		/// re-measures the container.
		/// </summary>
		public void SetActive(bool active)
		{
			if (Parent == null)
			{
				return;
			}

			Parent.gameObject.SetActive(active);

			if (!active)
			{
				return;
			}

			// The blocker is switched off while the container measures its children and switched
			// back on afterwards, so the measured bounds come from the other children.
			if (Blocker != null)
			{
				Blocker.cachedGameObject.SetActive(false);
			}

			Parent.CalculateBoundsOfAllChildObjects();

			if (Blocker != null)
			{
				Blocker.cachedGameObject.SetActive(true);
			}
		}

		/// <summary>
		/// Either label may be unassigned; each one that exists gets the id.
		/// </summary>
		public void SetText(string text)
		{
			if (Label != null)
			{
				Label.TextId(text);
			}

			if (TouchLabel != null)
			{
				TouchLabel.TextId(text);
			}
		}
	}

	/// <summary>
	/// One help or bonus panel: background, icon, title, message, and an optional stat group that
	/// can take turns with the message.
	/// </summary>
	[Serializable]
	public class HelpInfo
	{
		public UISprite Background;
		public UISprite Icon;
		public UITexture TextureIcon;
		public UILabel Title;
		public UILabel Message;
		public UIWidget StatGroup;
		public UILabel[] StatValues;

		/// <summary>
		/// Runs on GWGameState.Inst rather than on the menu, so the menu's StopAllCoroutines does
		/// not end it. OnDestroy, both Init paths and ResetAlpha stop it explicitly.
		/// </summary>
		private Coroutine StatTransitionCoroutine;

		/// <summary>
		/// GWGameState.Inst can already be gone during teardown, so the stop is skipped then; the
		/// handle is cleared in any case.
		/// </summary>
		public void OnDestroy()
		{
			if (StatTransitionCoroutine != null && GWGameState.Inst != null)
			{
				GWGameState.Inst.StopCoroutine(StatTransitionCoroutine);
			}

			StatTransitionCoroutine = null;
		}

		public void SetActive(bool active)
		{
			Background.gameObject.SetActive(active);
		}

		/// <summary>
		/// Sets the message and returns the panel to plain-text mode: the stat group is hidden at
		/// alpha 0 and any running stat fade is stopped, so a reused panel does not keep cycling an
		/// earlier bonus's stats.
		/// </summary>
		public void Init(string message)
		{
			if (Message != null)
			{
				Message.TextId(message);
			}

			if (StatGroup != null)
			{
				StatGroup.alpha = 0f;
				StatGroup.gameObject.SetActive(false);
			}

			if (StatTransitionCoroutine != null)
			{
				GWGameState.Inst.StopCoroutine(StatTransitionCoroutine);
			}

			StatTransitionCoroutine = null;
		}

		/// <summary>
		/// The title is written first; the message and the stat reset come from the one-argument
		/// overload.
		/// </summary>
		public void Init(string title, string message)
		{
			if (Title != null)
			{
				Title.TextId(title);
			}

			Init(message);
		}

		/// <summary>
		/// Fills the panel from a team bonus. Init(title, message) first resets it to text only,
		/// and the stat cycle is restarted only when the bonus carries Data.
		/// </summary>
		public void Init(TeamBonus bonus)
		{
			Init(bonus.Heading, bonus.Description);

			if (Icon != null)
			{
				Icon.spriteName = bonus.Icon;
			}

			Icon.gameObject.SetActive(true);

			if (bonus.Data != null)
			{
				// Slot 0 gets attack, slot 1 health, slot 2 armor and slot 3 spell power. Each
				// write checks the array length, so a StatValues array of two fills only attack
				// and health.
				if (0 < StatValues.Length)
				{
					StatValues[0].text = HelperFunctions.LocalizeInt(bonus.Data.Attack);
				}

				if (2 < StatValues.Length)
				{
					StatValues[2].text = HelperFunctions.LocalizeInt(bonus.Data.Armor);
				}

				if (1 < StatValues.Length)
				{
					StatValues[1].text = HelperFunctions.LocalizeInt(bonus.Data.Health);
				}

				if (3 < StatValues.Length)
				{
					StatValues[3].text = HelperFunctions.LocalizeInt(bonus.Data.SpellPower);
				}

				// The stats then take turns with the message: each is shown for 2.95 s, and the
				// 0.45 s swap is split into two 0.225 s fades.
				StatTransitionCoroutine = GWGameState.Inst.StartCoroutine(ShowStatBonuses(2.95f, 0.45f));
			}

			if (TextureIcon != null)
			{
				string filePath;
				string fileBase;

				// When a pet multiplier applies, the sprite icon is hidden and a texture from the
				// returned path replaces it. The texture object is switched on and fitted only in
				// the load callback, so nothing shows until loading finishes. Otherwise a texture
				// left visible from an earlier bonus is hidden.
				if (bonus.IsPetMultiplierActive(out fileBase, out filePath))
				{
					if (Icon != null)
					{
						Icon.gameObject.SetActive(false);
					}

					TextureIcon.SetTextureName(filePath, fileBase, false, true, default(Rect), delegate
					{
						TextureIcon.gameObject.SetActive(true);
						TextureIcon.FitInWidget(filePath, fileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
					}, false);
				}
				else if (TextureIcon.gameObject.activeInHierarchy)
				{
					TextureIcon.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Sets the visible parts to targetAlpha, which defaults to 1. The stat group is always
		/// hidden at alpha 0 and the stat cycle is stopped, whatever targetAlpha is.
		/// </summary>
		public void ResetAlpha(float targetAlpha = 1f)
		{
			if (Background != null)
			{
				Background.alpha = targetAlpha;
			}

			if (Icon != null)
			{
				Icon.alpha = targetAlpha;
			}

			if (Title != null)
			{
				Title.alpha = targetAlpha;
			}

			if (Message != null)
			{
				Message.alpha = targetAlpha;
			}

			if (StatGroup != null)
			{
				StatGroup.alpha = 0f;
				StatGroup.gameObject.SetActive(false);
			}

			if (StatTransitionCoroutine != null)
			{
				GWGameState.Inst.StopCoroutine(StatTransitionCoroutine);
			}

			StatTransitionCoroutine = null;
		}

		/// <summary>
		/// Endless loop that alternates the message and the stat group until stopped. Each pass
		/// waits displayTime using frame deltas, then swaps the two in sequence so they never
		/// overlap. For example, with 2.95 and 0.45, the message stays up for 2.95 s, fades out
		/// over 0.225 s, and the stats fade in over 0.225 s.
		/// </summary>
		private IEnumerator ShowStatBonuses(float displayTime, float transitionTime)
		{
			float halfTransitionTime = transitionTime / 2f;

			if (StatGroup == null)
			{
				// Clearing the handle here lets a later Stop call skip a coroutine that has
				// already finished.
				StatTransitionCoroutine = null;

				yield break;
			}

			while (true)
			{
				float timer = displayTime;

				while (timer > 0f)
				{
					timer -= Time.deltaTime;

					yield return null;
				}

				// A stat group that is hidden or only partly visible counts as off, so it is first
				// reset to alpha 0 and activated, then faded in. A fully visible group is faded
				// out instead and the message brought back.
				if (StatGroup.alpha < 1f || !StatGroup.gameObject.activeSelf)
				{
					StatGroup.alpha = 0f;
					StatGroup.gameObject.SetActive(true);

					yield return HelperFunctions.FadeWidget(Message, Message.alpha, 0f, halfTransitionTime, -1f, null, null, null);
					yield return HelperFunctions.FadeWidget(StatGroup, StatGroup.alpha, 1f, halfTransitionTime, -1f, null, null, null);
				}
				else
				{
					yield return HelperFunctions.FadeWidget(StatGroup, StatGroup.alpha, 0f, halfTransitionTime, -1f, null, null, null);
					yield return HelperFunctions.FadeWidget(Message, Message.alpha, 1f, halfTransitionTime, -1f, null, null, null);
				}
			}
		}
	}

	/// <summary>
	/// The three card faces, created once in Init(CardStates) under their panels and rebuilt with
	/// data in each RefreshUI.
	/// </summary>
	private TroopCard TroopSide;
	private TroopCard SpellSide;
	private TroopCard TraitSide;

	public GWButton CastButton;

	public GWButton UpgradeButton;

	public GWButton UpgradeWeaponButton;

	/// <summary>
	/// Button hints. UpdateVisibleElements hides all of them and then shows each one the
	/// ButtonShowFlags and troop allow.
	/// </summary>
	public Callout RecruitCallout;

	public Callout CraftingCallout;

	public Callout ClassCallout;

	public Callout RefundCallout;

	public Callout UpgradeWeaponCallout;

	public Callout ScreenshotCallout;

	public GWSizer CalloutSizer;

	public UILabel RefundMessage;

	public GWSizer TroopHelpGroup;

	public HelpInfo TroopHelpInfo;

	/// <summary>
	/// Fixed bonus slots. When there are more bonuses than slots, SwapBonusInfo pages through them.
	/// </summary>
	public HelpInfo[] TroopBonuses;

	/// <summary>
	/// The two spell help slots. When there are more than two help entries, SwapSpellHelpInfo
	/// rotates them through these.
	/// </summary>
	public HelpInfo SpellHelp1;

	public HelpInfo SpellHelp2;

	/// <summary>
	/// Shows the mana boost ratio that UpdateHelpSpellTextCommon derives from a Count spell step.
	/// </summary>
	public HelpInfo BoostRatio;

	public GWSizer SpellHelpGroup;

	public GWButton DebugStatMenuButton;

	public TroopStatBonusesBreakdownMenu DebugStatMenuPrefab;

	public GameObject ClassInfoGroup;

	public UILabel ClassTitle;

	public UITexture ClassIcon;

	public UILabel ClassLevelText;

	public UILabel ChampionLevelText;

	public UILabel ClassTraits;

	public UISprite ClassBackground;

	public GWSizerBox ClassSizerBox;

	public GWSizer ClassListSizer;

	public GWSizerBox GlobalTraitsSizerBox;

	public UILabel GlobalTraitsTitle;

	public UILabel GlobalTraitsDescription;

	public GWSizerBox PotionTraitsSizerBox;

	public UILabel PotionTraitsDescription;

	public GWScrollingList ClassInfoScrollingList;

	public UIPanel CardTroopPanel;

	public UIPanel CardSpellPanel;

	public UIPanel CardTraitsPanel;

	/// <summary>
	/// Shown only on the spell face while a puzzle board is active; UpdateGemCounts refreshes it.
	/// </summary>
	public GemCounter PuzzleGemCounter;

	/// <summary>
	/// Set only by the puzzle overload of Init. The cast button and the second tutorial battle step
	/// need both this and PuzzleUIBoard.
	/// </summary>
	private PuzzleTroop PuzzleTroopData;

	private PuzzleUI PuzzleUIBoard;

	public UISprite TroopCardGradient;

	public UISprite SpellCardGradient;

	public UISprite TraitCardGradient;

	/// <summary>
	/// Resting local positions captured in Init(CardStates). Every face-change animation returns
	/// the moved card to these.
	/// </summary>
	private Vector3 SpellCardPosition;

	private Vector3 TroopCardPosition;

	private Vector3 TraitsCardPosition;

	/// <summary>
	/// Handles of the running help rotations. ShowHelpSpellText and UpdateTroopBonusesText stop and
	/// clear them before starting a new one.
	/// </summary>
	private Coroutine SwapSpellInfoCoroutine;

	private Coroutine SwapBonusInfoCoroutine;

	/// <summary>
	/// Scales captured at Init, restored when a side card loses focus.
	/// </summary>
	private Vector3 SpellCardStartScale;

	private Vector3 TraitCardStartScale;

	public TroopUsageHandler TroopUsageHandler { get; set; }

	private bool IsInitialized { get; set; }

	/// <summary>
	/// Starts as the opener's flags. The tutorial branches in Init(CardStates) may clear the
	/// Recruiting or Crafting bit so that only the tutorial's button is offered.
	/// </summary>
	private ButtonFlags ButtonShowFlags { get; set; }

	private CardStates CardState { get; set; }

	/// <summary>
	/// Depth of this menu's own panel. The three card panels are layered at BasePanelDepth plus 1
	/// to 4.
	/// </summary>
	private int BasePanelDepth { get; set; }

	/// <summary>
	/// Both events start with an empty handler, so invoking them works even with no outside
	/// subscribers.
	/// </summary>
	public event Action<PuzzleTroop> OnCastButtonPressed = delegate
	{
	};

	public event Action OnBackButtonPressed = delegate
	{
	};

	/// <summary>
	/// The team slot this card was opened for; the arena recruit path places the troop there.
	/// </summary>
	private int InvokedSlotNumber { get; set; }

	private float ClassInfoScrollSpeed { get; set; } = 5f;

	private int TroopId { get; set; }

	/// <summary>
	/// Offset added to a card's resting position at the midpoint of a face change before it eases
	/// back, moving the troop card straight up and the side cards up and outward.
	/// </summary>
	private Vector3 TroopCardMovementBounce { get; set; } = new Vector3(0f, 400f);

	private Vector3 SpellCardMovementBounce { get; set; } = new Vector3(-300f, 200f);

	private Vector3 TraitsCardMovementBounce { get; set; } = new Vector3(300f, 200f);

	/// <summary>
	/// Scale given to the spell or traits card while it is the front face; it is undone with the
	/// start scales.
	/// </summary>
	private Vector3 SideCardFocusScale { get; set; } = new Vector3(0.95f, 0.95f);

	/// <summary>
	/// True while a refund request is in flight; it feeds InputBlocked.
	/// </summary>
	private bool Busy { get; set; }

	public TroopShim TroopData { get; private set; }

	/// <summary>
	/// Adds Busy on top of the base blocking so no controller input is handled during a refund.
	/// </summary>
	public override bool InputBlocked
	{
		get
		{
			return base.InputBlocked || Busy;
		}
	}

	/// <summary>
	/// Set for cards of another player, from progress ownership or a puzzle player index other than
	/// 0. RefreshUI then skips filling progress from the local user's data.
	/// </summary>
	private bool IsOtherPlayersCard { get; set; }

	/// <summary>
	/// Tutorial step the opener asked for. Init(CardStates) handles it only when none of the
	/// earlier tutorial conditions match.
	/// </summary>
	private TutorialMenu.TutorialStep RunTutorialOnEnter { get; set; } = TutorialMenu.TutorialStep.Unset;

	/// <summary>
	/// Tutorial step handed to the next upgrade, class or weapon menu this card opens. CraftTroop,
	/// OpenClassMenu and OnUpgradeWeaponButtonPress reset it, so only one hand-off carries it.
	/// </summary>
	private TutorialMenu.TutorialStep CraftingMenuTutorial { get; set; } = TutorialMenu.TutorialStep.Unset;

	/// <summary>
	/// One-time setup, reached from RefreshUI, so a data Init overload must have run first: the
	/// tutorial checks read TroopId, ButtonShowFlags and TroopData. It creates the three cards,
	/// records their resting positions and scales, and subscribes to control-method and user-data
	/// changes, which OnDestroy removes. It then launches at most one tutorial, the first branch
	/// whose conditions hold.
	/// </summary>
	public void Init(CardStates onOpenCardState = CardStates.Troop)
	{
		IsInitialized = true;
		CardState = onOpenCardState;
		// Every card depth is computed relative to this value, so it must be read before any depth
		// update.
		BasePanelDepth = GetComponent<UIPanel>().depth;
		TroopSide = TroopCardMgr.InitTroopCard(CardTroopPanel.gameObject, TroopCard.CardStyles.LargeTroop, "CardTroop", true);
		SpellSide = TroopCardMgr.InitTroopCard(CardSpellPanel.gameObject, TroopCard.CardStyles.LargeSpell, "CardSpell", true);
		TraitSide = TroopCardMgr.InitTroopCard(CardTraitsPanel.gameObject, TroopCard.CardStyles.LargeTrait, "CardTraits", true);
		TroopCardPosition = CardTroopPanel.transform.localPosition;
		SpellCardPosition = CardSpellPanel.transform.localPosition;
		TraitsCardPosition = CardTraitsPanel.transform.localPosition;
		SpellCardStartScale = CardSpellPanel.transform.localScale;
		TraitCardStartScale = CardTraitsPanel.transform.localScale;
		TroopSide.gameObject.SetActive(true);
		SpellSide.gameObject.SetActive(true);
		TraitSide.gameObject.SetActive(true);
		GameController.OnPrimaryControlMethodChanged += OnControlMethodChanged;
		GWGameState.Inst.OnUserDataChanged += RefreshUI;
		GWUserData userData = GWGameState.Inst.UserData;

		// The first three branches apply only with a controller, with both Recruiting and Crafting
		// offered, and at user level 6 or below. Each removes the crafting option so the
		// tutorial's recruit or equip step is the only path.
		if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller && TroopId == GWDataConstants.Troop_Hero_ID && (ButtonShowFlags & ButtonFlags.RecruitAndCraft) == ButtonFlags.RecruitAndCraft && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WeaponMorePowerful) && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.WeaponEquip) && userData.Level <= 6)
		{
			ButtonShowFlags &= ~ButtonFlags.Crafting;
			GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponEquip, SpellHelp1.Background.transform.position.x, SpellHelp1.Background.transform.position.y);
		}
		else if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller && (ButtonShowFlags & ButtonFlags.RecruitAndCraft) == ButtonFlags.RecruitAndCraft && userData.Level <= 6 && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop) && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuTroopRecruit))
		{
			ButtonShowFlags &= ~ButtonFlags.Crafting;
			GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.TroopMenuTroopRecruit, SpellHelp1.Background.transform.position.x, -200f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, false, new GameController.Buttons[] { GameController.Buttons.West });
		}
		else if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller && (ButtonShowFlags & ButtonFlags.RecruitAndCraft) == ButtonFlags.RecruitAndCraft && userData.Level <= 6 && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop2) && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuTroopRecruit2))
		{
			ButtonShowFlags &= ~ButtonFlags.Crafting;
			GWMenuSuperSystem.Inst.LaunchTutorialMenu(TutorialMenu.TutorialStep.TroopMenuTroopRecruit2, SpellHelp1.Background.transform.position.x, -200f, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, false, new GameController.Buttons[] { GameController.Buttons.West });
		}
		else if (userData.IsFirstTutorialBattle() && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.FirstBattleWeaponCast) && (ButtonShowFlags & ButtonFlags.Casting) == ButtonFlags.Casting)
		{
			// The tutorial overlay is tied to the spell card's object and is removed together with
			// it.
			GameObject[] destroyTogetherWith = new GameObject[1]
			{
				SpellSide.gameObject
			};
			GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.FirstBattleWeaponCast, ref CastButton, 0f, CastButton.transform.localPosition.y, false, null, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Above, destroyTogetherWith);
		}
		else if (userData.IsSecondTutorialBattle() && (ButtonShowFlags & ButtonFlags.Casting) == ButtonFlags.Casting && userData.Teams.Length > 1 && PuzzleUIBoard != null && PuzzleTroopData != null && PuzzleUIBoard.CanTroopCast(PuzzleTroopData))
		{
			// Second tutorial battle: the cast tutorial step depends on where this troop sits in
			// team 1, taken from the user's Teams array.
			Team team = GWGameState.Inst.UserData.Teams[1];

			if (team != null)
			{
				int?[] troops = team.Troops;
				// Each occupied valid slot before this troop's slot adds 10 to the step. For
				// example, if the troop is in the third occupied slot, the step is
				// SecondBattleTroopCast1 + 20.
				int stepOffset = 0;

				for (int i = 0; i < troops.Length; i++)
				{
					int? slotTroopId = troops[i];

					// Empty slots and ids below MIN_TROOP_NUMBER are skipped without adding to the
					// offset.
					if (slotTroopId.HasValue && !(slotTroopId.GetValueOrDefault() < GWDataConstants.TroopData.MIN_TROOP_NUMBER))
					{
						if (slotTroopId.GetValueOrDefault() == TroopData.Id && slotTroopId.HasValue)
						{
							TutorialMenu.TutorialStep tutorialStep = TutorialMenu.TutorialStep.SecondBattleTroopCast1;
							tutorialStep += stepOffset;
							GameObject[] destroyTogetherWith2 = new GameObject[1]
							{
								SpellSide.gameObject
							};
							GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(tutorialStep, ref CastButton, 0f, CastButton.transform.localPosition.y, false, null, TutorialMenu.HorizontalAlignments.Right, TutorialMenu.VerticalAlignments.Above, destroyTogetherWith2);

							break;
						}

						stepOffset += 10;
					}
				}
			}
		}
		else if (TroopId == GWGameState.Inst.Features.UpgradeTutorialsTroopId && userData.Level < GWGameState.Inst.EconomyModel.TutorialFreeGemKeysLevel * 2 && userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectTroop) && !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeGeneral) && (ButtonShowFlags & ButtonFlags.Crafting) == ButtonFlags.Crafting)
		{
			// The level-up tutorial runs only if this troop can actually be levelled; otherwise
			// nothing is launched.
			GWTroopDataProgress troopProgress = userData.GetTroopProgress(TroopId);

			if (troopProgress != null && troopProgress.CanLevel())
			{
				CraftingMenuTutorial = TutorialMenu.TutorialStep.UpgradeMenuLevelTroopsUpgradeGeneral;
				// Recruiting is dropped so the crafting button is the only action while the
				// tutorial points at it.
				ButtonShowFlags &= ~ButtonFlags.Recruiting;
				// Launched at the end of the frame so the layout is in place first. Pressing North
				// in the tutorial crafts, and CraftTroop passes the upgrade tutorial step on.
				HelperFunctions.DoActionAtEndOfFrame(delegate
				{
					GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.TroopMenuLevelTroopSelectCrafting, ref UpgradeButton, 0f, -250f, false, delegate(ControllerEvent controllerEvt)
					{
						if (controllerEvt.Button == GameController.Buttons.North)
						{
							CraftTroop();
						}

						return true;
					}, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, new GameObject[] { CraftingCallout.Parent.gameObject });
				});
			}
		}
		else if (RunTutorialOnEnter != TutorialMenu.TutorialStep.Unset)
		{
			// Tutorial steps requested by the opener. Each sets the follow-up step for the next
			// menu and offers only crafting.
			switch (RunTutorialOnEnter)
			{
			case TutorialMenu.TutorialStep.TroopMenuTraitTroopSelectCrafting:
				UpdateVisibleElements();
				CraftingMenuTutorial = TutorialMenu.TutorialStep.UpgradeMenuTraitTroopSelectTraits;
				ButtonShowFlags &= ~ButtonFlags.Recruiting;
				HelperFunctions.DoActionAtEndOfFrame(delegate
				{
					GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(RunTutorialOnEnter, ref UpgradeButton, 0f, -250f, false, delegate(ControllerEvent controllerEvt)
					{
						if (controllerEvt.Button == GameController.Buttons.North)
						{
							CraftTroop();
						}

						return true;
					}, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, new GameObject[] { CraftingCallout.Parent.gameObject });
				});
				break;
			case TutorialMenu.TutorialStep.TroopMenuAscendTroopSelectCrafting:
				UpdateVisibleElements();
				CraftingMenuTutorial = TutorialMenu.TutorialStep.UpgradeMenuAscendTroopSelectAscension;
				ButtonShowFlags &= ~ButtonFlags.Recruiting;
				HelperFunctions.DoActionAtEndOfFrame(delegate
				{
					GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(RunTutorialOnEnter, ref UpgradeButton, 0f, -250f, false, delegate(ControllerEvent controllerEvt)
					{
						if (controllerEvt.Button == GameController.Buttons.North)
						{
							CraftTroop();
						}

						return true;
					}, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, new GameObject[] { CraftingCallout.Parent.gameObject });
				});
				break;
			case TutorialMenu.TutorialStep.TroopMenuWeaponUpgradeSelectCrafting:
				UpdateVisibleElements();
				CraftingMenuTutorial = TutorialMenu.TutorialStep.WeaponUpgradeMenuGeneral;
				ButtonShowFlags &= ~ButtonFlags.Recruiting;
				// The callout sizer is disabled while the weapon tutorial points at the upgrade
				// button and is enabled again after Right Bumper opens the weapon menu.
				HelperFunctions.DoActionAfterDelay(delegate
				{
					CalloutSizer.enabled = false;
					GWMenuSuperSystem.Inst.LaunchInteractionTutorialMenu(RunTutorialOnEnter, ref UpgradeWeaponButton, 0f, -250f, false, delegate(ControllerEvent controllerEvt)
					{
						if (controllerEvt.Button == GameController.Buttons.RightBumper)
						{
							OnUpgradeWeaponButtonPress();
							CalloutSizer.enabled = true;
						}

						return true;
					}, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, new GameObject[] { UpgradeWeaponCallout.Parent.gameObject });
				}, 0f);
				break;
			}
		}
	}

	/// <summary>
	/// Data setup for a TroopShim the caller already has. It stores the flags, slot and tutorial. A
	/// weaponOverride above 0 makes the spell or weapon face start in front.
	/// </summary>
	public void Init(TroopShim troomShim, ButtonFlags buttonFlags, int slotIndex, int weaponOverride = -1, TutorialMenu.TutorialStep runTutorialOnEnter = TutorialMenu.TutorialStep.Unset)
	{
		TroopData = troomShim;
		TroopId = TroopData.Id;
		TroopData.WeaponOverride = weaponOverride;
		ButtonShowFlags = buttonFlags;
		InvokedSlotNumber = slotIndex;
		RunTutorialOnEnter = runTutorialOnEnter;

		if (weaponOverride > 0)
		{
			CardState = CardStates.Spell;
		}
	}

	/// <summary>
	/// Builds the shim from a troop id and optional class code; otherwise behaves like the
	/// TroopShim overload.
	/// </summary>
	public void Init(int troopID, ButtonFlags buttonFlags, int slotIndex, int weaponOverride = -1, TutorialMenu.TutorialStep runTutorialOnEnter = TutorialMenu.TutorialStep.Unset, string classCode = "")
	{
		TroopId = troopID;
		TroopData = new TroopShim(troopID, classCode);
		TroopData.WeaponOverride = weaponOverride;
		ButtonShowFlags = buttonFlags;
		InvokedSlotNumber = slotIndex;
		RunTutorialOnEnter = runTutorialOnEnter;

		if (weaponOverride > 0)
		{
			CardState = CardStates.Spell;
		}
	}

	/// <summary>
	/// Builds the shim from stored progress and marks the card as another player's when the
	/// progress isn't the local player's.
	/// </summary>
	public void Init(GWTroopDataProgress troopProgress, ButtonFlags buttonFlags, int slotIndex, int weaponOverride = -1, TutorialMenu.TutorialStep runTutorialOnEnter = TutorialMenu.TutorialStep.Unset)
	{
		IsOtherPlayersCard = !troopProgress.BelongsToLocalPlayer;
		TroopId = troopProgress.TroopId;
		TroopData = new TroopShim(troopProgress);
		TroopData.WeaponOverride = weaponOverride;
		ButtonShowFlags = buttonFlags;
		InvokedSlotNumber = slotIndex;
		RunTutorialOnEnter = runTutorialOnEnter;

		if (weaponOverride > 0)
		{
			CardState = CardStates.Spell;
		}
	}

	/// <summary>
	/// Guild member card. TroopId is -1, so refund checks, upgrade launch and recruit all receive
	/// -1; no weapon override is set.
	/// </summary>
	public void Init(UserGuildResponseUsers guildTroop, ButtonFlags buttonFlags, int slotIndex, TutorialMenu.TutorialStep runTutorialOnEnter = TutorialMenu.TutorialStep.Unset)
	{
		TroopId = -1;
		TroopData = new TroopShim(guildTroop);
		ButtonShowFlags = buttonFlags;
		InvokedSlotNumber = slotIndex;
		RunTutorialOnEnter = runTutorialOnEnter;
	}

	/// <summary>
	/// Battle card. It keeps the puzzle troop and board for casting, and uses -1 for TroopId.
	/// </summary>
	public void Init(PuzzleTroop puzzleTroop, ButtonFlags buttonFlags, int slotIndex, PuzzleUI puzzleUI, TutorialMenu.TutorialStep runTutorialOnEnter = TutorialMenu.TutorialStep.Unset)
	{
		if (puzzleTroop.PuzzlePlayer != null)
		{
			// Player index 0 is the local player; any other index makes this another player's
			// card. With no PuzzlePlayer the flag is left unchanged.
			IsOtherPlayersCard = puzzleTroop.PuzzlePlayer.PlayerIndex != 0;
		}

		TroopId = -1;
		PuzzleTroopData = puzzleTroop;
		PuzzleUIBoard = puzzleUI;
		TroopData = new TroopShim(puzzleTroop);
		ButtonShowFlags = buttonFlags;
		InvokedSlotNumber = slotIndex;
		RunTutorialOnEnter = runTutorialOnEnter;
	}

	/// <summary>
	/// Undoes the subscriptions made in Init(CardStates) so the destroyed menu is no longer called
	/// back.
	/// </summary>
	public void OnDestroy()
	{
		GameController.OnPrimaryControlMethodChanged -= OnControlMethodChanged;

		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= RefreshUI;
		}

		// The bonus panels run their stat fades on GWGameState.Inst, which StopAllCoroutines on
		// this menu does not reach, so each is stopped here.
		if (TroopBonuses != null)
		{
			for (int i = 0; i < TroopBonuses.Length; i++)
			{
				if (TroopBonuses[i] != null)
				{
					TroopBonuses[i].OnDestroy();
				}
			}
		}

		StopAllCoroutines();
		TroopUsageHandler = null;
	}

	public override void OnEnter()
	{
		base.OnEnter();

		// The backdrop avatar is toggled only when this menu is on the primary menu system.
		if (KingdomBackdrop.Inst.BackgroundAvatar != null && MenuSystem == GWMenuSuperSystem.Inst.PrimaryMenuSystem)
		{
			KingdomBackdrop.Inst.BackgroundAvatar.gameObject.SetActive(EnableBackdropAvatar);
		}
	}

	/// <summary>
	/// Handles every controller event itself and always returns true. Events arriving while
	/// InputBlocked is set are swallowed unhandled.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}

		if (controllerEvent.Button == GameController.Buttons.North)
		{
			OnCraftingClassButtonPress();
		}
		else if (controllerEvent.Button == GameController.Buttons.West)
		{
			OnRecruitRemoveTroopPressed();
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight || controllerEvent.Button == GameController.Buttons.LeftTrigger || controllerEvent.Button == GameController.Buttons.RightTrigger)
		{
			// Left or right on the D-pad or triggers changes the front face. The result depends on
			// which of the side cards exist for this troop.
			CardStates newState = CardState;

			if (TraitSide.gameObject.activeSelf)
			{
				int step = ((controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.LeftTrigger) ? (-1) : 1);
				// All three faces cycle with wrap-around. For example, from Spell (0), left gives
				// (0 - 1 + 3) % 3 = 2, Traits; from Traits, right gives 0, Spell.
				newState = (CardStates)(((int)CardState + step + 3) % 3);
			}
			else if (SpellSide.gameObject.activeSelf)
			{
				// With no traits card, the two remaining faces just toggle. With neither side
				// card, the state stays as it is and nothing moves.
				newState = ((CardState == CardStates.Troop) ? CardStates.Spell : CardStates.Troop);
			}

			if (newState != CardState)
			{
				SetNewCardState(newState);
			}
		}
		else if (controllerEvent.IsConfirmButton)
		{
			// Confirming while a card is selected brings that card to the front and clears the
			// selection. Other confirm targets go to the base menu.
			TroopCard troopCard = SelectedElement as TroopCard;

			if (troopCard != null)
			{
				CardStates cardStyleState = CardState;
				cardStyleState = ((troopCard.CardStyle == TroopCard.CardStyles.LargeSpell) ? CardStates.Spell : ((troopCard.CardStyle != TroopCard.CardStyles.LargeTrait) ? CardStates.Troop : CardStates.Traits));

				if (cardStyleState != CardState)
				{
					SetNewCardState(cardStyleState);
				}

				SelectedElement = null;
			}
			else
			{
				base.OnControllerEvent(controllerEvent);
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.RightBumper)
		{
			// Right Bumper opens the weapon upgrade for the hero and asks about a refund for any
			// other troop; both check the flags again.
			if (TroopData.IsHero)
			{
				OnUpgradeWeaponButtonPress();
			}
			else
			{
				OnRefundPressed();
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.LeftBumper)
		{
			OnScreenShotButtonPressed();
		}
		else if (controllerEvent.IsBackButton)
		{
			// The base back handling runs first, then the back event is raised for outside
			// listeners.
			OnBackButtonEvent(controllerEvent);

			if (OnBackButtonPressed != null)
			{
				OnBackButtonPressed();
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.RightStickClick)
		{
			LaunchDebugStatusMenu();
		}
		else
		{
			base.OnControllerEvent(controllerEvent);
		}

		return true;
	}

	/// <summary>
	/// The old state is captured before assignment so MoveCards knows both which card comes forward
	/// and which one to scale back.
	/// </summary>
	private void SetNewCardState(CardStates newCardState)
	{
		CardStates cardState = CardState;
		CardState = newCardState;
		MoveCards(CardState, cardState);
		TroopHelpGroup.gameObject.SetActive(CardState == CardStates.Troop);
		ShowHelpSpellText();
		ShowClassInfoText();
	}

	public void OnRecruitRemoveTroopPressed()
	{
		// Recruiting wins when both bits are set; otherwise Removing, which is the same bit as
		// Swapping, removes the troop.
		if ((ButtonShowFlags & ButtonFlags.Recruiting) == ButtonFlags.Recruiting)
		{
			RecruitTroop();
		}
		else if ((ButtonShowFlags & ButtonFlags.Removing) == ButtonFlags.Removing)
		{
			RemoveTroop();
		}
	}

	public void OnRefundPressed()
	{
		// Offered only when crafting actions are allowed and the user data reports a refund for
		// this TroopId.
		if ((ButtonShowFlags & ButtonFlags.Crafting) == ButtonFlags.Crafting && GWGameState.Inst.UserData.IsRefundAvailable(TroopId))
		{
			MessageDialog.ShowMessage("[REFUND]", "[REFUND_DESC]", "[CANCEL]", "[REFUND]", OnRefundResponse);
		}
	}

	public void OnCraftingClassButtonPress()
	{
		if ((ButtonShowFlags & ButtonFlags.Crafting) == ButtonFlags.Crafting)
		{
			// The hero opens its class menu, and only when the user has a class. Any other troop
			// opens the upgrade menu.
			if (TroopData.IsHero)
			{
				if (GWGameState.Inst.UserData.HasClass())
				{
					OpenClassMenu();
				}
			}
			else
			{
				CraftTroop();
			}
		}
	}

	/// <summary>
	/// Opens the weapon upgrade only for the hero with crafting allowed. The pending tutorial step
	/// is cleared in every case, even when no menu opens.
	/// </summary>
	public void OnUpgradeWeaponButtonPress()
	{
		if ((ButtonShowFlags & ButtonFlags.Crafting) == ButtonFlags.Crafting && TroopData.IsHero)
		{
			GWMenuSuperSystem.Inst.LaunchWeaponUpgradeMenu(TroopData.GetWeapon(), CraftingMenuTutorial);
		}

		CraftingMenuTutorial = TutorialMenu.TutorialStep.Unset;
	}

	private void OnRefundResponse(int results)
	{
		// Only a response of 1 starts the refund; any other response does nothing.
		if (results == 1)
		{
			StartCoroutine(RefundTroops());
		}
	}

	/// <summary>
	/// Sends the refund under a loading screen with Busy set, so controller input is blocked until
	/// the whole sequence finishes. Afterwards it shows the success message, waits a frame,
	/// rebuilds the card, and sends a troopRefunded event with the troop's rarity, level, traits
	/// and kingdom power.
	/// </summary>
	private IEnumerator RefundTroops()
	{
		Busy = true;
		Dictionary<string, object> refundArgs = new Dictionary<string, object>
		{
			{
				"TroopId",
				TroopId
			}
		};
		yield return DoWithLoadingScreen(GWSimpleLoader.LoadAction("refund_troop", refundArgs));
		MessageDialog.ShowMessage("[TROOP_REFUND]", "[TROOP_REFUND_SUCCESS]");
		yield return HelperFunctions.waitForEndOfFrame;
		RefreshUI();
		KingdomData krystaraKingdom = TroopData.GetKrystaraKingdom();
		Port.GoWUtilities.SendEvent("troopRefunded", new Port.GenericObject("troopName", TroopData.ReferenceName, "troopRarity", Hero.GetRarityString(TroopData.CurrentRarity), "troopLevel", TroopData.Level, "troopTraits", TroopData.TraitsOwned, "totalKingdomPower", GWGameState.Inst.UserData.TotalKingdomPower, "kingdomName", (krystaraKingdom != null) ? krystaraKingdom.ReferenceName : "none", "kingdomPower", GWGameState.Inst.UserData.GetKingdomPower(krystaraKingdom)));
		Busy = false;
	}

	public void LaunchDebugStatusMenu()
	{
		// Available only with cheats on and the bonuses switch set, the same condition that shows
		// DebugStatMenuButton.
		if (GoWApplication.CHEATS && GWGameState.ShowTroopBonusesButton)
		{
			GWTroopDataProgress gWTroopDataProgress = TroopData.Progress;

			if (gWTroopDataProgress == null)
			{
				if (TroopData.Troop == null)
				{
					return;
				}

				// Troops without progress are shown as a fresh level 1 progress so the breakdown
				// menu always gets data; with no troop data at all nothing opens.
				gWTroopDataProgress = new GWTroopDataProgress
				{
					TroopId = TroopData.Troop.Id,
					TroopData = TroopData.Troop,
					Level = 1
				};
			}

			MenuSystem.PushMenu(DebugStatMenuPrefab, null, false, false, new TroopStatBonusesBreakdownMenu.InitData(gWTroopDataProgress));
		}
	}

	/// <summary>
	/// onInitCardState is used only on the first call, when it also sets the depths for that face.
	/// Later calls ignore it and refresh with the current state.
	/// </summary>
	public void RefreshUI(CardStates onInitCardState)
	{
		if (!IsInitialized)
		{
			Init(onInitCardState);
			UpdateCardDepths(onInitCardState);
		}

		RefreshUI();
	}

	/// <summary>
	/// Rebuilds the whole card from TroopData. It is also the OnUserDataChanged handler, so changes
	/// made elsewhere, such as after a refund or upgrade, show up here.
	/// </summary>
	public void RefreshUI()
	{
		if (!IsInitialized)
		{
			Init();
		}

		// Missing progress is filled from the local user's data, except for another player's card
		// or in Arena mode, so those show shim data only.
		if (TroopData.Progress == null && !IsOtherPlayersCard && GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
		{
			GWTroopDataProgress troopProgress = GWGameState.Inst.UserData.GetTroopProgress(TroopData.Id);

			if (troopProgress != null)
			{
				TroopData.UpdateTroopProgress(troopProgress);
			}
		}

		TroopSide.Init(this, TroopData, TroopCard.CardStyles.LargeTroop);
		SpellSide.Init(this, TroopData, TroopCard.CardStyles.LargeSpell);
		TraitSide.Init(this, TroopData, TroopCard.CardStyles.LargeTrait);

		// For the hero, the traits card exists only with class data and the spell card only with a
		// weapon, and each gradient follows its card. Other troops always have all three.
		if (TroopData.Progress != null && TroopData.IsHero)
		{
			GWHeroDataProgress gWHeroDataProgress = TroopData.Progress as GWHeroDataProgress;
			TraitSide.gameObject.SetActive(gWHeroDataProgress != null && gWHeroDataProgress.ClassData != null);
			SpellSide.gameObject.SetActive(TroopData.GetWeapon() != null);
			TraitCardGradient.gameObject.SetActive(TraitSide.gameObject.activeSelf);
			SpellCardGradient.gameObject.SetActive(SpellSide.gameObject.activeSelf);
		}
		else
		{
			SpellSide.gameObject.SetActive(true);
			TraitSide.gameObject.SetActive(true);
		}

		// Reapplies the focus scale to a side card that is already in front, because the cards
		// were just rebuilt.
		switch (CardState)
		{
		case CardStates.Spell:
			CardSpellPanel.transform.localScale = SideCardFocusScale;
			break;
		case CardStates.Traits:
			CardTraitsPanel.transform.localScale = SideCardFocusScale;
			break;
		}

		// Bonus panels first, then depths and button hints; the help groups come last so they
		// match CardState.
		UpdateTroopBonusesText();
		UpdateCardDepths(CardState);
		UpdateVisibleElements();
		TroopHelpGroup.gameObject.SetActive(CardState == CardStates.Troop);
		ShowHelpSpellText();
		ShowClassInfoText();
		DebugStatMenuButton.gameObject.SetActive(GoWApplication.CHEATS && GWGameState.ShowTroopBonusesButton);
	}

	private void OnEnable()
	{
		// Forces both help sizers to lay out again each time the menu becomes active.
		if (TroopHelpGroup != null)
		{
			TroopHelpGroup.ForceRefresh();
		}

		if (SpellHelpGroup != null)
		{
			SpellHelpGroup.ForceRefresh();
		}
	}

	/// <summary>
	/// Rebuilds the bonus slots and the troop help panel. Any running bonus rotation and its tweens
	/// are stopped first, and every panel starts hidden.
	/// </summary>
	private void UpdateTroopBonusesText()
	{
		if (SwapBonusInfoCoroutine != null)
		{
			for (int i = 0; i < TroopBonuses.Length; i++)
			{
				iTween.Stop(TroopBonuses[i].Background.gameObject, true);
			}

			StopCoroutine(SwapBonusInfoCoroutine);
			SwapBonusInfoCoroutine = null;
		}

		TroopHelpInfo.SetActive(false);

		for (int j = 0; j < TroopBonuses.Length; j++)
		{
			TroopBonuses[j].SetActive(false);
		}

		List<TeamBonus> bonuses = new List<TeamBonus>();
		GWTroopDataProgress progress = TroopData.Progress;

		if (progress != null && progress.HasEventBonuses())
		{
			// Per-stat event gains in the order attack, health, armor, spell power: current value
			// minus the value without events.
			int[] eventStatBonuses = new int[4];
			TroopBonusProgress troopBonusProgress = progress as TroopBonusProgress;

			if (troopBonusProgress != null)
			{
				eventStatBonuses[0] = troopBonusProgress.Attack(false) - troopBonusProgress.GetAttackNoEvent();
				eventStatBonuses[1] = troopBonusProgress.Health(false) - troopBonusProgress.GetHealthNoEvent();
				eventStatBonuses[2] = troopBonusProgress.Armor(false) - troopBonusProgress.GetArmorNoEvent();
				eventStatBonuses[3] = troopBonusProgress.SpellPower(false) - troopBonusProgress.GetSpellPowerNoEvent();
			}
			else
			{
				eventStatBonuses[0] = progress.Attack() - progress.GetAttackNoEvent();
				eventStatBonuses[1] = progress.Health() - progress.GetHealthNoEvent();
				eventStatBonuses[2] = progress.Armor() - progress.GetArmorNoEvent();
				eventStatBonuses[3] = progress.SpellPower() - progress.GetSpellPowerNoEvent();
			}

			// The event gain is split between the events in proportion to Bonus /
			// EventBonusPercentage, rounding down and taking each share from what remains. For
			// example, a gain of 30 with events of 10 and 20 out of 30 gives the first event
			// floor(30 × 10 / 30) = 10 and leaves 20 for the last.
			for (int k = 0; k < progress.EventBonuses.Count; k++)
			{
				EventData eventData = progress.EventBonuses[k];
				int[] eventShare = new int[eventStatBonuses.Length];

				if (k < progress.EventBonuses.Count - 1)
				{
					for (int l = 0; l < eventShare.Length; l++)
					{
						eventShare[l] = Mathf.FloorToInt((float)eventStatBonuses[l] * ((float)eventData.Bonus / (float)progress.EventBonusPercentage));
						eventStatBonuses[l] -= eventShare[l];
					}
				}
				else
				{
					// The last event takes whatever remains, so rounding leftovers land there and
					// the shares add up to the whole gain.
					eventShare = eventStatBonuses;
				}

				TeamBonus item = new TeamBonus
				{
					Heading = eventData.NameLocalised,
					Description = eventData.GetDescription(),
					Icon = "bonus_icon",
					Data = new TeamBonusData(eventShare)
				};
				bonuses.Add(item);
			}
		}

		// For recruited cards, or when bonuses are asked for, the progress's own team or hero
		// bonuses are appended after the event bonuses and the rotation is started even with an
		// empty list; the help text is not shown.
		if ((ButtonShowFlags & ButtonFlags.Recruited) == ButtonFlags.Recruited || (ButtonShowFlags & ButtonFlags.Bonuses) == ButtonFlags.Bonuses)
		{
			TroopBonusProgress recruitedBonusProgress = TroopData.Progress as TroopBonusProgress;

			if (recruitedBonusProgress != null && recruitedBonusProgress.Bonuses != null && recruitedBonusProgress.Bonuses.Count > 0)
			{
				bonuses.AddRange(recruitedBonusProgress.Bonuses);
			}

			HeroBonusProgress heroBonusProgress = TroopData.Progress as HeroBonusProgress;

			if (heroBonusProgress != null && heroBonusProgress.Bonuses != null && heroBonusProgress.Bonuses.Count > 0)
			{
				bonuses.AddRange(heroBonusProgress.Bonuses);
			}

			// Unity cannot start a coroutine on an inactive object, so the rotation is skipped
			// while the menu is hidden.
			if (base.gameObject.activeInHierarchy)
			{
				SwapBonusInfoCoroutine = StartCoroutine(SwapBonusInfo(bonuses));
			}
		}
		else
		{
			if (bonuses.Count > 0 && base.gameObject.activeInHierarchy)
			{
				SwapBonusInfoCoroutine = StartCoroutine(SwapBonusInfo(bonuses));
			}

			bool active = false;

			// The help line shows the weapon's requirements only for a hero whose weapon is not
			// yet owned. Another troop shows its description only if that key exists in the
			// localisation data.
			if (TroopData.IsHero)
			{
				Weapon weapon = TroopData.GetWeapon();

				if (weapon != null && !GWGameState.Inst.UserData.OwnsWeapon(weapon.Id))
				{
					active = true;
					TroopHelpInfo.Init(GetWeaponDescription(weapon));
				}
			}
			else
			{
				active = LocalizationMgr.Inst.EntryExists(TroopData.Description);
				TroopHelpInfo.Init(TroopData.Description);
			}

			TroopHelpInfo.SetActive(active);
		}

		TroopHelpGroup.ForceRefresh();
	}

	/// <summary>
	/// Builds the text telling how a weapon is obtained. masteryRequirement values under 1000 are a
	/// mastery amount in the weapon's colours; 1000, 1003 and 1002 select fixed sources.
	/// </summary>
	private string GetWeaponDescription(Weapon pWeaponData)
	{
		if (pWeaponData == null)
		{
			return "[WEAPON_COMING_SOON]";
		}

		string result;
		string masteryText = LocalizationMgr.GetText("[LINK_HERO_PROGRESS]");
		int masteryRequirement = pWeaponData.MasteryRequirement;

		// result lists the required colours and masteryText lists the player's mastery in each. Both use
		// " / " between colours, in the same order, so the two lines line up.
		if (masteryRequirement < 1000)
		{
			// For example, a blue and red weapon needing 50 gives the required-mastery text, " x50
			// ", then Blue / Red, and on a second line the player's blue and red mastery separated
			// the same way.
			int colourCount = 0;
			result = LocalizationMgr.GetText("[WEAPON_MASTERY_REQUIRED]");
			result = result + " x" + HelperFunctions.LocalizeInt(masteryRequirement) + " ";

			if (pWeaponData.ManaColors.ColorBlue)
			{
				result += HelperFunctions.ColourString(GemColor.Blue, LocalizationMgr.GetText("[BLUE]"));
				masteryText += HelperFunctions.ColourString(GemColor.Blue, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Blue)));
				colourCount++;
			}

			if (pWeaponData.ManaColors.ColorGreen)
			{
				if (colourCount > 0)
				{
					result += " / ";
					masteryText += " / ";
				}

				result += HelperFunctions.ColourString(GemColor.Green, LocalizationMgr.GetText("[GREEN]"));
				masteryText += HelperFunctions.ColourString(GemColor.Green, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Green)));
				colourCount++;
			}

			if (pWeaponData.ManaColors.ColorRed)
			{
				if (colourCount > 0)
				{
					result += " / ";
					masteryText += " / ";
				}

				result += HelperFunctions.ColourString(GemColor.Red, LocalizationMgr.GetText("[RED]"));
				masteryText += HelperFunctions.ColourString(GemColor.Red, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Red)));
				colourCount++;
			}

			if (pWeaponData.ManaColors.ColorYellow)
			{
				if (colourCount > 0)
				{
					result += " / ";
					masteryText += " / ";
				}

				result += HelperFunctions.ColourString(GemColor.Yellow, LocalizationMgr.GetText("[YELLOW]"));
				masteryText += HelperFunctions.ColourString(GemColor.Yellow, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Yellow)));
				colourCount++;
			}

			if (pWeaponData.ManaColors.ColorPurple)
			{
				if (colourCount > 0)
				{
					result += " / ";
					masteryText += " / ";
				}

				result += HelperFunctions.ColourString(GemColor.Purple, LocalizationMgr.GetText("[PURPLE]"));
				masteryText += HelperFunctions.ColourString(GemColor.Purple, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Purple)));
				colourCount++;
			}

			if (pWeaponData.ManaColors.ColorBrown)
			{
				if (colourCount > 0)
				{
					result += " / ";
					masteryText += " / ";
				}

				result += HelperFunctions.ColourString(GemColor.Brown, LocalizationMgr.GetText("[BROWN]"));
				masteryText += HelperFunctions.ColourString(GemColor.Brown, HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.GetGemMastery(GemColor.Brown)));
				colourCount++;
			}

			result += $"\n{masteryText}";
		}
		else if (masteryRequirement == 1000)
		{
			result = LocalizationMgr.GetText("[WEAPON_AVAILABLE_FROM_CHESTS_AND_EVENTS]");
		}
		else if (masteryRequirement == 1003)
		{
			result = LocalizationMgr.GetText("[WEAPON_AVAILABLE_FROM_SOULFORGE]");
		}
		else if (masteryRequirement == 1002 && GWGameState.Inst.WorldData.IsClassWeapon(pWeaponData.Id, false, out var classCode))
		{
			result = LocalizationMgr.GetText("[WEAPON_AVAILABLE_FROM_CLASS]", classCode);
		}
		else
		{
			result = LocalizationMgr.GetText("[WEAPON_COMING_SOON]");
		}

		return result;
	}

	/// <summary>
	/// Fills the side group on the traits face: class details for the hero, then any battle-wide
	/// traits and live-event potion traits. The whole group is shown if any part has content.
	/// </summary>
	private void ShowClassInfoText()
	{
		// Class info needs the traits face, the hero, progress with user data, and a mode other
		// than Arena.
		bool showClassInfo = CardState == CardStates.Traits && TroopData.IsHero && TroopData.Progress != null && TroopData.Progress.UserData != null && !GWGameState.Inst.IsArenaMode();
		ClassSizerBox.gameObject.SetActive(showClassInfo);

		if (showClassInfo)
		{
			GWHeroDataProgress gWHeroDataProgress = TroopData.Progress as GWHeroDataProgress;
			ClassTitle.TextId(HelperFunctions.GetLocalizedClassName(gWHeroDataProgress.ClassCode));
			StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassIcon, gWHeroDataProgress.ClassCode, null, false));
			ClassLevelText.TextId("[LEVEL_NUMBER]", gWHeroDataProgress.UserData.GetClassLevel(gWHeroDataProgress.ClassCode));
			ChampionLevelText.TextId("[LEVEL_NUMBER]", gWHeroDataProgress.ClassProgress.ChampionLevel);
			int traitsOwned = gWHeroDataProgress.TraitsOwned;
			string championTraitsText = string.Empty;
			bool isFirstTrait = true;

			// Champion traits are the active traits past the ordinary ones. For example, with 3
			// ordinary traits and 5 in total, indices 3 and 4 are listed.
			for (int i = traitsOwned; i < gWHeroDataProgress.TraitsOwnedIncludingChampionTraits; i++)
			{
				string activeTrait = gWHeroDataProgress.GetActiveTrait(i, true);

				if (!string.IsNullOrEmpty(activeTrait) && activeTrait != "none")
				{
					string str = championTraitsText;
					str += ((!isFirstTrait) ? "\n\n" : string.Empty);
					isFirstTrait = false;
					championTraitsText = str + LocalizationMgr.Inst.GetEntry(HelperFunctions.GetLocalizedTraitNameTag(activeTrait)) + "\n";
					// Each trait is its name, then its description wrapped in colour tags, then a
					// switch back to white; entries are separated by a blank line.
					championTraitsText = championTraitsText + "[9E9E9E]" + LocalizationMgr.Inst.GetEntry(HelperFunctions.GetLocalizedTraitDescTag(activeTrait)) + "[FFFFFF]";
				}
			}

			if (string.IsNullOrEmpty(championTraitsText))
			{
				championTraitsText = LocalizationMgr.Inst.GetEntry("[NO CHAMPION_TALENTS]");
			}

			ClassTraits.text = championTraitsText;
			ClassBackground.UpdateAnchors();
			ClassSizerBox.CalculateBoundsOfAllChildObjects();
		}

		bool showGlobalTraits = false;
		bool showPotionTraits = false;
		GlobalTraitsSizerBox.gameObject.SetActive(false);
		PotionTraitsSizerBox.gameObject.SetActive(false);
		PuzzleTroop puzzleTroop = TroopData.PuzzleTroop;
		GWTroopDataProgress progress = TroopData.Progress;
		int playerIndex = -1;

		// The player index comes from the puzzle player when there is one; otherwise progress
		// decides, 0 for the local player and 1 for anyone else. It stays -1 when neither is
		// known, and then no extra traits are shown.
		if (puzzleTroop != null)
		{
			playerIndex = ((puzzleTroop.PuzzlePlayer != null) ? puzzleTroop.PuzzlePlayer.PlayerIndex : (-1));
		}

		if (playerIndex < 0 && progress != null)
		{
			playerIndex = (progress.BelongsToLocalPlayer ? 0 : 1);
		}

		if (playerIndex >= 0 && CardState == CardStates.Traits)
		{
			string[] currentGlobalTraits = GWGameState.Inst.GetCurrentGlobalTraits(playerIndex);
			showGlobalTraits = InitExtraTraits(currentGlobalTraits, GlobalTraitsSizerBox, GlobalTraitsDescription);

			if (showGlobalTraits)
			{
				// The title key is built from the battle mode name in upper case, in the form
				// [MODE_TRAIT_TITLE].
				GlobalTraitsTitle.TextId($"[{GWGameState.Inst.GetCurrentBattleModeString().ToUpperInvariant()}_TRAIT_TITLE]");
			}

			// Potion traits apply only to the local player during live events.
			if (playerIndex == 0 && GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
			{
				currentGlobalTraits = GWGameState.Inst.GetCurrentLiveEventPotionTraits();
				showPotionTraits = InitExtraTraits(currentGlobalTraits, PotionTraitsSizerBox, PotionTraitsDescription);
			}
		}

		bool active = showClassInfo || showGlobalTraits || showPotionTraits;
		ClassInfoGroup.SetActive(active);

		if (active)
		{
			ClassListSizer.ForceRefresh();
		}
	}

	/// <summary>
	/// Fills one extra-trait group from trait names, skipping empty ones and "none". It returns
	/// false only for a null or empty array, so the group is shown even when every entry was
	/// skipped.
	/// </summary>
	private bool InitExtraTraits(string[] extraTraits, GWSizerBox traitGroupSizerBox, UILabel groupDescription)
	{
		if (extraTraits == null || extraTraits.Length == 0)
		{
			return false;
		}

		traitGroupSizerBox.gameObject.SetActive(true);
		string description = string.Empty;

		for (int i = 0; i < extraTraits.Length; i++)
		{
			string traitName = extraTraits[i];

			if (!string.IsNullOrEmpty(traitName) && traitName != "none")
			{
				description = description + LocalizationMgr.Inst.GetEntry(HelperFunctions.GetLocalizedTraitNameTag(traitName)) + "\n";
				description = description + "[9E9E9E]" + LocalizationMgr.Inst.GetEntry(HelperFunctions.GetLocalizedTraitDescTag(traitName)) + "[FFFFFF]";
				description += ((i != extraTraits.Length - 1) ? "\n\n" : string.Empty);
			}
		}

		groupDescription.text = description;
		traitGroupSizerBox.CalculateBoundsOfAllChildObjects();

		return true;
	}

	/// <summary>
	/// Rebuilds the side help for the current face after stopping the running rotation and its
	/// tweens: spell help always on the spell face, status effects on the troop face, trait help on
	/// the traits face. The gem counter is hidden and may be turned on again by the spell path.
	/// </summary>
	private void ShowHelpSpellText()
	{
		bool showHelp = false;
		PuzzleGemCounter.gameObject.SetActive(false);

		if (SwapSpellInfoCoroutine != null)
		{
			iTween.Stop(SpellHelp1.Background.gameObject, true);
			iTween.Stop(SpellHelp2.Background.gameObject, true);
			StopCoroutine(SwapSpellInfoCoroutine);
			SwapSpellInfoCoroutine = null;
		}

		if (CardState == CardStates.Spell)
		{
			UpdateHelpSpellText();
			showHelp = true;
		}
		else if (CardState == CardStates.Troop)
		{
			showHelp = UpdateHelpSpellTextStatusEffect();
		}
		else if (CardState == CardStates.Traits)
		{
			showHelp = UpdateHelpSpellTextTraits();
		}

		SpellHelpGroup.gameObject.SetActive(showHelp);

		if (showHelp)
		{
			SpellHelpGroup.ForceRefresh();
		}
	}

	/// <summary>
	/// True only for step types that start with "Count" and don't end in "Min" or "Max". For
	/// example, "CountMax" gives false, as does a null step.
	/// </summary>
	private bool ShouldShowBoostRatio(SpellStep step)
	{
		if (step == null)
		{
			return false;
		}

		string type = step.Type;

		if (!type.StartsWith("Count", StringComparison.InvariantCulture))
		{
			return false;
		}

		if (type.EndsWith("Min", StringComparison.InvariantCulture) || type.EndsWith("Max", StringComparison.InvariantCulture))
		{
			return false;
		}

		return true;
	}

	/// <summary>
	/// Collects help keys in order, without repeats: battle affixes for this player, the hero
	/// weapon's unlocked affixes, then a type key and a target key for each spell step. It also
	/// gathers the spell's gem colours for the counter and the boost amount for BoostRatio.
	/// </summary>
	private void UpdateHelpSpellText()
	{
		List<string> helpKeys = new List<string>();
		GWTroopDataProgress progress = TroopData.Progress;
		// The puzzle troop's spell, when there is one, replaces the progress or shim spell, so
		// battle cards show the spell as it is in play.
		Spell spell = (progress != null) ? progress.GetSpellOrWeaponOverride() : TroopData.Spell;
		PuzzleTroop puzzleTroop = TroopData.PuzzleTroop;
		int playerIndex = -1;

		if (puzzleTroop != null)
		{
			spell = puzzleTroop.GetSpellData();
			playerIndex = ((puzzleTroop.PuzzlePlayer != null) ? puzzleTroop.PuzzlePlayer.PlayerIndex : (-1));
		}

		if (playerIndex < 0 && progress != null)
		{
			playerIndex = (progress.BelongsToLocalPlayer ? 0 : 1);
		}

		if (playerIndex >= 0)
		{
			int[] currentAffixes = GWGameState.Inst.GetCurrentAffixes(playerIndex);

			if (currentAffixes != null)
			{
				for (int i = 0; i < currentAffixes.Length; i++)
				{
					string item = currentAffixes[i].ToString();

					if (!helpKeys.Contains(item))
					{
						helpKeys.Add(item);
					}
				}
			}
		}

		if (!GWGameState.Inst.IsArenaMode() && TroopData.IsHero && TroopData.Progress != null && TroopData.Progress.UserData != null)
		{
			Weapon weapon = TroopData.GetWeapon();

			if (weapon != null)
			{
				int weaponAffixLevel = TroopData.Progress.UserData.GetWeaponAffixLevel(weapon);
				string item;

				// The loop includes the affix level itself, so level 0 already adds the first
				// affix.
				for (int j = 0; j <= weaponAffixLevel; j++)
				{
					item = weapon.Affixes[j].ToString();

					if (!helpKeys.Contains(item))
					{
						helpKeys.Add(item);
					}
				}
			}
		}

		List<GemColor> spellColours = new List<GemColor>();
		int boostRatio = -1;
		// Lower-case troop type names, used below so that step data naming a troop type is not
		// matched against step type strings.
		List<string> troopTypes = new List<string>(TroopCollectionMenu.TroopTypes);

		for (int k = 0; k < troopTypes.Count; k++)
		{
			troopTypes[k] = troopTypes[k].ToLowerInvariant();
		}

		if (spell != null)
		{
			for (int l = 0; l < spell.SpellSteps.Length; l++)
			{
				SpellStep spellStep = spell.SpellSteps[l];

				// Steps with no chance to run add no help, colours or boost.
				if (spellStep.PercentageChance <= 0)
				{
					continue;
				}

				// When several steps qualify, the last one's Amount is kept.
				if (ShouldShowBoostRatio(spellStep))
				{
					boostRatio = spellStep.Amount;
				}

				string helpKey = null;

				for (int m = 0; m < SpellStep.StepTypeStrings.Length; m++)
				{
					// A step matches a type entry by exact type, or by its Data appearing inside
					// the lower-cased type string when Data is not a troop type name. Only the
					// first match counts.
					if (spellStep.Type == SpellStep.StepTypeStrings[m] || (!string.IsNullOrEmpty(spellStep.Data) && SpellStep.StepTypeStrings[m].ToLowerInvariant().Contains(spellStep.Data) && !troopTypes.Contains(spellStep.Data)))
					{
						helpKey = SpellStep.StepTypeHelpLocIDs[m];

						break;
					}
				}

				if (!string.IsNullOrEmpty(helpKey) && !helpKeys.Contains(helpKey))
				{
					helpKeys.Add(helpKey);
				}

				helpKey = null;

				for (int n = 0; n < SpellStep.StepTargetStrings.Length; n++)
				{
					if (spellStep.Target == SpellStep.StepTargetStrings[n])
					{
						helpKey = SpellStep.StepTargetHelpLocIDs[n];

						break;
					}
				}

				if (!string.IsNullOrEmpty(helpKey) && !helpKeys.Contains(helpKey))
				{
					helpKeys.Add(helpKey);
				}

				GemColor[] associatedColours = spellStep.GetAssociatedColours(spell.Target);

				for (int colourIndex = 0; colourIndex < associatedColours.Length; colourIndex++)
				{
					if (!spellColours.Contains(associatedColours[colourIndex]))
					{
						spellColours.Add(associatedColours[colourIndex]);
					}
				}
			}
		}

		// The gem counter starts only once, and only while a puzzle board is found and its game
		// isn't over.
		if (spellColours.Count > 0 && !PuzzleGemCounter.Initialised)
		{
			PuzzleUI puzzleUI = PuzzleUIBoard ?? (MenuSystem.FindMenuByType(typeof(PuzzleUI)) as PuzzleUI);

			if (puzzleUI != null && !puzzleUI.IsGameOver)
			{
				PuzzleGemCounter.gameObject.SetActive(true);
				StartCoroutine(UpdateGemCounts(puzzleUI, spellColours.ToArray()));
			}
		}

		// Padded to at least two entries, so the two help slots can always be indexed; unused
		// entries are null.
		string[] spellHelpStrings = new string[Mathf.Max(2, helpKeys.Count)];

		for (int helpIndex = 0; helpIndex < helpKeys.Count; helpIndex++)
		{
			spellHelpStrings[helpIndex] = helpKeys[helpIndex];
		}

		UpdateHelpSpellTextCommon(spellHelpStrings, boostRatio);
	}

	/// <summary>
	/// Refreshes the gem counter every second until stopped. It runs on the menu, so it ends when
	/// the menu is destroyed or disabled.
	/// </summary>
	private IEnumerator UpdateGemCounts(PuzzleUI gemBoard, GemColor[] gemColorsToTrack)
	{
		WaitForSeconds yieldTime = new WaitForSeconds(1f);

		while (true)
		{
			int[] gemCounts = gemBoard.CountGemsOnBoard();
			int[] associatedGemCounts = new int[gemColorsToTrack.Length];

			for (int i = 0; i < gemColorsToTrack.Length; i++)
			{
				// Board counts are indexed by the GemColor value.
				associatedGemCounts[i] = gemCounts[(int)gemColorsToTrack[i]];
			}

			PuzzleGemCounter.InitGemCounts(gemColorsToTrack, associatedGemCounts);

			yield return yieldTime;
		}
	}

	/// <summary>
	/// Checks each frame whether the troop can now cast, and ends as soon as the button becomes
	/// enabled.
	/// </summary>
	private IEnumerator UpdateCastButtonState()
	{
		while (CastButton.Disabled)
		{
			CastButton.Disabled = !PuzzleUIBoard.CanTroopCast(PuzzleTroopData);
			yield return null;
		}
	}

	/// <summary>
	/// Lists the active status effects on the puzzle troop as help keys; returns false with no
	/// puzzle troop or no effects. The loop checks the first 19 StatusEffect values.
	/// </summary>
	private bool UpdateHelpSpellTextStatusEffect()
	{
		PuzzleTroop puzzleTroop = TroopData.PuzzleTroop;

		if (puzzleTroop == null)
		{
			return false;
		}

		List<string> helpKeys = new List<string>();

		for (int i = 0; i < 19; i++)
		{
			PuzzleTroop.StatusEffect statusEffect = (PuzzleTroop.StatusEffect)i;

			if (puzzleTroop.HasStatusEffect(statusEffect))
			{
				if (statusEffect == PuzzleTroop.StatusEffect.SpellDisabled)
				{
					helpKeys.Add("DISABLEMYSPELL");
				}
				else
				{
					helpKeys.Add(statusEffect.ToString().ToUpper());
				}
			}
		}

		if (helpKeys.Count <= 0)
		{
			return false;
		}

		// With more than two effects the list is shuffled, so the two shown first vary between
		// openings.
		if (helpKeys.Count > 2)
		{
			helpKeys.Shuffle();
		}

		string[] spellHelpStrings = new string[Mathf.Max(2, helpKeys.Count)];

		for (int j = 0; j < helpKeys.Count; j++)
		{
			spellHelpStrings[j] = helpKeys[j];
		}

		UpdateHelpSpellTextCommon(spellHelpStrings);

		return true;
	}

	/// <summary>
	/// Builds help keys from the troop's traits, using active traits including champion traits when
	/// progress exists and the shim's trait names otherwise. Returns false when no key results.
	/// </summary>
	private bool UpdateHelpSpellTextTraits()
	{
		string[] traitNames = TroopData.TraitNames;

		if (TroopData.Progress != null)
		{
			int traitsOwnedIncludingChampionTraits = TroopData.Progress.TraitsOwnedIncludingChampionTraits;
			traitNames = new string[traitsOwnedIncludingChampionTraits];

			for (int i = 0; i < traitsOwnedIncludingChampionTraits; i++)
			{
				traitNames[i] = TroopData.Progress.GetActiveTrait(i, true);
			}
		}

		if (traitNames == null || traitNames.Length == 0)
		{
			return false;
		}

		List<string> helpKeys = new List<string>();

		for (int j = 0; j < traitNames.Length; j++)
		{
			string traitName = traitNames[j];

			if (!string.IsNullOrEmpty(traitName) && traitName != "none")
			{
				TraitDescription description = GWGameState.Inst.TraitsMgr.GetDescription(traitName);

				if (description != null)
				{
					string traitType = description.TraitType;

					// Any status effect whose lower-case name appears inside the trait type adds
					// its key, so one trait can add several.
					for (int k = 0; k < 19; k++)
					{
						PuzzleTroop.StatusEffect statusEffect = (PuzzleTroop.StatusEffect)k;
						string effectName = statusEffect.ToString().ToLower();

						if (traitType.Contains(effectName))
						{
							effectName = ((statusEffect == PuzzleTroop.StatusEffect.SpellDisabled) ? "DISABLEMYSPELL" : effectName.ToUpper());

							if (!helpKeys.Contains(effectName))
							{
								helpKeys.Add(effectName);
							}
						}
					}

					for (int l = 0; l < SpellStep.TraitTypeStrings.Length; l++)
					{
						// The first trait type matched without regard to case adds its help key.
						if (traitType.Equals(SpellStep.TraitTypeStrings[l], StringComparison.InvariantCultureIgnoreCase))
						{
							string item = SpellStep.TraitTypeHelpLocIDs[l];

							if (!helpKeys.Contains(item))
							{
								helpKeys.Add(item);
							}

							break;
						}
					}
				}
			}
		}

		if (helpKeys.Count <= 0)
		{
			return false;
		}

		string[] spellHelpStrings = new string[Mathf.Max(2, helpKeys.Count)];

		for (int m = 0; m < helpKeys.Count; m++)
		{
			spellHelpStrings[m] = helpKeys[m];
		}

		UpdateHelpSpellTextCommon(spellHelpStrings);

		return true;
	}

	/// <summary>
	/// Shows the first two help keys and the boost ratio, then starts rotating the rest. The second
	/// slot is filled only when the first is.
	/// </summary>
	private void UpdateHelpSpellTextCommon(string[] spellHelpStrings, int boostRatio = -1)
	{
		SpellHelp1.SetActive(false);
		SpellHelp2.SetActive(false);
		BoostRatio.SetActive(false);

		if (!string.IsNullOrEmpty(spellHelpStrings[0]))
		{
			string title;
			string body;
			HelperFunctions.GetSpellHelpLocalizationStrings(spellHelpStrings[0], out title, out body);
			SpellHelp1.Init(title, body);
			SpellHelp1.SetActive(true);

			if (!string.IsNullOrEmpty(spellHelpStrings[1]))
			{
				HelperFunctions.GetSpellHelpLocalizationStrings(spellHelpStrings[1], out title, out body);
				SpellHelp2.Init(title, body);
				SpellHelp2.SetActive(true);
			}
		}

		// Fixed amounts map to fixed labels. Other amounts above 100 show a multiplier with up to
		// two decimals; for example, 150 gives "x1.5" after three spaces. Amounts below 100 go
		// through CalculateRatio against 100.
		if (boostRatio > 0)
		{
			BoostRatio.SetActive(true);
			string prefix = string.Empty;

			if (boostRatio == 10)
			{
				BoostRatio.Init(prefix + "10:1");
			}
			else if (boostRatio == 11)
			{
				BoostRatio.Init(prefix + "9:1");
			}
			else if (boostRatio == 13)
			{
				BoostRatio.Init(prefix + "8:1");
			}
			else if (boostRatio == 14)
			{
				BoostRatio.Init(prefix + "7:1");
			}
			else if (boostRatio == 17)
			{
				BoostRatio.Init(prefix + "6:1");
			}
			else if (boostRatio == 20)
			{
				BoostRatio.Init(prefix + "5:1");
			}
			else if (boostRatio == 25)
			{
				BoostRatio.Init(prefix + "4:1");
			}
			else if (boostRatio == 34)
			{
				BoostRatio.Init(prefix + "3:1");
			}
			else if (boostRatio == 50)
			{
				BoostRatio.Init(prefix + "2:1");
			}
			else if (boostRatio == 100)
			{
				BoostRatio.Init(prefix + "1:1");
			}
			else if (boostRatio == 200)
			{
				BoostRatio.Init(prefix + "x2");
			}
			else if (boostRatio == 300)
			{
				BoostRatio.Init(prefix + "x3");
			}
			else if (boostRatio == 400)
			{
				BoostRatio.Init(prefix + "x4");
			}
			else if (boostRatio == 500)
			{
				BoostRatio.Init(prefix + "x5");
			}
			else if (boostRatio > 100)
			{
				BoostRatio.Init(prefix + "   x" + ((float)boostRatio * 0.01f).ToString("0.##"));
			}
			else
			{
				BoostRatio.Init(prefix + "   " + HelperFunctions.CalculateRatio(boostRatio, 100));
			}
		}

		// An inactive group can't lay out yet, so the refresh is put off to the end of the frame.
		if (!SpellHelpGroup.gameObject.activeSelf)
		{
			HelperFunctions.DoActionAtEndOfFrame(SpellHelpGroup.ForceRefresh);
		}
		else
		{
			SpellHelpGroup.ForceRefresh();
		}

		if (base.gameObject.activeInHierarchy)
		{
			SwapSpellInfoCoroutine = StartCoroutine(SwapSpellHelpInfo(spellHelpStrings));
		}
	}

	/// <summary>
	/// Rotates help keys through the two slots every delay seconds, fading out, swapping text, and
	/// fading in. It stops at once with two or fewer entries, which includes the padded one-key
	/// case.
	/// </summary>
	private IEnumerator SwapSpellHelpInfo(string[] spellHelpStrings, float delay = 5f, float fadeDuration = 0.35f)
	{
		GameObject SpellHelp1Object = SpellHelp1.Background.gameObject;
		GameObject SpellHelp2Object = SpellHelp2.Background.gameObject;
		iTween.Stop(SpellHelp1Object, true);
		iTween.Stop(SpellHelp2Object, true);
		SpellHelp1.ResetAlpha();
		SpellHelp2.ResetAlpha();

		if (spellHelpStrings.Length <= 2)
		{
			SwapSpellInfoCoroutine = null;

			yield break;
		}

		bool countIs3 = spellHelpStrings.Length == 3;
		int currentIndex = 1;

		while (true)
		{
			yield return new WaitForSeconds(delay);

			// Both slots change unless only one key remains before the end. With 5 keys the pairs
			// are [0,1], [2,3], then [2,4] with slot one kept, then back to [0,1]. With 4 keys the
			// pairs are [0,1], [2,3], [0,1].
			bool swapBothImages = currentIndex != spellHelpStrings.Length - 2;

			// With exactly 3 keys slot one is never faded out; it is refilled with key 0 while
			// slot two alternates between keys 1 and 2.
			if (swapBothImages && !countIs3)
			{
				iTween.FadeTo(SpellHelp1Object, 0f, fadeDuration);
			}

			iTween.FadeTo(SpellHelp2Object, 0f, fadeDuration);

			yield return new WaitForSeconds(fadeDuration);

			string title = string.Empty;
			string body = string.Empty;

			if (swapBothImages)
			{
				currentIndex = (currentIndex + 1) % spellHelpStrings.Length;
				HelperFunctions.GetSpellHelpLocalizationStrings(spellHelpStrings[currentIndex], out title, out body);
				SpellHelp1.Init(title, body);
				iTween.FadeTo(SpellHelp1Object, 1f, fadeDuration);
			}

			currentIndex = (currentIndex + 1) % spellHelpStrings.Length;
			HelperFunctions.GetSpellHelpLocalizationStrings(spellHelpStrings[currentIndex], out title, out body);
			SpellHelp2.Init(title, body);
			iTween.FadeTo(SpellHelp2Object, 1f, fadeDuration);

			yield return new WaitForSeconds(fadeDuration);
		}
	}

	/// <summary>
	/// Fills the bonus slots with the first bonuses and, when there are more than slots, pages
	/// through the rest every delay seconds. Each slot fades out and back in 0.1 s after the one
	/// before it.
	/// </summary>
	private IEnumerator SwapBonusInfo(List<TeamBonus> currentTeamBonuses, float delay = 5f, float fadeDuration = 0.35f)
	{
		GameObject[] BonusObjects = new GameObject[TroopBonuses.Length];

		for (int i = 0; i < TroopBonuses.Length; i++)
		{
			BonusObjects[i] = TroopBonuses[i].Background.gameObject;
			iTween.Stop(BonusObjects[i], true);
			TroopBonuses[i].ResetAlpha();
		}

		int initBonuses = Math.Min(currentTeamBonuses.Count, TroopBonuses.Length);

		for (int i = 0; i < initBonuses; i++)
		{
			TroopBonuses[i].Init(currentTeamBonuses[i]);
			TroopBonuses[i].SetActive(true);
		}

		if (currentTeamBonuses.Count <= TroopBonuses.Length)
		{
			SwapBonusInfoCoroutine = null;

			yield break;
		}

		// The index points at the last bonus shown, so each page starts right after it.
		int currentIndex = TroopBonuses.Length - 1;
		float cascadeDuration = 0.1f;
		WaitForSeconds delayDurationYield = new WaitForSeconds(delay);
		WaitForSeconds fadeDurationYield = new WaitForSeconds(fadeDuration + cascadeDuration);

		while (true)
		{
			yield return delayDurationYield;

			for (int i = 0; i < TroopBonuses.Length; i++)
			{
				iTween.FadeTo(BonusObjects[i], iTween.Hash("alpha", 0f, "time", fadeDuration, "delay", i * cascadeDuration));
			}

			yield return fadeDurationYield;

			for (int i = 0; i < TroopBonuses.Length; i++)
			{
				currentIndex++;

				// When the list runs out partway through a page, the remaining slots stay faded
				// out and the next page starts again from bonus 0. For example, with 2 slots and 5
				// bonuses the pages are [0,1], [2,3], [4], [0,1].
				if (currentIndex < currentTeamBonuses.Count)
				{
					TroopBonuses[i].Init(currentTeamBonuses[currentIndex]);
					iTween.FadeTo(BonusObjects[i], iTween.Hash("alpha", 1f, "time", fadeDuration, "delay", i * cascadeDuration));
				}
				else
				{
					currentIndex = -1;

					break;
				}
			}

			// A page that ends exactly on the last bonus also wraps to 0.
			if (currentIndex == currentTeamBonuses.Count - 1)
			{
				currentIndex = -1;
			}

			yield return fadeDurationYield;
		}
	}

	/// <summary>
	/// Two-part card move: ease out to the resting position plus moveAmount for half the time, then
	/// ease back. The depths are swapped at the midpoint, so the card passes in front of the others
	/// while it is moved aside.
	/// </summary>
	private IEnumerator MoveCards(GameObject target, Vector3 endPosition, Vector3 moveAmount, float moveDuration, Vector3 scaleTarget, CardStates currCardState, CardStates lastCardState, bool fadeGradients)
	{
		float eachMoveDuration = moveDuration / 2f;
		iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x + moveAmount.x, "y", endPosition.y + moveAmount.y, "easetype", iTween.EaseType.easeInQuad, "time", eachMoveDuration));
		SoundManager.Inst.PlayByPath("Sounds/FX/CardChange");

		if (scaleTarget != Vector3.zero)
		{
			ScaleCard(target, scaleTarget, moveDuration);
		}

		// Timing example for moveDuration 0.2: each half is 0.1 s, gradients fade out over 0.06 s,
		// and they fade back in after a 0.04 s delay over 0.15 s.
		float fadeDuration = eachMoveDuration * 0.6f;

		if (fadeGradients)
		{
			FadeGradients(currCardState, 0f, fadeDuration);

			// When the troop card comes forward, the previous side card's gradient fades with it.
			if (currCardState != lastCardState && currCardState == CardStates.Troop)
			{
				FadeGradients(lastCardState, 0f, fadeDuration);
			}
		}

		yield return new WaitForSeconds(eachMoveDuration);

		// The coroutine runs on GWGameState.Inst, so the card may already be destroyed when the
		// first half ends; then it stops.
		if (null == target)
		{
			yield break;
		}

		UpdateCardDepths(currCardState, lastCardState);
		iTween.MoveTo(target, iTween.Hash("islocal", true, "x", endPosition.x, "y", endPosition.y, "easetype", iTween.EaseType.easeOutQuad, "time", eachMoveDuration));

		if (fadeGradients)
		{
			float fadeInDelay = eachMoveDuration - fadeDuration;
			fadeDuration = moveDuration * 0.75f;
			FadeGradients(currCardState, 1f, fadeDuration, fadeInDelay);

			if (currCardState != lastCardState && currCardState == CardStates.Troop)
			{
				FadeGradients(lastCardState, 1f, fadeDuration);
			}
		}
	}

	/// <summary>
	/// Starts the animation for a face change. A jump straight between Spell and Traits also
	/// bounces the troop card for 0.15 s, and the depth pass treats Troop as the previous face.
	/// </summary>
	private void MoveCards(CardStates currentState, CardStates lastState)
	{
		float lastCardScaleTime = 0.2f;
		CardStates previousState = lastState;

		if ((currentState == CardStates.Spell && lastState == CardStates.Traits) || (currentState == CardStates.Traits && lastState == CardStates.Spell))
		{
			lastState = CardStates.Troop;
			lastCardScaleTime = 0.15f;
			GWGameState.Inst.StartCoroutine(MoveCards(CardTroopPanel.gameObject, TroopCardPosition, TroopCardMovementBounce, 0.15f, Vector3.zero, currentState, lastState, false));
			float halfScaleTime = lastCardScaleTime * 0.5f;
			FadeGradients(CardStates.Troop, 0f, halfScaleTime * 0.6f);
			// The troop gradient fades out over 0.045 s and back in after 0.06 s, over 0.1125 s.
			HelperFunctions.DoActionAfterDelay(delegate
			{
				FadeGradients(CardStates.Troop, 1f, lastCardScaleTime * 0.75f);
			}, halfScaleTime + (halfScaleTime - lastCardScaleTime * 0.6f));
		}

		// Uses the real previous face, not the rewritten one, so the side card that lost focus is
		// scaled back to its start size.
		switch (previousState)
		{
		case CardStates.Spell:
			ScaleCard(CardSpellPanel.gameObject, SpellCardStartScale, lastCardScaleTime);
			break;
		case CardStates.Traits:
			ScaleCard(CardTraitsPanel.gameObject, TraitCardStartScale, lastCardScaleTime);
			break;
		}

		switch (currentState)
		{
		case CardStates.Troop:
			GWGameState.Inst.StartCoroutine(MoveCards(CardTroopPanel.gameObject, TroopCardPosition, TroopCardMovementBounce, 0.2f, Vector3.zero, currentState, lastState, true));
			break;
		case CardStates.Spell:
			GWGameState.Inst.StartCoroutine(MoveCards(CardSpellPanel.gameObject, SpellCardPosition, SpellCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));
			break;
		case CardStates.Traits:
			GWGameState.Inst.StartCoroutine(MoveCards(CardTraitsPanel.gameObject, TraitsCardPosition, TraitsCardMovementBounce, 0.2f, SideCardFocusScale, currentState, lastState, true));
			break;
		}
	}

	/// <summary>
	/// Fades all three gradients with the same settings.
	/// </summary>
	private void FadeGradients(float alpha, float duration, float delay)
	{
		Hashtable args = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);
		iTween.FadeTo(TroopCardGradient.gameObject, args);
		iTween.FadeTo(SpellCardGradient.gameObject, args);
		iTween.FadeTo(TraitCardGradient.gameObject, args);
	}

	private void FadeGradients(CardStates cardState, float alpha, float duration, float delay = 0f)
	{
		Hashtable args = iTween.Hash("alpha", alpha, "delay", delay, "time", duration);

		switch (cardState)
		{
		case CardStates.Troop:
			iTween.FadeTo(TroopCardGradient.gameObject, args);
			break;
		case CardStates.Spell:
			iTween.FadeTo(SpellCardGradient.gameObject, args);
			break;
		case CardStates.Traits:
			iTween.FadeTo(TraitCardGradient.gameObject, args);
			break;
		}
	}

	private void ScaleCard(GameObject target, Vector3 scaleTarget, float time)
	{
		iTween.ScaleTo(target, iTween.Hash("islocal", true, "x", scaleTarget.x, "y", scaleTarget.y, "easetype", iTween.EaseType.easeOutQuad, "time", time));
	}

	/// <summary>
	/// Layering during a move: every card starts at base+1, the previous face is raised by 1 and
	/// the new face by 2, so the new face is on top and the previous one sits under it.
	/// </summary>
	private void UpdateCardDepths(CardStates cardState, CardStates lastCardState)
	{
		CardSpellPanel.depth = BasePanelDepth + 1;
		CardTroopPanel.depth = BasePanelDepth + 1;
		CardTraitsPanel.depth = BasePanelDepth + 1;

		switch (lastCardState)
		{
		case CardStates.Spell:
			CardSpellPanel.depth++;
			break;
		case CardStates.Troop:
			CardTroopPanel.depth++;
			break;
		case CardStates.Traits:
			CardTraitsPanel.depth++;
			break;
		}

		switch (cardState)
		{
		case CardStates.Spell:
			CardSpellPanel.depth += 2;
			break;
		case CardStates.Troop:
			CardTroopPanel.depth += 2;
			break;
		case CardStates.Traits:
			CardTraitsPanel.depth += 2;
			break;
		}
	}

	/// <summary>
	/// Fixed layering for a face at rest. The front card is at base+3, the traits card is always
	/// lowest unless it is in front, and the troop card sits second when a side card is in front.
	/// </summary>
	private void UpdateCardDepths(CardStates cardState)
	{
		switch (cardState)
		{
		case CardStates.Troop:
			CardSpellPanel.depth = BasePanelDepth + 2;
			CardTroopPanel.depth = BasePanelDepth + 3;
			CardTraitsPanel.depth = BasePanelDepth + 1;
			break;
		case CardStates.Spell:
			CardSpellPanel.depth = BasePanelDepth + 3;
			CardTroopPanel.depth = BasePanelDepth + 2;
			CardTraitsPanel.depth = BasePanelDepth + 1;
			break;
		case CardStates.Traits:
			CardSpellPanel.depth = BasePanelDepth + 1;
			CardTroopPanel.depth = BasePanelDepth + 2;
			CardTraitsPanel.depth = BasePanelDepth + 3;
			break;
		}
	}

	/// <summary>
	/// Hides every hint and the cast button, then shows each one the flags and the troop allow. The
	/// callout sizer refresh waits for the end of the frame, after the hints have measured
	/// themselves.
	/// </summary>
	private void UpdateVisibleElements()
	{
		RecruitCallout.SetActive(false);
		CraftingCallout.SetActive(false);
		ScreenshotCallout.SetActive(false);
		ClassCallout.SetActive(false);
		RefundCallout.SetActive(false);
		UpgradeWeaponCallout.SetActive(false);
		RefundMessage.gameObject.SetActive(false);
		CastButton.gameObject.SetActive(false);

		// With both bits set the hint reads Recruit, matching OnRecruitRemoveTroopPressed.
		if ((ButtonShowFlags & ButtonFlags.Recruiting) == ButtonFlags.Recruiting)
		{
			RecruitCallout.SetText("[RECRUIT]");
			RecruitCallout.SetActive(true);
		}
		else if ((ButtonShowFlags & ButtonFlags.Removing) == ButtonFlags.Removing)
		{
			RecruitCallout.SetText("[REMOVE]");
			RecruitCallout.SetActive(true);
		}

		// With crafting allowed, the hero shows the class hint only with class progress, plus the
		// weapon upgrade hint; other troops show the crafting hint, plus the refund hint when a
		// refund is available.
		if ((ButtonShowFlags & ButtonFlags.Crafting) == ButtonFlags.Crafting)
		{
			ScreenshotCallout.SetActive(true);
			CraftingCallout.SetActive(!TroopData.IsHero);

			if (TroopData.IsHero)
			{
				GWHeroDataProgress gWHeroDataProgress = TroopData.Progress as GWHeroDataProgress;
				ClassCallout.SetActive(gWHeroDataProgress != null && gWHeroDataProgress.ClassProgress != null);
			}
			else
			{
				ClassCallout.SetActive(false);
			}

			UpgradeWeaponCallout.SetActive(TroopData.IsHero);

			if (GWGameState.Inst.UserData.IsRefundAvailable(TroopId) && !TroopData.IsHero)
			{
				RefundCallout.SetActive(true);
				RefundMessage.gameObject.SetActive(true);
			}
		}

		// The cast button needs a puzzle board and troop. If the troop can't cast yet, it starts
		// disabled and UpdateCastButtonState enables it when casting becomes possible.
		if ((ButtonShowFlags & ButtonFlags.Casting) == ButtonFlags.Casting && PuzzleUIBoard != null && PuzzleTroopData != null)
		{
			CastButton.gameObject.SetActive(true);

			if (PuzzleUIBoard.CanTroopCast(PuzzleTroopData))
			{
				CastButton.Disabled = false;
			}
			else
			{
				CastButton.Disabled = true;
				StartCoroutine(UpdateCastButtonState());
			}
		}

		HelperFunctions.DoActionAtEndOfFrame(CalloutSizer.ForceRefresh);
	}

	public void SetInvokedSlotNumber(int slotNumber)
	{
		InvokedSlotNumber = slotNumber;
	}

	/// <summary>
	/// Opens the upgrade menu for TroopId with any pending tutorial step, then clears the step.
	/// </summary>
	public void CraftTroop()
	{
		GWMenuSuperSystem.Inst.LaunchUpgradeMenu(TroopId, CraftingMenuTutorial);
		CraftingMenuTutorial = TutorialMenu.TutorialStep.Unset;
	}

	public void OpenClassMenu()
	{
		// Only opens when the hero progress has class data; otherwise the pending tutorial step is
		// kept.
		GWHeroDataProgress gWHeroDataProgress = TroopData.Progress as GWHeroDataProgress;

		if (gWHeroDataProgress != null && gWHeroDataProgress.ClassData != null)
		{
			GWMenuSuperSystem.Inst.LaunchUpgradeMenu(gWHeroDataProgress.ClassData, CraftingMenuTutorial);
			CraftingMenuTutorial = TutorialMenu.TutorialStep.Unset;
		}
	}

	/// <summary>
	/// Without a usage handler nothing happens and the card stays open.
	/// </summary>
	public void RemoveTroop()
	{
		if (TroopUsageHandler != null)
		{
			TroopUsageHandler.OnTroopUsageChanged(TroopId, false);
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		}
	}

	/// <summary>
	/// Recruits through the usage handler when one is set; otherwise recruits into the arena team
	/// in Arena mode, and throws in any other mode. Then plays the troop's selection sound.
	/// </summary>
	public void RecruitTroop()
	{
		if (TroopUsageHandler != null)
		{
			// For the hero the weapon override id is sent in place of the hero id.
			int recruitedId = ((TroopId == GWDataConstants.Troop_Hero_ID) ? TroopData.WeaponOverride : TroopId);
			TroopUsageHandler.OnTroopUsageChanged(recruitedId, true);
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
		{
			if (TroopId == GWDataConstants.Troop_Hero_ID)
			{
				// In the arena the field itself is overwritten with the weapon id, so later reads
				// of TroopId in this method use the weapon id.
				TroopId = TroopData.WeaponOverride;
			}

			GWGameState.Inst.AttackingTeam.RecruitTroop(InvokedSlotNumber, TroopId);
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopActiveMenu();
			PuzzleIntroMenu puzzleIntroMenu = MenuSystem.FindMenuByType(typeof(PuzzleIntroMenu)) as PuzzleIntroMenu;
			// The arena path expects both the intro menu and the troop select menu to be open and
			// calls each directly.
			puzzleIntroMenu.ArenaTroopAdded();
			ArenaTroopSelect arenaTroopSelect = MenuSystem.FindMenuByType(typeof(ArenaTroopSelect)) as ArenaTroopSelect;
			arenaTroopSelect.GetNextTroop();
		}
		else
		{
			throw new InvalidOperationException("TroopInfoMenu.RecruitTroop : TroopUsageHandler is null");
		}

		GWTroopData troop = GWGameState.Inst.WorldData.GetTroop(TroopId);

		// A known troop plays its own selection sound; the hero id plays the user's hero sound
		// with a "_Select" suffix.
		if (troop != null)
		{
			SoundManager.Inst.PlayByPath("Sounds/Troops/" + troop.SoundSelection);
		}
		else if (TroopId == GWDataConstants.Troop_Hero_ID)
		{
			SoundManager.Inst.PlayByPath(GWGameState.Inst.UserData.GetSoundFile(-1) + "_Select");
		}
	}

	public void ShowTrainMenu()
	{
	}

	/// <summary>
	/// Hands the puzzle troop to OnCastButtonPressed listeners, then plays the button sound and
	/// closes this menu.
	/// </summary>
	public void CastSpell()
	{
		OnCastButtonPressed(PuzzleTroopData);
		SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
		MenuSystem.PopActiveMenu();
	}

	public void OnScreenShotButtonPressed()
	{
		if ((ButtonShowFlags & ButtonFlags.Crafting) != ButtonFlags.Crafting)
		{
			return;
		}

		// For the hero the photo mode shows the current weapon's id, falling back to TroopId when
		// there is no weapon.
		int photoTroopId = TroopId;

		if (TroopData != null && TroopData.IsHero)
		{
			Weapon weapon = TroopData.GetWeapon();
			photoTroopId = ((weapon != null) ? weapon.Id : photoTroopId);
		}

		GWMenuSuperSystem.Inst.LaunchPhotoModeMenu(photoTroopId);
	}

	private void Update()
	{
		UpdateControllerScrolling();
	}

	/// <summary>
	/// Scrolls the class info list from the controller only while that group is visible and a
	/// controller is the active input.
	/// </summary>
	private void UpdateControllerScrolling()
	{
		if (ClassInfoGroup.activeInHierarchy && ClassInfoScrollingList.ShouldMove && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller)
		{
			ClassInfoScrollingList.UpdateControllerScrolling(ClassInfoScrollSpeed);
		}
	}

	/// <summary>
	/// At the end of the frame, re-applies each hint's current visibility so visible hints
	/// re-measure for the new input type, then lays out the callout row again. Hidden hints stay
	/// hidden.
	/// </summary>
	public void OnControlMethodChanged(GameController.InputType newControlScheme)
	{
		HelperFunctions.DoActionAtEndOfFrame(delegate
		{
			if (ClassCallout.Parent != null)
			{
				ClassCallout.SetActive(ClassCallout.Parent.gameObject.activeSelf);
			}

			if (UpgradeWeaponCallout.Parent != null)
			{
				UpgradeWeaponCallout.SetActive(UpgradeWeaponCallout.Parent.gameObject.activeSelf);
			}

			if (CraftingCallout.Parent != null)
			{
				CraftingCallout.SetActive(CraftingCallout.Parent.gameObject.activeSelf);
			}

			if (RecruitCallout.Parent != null)
			{
				RecruitCallout.SetActive(RecruitCallout.Parent.gameObject.activeSelf);
			}

			if (RefundCallout.Parent != null)
			{
				RefundCallout.SetActive(RefundCallout.Parent.gameObject.activeSelf);
			}

			if (ScreenshotCallout.Parent != null)
			{
				ScreenshotCallout.SetActive(ScreenshotCallout.Parent.gameObject.activeSelf);
			}

			CalloutSizer.ForceRefresh();
		});
	}
}

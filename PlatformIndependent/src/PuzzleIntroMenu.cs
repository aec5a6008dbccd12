/*
 * Builds and runs the pre-battle screen, which shows the attacking and defending teams, the
 * difficulty selector, arena progress or live-event bounty points, and then starts the battle.
 * InitialiseMenuData defers Init to the end of the frame, and Init relies on the two team lists
 * that Start creates. Init sets the mode, difficulty and tutorial state, then fills the arena
 * widgets, title, battle button and team lists. Controller input goes first to shortcuts, then to
 * the focused team list, then to the menu's own buttons. StartBattle hands off to
 * StartBattleCoroutine, which validates the team, sends the start request and analytics, swaps
 * assets and launches the puzzle battle. The ActionStarted and BattleStarted flags keep these
 * steps from overlapping and from being disturbed by data refreshes.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Port;

/// <summary>
/// Implements TeamListParent so the attacker and defender TeamList instances can report focus
/// changes, UI blocking and events back to this menu.
/// </summary>
public class PuzzleIntroMenu : GWMenu, TeamListParent
{
	/// <summary>
	/// Init overwrites this field. ArenaSetup never stays stored here, because Init turns it into
	/// Arena with PickArenaTroops set.
	/// </summary>
	public Modes Mode = Modes.Battle;

	public TeamList TeamListPrefab;
	public LoadingPopup LoadingPopupPrefab;
	public PuzzleUI PuzzleUIPrefab;

	public UILabel KingdomTitle;
	public UILabel SubText;
	public DifficultyElements Difficulty;
	public TroopFilterElements TroopFilter;
	public GameObject AttackerGroup;
	public GameObject DefenderGroup;
	public GWButtonCurrency BattleButton;
	public GameObject CloseButtonGroup;
	public GameObject ChatButtonGroup;
	public GWButton HelpButton;
	public UITexture BattleIcon;

	public GameObject ArenaGroup;
	public UISprite[] ArenaWins;
	public UISprite[] ArenaLosses;
	public GameObject UIBlocker;
	public UISprite UIBlockerSprite;

	public GameObject ArenaRewardsGroup;
	public GameObject[] ArenaRewards;
	public UILabel ArenaDifficulty;
	public GWButton ArenaRewardsBtn;
	public GWButton WeaponBtn;
	public GWButton RetireBtn;
	public ArenaTroopSelect ArenaTroopSelectPrefab;
	public RewardBannersMenu RewardsListMenuPrefab;
	public ChestOpenMenu ArenaBuyTroopsMenuPrefab;
	/// <summary>
	/// Each prefab here is preloaded into the object pool just before the puzzle battle launches.
	/// </summary>
	public PoolableObject[] PreloadEffectsPrefabs;

	public GameObject BountyPointsGroup;
	public UILabel BountyBasePointsLabel;
	public UILabel BountyMultiplierLabel;

	/// <summary>
	/// Start overwrites both list fields with freshly created instances, so any value assigned in
	/// the inspector is replaced.
	/// </summary>
	public TeamList TeamListAttacker;
	public TeamList TeamListDefender;

	/// <summary>
	/// These three shortcuts read through GWGameState.Inst on every access, so they always reflect
	/// the current game state rather than a value cached at Init.
	/// </summary>
	private GWUserData UserData { get { return GWGameState.Inst.UserData; } }
	private GWGameState.BattleModes BattleMode { get { return GWGameState.Inst.BattleMode; } }
	private GWEconomyModel Economy { get { return GWGameState.Inst.EconomyModel; } }

	private bool IsArena { get { return this.Mode == Modes.Arena; } }
	private bool IsDelve { get { return this.Mode == Modes.Delve; } }
	/// <summary>
	/// True once the arena run holds a positive reward. It hides the retire button, relabels the
	/// battle button as rewards, and makes StartBattle complete the arena instead of fighting.
	/// </summary>
	private bool IsArenaOver { get { return UserData.ProgressArena != null && 0 < UserData.ProgressArena.Reward; } }
	/// <summary>
	/// Set only when Init receives ArenaSetup. Init clears it again after pushing the troop
	/// selection menu, so it takes effect once.
	/// </summary>
	private bool PickArenaTroops { get; set; }
	private bool IsLiveEvent { get { return this.Mode == Modes.LiveEvents; } }


	/// <summary>
	/// Set when StartBattleCoroutine passes all its checks, so that OnRefresh stops rebuilding the
	/// attacker team while the battle request is in flight. It is reset when the request fails and
	/// whenever OnEnter runs.
	/// </summary>
	private bool BattleStarted = false;
    /// <summary>
    /// Compared with the player's gold before starting, and sent as the cost in the start-battle
    /// request.
    /// </summary>
    private int CostOfBattle = 0;
	/// <summary>
	/// Mirrors the team list's BlockUI request. While it is true, the back, difficulty and bumper
	/// shortcuts are skipped, but events are still forwarded to the active team list.
	/// </summary>
	private bool IsBlocked;
	private bool ShowAddTroopTutorial;
	/// <summary>
	/// Remembers whether the rewards button was focused when DPadLeft left the right-hand column,
	/// so that DPadRight can return focus to the same button.
	/// </summary>
	private bool returnToShowRewards;
    /// <summary>
    /// Set by BlockUI whenever the battle mode is Arena. CloseMenu then saves the arena troops
    /// before leaving, and SaveArenaLoader clears the flag once the save has finished.
    /// </summary>
    private bool arenaTroopsChanged;
	/// <summary>
	/// Handle of the running win/loss animation. The coroutine clears it on its last line, so a
	/// non-null value means an earlier run was stopped before it finished.
	/// </summary>
	private Coroutine arenaProgressAnimation;
	private bool HideButtonsForTutorial;
	private bool IgnoreUnloadAssets;
	/// <summary>
	/// Optional menu type to pop back to. CloseMenu uses it once and clears it.
	/// </summary>
	private System.Type OnClosePopToMenu;

	/// <summary>
	/// Difficulty read from user data at Init. At battle start, a difference from the current level
	/// is what triggers the changeDifficulty event.
	/// </summary>
	private int DifficultyLevelOnPush { get; set; }
	private int DifficultyLevel { get; set; }
	private bool DifficultyLocked { get; set; }
	/// <summary>
	/// Used as the modulus when difficulty wraps around, so it must be positive.
	/// </summary>
	private int NumDifficultyLevels { get { return Economy.DifficultySettings.Length; } }
	public int GetCurrentDifficulty() { return DifficultyLevel; }
	
	/// <summary>
	/// The team list that currently receives controller input. It is null while focus sits on the
	/// menu's own buttons, and OnTeamListEvent sets it back to null on FocusLost.
	/// </summary>
	private TeamList ActiveTeam { get; set; }
	/// <summary>
	/// Guards the asynchronous actions (starting, saving, completing the arena). While it is set,
	/// OnControllerEvent swallows every controller event.
	/// </summary>
	public bool ActionStarted { get; set; }

	private enum FadeModes { None = 0, FadeIn, FadeOut }
	/// <summary>
	/// The fade fields are driven each frame by Update. FadeIn, FadeAndDeactivate and
	/// ActivateAndFade set them.
	/// </summary>
	private FadeModes FadeMode { get; set; }
	private float FadeDuration { get; set; }
	private float FadeElapsed { get; set; }

	private UIPanel _UIPanel;
	/// <summary>
	/// Lazily caches the panel component. Start reads its depth to layer the team lists: the
	/// attacker list at depth + 5 draws above the defender list at depth + 1.
	/// </summary>
	private UIPanel UIPanel
	{
		get
		{
			if (_UIPanel == null)
			{
				_UIPanel = this.GetComponent<UIPanel>();
			}

			return _UIPanel;
		}
	}

	/// <summary>
	/// Creates both team lists under their group transforms and subscribes to data and input-scheme
	/// changes. OnDestroy removes both subscriptions.
	/// </summary>
	private void Start()
	{
		this.TeamListAttacker = TeamList.Create(this, this.TeamListPrefab.gameObject, this.AttackerGroup.transform, this.UIPanel.depth + 5);
		this.TeamListDefender = TeamList.Create(this, this.TeamListPrefab.gameObject, this.DefenderGroup.transform, this.UIPanel.depth + 1);

		GWGameState.Inst.OnUserDataChanged += this.OnRefresh;

		GameController.OnPrimaryControlMethodChanged += OnControllerSchemeChanged;
	}

	private void OnDestroy()
	{
		// The game state may already be gone during teardown, so the unsubscribe is guarded.
		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= this.OnRefresh;
		}

		GameController.OnPrimaryControlMethodChanged -= OnControllerSchemeChanged;
	}

	/// <summary>
	/// Rebuilds only the attacker list, choosing the team source and flags by mode in the same way
	/// as SetupTeamLists. It then re-activates the focused list so its controller highlight
	/// survives the rebuild.
	/// </summary>
	private void OnRefresh()
	{
		if (this.BattleStarted)
		{
			// IF the battle has started, and data refreshed, don't recreate the team
			return;
		}

		if (this.TeamListAttacker != null)
		{
			if (IsArena)
			{
				this.TeamListAttacker.Init(GWGameState.Inst.AttackingTeam, TeamList.ConfigFlags.ArenaTeam);
			}
			else if (IsDelve)
			{
				Team team = null;
				TeamList.ConfigFlags flags;
				GetDelveTeamData(out team, out flags);
				this.TeamListAttacker.Init(team, flags);
			}
			else if (IsLiveEvent)
			{
				this.TeamListAttacker.Init(GWGameState.Inst.AttackingTeam, TeamList.ConfigFlags.ExternalPlayerAttackingTeam);

				LiveEventsData eventsData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
				if (eventsData != null && eventsData.Type == LiveEventsData.EventType.Bounty)
				{
					// The multiplier text is recomputed because a data refresh can change the
					// event data it is summed from.
					this.BountyMultiplierLabel.text = "x" + GetBountyPointsMultiplierFromTeam(eventsData);
				}
			}
			else
			{
				this.TeamListAttacker.Init(UserData, UserData.LastSelectedTeam, TeamList.ConfigFlags.AttackingTeam);
			}
		}

		if (this.ActiveTeam != null)
		{
			// The same call the menu makes whenever it hands focus to a list.
			this.ActiveTeam.OnControllerEvent(null, true);
		}
	}

	/// <summary>
	/// Sizes the battle button and its label for the current primary input: 750 wide for touch and
	/// 1400 otherwise. The handler reads the controller's current type rather than the passed
	/// value.
	/// </summary>
	private void OnControllerSchemeChanged(GameController.InputType newInputType)
	{
		int width = BattleButton.Background.width;
		if(GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
			width = 750;
		else
			width = 1400;

		BattleButton.Background.width = width;
		BattleButton.Label.width = width;
	}

	/// <summary>
	/// Missing data, or data of another type, falls back to Battle mode and leaves
	/// IgnoreUnloadAssets unchanged.
	/// </summary>
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData gwMenuData = menuData as InitData;
		Modes initMode = Modes.Battle;
		if(gwMenuData != null)
		{
			initMode = gwMenuData.InitMode;
			IgnoreUnloadAssets = gwMenuData.IgnoreUnloadAssets;
		}

		// Init is delayed to the end of the frame. It needs the team lists that Start creates and
		// calls Init on them.
		HelperFunctions.DoActionAtEndOfFrame(() => {
			Init(initMode);
		});
	}

    /// <summary>
    /// Runs each time the menu is entered. It clears BattleStarted, blocks opponent fights from the
    /// profile menu until OnPop, and refreshes teams that may have changed while another menu was
    /// on top.
    /// </summary>
    public override void OnEnter()
    {
		ProfileMenu.CanFightOpponent = false;
        this.BattleStarted = false;

		GWMusicStateManager.Inst.State = GWMusicStateManager.eState.EVENT_SETUP;
		// Restarts the win/loss animation only when an earlier run was cut off before it finished,
		// for example because the object was deactivated for the battle.
		if(arenaProgressAnimation != null && IsArena)
		{
			arenaProgressAnimation = StartCoroutine(DisplayArenaAnimation(UserData.ProgressArena.Wins, UserData.ProgressArena.Losses, 0.3f, 1));
		}

		// Outside the arena, the attacker list is rebuilt when the player selected a different
		// team elsewhere. Delve teams are rebuilt on every entry.
		if(!IsArena && this.TeamListAttacker != null && 
				TeamListAttacker.SelectedTeam != null && TeamListAttacker.SelectedTeam.TeamIndex != UserData.LastSelectedTeam)
		{
			OnRefresh();
		}

		if(this.IsDelve)
		{
			OnRefresh();
		}

		// Deferred to the end of the frame, like Init, so the button is rebuilt after the data it
		// reads has settled.
		HelperFunctions.DoActionAtEndOfFrame(SetupBattleButton);

        base.OnEnter();
    }

    public override void OnPop()
    {
		ProfileMenu.CanFightOpponent = true;
        base.OnPop();
    }

    /// <summary>
    /// Resets the defense override and the battle mode to Quest before leaving. Unsaved arena
    /// troops take priority: the menu is closed only after SaveArenaLoader finishes. Otherwise it
    /// pops to the stored menu type, or falls back to the base close.
    /// </summary>
    public override void CloseMenu()
	{
		GWGameState.Inst.DefenseTeamOverride.IsActive = false;
		GWGameState.Inst.BattleMode = GWGameState.BattleModes.Quest;

		System.Type pOnCloseTarget = this.OnClosePopToMenu;
		this.OnClosePopToMenu = null;

        // ExitMenuAfterArenaSave calls CloseMenu again once the save has cleared
        // arenaTroopsChanged, so the second call takes one of the other branches.
        if(arenaTroopsChanged)
        {
			StartCoroutine(ExitMenuAfterArenaSave());
        }
		else if (pOnCloseTarget != null)
		{
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PopToMenu(pOnCloseTarget);

		}
		else
		{
			base.CloseMenu();
		}
    }

	/// <summary>
	/// Sets the mode and difficulty first, because SetupForArena shows the arena difficulty text
	/// for the current level. It then builds the title, battle button and team lists, and decides
	/// which of the difficulty, bounty and filter panels to show.
	/// </summary>
	public void Init(Modes mode)
	{
		this.Mode = mode;

		// ArenaSetup (and RecruitTroops, which shares its value) becomes Arena with troop picking
		// requested.
		if(this.Mode == Modes.ArenaSetup)
		{
			this.PickArenaTroops = true;
			this.Mode = Modes.Arena;
		}

        this.DifficultyLevel = UserData.Difficulty;
        this.DifficultyLevelOnPush = this.DifficultyLevel;

		// Buttons and the difficulty selector are hidden during the battle tutorial, until
		// tutorials are complete, and for two specific quest ids in Quest mode.
		this.HideButtonsForTutorial = GWGameState.Inst.UserData.IsBattleTutorial() || 
			!GWGameState.Inst.UserData.IsTutorialComplete() || 
			(GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest && (GWGameState.Inst.UserData.CurrentQuestId == 9000 || GWGameState.Inst.UserData.CurrentQuestId == 9001));
		

		this.SetupForArena();
        this.UpdateTitle();

		this.SetupBattleButton();
		this.SetupTeamLists();


		if (this.HideButtonsForTutorial)
		{
			this.CloseButtonGroup.SetActive(false);
			this.ChatButtonGroup.SetActive(false);
			this.HelpButton.gameObject.SetActive(false);
		}

		bool showAttackerFilter = false;

		// hide difficulty on pvp battles
		if ((GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && !GWGameState.Inst.IsCasual)  || 
			GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon ||
			GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents ||
			GWGameState.Inst.IsDelveMode())
		{
			this.DifficultyLocked = true;
			this.Difficulty.DifficultyGroup.SetActive(false);

			if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
			{
				LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
				KingdomBattle battle = GWGameState.Inst.CurrentBattle;

				// Bounty points need a current battle whose id is a valid index into the event's
				// battle array. A bounty event without one matches neither branch, so
				// BountyPointsGroup keeps its previous active state.
				if(eventData != null && eventData.Type == LiveEventsData.EventType.Bounty && battle != null && battle.Id < eventData.BattleArray.Length && battle.Id >= 0)
				{
					LiveEventsReward reward = eventData.GetStageData(battle.Id);
					if(reward != null)
					{
						this.BountyPointsGroup.SetActive(true);
						BountyBasePointsLabel.TextId("[%_POINTS_EARNED]", reward.Points);
						BountyMultiplierLabel.text = "x" + GetBountyPointsMultiplierFromTeam(eventData);
					}
					else
					{
						this.BountyPointsGroup.SetActive(false);
					}
				}
				else if(eventData == null || eventData.Type != LiveEventsData.EventType.Bounty)
				{
					this.BountyPointsGroup.SetActive(false);
					showAttackerFilter = true;
				}
			}
			else if(GWGameState.Inst.IsDelveMode())
			{
				showAttackerFilter = true;
			}
		}
        else
        {
			this.BountyPointsGroup.SetActive(false);
            // Tutorials hide the selector and also lock it, so the shoulder-button callouts and
            // the bumper shortcut are disabled as well.
            this.Difficulty.DifficultyGroup.SetActive(!this.HideButtonsForTutorial);
			this.DifficultyLocked = this.HideButtonsForTutorial;
            this.Difficulty.Init(this.DifficultyLevel, !this.DifficultyLocked);
        }

		this.TroopFilter.FilterGroup.SetActive(showAttackerFilter);
		if(showAttackerFilter)
		{
			// The filter panel is filled from the game state's current kingdom, troop type and
			// mana color filters.
			this.TroopFilter.UpdateFilterFromGameState();
		}

		// The battle button is the default focus, and StartBattle only proceeds outside the arena
		// while it is selected.
		this.SelectedElement = BattleButton;

		// Arena troop picking replaces the tutorials on this entry. The flag is cleared so a later
		// Init does not open the selection menu again.
		if (this.IsArena && this.PickArenaTroops)
		{
			this.PushMenu(this.ArenaTroopSelectPrefab);
			this.PickArenaTroops = false;
		}
		else
		{
			ShowTutorials();
		}

		// PvP battles report rich presence: revenge battles as defending, all others as invading.
		if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP)
		{
			if(GWGameState.Inst.PvPUserData.Revenge)
			{
				RichPresenceMgr.Inst.SetRichPresence("Defend");
			}
			else
			{
				RichPresenceMgr.Inst.SetRichPresence("Invade");
			}
		}
	}

	/// <summary>
	/// Convenience overload for callers that only need the team. The configuration flags are
	/// discarded.
	/// </summary>
	private void GetDelveTeamData(out Team team, bool overwriteTroops = false)
	{
		TeamList.ConfigFlags flags; //unused
		GetDelveTeamData(out team, out flags, overwriteTroops);
	}

	/// <summary>
	/// Reads the delve team from the current delve progress. An empty name is replaced in place
	/// with the localized delve name. With overwriteTroops set and the delve past preparation, the
	/// override troop ids are copied into the team's slots by index, so the team must have at least
	/// as many slots as the override array. The flags show banner, renown and attacking details
	/// during preparation and the external-player layout afterwards. Without delve data, team is
	/// null and no flags are set.
	/// </summary>
	private void GetDelveTeamData(out Team team, out TeamList.ConfigFlags configuration, bool overwriteTroops = false)
	{
		DelveDataProgress delveData = GWGameState.Inst.GetCurrentDelveDataProgress();
		team = null;
		configuration = 0;
		if(delveData != null)
		{
			team = delveData.DelveTeam;
			if(team != null)
			{
				if(string.IsNullOrEmpty(team.Name))
					team.Name = LocalizationMgr.GetText("[DELVE]");

				if(overwriteTroops && delveData.Status != DelveDataProgress.ProgressStatus.Preparation && team.TeamOverrideData != null && team.TeamOverrideData.Troops != null)
				{
					for(int i = 0; i < team.TeamOverrideData.Troops.Length; ++i)
					{
						team.Troops[i] = team.TeamOverrideData.Troops[i].Id;
					}
				}
			}
				
			configuration = delveData.Status == DelveDataProgress.ProgressStatus.Preparation ? (TeamList.ConfigFlags.BannerColour | TeamList.ConfigFlags.KingdomRenown | TeamList.ConfigFlags.AttackingTeam) : TeamList.ConfigFlags.ExternalPlayerAttackingTeam;
		}
	}

	/// <summary>
	/// Fills both team lists for the mode. The arena hides the defender list entirely.
	/// </summary>
	private void SetupTeamLists()
	{
		if (this.IsArena)
		{ 
			this.TeamListAttacker.Init(GWGameState.Inst.AttackingTeam, TeamList.ConfigFlags.ArenaTeam);
			this.TeamListDefender.gameObject.SetActive(false);
		}
		else if(IsDelve)
		{
			// load delve team
			Team delveTeam = null;
			TeamList.ConfigFlags configFlags;
			GetDelveTeamData(out delveTeam, out configFlags);

			// With no delve team yet, an empty team carrying the localized delve name is shown, so
			// the list still has something to render.
			if(delveTeam == null)
			{
				configFlags = TeamList.ConfigFlags.ExternalPlayerAttackingTeam;

				Team defaultTeam = new Team();
				defaultTeam.Name = LocalizationMgr.GetText("[DELVE]");
				this.TeamListAttacker.Init(defaultTeam, configFlags);
			}
			else
			{
				this.TeamListAttacker.Init(delveTeam, configFlags);
			}

			GWGameState gameState = GWGameState.Inst;
			// Scouting requires a positive scout cost, a hero level strictly above the configured
			// threshold, and a non-training battle. For example, with a threshold of 10 a level 10
			// hero cannot scout but a level 11 hero can.
			bool scoutable = gameState.UserData.ScoutCost > 0 && 
				gameState.UserData.Level > gameState.Features.Hero_Level_To_Begin_Scout && 
				!GWGameState.Inst.IsTraining;
			
			TeamList.ConfigFlags defenderFlags = (scoutable ? (TeamList.ConfigFlags.BannerColour | TeamList.ConfigFlags.KingdomRenown | TeamList.ConfigFlags.Power | TeamList.ConfigFlags.Scoutable) : (TeamList.ConfigFlags.BannerColour | TeamList.ConfigFlags.KingdomRenown | TeamList.ConfigFlags.Power));
			this.TeamListDefender.Init(gameState.DefendingTeam, defenderFlags);
		}
		else
		{
			// Live events show the event's own attacking team. Other modes show the user's last
			// selected team.
			if(IsLiveEvent)
			{
				this.TeamListAttacker.Init(GWGameState.Inst.AttackingTeam, TeamList.ConfigFlags.ExternalPlayerAttackingTeam);
			}
			else
			{
				this.TeamListAttacker.Init(UserData, UserData.LastSelectedTeam, TeamList.ConfigFlags.AttackingTeam);
			}

			if(HideButtonsForTutorial)
			{
				this.TeamListAttacker.ScoutButton.gameObject.SetActive(false);
			}

			GWGameState gameState = GWGameState.Inst;
			bool scoutable = gameState.UserData.ScoutCost > 0 && 
				gameState.UserData.Level > gameState.Features.Hero_Level_To_Begin_Scout && 
				!GWGameState.Inst.IsTraining;
			
			TeamList.ConfigFlags defenderFlags = (scoutable ? (TeamList.ConfigFlags.BannerColour | TeamList.ConfigFlags.KingdomRenown | TeamList.ConfigFlags.Power | TeamList.ConfigFlags.Scoutable) : (TeamList.ConfigFlags.BannerColour | TeamList.ConfigFlags.KingdomRenown | TeamList.ConfigFlags.Power));
			// In PvP, the defender list is built from the opponent's user data and their defense
			// team index rather than from the game state's defending team.
			if(gameState.BattleMode == GWGameState.BattleModes.PvP && gameState.PvPUserData != null)
				this.TeamListDefender.Init(gameState.PvPUserData, gameState.PvPUserData.GetDefenseTeamIndex(), defenderFlags);
			else
				this.TeamListDefender.Init(gameState.DefendingTeam, defenderFlags);
		}
	}

	/// <summary>
	/// Runs only in Battle mode and picks at most one tutorial: adding the tutorial troop first,
	/// otherwise the weapon tutorial. Touch input anchors an interactive tutorial on the attacker
	/// list's callout button. Controller input focuses the attacker list and prompts the West
	/// button instead.
	/// </summary>
	private void ShowTutorials()
	{
		if (this.Mode != Modes.Battle)
		{
			// No tutorials for other battles
			return;
		}

		GWMenuSuperSystem menuSystem = GWMenuSuperSystem.Inst;

		GWButton button = this.TeamListAttacker.CalloutTouchButtonBackground;
		Vector3 buttonPosition = GetPositionOfChildRelativeToMenu(button.gameObject);
		// Both the callout button and its label are passed as excluded objects to the tutorial
		// menu.
		GameObject[] excludedTutorialObjects = new GameObject[2]
		{
			button.gameObject,
			this.TeamListAttacker.CalloutLabel.gameObject
		};
		
		SetShowTutorialAddTroop();
		if (ShowAddTroopTutorial)
		{
			// The second add-troop step is chosen once the first troop-menu step is done.
			// ShowAddTroopTutorial guarantees that at least one of the two steps is still
			// incomplete.
			TutorialMenu.TutorialStep addTroopStep = TutorialMenu.TutorialStep.PuzzleIntroAddTroop;
			if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop))
			{
				addTroopStep = TutorialMenu.TutorialStep.PuzzleIntroAddTroop;
			}
			else if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop2))
			{
				addTroopStep = TutorialMenu.TutorialStep.PuzzleIntroAddTroop2;
			}

			if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
			{
				menuSystem.LaunchInteractionTutorialMenu(addTroopStep, ref button, buttonPosition.x, buttonPosition.y, false,
					null, TutorialMenu.HorizontalAlignments.Automatic,
					TutorialMenu.VerticalAlignments.Automatic, excludedTutorialObjects);

			}
			else
			{
				this.ActiveTeam = this.TeamListAttacker;

				this.ActiveTeam.OnControllerEvent(null, true);

				menuSystem.LaunchTutorialMenu(addTroopStep, buttonPosition.x, buttonPosition.y, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, 
					false, new GameController.Buttons[] { GameController.Buttons.West }, null, false);
			}

		}
		else if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.WeaponMorePowerful) && UserData.WeaponsOwned.Length > 1 && UserData.Level < 6)
		{
			if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
			{
				menuSystem.LaunchInteractionTutorialMenu(TutorialMenu.TutorialStep.WeaponMorePowerful, ref button, buttonPosition.x, buttonPosition.y, false,
					null, TutorialMenu.HorizontalAlignments.Automatic,
					TutorialMenu.VerticalAlignments.Automatic, excludedTutorialObjects);
			}
			else
			{	
				this.ActiveTeam = this.TeamListAttacker;

				this.ActiveTeam.OnControllerEvent(null, true);
				menuSystem.LaunchTutorialMenu(TutorialMenu.TutorialStep.WeaponMorePowerful, buttonPosition.x, buttonPosition.y, TutorialMenu.HorizontalAlignments.Center, TutorialMenu.VerticalAlignments.Above, false,
					new GameController.Buttons[] { GameController.Buttons.West }, null, false);
			}
		}
	}

	/// <summary>
	/// In the arena, this swaps the subtitle for the win/loss group, shows the retire button only
	/// while the run is still going, and starts the win/loss animation. Other modes hide both arena
	/// groups.
	/// </summary>
	private void SetupForArena()
	{
		if(this.IsArena)
		{
			this.SubText.gameObject.SetActive(false);

			this.ArenaGroup.gameObject.SetActive(true);

			this.RetireBtn.gameObject.SetActive(!IsArenaOver);
			this.RetireBtn.Label.gameObject.SetActive(!IsArenaOver);

            if (IsArenaOver)
            {
                this.BattleIcon.gameObject.SetActive(false);
				this.ArenaRewardsGroup.gameObject.SetActive(true);

				BattleButton.Label.TextId("[REWARDS]");
				
				//Hide All Text
				for(int i = 0; i < ArenaRewards.Length; i++)
				{
					ArenaRewards[i].gameObject.SetActive(false);
				}

				// One reward text is shown by win count: 0 or 1 wins use entry 0, 2 wins entry 1,
				// 3 wins entry 2, and anything higher entry 3. For example, 5 wins shows entry 3,
				// so ArenaRewards needs at least four entries.
				if(UserData.ProgressArena.Wins <= 1) //0-1 Wins
				{
					ArenaRewards[0].gameObject.SetActive(true);
				}
				else if(UserData.ProgressArena.Wins == 2) //2 Wins
				{
					ArenaRewards[1].gameObject.SetActive(true);
				}
				else if (UserData.ProgressArena.Wins == 3) //3 Wins
				{
					ArenaRewards[2].gameObject.SetActive(true);
				}
				else //4-8 Wins
				{
					ArenaRewards[3].gameObject.SetActive(true);
				}
	
            }
            else
            {
				ArenaRewardsGroup.gameObject.SetActive(false);
            }

			arenaProgressAnimation = StartCoroutine(DisplayArenaAnimation(UserData.ProgressArena.Wins, UserData.ProgressArena.Losses, 0.3f, 1));
			UpdateArenaDifficultyText(this.DifficultyLevel);

		}
		else
		{
			this.ArenaGroup.gameObject.SetActive(false);
			this.ArenaRewardsGroup.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Animates the win icons first and the loss icons after totalDuration, staggering each icon by
	/// totalDuration divided by the number of win icons. For example, 1 second over 8 icons starts
	/// one every 0.125 s. Earned icons end fully opaque and the rest at 0.25 alpha.
	/// </summary>
	private IEnumerator DisplayArenaAnimation(int winCount, int lossCount, float winDuration = 0.3f, float totalDuration = 1f)
	{	
		if(winCount < 0 || winCount > ArenaWins.Length)
		{
			// Negative counts are treated as zero.
			winCount = winCount < 0 ? 0 : ArenaWins.Length - 1;
		}

		float intervalDuration = totalDuration / ArenaWins.Length;

		// Reset values
		for (int j = 0; j < ArenaLosses.Length; j++)
		{
			ArenaLosses[j].alpha = 0;
		}

		for (int i = 0; i < ArenaWins.Length; i++)
		{
			bool shouldShow = i < winCount;

			// Every icon starts at zero scale and grows in, so the animation is the only thing
			// that makes it visible.
			ArenaWins[i].transform.localScale = Vector3.zero;
			ArenaWins[i].alpha = shouldShow ? 1 : 0.25f;
			
			AnimateWinLossIcon(ArenaWins[i].gameObject, shouldShow, winDuration, intervalDuration, intervalDuration * i);
		}

		yield return new WaitForSeconds(totalDuration);

		for (int i = 0; i < ArenaLosses.Length; i++)
		{
			bool shouldShow = i < lossCount;

			ArenaLosses[i].transform.localScale = Vector3.zero;
			ArenaLosses[i].alpha = shouldShow ? 1 : 0.25f;
			
			AnimateWinLossIcon(ArenaLosses[i].gameObject, shouldShow, winDuration, intervalDuration, intervalDuration * i);
		}
		
		arenaProgressAnimation = null;
	}

	/// <summary>
	/// Earned icons overshoot to 1.33 scale in half the duration, then settle back to 1 after a
	/// pause of twice the duration. For example, with 0.3 s the pop takes 0.15 s and the settle
	/// starts at delay + 0.6 s. Other icons simply grow to 1 in half the duration.
	/// </summary>
	private void AnimateWinLossIcon(GameObject icon, bool showLonger, float duration, float intervalDuration, float delay)
	{
		if (showLonger)
		{
			iTween.ScaleTo(icon, iTween.Hash("isLocal", true, "scale", Vector3.one * 1.33f, "time", duration * 0.5f, "easetype", iTween.EaseType.easeOutQuart, "delay", delay));
			iTween.ScaleTo(icon, iTween.Hash("isLocal", true, "scale", Vector3.one, "time", duration, "easetype", iTween.EaseType.easeOutSine, "delay", delay + duration * 2));
		}
		else
		{
			iTween.ScaleTo(icon, iTween.Hash("isLocal", true, "scale", Vector3.one, "time", duration * 0.5f, "easetype", iTween.EaseType.easeOutSine, "delay", delay));
		}
	}

    /// <summary>
    /// Advances a linear alpha fade on the panel. Elapsed time is clamped to the duration, so the
    /// final frame lands exactly on 1 or 0 before the mode returns to None. For example, fading out
    /// over 0.5 s gives alpha 0.5 at 0.25 s.
    /// </summary>
    public void Update()
    {
		if(FadeMode != FadeModes.None)
		{
			FadeElapsed += Time.deltaTime;
			if(FadeElapsed > FadeDuration)
			{
				FadeElapsed = FadeDuration;
			}

			float fadeValue = (float)FadeElapsed / FadeDuration;
			if (FadeMode == FadeModes.FadeIn)
			{
				this.UIPanel.alpha = fadeValue;
			}
			else
			{
				float opacity = 1.0f - fadeValue;
				this.UIPanel.alpha = opacity;
			}

			if(FadeElapsed >= FadeDuration)
			{
				FadeMode = FadeModes.None;
			}
		}
    }

	/// <summary>
	/// Handles input in a fixed order: while busy, everything is swallowed; when unblocked, the
	/// back, West, North and bumper shortcuts come next; then the focused team list; then the D-pad
	/// moves focus between the lists and the side buttons; and finally the left stick click opens
	/// help. Anything left over goes to the base menu.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (this.ActionStarted || InputBlocked)
        {
            return true;
        }
		if (!this.IsBlocked )
		{
			if (controllerEvent.IsBackButton)
			{
				this.CloseMenu();
				return true;
			}
			else if (controllerEvent.Button == GameController.Buttons.West && 
				GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena && 
				this.ActiveTeam == this.TeamListAttacker &&
				this.TeamListAttacker.UIMode == TeamList.UIModes.TroopSelect &&
				!this.TeamListAttacker.ChangingUIMode) {
				// FORCE switch back to team select mode even though there is no reason to change control modes really. 
				this.TeamListAttacker.OnControllerEvent(controllerEvent);
				return true;
			}
			else if(controllerEvent.Button == GameController.Buttons.North && !this.DifficultyLocked)
			{
				this.ToggleDifficultyHelp();
			}

			if(controllerEvent.IsBumperButton && !this.DifficultyLocked)
			{
				// The left bumper lowers the difficulty by one and the other bumper raises it.
				// AdjustDifficultyLevel wraps the value at both ends.
				int change = controllerEvent.Button == GameController.Buttons.LeftBumper ? -1 : +1;
				this.AdjustDifficultyLevel(change);
                return true;
			}
		}
        
		if (this.ActiveTeam != null)
		{
			this.ActiveTeam.OnControllerEvent(controllerEvent);
			return true;
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			// From the arena's right-hand buttons, DPadLeft returns focus to the battle button and
			// remembers whether the rewards button was the one focused. From anywhere else it
			// focuses the attacker list.
			if(this.SelectedElement == RetireBtn || this.SelectedElement == ArenaRewardsBtn || this.SelectedElement == WeaponBtn)
			{
				returnToShowRewards = (this.SelectedElement == ArenaRewardsBtn);
				this.SelectedElement = this.BattleButton;
				return true;
			}
			else
			{			
				this.ActiveTeam = this.TeamListAttacker;
				this.ActiveTeam.OnControllerEvent(null, true);

				return true;
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			// Outside the arena, DPadRight focuses the defender list. In the arena it moves to the
			// side buttons: the rewards button when the run is over, otherwise the button last
			// remembered.
			if(!IsArena)
			{
				this.ActiveTeam = this.TeamListDefender;
				this.ActiveTeam.OnControllerEvent(null, true);
				return true;
			}
			else
			{
				if(!IsArenaOver)
				{
					this.SelectedElement = returnToShowRewards ? ArenaRewardsBtn : RetireBtn;
				}
				else
				{
					this.SelectedElement = ArenaRewardsBtn;
				}
				
				return true;
			}
		}
		if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
		{
			this.ShowHelp();
		}

		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// Opens the troop collection on the weapons view, preselecting the arena weapon and passing
	/// whether this is an arena run.
	/// </summary>
	public void LaunchWeaponsMenu()
	{
        GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Weapons, this.UserData.GetArenaWeaponId(), this.IsArena,
		-1, "All", -1, null, false, TutorialMenu.TutorialStep.Unset, -1);
	}

	public void LaunchArenaRewardsMenu()
	{
		GWMenuSuperSystem.Inst.LaunchArenaRewardsMenu();
	}


	public void ConfirmRetireFromArena()
	{
        // Retirement goes through a confirmation dialog, and only OnConfirmRetireArena acts on the
        // answer.
        MessageDialog.ShowMessage("[RETIRE]", "[ARENA_RETIRE_CONFIRM]", "[NO]", "[YES]", this.OnConfirmRetireArena);
	}

	public void IncreaseDifficultyLevel()
	{
		this.AdjustDifficultyLevel(1);
	}

	public void DecreaseDifficultyLevel()
	{
		this.AdjustDifficultyLevel(-1);
	}

	/// <summary>
	/// Moves the difficulty one step and wraps around. Adding the level count keeps the dividend
	/// non-negative, since C# % keeps the sign of a negative left operand. For example, with 5
	/// levels, 0 − 1 gives (0 − 1 + 5) % 5 = 4, and 4 + 1 gives 0. The difficulty panel and the
	/// arena text are then refreshed.
	/// </summary>
	private void AdjustDifficultyLevel(int changeDirection)
	{
		int difficultyLevel = (this.DifficultyLevel + changeDirection + this.NumDifficultyLevels) % this.NumDifficultyLevels;
		this.DifficultyLevel = difficultyLevel;

		this.Difficulty.Init(this.DifficultyLevel, !this.DifficultyLocked);

		this.UpdateArenaDifficultyText(this.DifficultyLevel);
	}

	private void OnConfirmRetireArena(int results)
	{
		// Only result 1 completes the arena. The coroutine runs on the game state, so it does not
		// depend on this menu's object staying active.
		if (results == 1)
		{
			GWGameState.Inst.StartCoroutine(this.CompleteArena());
		}
	}

	/// <summary>
	/// When a team list takes focus, the menu's own selected element is deselected so that only one
	/// highlight shows.
	/// </summary>
	public void OnTeamListGainFocus(TeamList teamList)
	{
		if(this.SelectedElement != null)
		{
			this.SelectedElement.Selected = false;
		}
	}
	public void OnTeamListEvent(TeamList teamList, ControllerEvent controllerEvent, string eventType = "")
	{
		// When a list reports FocusLost, focus goes back to the battle button, and clearing
		// ActiveTeam lets the menu handle D-pad input again.
		if(eventType == "FocusLost")
		{
			this.SelectedElement = this.BattleButton;
			this.SelectedElement.Selected = true;
			this.ActiveTeam = null;
		}

	}

	public void OnTeamChanged(TeamList teamList, Team oldTeam, Team newTeam) { }
	public void OnTroopChanged(TeamList teamList, int removedTroopId, int addedTroopId) { }
	public TroopCard GetTroopCard(int troopId) { return null; }

	/// <summary>
	/// Shows or hides the input blocker at 0.6 alpha and stops any running tweens on it. Any call
	/// made during Arena mode, whether blocking or unblocking, marks the arena troops as changed so
	/// that closing saves them.
	/// </summary>
	public void BlockUI(TeamList teamList, bool block)
	{ 
		this.IsBlocked = block;
		this.UIBlocker.gameObject.SetActive(this.IsBlocked);
		this.UIBlockerSprite.alpha = 0.6f;
		iTween.Stop(this.UIBlocker);
		iTween.Stop(this.UIBlockerSprite.gameObject);
        arenaTroopsChanged = GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena;
    }

    /// <summary>
    /// Once the arena team holds four troops, the troops are saved. The save runs on the menu
    /// system so it is not tied to this menu's object.
    /// </summary>
    public void ArenaTroopAdded()
    {
        TeamListAttacker.OnArenaTroopRecruited();
        
		if(GWGameState.Inst.AttackingTeam.GetNumTroops() == 4)
		{
			GWMenuSuperSystem.Inst.StartCoroutine(SaveArenaLoader());
		}
    }

    /// <summary>
    /// Saves the arena troops behind the loading screen, with ActionStarted set for the duration so
    /// input is ignored. The changed flag is cleared only after the save coroutine returns.
    /// </summary>
    private IEnumerator SaveArenaLoader()
    {
        this.ActionStarted = true;
        GWSaveArenaTroopsLoader saveArenaLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSaveArenaTroopsLoader)) as GWSaveArenaTroopsLoader;
        yield return this.DoWithLoadingScreen(saveArenaLoader.Load());
        this.ActionStarted = false;
        arenaTroopsChanged = false;
    }

    private IEnumerator ExitMenuAfterArenaSave()
    {
		yield return GWMenuSuperSystem.Inst.StartCoroutine(SaveArenaLoader());
        CloseMenu();
    }

	/// <summary>
	/// Picks the title and subtitle localization keys for the mode. Tower of Doom live events take
	/// the delve-style branch, which comes before the generic live-events branch. When no branch
	/// changes it, the title stays as the defenders key.
	/// </summary>
	private void UpdateTitle()
	{
		string title = "[DEFENDERS]";
		bool showDelveTitle = this.IsDelve;
		if (this.Mode == Modes.LiveEvents)
		{
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			if (eventData != null)
			{
				showDelveTitle |= eventData.Type == LiveEventsData.EventType.TowerOfDoom;
			}
		}

		if (this.Mode == Modes.Battle)
		{
			// In Battle mode, the title starts as the kingdom name. Quests replace it with the
			// quest name when quest data exists, and PvP replaces it with the opponent's home
			// kingdom.
			GWProgress kingdomProgress = GWGameState.Inst.UserData.GetKingdomProgressData(-1);
			title = kingdomProgress.Kingdom.Name;
			switch (GWGameState.Inst.BattleMode)
			{
				case GWGameState.BattleModes.Challenge:
					this.SubText.TextId(GWGameState.Inst.CurrentBattle.Name);
					break;
				case GWGameState.BattleModes.Quest:
					this.SubText.TextId(GWGameState.Inst.CurrentBattle.Name);
					QuestData questData = GWGameState.Inst.QuestDataMgr.GetQuestData(GWGameState.Inst.UserData.CurrentQuestId);
					if (questData != null)
					{
						title = questData.Name;
					}
					break;
				case GWGameState.BattleModes.Arena:
					this.SubText.TextId("[ARENA]");
					break;
				case GWGameState.BattleModes.PvP:
					KingdomData opponentKingdom = GWGameState.Inst.WorldData.GetKingdom(GWGameState.Inst.PvPUserData.HomeKingdomId);
					title = opponentKingdom.Name;
					if (GWGameState.Inst.IsTraining)
					{
						this.SubText.TextId("[NO_REWARDS_BATTLE]");
					}
					else if (GWGameState.Inst.IsGuildWar)
					{
						this.SubText.TextId("[GUILD_WARS]");
					}
					else
					{
						this.SubText.TextId("[PVP]");
					}
					break;
				default:
					this.SubText.gameObject.SetActive(false);
					break;
			}
		}
		else if (this.Mode == Modes.Arena)
		{
			title = "[ARENA]";
		}
		else if (this.Mode == Modes.Dungeon)
		{
			title = "[DUNGEON]";
			DungeonData dungeonData = GWGameState.Inst.DungeonData;
			if (dungeonData != null && dungeonData.BattleArray != null && dungeonData.BattleArray.Length > dungeonData.BattleIndex && dungeonData.BattleIndex >= 0)
			{
				GWTroopData displayTroop = GWTroopDataMgr.Inst.GetTroopData(dungeonData.BattleArray[dungeonData.BattleIndex].DisplayTroopId);
				if (displayTroop != null)
				{
					this.SubText.TextId(displayTroop.Name);
				}
			}
		}
		else if (showDelveTitle)
		{
			string subTitle = "[BATTLE]";
			LiveEventsData eventData = BattleMode == GWGameState.BattleModes.LiveEvents ? GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId) : null;
			if (eventData != null)
			{
				if (eventData.Type == LiveEventsData.EventType.Delve)
				{
					title = "[DELVE_EVENT]";
				}
				else
				{
					// For a live event other than Delve, the title key is the upper-cased event
					// type in brackets: an event type named Bounty would give "[BOUNTY]".
					title = string.Format("[{0}]", ObjectExtensions.SafeToString(eventData.Type).ToUpperInvariant());
				}
			}
			else
			{
				title = BattleMode == GWGameState.BattleModes.LiveEvents ? "[DELVE_EVENT]" : "[DELVE]";
			}

			// The subtitle prefers the current room's name, then the delve's name, then the
			// generic battle key. Each step is range- and null-checked.
			DelveDataProgress delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			if (delveProgress != null)
			{
				subTitle = delveProgress.Name;
				DelveRoomData[] rooms = delveProgress.Rooms;
				if (rooms != null && delveProgress.CurrentRoomIndex >= 0 && delveProgress.CurrentRoomIndex < rooms.Length)
				{
					DelveRoomData currentRoom = rooms[delveProgress.CurrentRoomIndex];
					if (currentRoom != null && currentRoom.RoomProgress != null && currentRoom.RoomProgress.RoomData != null)
					{
						subTitle = currentRoom.RoomProgress.RoomData.Name;
					}
				}
			}
			this.SubText.TextId(subTitle);
		}
		else if (this.Mode == Modes.LiveEvents)
		{
			title = "[EVENTS]";
			string subTitle = string.Empty;
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			if (eventData != null)
			{
				title = string.Format("[{0}]", ObjectExtensions.SafeToString(eventData.Type).ToUpperInvariant());
				LiveEventsReward stageData = eventData.GetCurrentStageData();
				if (eventData.Type == LiveEventsData.EventType.Class)
				{
					// Class events number their battles from 1, shown as the current battle's id
					// plus one.
					subTitle = LocalizationMgr.GetText("[BATTLE_N]", GWGameState.Inst.CurrentBattle.Id + 1);
				}
				else if (stageData != null)
				{
					// A negative stage total, outside Pet Rescue events, switches the subtitle to
					// the current reward stage when one exists.
					if (stageData.Total < 0 && eventData.Type != LiveEventsData.EventType.PetRescue)
					{
						LiveEventsReward rewardStage = eventData.GetCurrentRewardStage();
						stageData = rewardStage != null ? rewardStage : stageData;
					}
					subTitle = stageData != null ? stageData.Name : string.Empty;
				}
			}
			this.SubText.TextId(subTitle);
		}
		else if (this.Mode == Modes.Vault)
		{
			title = "[MINIGAME_VAULT]";
			this.SubText.TextId("[MINIGAME_VAULT_SUBTITLE]");
		}

		this.KingdomTitle.TextId(title);
	}

	/// <summary>
	/// Activates the object and fades the panel in over 0.5 s through Update.
	/// </summary>
	public void FadeIn()
	{
		this.gameObject.SetActive(true);
		FadeDuration = 0.5f;
		FadeElapsed = 0f;
		FadeMode = FadeModes.FadeIn;
	}

	/// <summary>
	/// Starts a fade-out, hides the attacker list's action callout, and deactivates the object once
	/// the duration has passed. Update drives the alpha in the meantime.
	/// </summary>
	private IEnumerator FadeAndDeactivate(float duration = 0.5f)
	{
		this.FadeDuration = duration;
		this.FadeElapsed = 0f;
		this.FadeMode = FadeModes.FadeOut;

		if(TeamListAttacker != null && TeamListAttacker.ActionCallout != null)
		{
			TeamListAttacker.ActionCallout.gameObject.SetActive(false);
		}
		
		yield return new WaitForSeconds(duration);
		this.gameObject.SetActive(false);
	}
	/// <summary>
	/// Counterpart used on failure paths: it starts a fade-in and shows the action callout again.
	/// </summary>
	private IEnumerator ActivateAndFade(float duration = 0.5f)
	{
		this.FadeDuration = duration;
		this.FadeElapsed = 0f;
		this.FadeMode = FadeModes.FadeIn;

		if(TeamListAttacker != null && TeamListAttacker.ActionCallout != null)
		{
			TeamListAttacker.ActionCallout.gameObject.SetActive(true);
		}

		yield return new WaitForSeconds(duration);
	}

	private IEnumerator FindArenaOpponent()
	{
		// Clears the previous opponent and flags the request as an arena search before loading.
		GWGetInvadePlayerLoader invadeLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetInvadePlayerLoader)) as GWGetInvadePlayerLoader;
		invadeLoader.PreviousOpponent = string.Empty;
		invadeLoader.Arena = true;
		yield return invadeLoader.Load();
	}

	/// <summary>
	/// Public entry point. A locked difficulty only plays an error sound and shakes the lock icon.
	/// A delve past preparation sends the team with override troop ids written into it. A finished
	/// arena run completes the arena instead of fighting. Outside the arena, the battle starts only
	/// while the battle button is the selected element.
	/// </summary>
	public void StartBattle()
	{
		// Splitting off StartBattle from StartBattleCoroutine allows Manual Tutorials to inject other actions before starting the battle.
		if (this.Difficulty.DifficultyLocked)
		{
			SoundManager.Inst.PlayByPath("Sounds/FX/Error.mp3");
			this.Difficulty.ShakeLockIcon();
			return;
		}
		
		Team filteredTeam = this.TeamListAttacker.Team;
		if(IsDelve)
		{	
			DelveDataProgress delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			if(delveProgress.Status != DelveDataProgress.ProgressStatus.Preparation)
			{
				GetDelveTeamData(out filteredTeam, true);
			}
		}
		
		GWGameState.Inst.SetAttackingTeam(filteredTeam);

		if(IsArena)
		{
			if(IsArenaOver)
			{
				GWGameState.Inst.StartCoroutine(CompleteArena());
			}
			else {
				GWGameState.Inst.StartCoroutine(StartBattleCoroutine());
			}
		}
		else if(this.SelectedElement == BattleButton)
		{
			GWGameState.Inst.StartCoroutine(StartBattleCoroutine());
		}
	}

	/// <summary>
	/// Runs the start-up sequence: guard and validate, commit the difficulty, fade out behind a
	/// loading popup, find an arena opponent, set the battle kingdom, collect analytics, send the
	/// start request, swap assets, preload, and either launch the puzzle or roll back. Each early
	/// exit clears ActionStarted, and the exits after BattleStarted is set also clear that flag.
	/// </summary>
	private IEnumerator StartBattleCoroutine()
	{
		if (this.ActionStarted)
		{
			yield break;
		}
		this.ActionStarted = true;

		DelveDataProgress delveProgress = null;
		Vector2 btnTouchCoords = Vector2.zero;
		// The touch position is captured before the first yield and sent with the request.
		if (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch && UICamera.currentTouch != null)
		{
			btnTouchCoords = UICamera.currentTouch.pos;
		}
		
		if (!this.TeamListAttacker.TeamIsSelected)
		{
			MessageDialog.ShowMessage("[NO_TEAM_SELECTED_HEADING]", "[NO_TEAM_SELECTED_MESSAGE]", "[OK]", null);
			this.ActionStarted = false;
			yield break;
		}

		if (this.TeamListAttacker.Team.GetNumTroops() == 0)
		{
			MessageDialog.ShowMessage("[NO_TROOPS_SELECTED_HEADING]", "[NO_TROOPS_SELECTED_MESSAGE]", "[OK]", null);
			this.ActionStarted = false;
			yield break;
		}
		
		// With too little gold, the store dialog is awaited, and the action is released whatever
		// the choice.
		if (UserData.Gold < this.CostOfBattle)
		{
			yield return MessageDialog.ShowMessage("[BATTLE_NEED_GOLD]", "[NOT_ENOUGH_GOLD_GENERIC]", "[CANCEL]", "[STORE]", this.OnNotEnoughGold);
			this.ActionStarted = false;
			yield break;
		}

		if (BattleMode == GWGameState.BattleModes.LiveEvents)
		{
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			if (eventData != null)
			{
				// Energy is required for every event type except Pet Rescue. Delve events need it
				// only while their progress exists and its status is at or before Preparation.
				// SetButtonCurrency applies the same rule.
				bool energyRequired = eventData.Type != LiveEventsData.EventType.PetRescue;
				if(eventData.Type == LiveEventsData.EventType.Delve)
				{	
					DelveDataProgress liveDataProgress = GWGameState.Inst.GetDelveDataProgress(eventData.Id);
					energyRequired = liveDataProgress != null && liveDataProgress.Status <= DelveDataProgress.ProgressStatus.Preparation;
				}

				if (energyRequired && eventData.Energy <= 0)
				{
					yield return MessageDialog.ShowMessage("[ERROR]", "[LIVE_EVENT_NO_ENERGY]", "[CANCEL]", "[STORE]", delegate(int result)
					{
						// Choosing the store opens tab 3 of the live events menu and closes this
						// menu back to it through OnClosePopToMenu.
						LiveEventsMenu liveEventsMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType<LiveEventsMenu>();
						if (result == 1 && liveEventsMenu != null)
						{
							liveEventsMenu.ToggleOnTab(3);
							this.OnClosePopToMenu = typeof(LiveEventsMenu);
							this.CloseMenu();
						}
					});
					this.ActionStarted = false;
					yield break;
				}
			}
		}

		// Live events and delves check every real troop against the active filters. Slots below
		// the minimum troop number (empty or hero slots) are skipped, and a troop with no data
		// fails. Once a delve is in progress, the mana color filter is ignored.
		if (BattleMode == GWGameState.BattleModes.LiveEvents || GWGameState.Inst.IsDelveMode())
		{
			bool useAllManaColors = false;
			int filteredKingdom = GWGameState.Inst.GetCurrentKingdomFilter();
			string filteredTroopType = GWGameState.Inst.GetCurrentTroopTypeFilter();
			List<GemColor> filteredManaColors = GWGameState.Inst.GetCurrentManaColorFilter(out useAllManaColors);
			bool hasKingdomFilter = (filteredKingdom != -1);
			bool hasTroopTypeFilter = filteredTroopType != "All";
			bool hasManaColorFilter = filteredManaColors != null && filteredManaColors.Count > 0;
			string filteredTroopTypeLower = filteredTroopType.ToLowerInvariant();

			if(IsDelve)
			{
				delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
				if(delveProgress != null && delveProgress.Status >= DelveDataProgress.ProgressStatus.InProgress)
				{
					hasManaColorFilter = false;
				}
			}

			Team team = this.TeamListAttacker.Team;
			System.Nullable<int>[] troopIds = (team != null && team.Troops != null) ? team.Troops : new System.Nullable<int>[] {};
			bool invalidTeamFound = false;
			for(int i = 0; i < troopIds.Length; ++i)
			{
				int troopId = troopIds[i].GetValueOrDefault(-1);
				if(troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
				{
					continue;
				}

				GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
				if(troopData == null)
				{
					invalidTeamFound = true;
					break;
				}

				if(hasKingdomFilter && !troopData.DoesBelongToKingdom(filteredKingdom))
				{
					invalidTeamFound = true;
					break;
				}
				else if(hasTroopTypeFilter && !troopData.IsTroopType(filteredTroopTypeLower))
				{
					invalidTeamFound = true;
					break;
				}
				// A troop passes the color filter if any one of its colors appears in the filter.
				// For example, a filter of red and blue accepts a green and red troop.
				if(hasManaColorFilter)
				{
					bool hasSupportedColor = false;

					ManaColors manaColors = troopData.ManaColors;
					for(int j = 0; j < filteredManaColors.Count; ++j)
					{
						if(manaColors.HasColor(filteredManaColors[j]))
						{
							hasSupportedColor = true;
							break;
						}
					}
					if(!hasSupportedColor)
					{
						invalidTeamFound = true;
						break;	
					}
				}
			}

			if(invalidTeamFound)
			{
				yield return MessageDialog.ShowMessage("[ERROR]", "[ERROR_INVALID_LIVE_EVENT_TEAM]", "[OK]");
				this.ActionStarted = false;
				yield break;
			}
		}

		// Past this point the battle is committed, and BattleStarted keeps OnRefresh from
		// replacing the team.
		this.BattleStarted = true;

		GWUserData userData = UserData;

		// autosave difficulty change
		userData.Difficulty = this.DifficultyLevel;
		if(DifficultyLevelOnPush != this.DifficultyLevel)
		{
			// Rather than save immediately, send an event so difficulty gets saved with the next API save call.
			GoWUtilities.SendEvent("changeDifficulty", new GenericObject("difficulty", this.DifficultyLevel), false);
		}

		// The fade-out and the loading popup run together. The popup is then fetched as the top
		// menu and reused for the rest of the sequence.
		StartCoroutine(FadeAndDeactivate());
		yield return GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(this.LoadingPopupPrefab);
		LoadingPopup loadingPopup = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as LoadingPopup;

		if (IsArena)
		{
			yield return GWGameState.Inst.StartCoroutine(FindArenaOpponent());
			GWGetInvadePlayerLoader invadeLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWGetInvadePlayerLoader)) as GWGetInvadePlayerLoader;
			// If no arena opponent is found, the popup is removed, the menu fades back in, and the
			// arena widgets are rebuilt after 0.55 s, just past the default 0.5 s fade.
			if (invadeLoader.GetFailed())
			{
				MenuSystem.PopActiveMenu();
				StartCoroutine(ActivateAndFade());
				yield return new WaitForSeconds(0.55f);
				SetupForArena();
				this.ActionStarted = false;
				this.BattleStarted = false;
				yield break;
			}
		}

		bool isTowerOfDoom = false;
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP)
		{
			// The battle kingdom comes from the opponent in PvP, fixed ids in dungeons and vaults,
			// the event in live events, and the delve progress in delves. Live events and delves
			// fall back to the current kingdom.
			GWGameState.Inst.BattleKingdomId = GWGameState.Inst.PvPUserData.HomeKingdomId;
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon)
		{
			GWGameState.Inst.BattleKingdomId = 3024;
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Vault)
		{
			GWGameState.Inst.BattleKingdomId = 3038;
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
		{
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			GWGameState.Inst.BattleKingdomId =  eventData != null ? eventData.Kingdom : (int)UserData.CurrentKingdomId;
			isTowerOfDoom = eventData != null && eventData.Type == LiveEventsData.EventType.TowerOfDoom; 

			// Live-event team order is saved before the battle only when it changed, and not for
			// Delve events.
			if(this.TeamListAttacker.HasTeamOrderChanged())
			{
				if(eventData != null && eventData.Type != LiveEventsData.EventType.Delve)
				{	
					var liveEventSaveDataLoader = GWLiveEventSaveTeamLoader.Inst;
					if(liveEventSaveDataLoader != null)
					{
						liveEventSaveDataLoader.EventId = GWGameState.Inst.LiveEventId;
						liveEventSaveDataLoader.EventTeam = TeamListAttacker.Team;
						yield return liveEventSaveDataLoader.Load();
					}
				}
			}
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Delve)
		{
			if(delveProgress == null)
			{
				delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			}

			GWGameState.Inst.BattleKingdomId = delveProgress != null ? (int)delveProgress.KingdomId : (int)UserData.CurrentKingdomId;
		}
		else
		{
			GWGameState.Inst.BattleKingdomId = (int)UserData.CurrentKingdomId;
		}

		GWProgress pKingdomProgress = UserData.GetKingdomProgressData(-3);
		KingdomData pKingdomData = UserData.GetKingdomData(-3);
		KingdomBattle pKingdomBattle = GWGameState.Inst.CurrentBattle;

		List<string> troopFileBases = new List<string>();
		bool bDefending = false;
		bool bCasual = false;
		bool bTraining = false;
		bool bGuildWars = false;
		int nTutorial = 0;

		string sMissionType = string.Empty;
		// Default mission id, the kingdom reference name followed by "_-1". Quest and delve
		// branches replace it.
		string sMissionId = pKingdomData.ReferenceName + "_-1";
		string sMissionName = string.Empty;
		string sOpponentId = null;
		string sOpponentObjectId = null;
		string[] sTroopNames = new string[] { "none", "none", "none", "none" };
		string sOpponentClassName = "none";
		List<int> nTroopIds = new List<int>();

		int OurGuildWarRank = -1;
		int OpponentGuildWarRank = -1;

		//Vault specific
		int vaultBattleIndex = -1;

		//Live Events Specific
		int liveEventId = 0;
		int liveEventProgress = 0;
		int liveEventBattleId = 0;

		// Team power is computed without the estimate for both sides. Opponent power is -1 when
		// there is no PvP opponent data, and is then left out of the analytics.
		int opponentTeamPower = (GWGameState.Inst.PvPUserData != null) ? Team.GetTeamScore(GWGameState.Inst.PvPUserData.GetDefenseTeamIndex(), false, GWGameState.Inst.PvPUserData) : -1;
		int teamPower = Team.GetTeamScore(UserData.LastSelectedTeam, false, UserData);
		
		GenericObject missionStartedParams = new GenericObject();

		Weapon pWeaponData = null;

		// Delve or Tower of Doom battles past preparation read troop ids from the override array.
		// It must be at least as long as the team's slots, because the loop below indexes it by
		// slot.
		bool useTeamOverrideIds = false;
		int bannerId = TeamListAttacker.Team.Banner;
		if(IsDelve || isTowerOfDoom)
		{
			if(delveProgress == null)
			{
				delveProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			}

			if(delveProgress != null)
			{
				useTeamOverrideIds = delveProgress.Status != DelveDataProgress.ProgressStatus.Preparation && 
										delveProgress.DelveTeam != null && 
										delveProgress.DelveTeam.TeamOverrideData != null && 
										delveProgress.DelveTeam.TeamOverrideData.Troops != null && 
										delveProgress.DelveTeam.TeamOverrideData.Troops.Length >= TeamListAttacker.Team.Troops.Length;
			}

			MenuSystem.PopBackgroundMenu(MenuSystem.FindMenuByType<RoomInfoMenu>());
		}

		// Builds the troop id list and the slot names sent to the server and to analytics. Id −1
		// is skipped. Id 0 is sent without a name. Ids below the minimum troop number are hero
		// slots, named "Hero" with the shared hero file base, and any such id other than 1 is
		// looked up as a weapon. Other ids need troop data, or they are logged and left as "none".
		// sTroopNames has four entries, one per slot.
		for(int i = 0; i <TeamListAttacker.Team.Troops.Length; ++i)
		{
			int troopId = useTeamOverrideIds && delveProgress != null ? delveProgress.DelveTeam.TeamOverrideData.Troops[i].Id : TeamListAttacker.Team.Troops[i].GetValueOrDefault(-1);
			if (troopId == -1) continue;
			if (troopId == 0)
			{
				nTroopIds.Add(troopId);
			}
			else if (troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				sTroopNames[i] = "Hero";
				nTroopIds.Add(troopId);
				if (troopFileBases.Contains("PlayerHero") == false)
				{
					troopFileBases.Add("PlayerHero");
				}

				// get weapon data
				if (troopId != 1)
				{
					pWeaponData = GWGameState.Inst.WorldData.GetWeapon(troopId);
				}
			}
			else
			{
				GWTroopData troopData = GWGameState.Inst.WorldData.GetTroop(troopId);
				if(troopData != null)
				{
					sTroopNames[i] = troopData.ReferenceName;
					nTroopIds.Add(troopId);
					if (troopFileBases.Contains(troopData.FileBase) == false)
					{
						troopFileBases.Add(troopData.FileBase);
					}
				}
				else
				{
					Debug.LogError("PuzzleIntroMenu.StartBattle() - TroopData not found for id: " + troopId);
				}
			}
		}
		// Fills the mission type, name and opponent fields per battle mode. In PvP, training takes
		// precedence over casual, casual over ranked, and guild wars override all three.
		switch (GWGameState.Inst.BattleMode)
		{
			case GWGameState.BattleModes.Arena:
				UserData.CurrentBattleIndex = -1;
				bDefending = false;
				bCasual = false;
				sMissionName = "Arena";
				sMissionType = "ARENA";
				sOpponentId = "none";
				break;
			case GWGameState.BattleModes.PvP:
				UserData.CurrentBattleIndex = -1;
				bDefending = GWGameState.Inst.PvPUserData.Revenge;
				bCasual = GWGameState.Inst.IsCasual;
				bTraining = GWGameState.Inst.IsTraining;
				sMissionName = "PVP";
				sMissionType = bTraining ? "TRAINING" : bCasual ? "CASUAL" : "RANKED";
				sOpponentId = GWGameState.Inst.PvPUserData.NameCode;
				sOpponentObjectId = GWGameState.Inst.PvPUserData.Id;
				GWGameState.Inst.ForcePvPUpdate = bTraining ? false : true;

				Team opponentTeam = GWGameState.Inst.PvPUserData.GetDefenseTeam();
				sOpponentClassName = opponentTeam != null ? opponentTeam.Class : "none";
				if(string.IsNullOrEmpty(sOpponentClassName))
				{
					sOpponentClassName = "none";
				}

				bGuildWars = GWGameState.Inst.IsGuildWar;
				if (bGuildWars)
				{
					sMissionType = "GUILDWAR";
					OurGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsRank : -1;
					OpponentGuildWarRank = GWGameState.Inst.GuildWarsData != null ? GWGameState.Inst.GuildWarsData.GuildWarsCurrentBattle : -1;

					if(UserData.CurrentEventData != null && GWGameState.Inst.GuildWarsData != null)
					{
						// We include timeRemaining and eventDuration with all Guild War battles
						long eventEndTime = UserData.CurrentEventData.EndTime; // in ms
						long eventStartTime = GWGameState.Inst.GuildWarsData.GuildWarsStartTime; // in ms

						// Server times are in milliseconds, so dividing by 1000 gives seconds. For
						// example, 86,400,000 ms becomes 86400.
						missionStartedParams.Set("eventDuration", (eventEndTime - eventStartTime)/1000f);
						missionStartedParams.Set("timeRemaining", Mathf.RoundToInt((eventEndTime - GWGameState.Inst.CurrentServerTime)/1000f));
					}
				}

				break;
			case GWGameState.BattleModes.Challenge:
				sMissionName = pKingdomBattle.Name;
				
				if (pKingdomProgress.Status == 0)
					sMissionType = "CONQUER";
				else
					sMissionType = "CHALLENGE";

				break;
			case GWGameState.BattleModes.Explore:
				UserData.CurrentBattleIndex = -1;
				sMissionName = pKingdomBattle.Name;
				sMissionType = "EXPLORE";
				UserData.SetExploreKingdomBattle(null, pKingdomBattle.KingdomId);
				break;
			case GWGameState.BattleModes.Quest:
				sMissionName = pKingdomBattle.Name;
				sMissionType = "QUEST";
				// Quest mission ids use the battle id modulo 100, so battle 1234 gives
				// "<kingdom>_34".
				sMissionId = pKingdomData.ReferenceName + "_" + (pKingdomBattle.Id % 100);

				missionStartedParams.Set("questlinesCompleted", UserData.CountTotalCompletedKingdomQuests());
				missionStartedParams.Set("questsCompleted", UserData.GetTotalObjectivesDone());
				missionStartedParams.Set("questsPossible", UserData.GetObjectivesInKingdom(UserData.CurrentKingdomId));
				break;

			case GWGameState.BattleModes.Dungeon:
				GoWUtilities.GetDungeonAnalyticsData(GWGameState.Inst.DungeonBattleId, out sMissionName, out sMissionId, out sMissionType);
				break;
			case GWGameState.BattleModes.LiveEvents:
				liveEventId = GWGameState.Inst.LiveEventId;
				LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(liveEventId);
				if(eventData != null) 
				{
					liveEventProgress = eventData.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);

					// Bounty and Class events report the battle id. Other events report the number
					// of individual battles won.
					if(eventData.Type == LiveEventsData.EventType.Bounty || eventData.Type == LiveEventsData.EventType.Class)
					{
						liveEventBattleId = pKingdomBattle.Id;
					}
					else
					{
						liveEventBattleId = liveEventProgress;
					}
					
					missionStartedParams.Set("eventDuration", eventData.EventDurationSeconds);
					missionStartedParams.Set("timeRemaining", Mathf.RoundToInt(eventData.EventTimeRemainingMilliseconds/1000f));
				}
				GoWUtilities.GetLiveEventsAnalyticsData(liveEventId, liveEventProgress, out sMissionName, out sMissionId, out sMissionType);
				break;

			case GWGameState.BattleModes.Vault:
				GoWUtilities.GetVaultAnalyticsData(out sMissionName, out sMissionId, out sMissionType);
				vaultBattleIndex = pKingdomBattle.Id;
				break;
			default:
				sMissionType = GWGameState.Inst.BattleMode.ToString().ToUpperInvariant();
				break;
		}

		// Delve analytics are best effort: any exception while reading the room falls back to a
		// fixed mission id. The id combines a prefix, the room reference name and a three-digit
		// level, so level 7 becomes "Lvl007". The mission name marks the room as start, end or
		// intermediate.
		if(delveProgress != null)
		{
			missionStartedParams.Set("delveID", delveProgress.UniqueId ?? "unknown");

			try
			{
				int roomIndex = GWGameState.Inst.CurrentBattle != null ? GWGameState.Inst.CurrentBattle.Id : 0;
				RoomDataProgress roomProgress = delveProgress.Rooms[roomIndex].RoomProgress;

				sMissionId = string.Format("{0}_{1}_Lvl{2}", 
															GWGameState.Inst.IsTowerOfDoomMode() ? LiveEventsData.EventType.TowerOfDoom.ToString() : pKingdomData.ReferenceName,
															roomProgress.RoomData.ReferenceName, 
															roomProgress.Level.ToString("000"));
				
				sMissionName = string.Format("{0}_{1}", 
															roomIndex == delveProgress.StartRoomIndex ? "Start" : roomIndex == delveProgress.EndRoomIndex? "End" : "Intermediate", 
															roomProgress.RoomData.ReferenceName);
				if(!delveProgress.IgnoreDelveMode)
				{
					missionStartedParams.Set("chestLevel", delveProgress.ChestLevel);
				}
			}
			catch(System.Exception)
			{
				sMissionId = "Delve_Identification_Failed";
			}
		}

		string sOpponentWeaponName = "none";
		string[] sOpponentTroopNames;
		// Opponent names come from the defender list, or in the arena from the PvP opponent's
		// arena troops, or else four placeholders. The recording helper also adds the opponents'
		// file bases to troopFileBases for the texture preload.
		if(!IsArena)
		{
			HelperFunctions.RecordTroopNames(TeamListDefender.Team.Troops.ToArray(), out sOpponentTroopNames, out sOpponentWeaponName, ref troopFileBases);
		}
		else if(GWGameState.Inst.PvPUserData != null)
		{
			HelperFunctions.RecordTroopNames(GWGameState.Inst.PvPUserData.ArenaTroops, out sOpponentTroopNames, out sOpponentWeaponName, ref troopFileBases);
		}
		else
		{
			sOpponentTroopNames = new string[]{ "Arena", "Arena", "Arena", "Arena" };
		}

		string sHeroClass = TeamListAttacker.Team.Class;
		if(string.IsNullOrEmpty(sHeroClass))
		{
			sHeroClass = "none";
		}

		missionStartedParams.Set("missionType", sMissionType);
		missionStartedParams.Set("missionID", sMissionId);
		missionStartedParams.Set("missionName", sMissionName);
		missionStartedParams.Set("kingdomName", pKingdomData.ReferenceName);
		missionStartedParams.Set("opponentID", string.IsNullOrEmpty(sOpponentId) ? "none" : sOpponentId);
		missionStartedParams.Set("troop1Name", sTroopNames[0]);
		missionStartedParams.Set("troop2Name", sTroopNames[1]);
		missionStartedParams.Set("troop3Name", sTroopNames[2]);
		missionStartedParams.Set("troop4Name", sTroopNames[3]);
		missionStartedParams.Set("opponentTroop1Name", sOpponentTroopNames[0]);
		missionStartedParams.Set("opponentTroop2Name", sOpponentTroopNames[1]);
		missionStartedParams.Set("opponentTroop3Name", sOpponentTroopNames[2]);
		missionStartedParams.Set("opponentTroop4Name", sOpponentTroopNames[3]);
		missionStartedParams.Set("opponentWeapon", sOpponentWeaponName);
		missionStartedParams.Set("opponentClass", sOpponentClassName);
		missionStartedParams.Set("isTutorial", UserData.IsBattleTutorial() || UserData.IsThirdTutorialBattle() || UserData.IsFourthTutorialBattle());
		missionStartedParams.Set("difficulty", UserData.Difficulty);
		missionStartedParams.Set("className", sHeroClass); // property for current team
		missionStartedParams.Set("guildName", string.IsNullOrEmpty(UserData.GuildName) ? "none" : UserData.GuildName);
		missionStartedParams.Set("soulForgeLevel", UserData.SoulForgeLevelForAnalytics);
		missionStartedParams.Set("teamPower", teamPower);
		missionStartedParams.Set("petMastery", UserData.PetMastery);
		missionStartedParams.Set("underworldRenown", UserData.TotalFactionRenown);

		// Opponent power was set to −1 when there is no PvP opponent, so it is sent only when
		// non-negative.
		if(opponentTeamPower >= 0)
		{
			missionStartedParams.Set("opponentTeamPower", opponentTeamPower);
		}

		if(pKingdomData.IsFaction)
		{
			missionStartedParams.Set("factionRenown", UserData.GetKingdomRenown(pKingdomData.Id));
			missionStartedParams.Set("hoardLevel", pKingdomProgress.TreasureHoardLevel);
			missionStartedParams.Set("hoardQuality", pKingdomProgress.TreasureHoardQuality);
		}

		if (bGuildWars)
		{
			missionStartedParams.Set("guildWarEnergy", UserData.GuildWarsTokens);
			missionStartedParams.Set("guildWarRank", OurGuildWarRank);
			missionStartedParams.Set("opponentGuildWarRank", OpponentGuildWarRank);
		}

		if(pWeaponData != null)
		{
			missionStartedParams.Set("currentWeapon", pWeaponData.ReferenceName);
			missionStartedParams.Set("currentWeaponLevel", UserData.GetWeaponLevel(pWeaponData.Id));
			missionStartedParams.Set("weaponRarity", pWeaponData.WeaponRarity);
		}

		// Builds the start request. Arena counts as PvP. A missing or "none" opponent is sent as
		// null.
		GWStartBattleLoader startBattle = GWLoaderMgr.Inst.GetLoader(typeof(GWStartBattleLoader)) as GWStartBattleLoader;
		startBattle.BattleData = new BattleData { Cost = this.CostOfBattle };
		startBattle.Defending = bDefending;
		startBattle.IsCasual = bCasual;
		startBattle.KingdomId = (int)pKingdomData.Id;
		startBattle.Tutorial = nTutorial;
		startBattle.CollectionData = new CollectionData[] { };
		
		startBattle.IsConquest = sMissionType == "CONQUER";
		startBattle.IsPvP = (this.BattleMode == GWGameState.BattleModes.Arena || this.BattleMode == GWGameState.BattleModes.PvP);
		startBattle.IsQuest = (this.BattleMode == GWGameState.BattleModes.Quest);
		startBattle.IsArena = (this.BattleMode == GWGameState.BattleModes.Arena);
		startBattle.IsExplore = (this.BattleMode == GWGameState.BattleModes.Explore);
		startBattle.VaultBattleIndex = vaultBattleIndex;
		startBattle.OpponentName = string.IsNullOrEmpty(sOpponentId) || sOpponentId == "none" ? null : sOpponentId;
		startBattle.OpponentId = string.IsNullOrEmpty(sOpponentObjectId) || sOpponentObjectId == "none" ? null : sOpponentObjectId;
        startBattle.ArenaTroops = nTroopIds.ToArray();
		startBattle.GuildWar = bGuildWars;
		startBattle.DungeonBattleId = this.BattleMode == GWGameState.BattleModes.Dungeon ? GWGameState.Inst.DungeonBattleId : 0;
		startBattle.Training = bTraining;
		startBattle.LiveEventId = liveEventId;
		startBattle.LiveEventProgress = liveEventProgress;
		startBattle.LiveEventBattleIndex = liveEventBattleId;
		startBattle.CurrentBattleId = GWGameState.Inst.CurrentBattle != null ? GWGameState.Inst.CurrentBattle.Id : 0;
		startBattle.DelveId = delveProgress == null ? -1 : delveProgress.Id;
		startBattle.BannerId = bannerId;
		startBattle.Class = sHeroClass;

		startBattle.chk = btnTouchCoords;
		
		// The request is started first and then awaited only after a one-second wait, so the popup
		// stays up for at least about a second even when the server answers quickly.
		Coroutine startBattleCoroutine = startBattle.Load();
		yield return HelperFunctions.WaitOneSecond;
		yield return startBattleCoroutine;

		// This event is sent once the request returns, and the request's failure is checked
		// further down.
		GoWUtilities.SendEvent("missionStarted", missionStartedParams);

		// Unless assets load at start or the caller asked to skip this, cached bundles are
		// unloaded while the loading popup covers the screen. The backdrop bundle, current
		// backdrop texture, loading troop art and any delve map and chests are kept. Live events
		// unload only partially.
		if (!HelperFunctions.ShouldLoadAssetsOnStart() && !IgnoreUnloadAssets)
		{
			List<string> assetUnloadExcludedAssetFileBases = new List<string>();
			bool unloadAllAssets = true;

			string kingdomBundle = pKingdomData.FileBase;
			switch (GWGameState.Inst.BattleMode)
			{
				case GWGameState.BattleModes.PvP:
				{
					break;
				}
				case GWGameState.BattleModes.Dungeon:
				{
					kingdomBundle = "Dungeon";
					break;
				}
				case GWGameState.BattleModes.Arena:
				{
					kingdomBundle = "Arena";
					break;
				}
				case GWGameState.BattleModes.Vault:
				{
					kingdomBundle = "Vault";
					break;
				}
				case GWGameState.BattleModes.LiveEvents:
				{
					LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
					LiveEventsData.EventType type = eventData != null ? eventData.Type : LiveEventsData.EventType.Count;
					if(!IsDelve)
					{
						kingdomBundle = SetKingdomBackdrop.GetLiveEventsBackgroundName(type);
					}
					unloadAllAssets = false;
					break;
				}
			}

			if(delveProgress != null)
			{
				assetUnloadExcludedAssetFileBases.Add(GWAssetManager.Inst.GetAssetBundleNameForAsset(DelveMap.GetFilePath(delveProgress.FileBase)));
				assetUnloadExcludedAssetFileBases.Add("DelveChests");
			}

			assetUnloadExcludedAssetFileBases.Add(kingdomBundle);
			if(KingdomBackdrop.Inst.BackdropTexture.mainTexture != null)
			{
				assetUnloadExcludedAssetFileBases.Add(KingdomBackdrop.Inst.BackdropTexture.mainTexture.name);
			}


			LoadingPopup loadingMenu = MenuSystem.GetTopMenu() as LoadingPopup;
			if(loadingMenu != null && loadingMenu.DisplayedLoadingTroopData != null)
			{
				assetUnloadExcludedAssetFileBases.Add(loadingMenu.DisplayedLoadingTroopData.FileBase);
			}
			
			float timer = 0f;
			// Waits for the popup's card textures, giving up after the request timeout so a
			// missing texture cannot stall the battle.
			while(!loadingPopup.CardTexturesLoaded)
			{
				yield return null;

				timer += Time.deltaTime;
				if(timer > URLRequestManager.DURATION_BEFORE_TIMEOUT)
				{
					break;
				}
			}

			// The bundles are unloaded first, then unused Unity assets, then the garbage collector
			// runs, and finally the kingdom backdrop is set again.
			yield return GWTextureManager.Inst.UnloadLoadedEntryBundles(unloadAllAssets, excludeEntries: assetUnloadExcludedAssetFileBases.ToArray());
			yield return Resources.UnloadUnusedAssets();

			System.GC.Collect();

			GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(kingdomBundle);
		}

		yield return null;
		// Card textures are loaded one at a time for every collected file base except hero ones.
		for (int i = 0; i < troopFileBases.Count; i++)
		{
			if (troopFileBases[i].Contains("Hero") == false)
			{
				yield return GWTextureManager.Inst.LoadTexture(
					HelperFunctions.GetTroopCardTextureFilePath(troopFileBases[i]),
					loadImmediately: false);
			}
		}

		// preload effects
		for(int i = 0; i < PreloadEffectsPrefabs.Length; ++i)
		{
			ObjectPoolController.Preload(PreloadEffectsPrefabs[i].gameObject);
		}

		// The request failure is handled only after the preloading, by hiding and popping the
		// popup, fading back in, and waiting just past the fade before releasing both flags.
		if (startBattle.GetFailed())
		{
			yield return loadingPopup.HidePopup();
			MenuSystem.PopActiveMenu();
			StartCoroutine(ActivateAndFade());
			yield return new WaitForSeconds(FadeDuration + 0.05f);
			this.ActionStarted = false;
			this.BattleStarted = false;
			yield break;
		}

		// The puzzle battle is launched with the server's battle token and gem weightings, reusing
		// the same loading popup.
		yield return GWMenuSuperSystem.Inst.LaunchPuzzleBattle(startBattle.LoadResult.result.BattleToken, startBattle.LoadResult.result.GemWeightings, loadingPopup);
	}

	private void OnNotEnoughGold(int value)
	{
		// Value 1 opens the gold tab of the store.
		if (value == 1)
		{
			GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
		}
	}

	/// <summary>
	/// Finishes the arena run. It records troop names packed into consecutive entries, so empty
	/// slots leave "none" only at the end. It posts a chat message for an eight-win, zero-loss run,
	/// and completes the run behind the loading screen before sending the analytics. It then shows
	/// any rewards and waits for every unlock and chest menu to close before returning to the world
	/// map.
	/// </summary>
	private IEnumerator CompleteArena()
	{
		this.ActionStarted = true;

		string[] sTroopNames = new string[] { "none", "none", "none", "none" };
		int troopIndex = 0;
		foreach (int? troopId in TeamListAttacker.Team.Troops)
		{
			if (troopId == null) continue;
			if (troopId == 0)
				continue;
			else if (troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				sTroopNames[troopIndex++] = "Hero";
			}
			else
			{
				GWTroopData troopData = GWGameState.Inst.WorldData.GetTroop((int)troopId);
				if (troopData != null)
					sTroopNames[troopIndex++] = troopData.ReferenceName;
				else
					Debug.LogError("PuzzleIntroMenu.StartBattle() - TroopData not found for id: " + troopId);
					
			}
		}

        if (UserData.ProgressArena.Wins == 8 && UserData.ProgressArena.Losses == 0)
        {
            Chat.SendMessage("[CHAT_ARENA_8_WINS]", NewChat.ChatType.All, new string[] { UserData.Name }, NewChat.MessageType.Special);
        }
		GWCompleteArenaLoader completeLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWCompleteArenaLoader)) as GWCompleteArenaLoader;
		yield return this.DoWithLoadingScreen(completeLoader.Load());

		GoWUtilities.SendEvent("arenaCompleted", new GenericObject("troop1Name", sTroopNames[0], "troop2Name", sTroopNames[1], "troop3Name", sTroopNames[2],
				"troop4Name", sTroopNames[3], "wins", UserData.ProgressArena.Wins, "losses", UserData.ProgressArena.Losses));

		// Without an offer, closing the unlock cards returns the player to the map or quest.
		bool returnToWorldMap = completeLoader.ArenaResults.OfferData == null;
		System.Action onCloseUnlocksNextAction = null;
		if (returnToWorldMap)
		{
			onCloseUnlocksNextAction = delegate()
			{
				GWMenuSuperSystem.Inst.ReturnToMapOrQuest(false);
			};
		}

		if (completeLoader.ArenaResults.SimpleRewardArray != null)
		{
			GWGameState.Inst.PushUnlockData(completeLoader.ArenaResults.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(completeLoader.ArenaResults.SimpleRewardArray, false, true, null, null);
		}
		else if (completeLoader.ArenaResults.UnlockData != null && completeLoader.ArenaResults.UnlockData.Length > 0)
		{
			GWGameState.Inst.PushUnlockData(completeLoader.ArenaResults.UnlockData);
			GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, true, null, onCloseUnlocksNextAction);
		}
        // Polling once per frame keeps this coroutine paused until the unlock cards are dismissed.
        while (MenuSystem.FindMenuByType(typeof(UnlockCardMenu)) != null)
        {
            yield return HelperFunctions.waitForEndOfFrame;
        }

		// When the results include an offer, the chest menu is pushed, filled from the completion
		// loader, and waited on, followed by any unlock cards it opens.
		if (completeLoader.ArenaResults.OfferData != null)
		{
			yield return this.PushMenu(this.ArenaBuyTroopsMenuPrefab);
			ChestOpenMenu chestOpenMenu = MenuSystem.FindMenuByType(typeof(ChestOpenMenu)) as ChestOpenMenu;
			chestOpenMenu.Init(completeLoader);
			while (MenuSystem.FindMenuByType(typeof(ChestOpenMenu)) != null)
			{
				yield return HelperFunctions.waitForEndOfFrame;
			}
            while (MenuSystem.FindMenuByType(typeof(UnlockCardMenu)) != null)
            {
                yield return HelperFunctions.waitForEndOfFrame;
            }
		}

		this.ActionStarted = false;

        GWGameState.Inst.StartCoroutine(GWMenuSuperSystem.Inst.ReturnToWorldMap());
	}

    /// <summary>
    /// Chooses the banner kingdom, backdrop and shield art for the mode, refreshes the currency
    /// display, then sizes the icon and the button. Arena mode uses a fixed kingdom id for the
    /// banner lookup. Dungeon, arena, live-event and vault modes use named art with the non-kingdom
    /// shield path. Other modes use the kingdom's file base and map index.
    /// </summary>
    private void SetupBattleButton()
    {
        int bannerId;
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP)
        {
            bannerId = GWGameState.Inst.PvPUserData.HomeKingdomId;
        }
        else
        {
			bannerId = this.Mode == Modes.Arena ? 3000 : GWGameState.Inst.DefendingTeam.Banner;
        }

        KingdomData kingdom = GWGameState.Inst.WorldData.GetKingdom(bannerId);

        string filesName;
        int shieldCode = 0;

		bool isDelve = false;
		bool useClassCrest = false;
        if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon)
        {
			isDelve = true;
            filesName = "Dungeon";
			GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom("Dungeon");
        }
        else if (this.Mode == Modes.Arena || this.Mode == Modes.ArenaSetup)
        {
			isDelve = true;
            filesName = "Arena";
			GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom("Arena");
        }
        else if (this.Mode == Modes.LiveEvents)
        {
			isDelve = true;
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			LiveEventsData.EventType type = eventData != null ? eventData.Type : LiveEventsData.EventType.Count;

			// Class events use the hero class crest when the event's troop maps to a hero class,
			// and otherwise keep the event background name.
			if(type == LiveEventsData.EventType.Class)
			{
				filesName = SetKingdomBackdrop.GetLiveEventsBackgroundName(type);
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(filesName);

				HeroClassData heroClassData = GWGameState.Inst.WorldData.GetHeroClass(eventData.GachaTroop);
				if(heroClassData != null)
				{
					useClassCrest = true;
					filesName = heroClassData.Code;
				}
			}
			else
			{
				filesName = SetKingdomBackdrop.GetLiveEventsBackgroundName(type);
				GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(filesName);
			}
        }
        else if (this.Mode == Modes.Vault)
        {
			isDelve = true;
            filesName = "Vault";
			GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom("Vault");
        }
        else
        {
            filesName = kingdom.FileBase;
            shieldCode = kingdom.MapIndex;
            if (GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
            {
                GWMenuSuperSystem.Inst.KingdomBackdrop.SetKingdom(kingdom);
            }
        }

		SetButtonCurrency();

		if(useClassCrest)
		{
			BattleIcon.SetTextureName(HelperFunctions.GetClassShieldFilePath(), filesName, true);
		}
		else
		{
        	BattleIcon.SetTextureName(HelperFunctions.GetShieldTextureFilePath(isDelve, shieldCode), filesName, true);
		}

		// The icon is fixed at 344 high and keeps its texture's aspect ratio. For example, a ratio
		// of 0.8 gives a width of 275 after truncation.
		float aspectRatio = BattleIcon.aspectRatio;
		BattleIcon.height = 344;
		BattleIcon.width = (int) (BattleIcon.height * aspectRatio);

		OnControllerSchemeChanged(GameController.PrimaryController.CurrentInputType);
    }

	/// <summary>
	/// Live events that need energy show a cost of one energy of the event's type on the battle
	/// button, using the same energy rule as StartBattleCoroutine. The currency display is then
	/// refreshed and the button's enabled state set.
	/// </summary>
	protected void SetButtonCurrency()
	{

        bool currencyIsAffordable = true;

		if(GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents)
		{
			LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			if (eventData != null)
			{
				bool energyRequired = eventData.Type != LiveEventsData.EventType.PetRescue;
				if(eventData.Type == LiveEventsData.EventType.Delve)
				{	
					DelveDataProgress liveDataProgress = GWGameState.Inst.GetDelveDataProgress(eventData.Id);
					energyRequired = liveDataProgress != null && liveDataProgress.Status <= DelveDataProgress.ProgressStatus.Preparation;
				}

				if (energyRequired)
				{
					if(eventData != null)
					{
						BattleButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.LiveEventEnergy, (int)eventData.Type, 1));
					}
					else
					{
						BattleButton.ClearCostObjects();
					}
				}
			}
		}
		
		BattleButton.CurrencyParent.ForceRefresh();
		BattleButton.Disabled = !currencyIsAffordable;
	}

	/// <summary>
	/// Swaps between the difficulty help and the difficulty selection, so exactly one of them is
	/// visible after each call.
	/// </summary>
	public void ToggleDifficultyHelp()
	{
		if(this.Difficulty.DifficultyHelp.activeInHierarchy)
		{
			this.Difficulty.DifficultyHelp.SetActive(false);
			this.Difficulty.DifficultySelection.SetActive(true);
		}
		else
		{
			this.Difficulty.DifficultyHelp.SetActive(true);
			this.Difficulty.DifficultySelection.SetActive(false);
		}
	}

	/// <summary>
	/// Shows the newly chosen difficulty next to the arena run's own difficulty. Without arena
	/// progress, the text is left unchanged.
	/// </summary>
	private void UpdateArenaDifficultyText(int newDifficultylevel)
	{
		if(UserData.ProgressArena != null)
		{
			this.ArenaDifficulty.TextId("[ARENA_DIFFICULTY]", LocalizationMgr.GetText(Hero.GetDifficultyString(newDifficultylevel)), LocalizationMgr.GetText(Hero.GetDifficultyString(UserData.ProgressArena.Difficulty)));
		}
	}

	/// <summary>
	/// Sums the event's bounty multipliers, with a minimum of 1. For example, [2, 3] gives 5, and a
	/// null or empty array gives 1.
	/// </summary>
	private int GetBountyPointsMultiplierFromTeam(LiveEventsData leData)
	{
		int multiplier = 0;

		if(leData != null && leData.BountyTroopMultiplierArray != null)
		{
			for (int i = 0; i < leData.BountyTroopMultiplierArray.Length; i++)
			{
				multiplier = multiplier + leData.BountyTroopMultiplierArray[i];
			}
		}

		return Mathf.Max(multiplier, 1);
	}

	/// <summary>
	/// Returns −1 unless the add-troop tutorial is showing or the caller passes the ignore flag.
	/// Otherwise it returns the first tutorial troop until the first troop-menu step is done, then
	/// the second.
	/// </summary>
	public int GetTutorialRecruitmentTroopId(bool ignoreShowTutorialState = false)
	{
		int troopId = -1;

		if (this.ShowAddTroopTutorial || ignoreShowTutorialState)
		{
			if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop))
			{
				troopId = 6044;
			}
			else if (!UserData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop2))
			{
				troopId = 6099;
			}
		}

		return troopId;
	}

	/// <summary>
	/// Shows the add-troop tutorial only while one of the two steps is incomplete, the player owns
	/// the tutorial troop with a positive amount, the hero is below level 6, and the troop is not
	/// already on the first team.
	/// </summary>
	public void SetShowTutorialAddTroop()
	{
		GWUserData userData = GWGameState.Inst.UserData;
		int tutorialTroopId = GetTutorialRecruitmentTroopId(true);

		this.ShowAddTroopTutorial = false;
		if (!userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop) || !userData.HasCompletedTutorial(TutorialMenu.TutorialStep.TroopMenuAddTroop2))
		{
			string troopKey = tutorialTroopId.ToString();
			if (userData.Troops.ContainsKey(troopKey) && userData.Troops[troopKey].Amount > 0 && userData.Level < 6)
			{
				this.ShowAddTroopTutorial = true;

				// Skip the tutorial if the troop is already on the first team
				Team firstTeam = userData.Teams[0];
				for (int i = 0; i < firstTeam.Troops.Length; i++)
				{
					if (firstTeam.Troops[i].HasValue && firstTeam.Troops[i].Value == tutorialTroopId)
					{
						this.ShowAddTroopTutorial = false;
						break;
					}
				}
			}
		}
	}

	/// <summary>
	/// Opens the help web page for the battle mode. Live events show the event type's own help
	/// instead, and other modes show nothing.
	/// </summary>
	public void ShowHelp()
	{
		string helpLinkKey = null;

		switch (GWGameState.Inst.BattleMode)
		{
			case GWGameState.BattleModes.Challenge:
				helpLinkKey = "challenges";
				break;
			case GWGameState.BattleModes.Quest:
				helpLinkKey = "quests";
				break;
			case GWGameState.BattleModes.Arena:
				helpLinkKey = "arena";
				break;
			case GWGameState.BattleModes.PvP:
				helpLinkKey = "pvp";
				break;
			case GWGameState.BattleModes.Explore:
				helpLinkKey = "explore";
				break;
			case GWGameState.BattleModes.Delve:
				helpLinkKey = "delve";
				break;
			case GWGameState.BattleModes.Dungeon:
				helpLinkKey = "dungeon";
				break;
			case GWGameState.BattleModes.Vault:
				helpLinkKey = "vault";
				break;
			case GWGameState.BattleModes.LiveEvents:
				LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
				if (eventData != null)
				{
					LiveEventsData.ShowHelp(eventData.Type);
				}
				break;
		}

		if (helpLinkKey != null)
		{
			GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink(helpLinkKey), null);
		}
	}

	/// <summary>
	/// Menu data passed to InitialiseMenuData, giving the starting mode and whether the asset
	/// unload before battle should be skipped.
	/// </summary>
	public class InitData : GWMenuData
	{
		public Modes InitMode;
		public bool IgnoreUnloadAssets;
		public InitData(Modes menuMode, bool ignoreUnloadAssets = false)
		{
			this.InitMode = menuMode;
			this.IgnoreUnloadAssets = ignoreUnloadAssets;
		}
	}

	/// <summary>
	/// Difficulty panel shown on this menu. Init must receive a level that is a valid index into
	/// the economy's difficulty settings, because every field reads through DifficultyData.
	/// </summary>
	[System.Serializable]
	public class DifficultyElements
	{
		public GameObject DifficultyGroup;
		public UILabel Level;
		public UILabel AIStat;
		public UILabel BonusXP;
		public UILabel BonusGold;
		public UILabel BonusSouls;
		public UISprite LBCallout;
		public UISprite RBCallout;
		public GameObject LockIcon;
		public UILabel LevelRequired;
		public Vector3 InvalidDifficultyShakeAmount;
		public float InvalidDifficultyShakeDuration;
		public GameObject DifficultyHelp;
		public GameObject DifficultySelection;
		public GWButton BattleButton;

		/// <summary>
		/// The lock icon's resting position is captured on the first Init, so every shake can start
		/// from the same place.
		/// </summary>
		private Vector3 LockStartPosition;
		private bool LockStartPositionSet;

		private int DifficultyLevel { get; set; }
		private Difficulty DifficultyData { get { return GWGameState.Inst.EconomyModel.DifficultySettings[this.DifficultyLevel]; } }
		public bool DifficultyLocked { get; private set; }

		public void Init(int difficultyLevel, bool showCallouts)
		{
			if(!LockStartPositionSet)
			{
				LockStartPosition = LockIcon.transform.localPosition;
				LockStartPositionSet = true;
			}

			this.DifficultyLevel = difficultyLevel;

			this.LBCallout.gameObject.SetActive(showCallouts);
			this.RBCallout.gameObject.SetActive(showCallouts);

			this.UpdateAILevel();
			this.UpdateAIStat();
			this.UpdateBonus(this.BonusXP, "XP", this.DifficultyData.XP);
			this.UpdateBonus(this.BonusGold, "GOLD", this.DifficultyData.Gold);
			this.UpdateBonus(this.BonusSouls, "SOUL", this.DifficultyData.Souls);
			this.UpdateDifficultyLocked();
		}

		private void UpdateAILevel()
		{
			this.Level.TextId(Hero.GetDifficultyString(this.DifficultyLevel));
		}

		/// <summary>
		/// Levels 0 and 1 show whether the combo breaker is on or off. Higher levels show the
		/// monster stat as a percentage, so 1.5 becomes 150.
		/// </summary>
		private void UpdateAIStat()
		{
			if (this.DifficultyLevel < 2)
			{
				this.AIStat.TextId(this.DifficultyLevel == 0 ? "[DIFF_COMBOBREAKER_ON]" : "[DIFF_COMBOBREAKER_OFF]");
			}
			else
			{
				this.AIStat.TextId("[DIFF_MONSTER_STATS]", (int)(this.DifficultyData.Monster * 100));
			}
		}

		/// <summary>
		/// Builds the key from the bonus type, for example "[DIFF_XP_BONUS]" with 0.25 shown as 25,
		/// or the NONE key when the amount is zero or negative.
		/// </summary>
		private void UpdateBonus(UILabel label, string bonusType, float bonusAmount)
		{
			if (bonusAmount <= 0)
			{
				label.TextId(string.Format("[DIFF_{0}_BONUS_NONE]", bonusType));
			}
			else
			{
			label.TextId(string.Format("[DIFF_{0}_BONUS]", bonusType), (int)(bonusAmount * 100));
		}
		}

		/// <summary>
		/// The level is locked while the hero's level is below the requirement. This also disables
		/// the panel's battle button, which StartBattle's lock check relies on.
		/// </summary>
		private void UpdateDifficultyLocked()
		{
			int heroLevel = GWGameState.Inst.UserData.Level;
			int difficultyLevelNeeded = this.DifficultyData.HeroLevelRequired;
			this.DifficultyLocked = (heroLevel < difficultyLevelNeeded);

			this.LockIcon.SetActive(DifficultyLocked);
			this.BattleButton.Disabled = DifficultyLocked;
			this.LevelRequired.text = string.Format("{0}\n{1}", 
				LocalizationMgr.GetText("[LEVEL_ABBREVIATED]"),
				HelperFunctions.LocalizeInt(difficultyLevelNeeded));
		}

		/// <summary>
		/// Stops any running shake and resets the icon before shaking, so repeated presses do not
		/// drift the icon away from its place.
		/// </summary>
		public void ShakeLockIcon()
		{
			iTween.Stop(LockIcon);
			this.LockIcon.transform.localPosition = this.LockStartPosition;
			iTween.ShakePosition(this.LockIcon, this.InvalidDifficultyShakeAmount, this.InvalidDifficultyShakeDuration);
		}
	}

	/// <summary>
	/// Panel describing the team restrictions for live events and delves: kingdom, troop type,
	/// allowed mana colors and an optional note. It hides itself when none of these apply.
	/// </summary>
	[System.Serializable]
	public class TroopFilterElements
	{
		public GameObject FilterGroup;
		public GameObject TroopTypeGroup;
		public UILabel TroopTypeLabel;

		public GameObject KingdomGroup;
		public UILabel KingdomLabel;

		public UILabel ExtraTextLabel;
		
		public GameObject GemColorGroup;
		public UISprite[] GemColorSprites;
		public UISprite[] GemColorActiveSprites;

		public GWSizer[] Sizers;

		public void UpdateFilterFromGameState()
		{
			GWGameState gameState = GWGameState.Inst;
			bool useAllManaColors;
			// Delves add a note that troops cannot be changed after the first battle.
			this.SetFilter(gameState.GetCurrentTroopTypeFilter(), gameState.GetCurrentKingdomFilter(), gameState.GetCurrentManaColorFilter(out useAllManaColors), gameState.IsDelveMode() ? "[TROOPS_CANNOT_BE_CHANGED_AFTER_FIRST_BATTLE]" : null);
		}

		public void SetFilter(string troopType = "any", int kingdomId = -1, List<GemColor> manaColors = null, string extraMessage = null)
		{
			// A null color list means every color is allowed, which hides the color row.
			if(manaColors == null)
			{
				// mana colors null, just set them to all.
				manaColors = new List<GemColor>(){ GemColor.Blue, GemColor.Green, GemColor.Red, GemColor.Yellow, GemColor.Purple, GemColor.Brown };
			}

			// Colors are marked by their enum value. Values past the sprite count are ignored.
			bool[] actives = new bool[this.GemColorSprites.Length];
			for(int i = 0; i < manaColors.Count; ++i)
			{
				int colorIndex = (int)manaColors[i];
				if(colorIndex < actives.Length)
				{
					actives[colorIndex] = true;
				}
			}

			string kingdomName = "[ALL_KINGDOMS]";
			bool isValidKingdom = false;
			// Kingdom ids below 3000, or ids with no kingdom data, are treated as no kingdom
			// filter.
			if(kingdomId >= 3000)
			{
				KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
				if(kingdomData != null)
				{
					kingdomName = kingdomData.Name;
					isValidKingdom = true;
				}
			}
			
			if(isValidKingdom)
			{
				this.KingdomLabel.TextId(kingdomName);
			}
			this.KingdomGroup.SetActive(isValidKingdom);

			// The comparison ignores case, so "All" or "all" both hide the troop type row.
			string testTroopType = troopType.ToUpperInvariant();
			if(testTroopType != "ALL")
			{
				this.TroopTypeLabel.TextId(string.Format("[TROOPTYPE_{0}]", testTroopType));
				this.TroopTypeGroup.SetActive(true);
			}
			else
			{
				this.TroopTypeGroup.SetActive(false);
			}

			// The color row is shown only when at least one color is excluded.
			bool allColorsSupported = true;
			for(int i = 0; i < this.GemColorSprites.Length; ++i)
			{
				isValidKingdom = actives[i];
				this.GemColorActiveSprites[i].gameObject.SetActive(isValidKingdom);
				this.GemColorSprites[i].color = isValidKingdom ? Color.white : Color.grey;
				allColorsSupported &= isValidKingdom ;
			}
			this.GemColorGroup.SetActive(!allColorsSupported);

			this.ExtraTextLabel.gameObject.SetActive(false);
			if(extraMessage != null)
			{
				this.ExtraTextLabel.TextId(extraMessage);
				this.ExtraTextLabel.gameObject.SetActive(true);
			}

			for(int i = 0; i < this.Sizers.Length; ++i)
			{
				this.Sizers[i].ForceRefresh();
			}

			// When none of the rows or the note is visible, the whole filter group is hidden.
			if (!this.GemColorGroup.activeSelf && !this.TroopTypeGroup.activeSelf && !this.KingdomGroup.activeSelf && !this.ExtraTextLabel.gameObject.activeSelf)
			{
				this.FilterGroup.SetActive(false);
			}
		}
	}

	/// <summary>
	/// The intro's tutorials run in Battle mode only (ShowTutorials).
	/// </summary>
	public static class IntroModes
	{
		public const Modes Tutorial = Modes.Battle;
	}

	public enum Modes
	{
		Battle,
		Arena,
		ArenaSetup,
		/// <summary>
		/// RecruitTroops shares ArenaSetup's value, so Init treats it the same way: it switches to
		/// Arena and opens troop selection.
		/// </summary>
		RecruitTroops = ArenaSetup,
		Dungeon,
		LiveEvents,
		Vault,
		Delve
	}
}

/*
 * Runs one team panel of a team menu: a scrolling list of teams, optionally followed by a locked
 * slot, and a detail view of one team entry over four troop slots. Init creates or reuses the item
 * objects and fills them from a Team, and SetupUI then picks the starting UIMode from the
 * ConfigFlags. Item clicks and controller events routed through OnControllerEvent switch between
 * team select, troop select and scout mode. Transitions run as coroutines that hold
 * ChangingUIMode, so input is dropped until they end. Edits are written straight into the Team and
 * GWUserData and reported to the TeamListParent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Implements TroopUsageHandler so a TroopInfoMenu opened from a troop card can send its recruit
/// and remove actions back to OnTroopUsageChanged.
/// </summary>
public class TeamList : GWMenuChild, TroopUsageHandler
{
    #region UI Elements

    /// <summary>
    /// Panel holding the team list. Its alpha is 1 in team selection and 0 while one team's troops
    /// are shown. Create can set its depth one above the root panel.
    /// </summary>
    public UIPanel					TeamPanel;
	public UISprite					Background;
	public UILabel					Title;
	public TeamListLayoutData		LayoutData;
	/// <summary>
	/// Shown while a slot is being chosen or troops are being reordered, with ActionLabel naming
	/// what to pick.
	/// </summary>
	public UISprite					ActionBlocker;
	public UILabel					ActionLabel;
	/// <summary>
	/// Hint for the West-button action. Its text switches between rename, edit, reorder and
	/// finish-reorder depending on the mode, and ShowActionCallout decides whether it is visible.
	/// </summary>
	public CalloutAligner			ActionCallout;
	public UILabel					CalloutLabel;
	public TeamListTeam				TeamPrefab;
	public TeamListTroop			TroopPrefab;
	/// <summary>
	/// TeamsGroupParent is switched on and off with the team view. TeamsGroup is the scrolling list
	/// that receives one TeamListTeam per team, plus the locked slot.
	/// </summary>
	public GameObject				TeamsGroupParent;
	public GWButtonScrollingList	TeamsGroup;
	/// <summary>
	/// Parent of the team entry, the four troop items and the slot selector. Its alpha is faded
	/// against TeamPanel when the mode changes.
	/// </summary>
	public UIWidget					TroopsGroup;
	/// <summary>
	/// Visible only in scout mode, where it replaces both the team and troop views.
	/// </summary>
	public GameObject				ScoutGroup;
	public GWButtonCurrency			ScoutButton;
	public UILabel					ScoutTeamScore;
	public UILabel					ScoutHelpMessage;
	public GameObject				ScoutTeamScoreBackground;
    public GWButton					CalloutTouchButtonBackground;

    public UISprite          SideBarParent;
    public UILabel          SideBarTextLabel;
    public UILabel          FooterHelpText;

    public UIDragScrollViewMultiple TeamListDragScrollView;

    #endregion

    /// <summary>
    /// One running alpha fade. TeamList.Update advances it each frame and drops it once Completed
    /// is set.
    /// </summary>
    private class FadeObjectData 
	{
		public UIRect UIRect;
		public float FadeTarget;
		public float FadeDuration;
		public float FadeElapsed;
		public bool  Completed;
		
		public FadeObjectData() { }

		public void Update()
		{
			// Elapsed time is clamped to the duration so the ratio never passes 1. For example, a
			// 0.5 s fade after 0.3 s gives alpha 0.6 when fading in and 0.4 when fading out.
			FadeElapsed += Time.deltaTime;

			if (FadeElapsed > FadeDuration)
				FadeElapsed = FadeDuration;

            float fadeValue = FadeElapsed / FadeDuration;
            // Targets of 0.9 or more count as a fade in. The ramp always runs 0 to 1 or 1 to 0,
            // whatever alpha the rect had when the fade began.
            if (FadeTarget >= 0.9f) //Fade in
            {
                this.UIRect.alpha = fadeValue;
            }
            else //Fade out
            {
                this.UIRect.alpha = 1f - fadeValue; ;
            }
            if (FadeElapsed >= FadeDuration)
            {
                // Snaps to the exact target on the final frame, so a target between 0 and 1 only
                // shows up at the end.
                this.UIRect.alpha = FadeTarget;
                Completed = true;
            }
		}
	}

	#region UI Mode
	/// <summary>
	/// Bit flags for what the list shows and allows. The named values near the end combine several
	/// bits. AreAllFlagsSet is used to match a whole combination and IsAnyFlagSet to test single
	/// bits or partial overlap.
	/// </summary>
	public enum ConfigFlags
	{
		TroopsFrozen	= 1 << 0,
		TeamsFrozen		= 1 << 1,
		TroopsHidden	= 1 << 2,
		CanEditTeams	= 1 << 3,
		NoDefaultSelection = 1 << 4,
		IsArena			= 1 << 5,
		IsDefense		= 1 << 6,
		IsScoutMode		= 1 << 7,
		UnRestrained	= 1 << 8,
		HorizontalList	= 1 << 9,
		ExternalPlayerTeam	= 1 << 10,
		GuildWarsDefenseTeams	= 1 << 11,
		UseTeamOverrideData	= 1 << 12,

		/// <summary>
		/// Display and permission flags the menus pass in; nothing in the list tests them.
		/// </summary>
		BannerColour	= 1 << 13,
		KingdomRenown	= 1 << 14,
		Power			= 1 << 15,
		ChangeTeamName	= 1 << 17,
		ChangeTeamType	= 1 << 18,
		DisplayAttackPoints	= 1 << 19,
		DangerousShowOwnedTroopCounts	= 1 << 20,
		ShowBattleCountNumberLabels	= 1 << 21,
		ShowFooter		= 1 << 22,
		AllowTauntsEditting	= 1 << 23,
		IsGuildWarDefense	= 1 << 24,
		TappableTroopCards	= 1 << 25,

		/// <summary>
		/// The combinations differ in which parts are locked. NoRestraints allows full editing,
		/// AttackingTeam freezes troops but keeps teams editable, and DefendingTeam and ArenaTeam
		/// freeze both troops and the team list.
		/// </summary>
		NoRestraints	= CanEditTeams | UnRestrained,
		AttackingTeam	= TroopsFrozen | CanEditTeams | NoDefaultSelection,
		DefendingTeam	= TroopsFrozen | TeamsFrozen | TroopsHidden | NoDefaultSelection | IsDefense,
		ArenaTeam		= TroopsFrozen | TeamsFrozen | NoDefaultSelection | IsArena,
        ExternalPlayerAttackingTeam = ExternalPlayerTeam | AttackingTeam | TeamsFrozen,
		ExternalPlayerEditTeam = ExternalPlayerTeam | NoRestraints | TeamsFrozen,

		/// <summary>
		/// Unlike DefendingTeam, this keeps CanEditTeams and leaves out TeamsFrozen and
		/// TroopsHidden, so the troops stay visible and selectable for editing.
		/// </summary>
		DefenseTeam = TroopsFrozen | CanEditTeams | IsDefense,
		ScoutMode = IsDefense | IsScoutMode,
		// A defender list the player may scout shows the scout view.
		Scoutable = ScoutMode,

		/// <summary>
		/// The first delve battle behaves like an attacking team on an external team. Later delve
		/// battles read troop ids and stats from the team's override data instead.
		/// </summary>
		DelveModeFirstBattle = AttackingTeam | TeamsFrozen | ExternalPlayerTeam,
        DelveModeSubsequentBattle = TroopsFrozen | TeamsFrozen | NoDefaultSelection | UseTeamOverrideData	
	}

	/// <summary>
	/// TeamSelect shows the list of teams, TroopSelect shows one team's entry and troops, and
	/// ScoutMode shows only the scout button.
	/// </summary>
	public enum UIModes
	{
		TeamSelect = 0,
		TroopSelect,
		ScoutMode,
	}

	private UIModes _UIMode = 0;
	
    public GWUserData UserData { get; private set; }
	public Team Team { get; private set; }

	// this is the currently selected Team index
	public int TeamIndex { get; private set; }

	int _GuildWarsId = -1;
	public int GuildWarsId 
	{ 
		get
		{
			return _GuildWarsId;
		}
		private set
		{
			_GuildWarsId = value;
		}
	}

	/// <summary>
	/// Read and cleared by OnRefresh. When set, the callout is redrawn even if the list lacks the
	/// NoRestraints bits.
	/// </summary>
	public bool RedrawCanEditTeam { get; set; }
	/// <summary>
	/// When set, a team picked from the list is written to UserData.DefenseTeam instead of
	/// LastSelectedTeam. It also makes SetupUI fall back to DefenseTeam when TeamIndex is out of
	/// range.
	/// </summary>
	public bool IsSelectingDefenseTeam { get; set;}
	public bool ShowTeamSelection { get; set; } // use this to show the selected teams instead of the defending team or attacking team

	/// <summary>
	/// Set when the suggestion entry is tapped, so OnTroopUsageChanged re-highlights the current
	/// item once and then clears it.
	/// </summary>
	bool wasSuggestedTroop = false;

    bool _SuggestATroopAllowed = true;
    public bool SuggestATroopAllowed
    {
        get { return _SuggestATroopAllowed; }
        set
        {
            // Acts only on a real toggle. Each suggestion entry among the items has its name and
            // icon shown or hidden and is marked Disabled, which OnTroopItemSelected checks before
            // recruiting from it.
            if (_SuggestATroopAllowed != value)
            {
                _SuggestATroopAllowed = value;

                for(int i = 0; i < SelectedTeamItems.Count; i++)
                {
                    if (SelectedTeamItems[i].IsSuggestTroop)
                    {
                        SelectedTeamItems[i].Name.enabled = SelectedTeamItems[i].Icon.enabled = _SuggestATroopAllowed;
                        SelectedTeamItems[i].Disabled = !_SuggestATroopAllowed;
                    }
                }
            }
        }
    }

	/// <summary>
	/// Copy of Team.Troops taken when the items are first created, compared by HasTeamOrderChanged.
	/// Later Init calls that reuse the items do not take a new copy.
	/// </summary>
	public System.Nullable<int>[] TroopsOriginal { get; private set; }

	public TeamList.UIModes UIMode
	{
		get					{ return _UIMode; }
		// Besides storing the mode, sets the title. Enemy views show the PvP opponent's name or a
		// generic enemy text, and other views show team or troop text by mode. Guild wars defense
		// lists keep their current title.
		private set
		{
			_UIMode = value;

			if (AreAllFlagsSet(TeamList.ConfigFlags.GuildWarsDefenseTeams))
				return;

			if (AreAllFlagsSet(TeamList.ConfigFlags.DefendingTeam) || AreAllFlagsSet(TeamList.ConfigFlags.ScoutMode))
			{
				if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && UserData != null)
					UILabelExtensionEx.TextId(Title, UserData.Name);
				else
					UILabelExtensionEx.TextId(Title, "[ENEMY_TROOPS]");
			}
			else
				UILabelExtensionEx.TextId(Title, (_UIMode == TeamList.UIModes.TeamSelect) ? "[YOUR_TEAMS]" : "[YOUR_TROOPS]");
		}
	}

	// Abstracting this because it's easy to forget if a new UIMode is added
	public bool TeamIsSelected { get { return (UIMode == TeamList.UIModes.TroopSelect);} }

	/// <summary>
	/// True while a mode change, a scout action or a team-swap animation runs. Item clicks,
	/// controller events, the callout action and team reorders are ignored meanwhile.
	/// </summary>
	public bool ChangingUIMode { get; private set; }
	public bool HasFocus { get; private set; }
	#endregion

	#region Team Items
	/// <summary>
	/// The team highlighted in the team list. In troop view it is the team whose troops are shown.
	/// </summary>
	public TeamListTeam SelectedTeam { get; set; }

	/// <summary>
	/// Set by callers before OnRefresh to restore the highlight and callout after the rebuild.
	/// OnRefresh always clears it.
	/// </summary>
	public bool ReselectSelectedItem { get; set; }

	// these are the currently selected items, meaning the 1st item is a team and the 2nd-5th items are the troops
	List<TeamListItem> SelectedTeamItems;
	
	// these are all the teams the player currently possesses and the locked item slot
	// note that the last item in in the list is the locked slot
	List<TeamListTeam> TeamItems;

	/// <summary>
	/// Holds at most one entry per UIRect, because FadeObject replaces an existing fade for the
	/// same rect.
	/// </summary>
	List<FadeObjectData> FadeObjects = new List<FadeObjectData>();

	// index within the current list
	int SelectedIndex { get; set; }

	/// <summary>
	/// Item at SelectedIndex. Index 0 is the team entry and 1 to 4 are troop slots 0 to 3, so troop
	/// slot n is always item n + 1 in this class.
	/// </summary>
	public TeamListItem SelectedItem { get { return SelectedTeamItems[SelectedIndex]; } }

	// handling the dragging of items this variable is set to the item to be replace if dragging stops.
	public TeamListItem SlotSelectorItem;
	#endregion

	#region UI Status Information
	/// <summary>
	/// Callers can test this to avoid acting while the list is choosing a slot, reordering or
	/// animating.
	/// </summary>
	public bool IsBusy { get { return (IsSelectingSlot || IsReordering || ChangingUIMode); } }

	ConfigFlags _Configuration = 0;
	public ConfigFlags Configuration
	{
		get					{ return _Configuration; }
		private set
		{
			_Configuration = value;
		}
	}

	/// <summary>
	/// True if any bit overlaps. For example, with DefenseTeam (TroopsFrozen, CanEditTeams,
	/// IsDefense), IsAnyFlagSet(AttackingTeam) is true through the shared bits.
	/// </summary>
	public bool IsAnyFlagSet(ConfigFlags flags) 
	{
		return ((flags & _Configuration) != 0);
	}

	/// <summary>
	/// True only if every bit of flags is present. With DefenseTeam, AreAllFlagsSet(AttackingTeam)
	/// is false because NoDefaultSelection is missing. An argument of 0 always passes.
	/// </summary>
	public bool AreAllFlagsSet(ConfigFlags flags)
	{
		return ((flags & _Configuration) == flags);
	}

	// Use these controls to select troop slots
	bool _IsSelectingSlot = false;
	/// <summary>
	/// Showing or hiding the slot selector is tied to this flag, so entering or leaving slot
	/// selection always toggles its visibility.
	/// </summary>
	bool IsSelectingSlot
	{
		get					{ return _IsSelectingSlot; }
		set
		{
			_IsSelectingSlot = value;
			SlotSelectorItem.Visible = _IsSelectingSlot;
		}
	}
	
	int _SelectedSlot = -1;
	/// <summary>
	/// Moves the selector's background to the chosen slot. With a TroopHeight of 100, slot 2 puts
	/// it at y = -200, matching troop slot 2's position.
	/// </summary>
	int SelectedSlot
	{
		get					{ return _SelectedSlot; }
		set
		{
			_SelectedSlot = value;
			SlotSelectorItem.Background.transform.localPosition = new Vector3(0, -LayoutData.TroopHeight * _SelectedSlot);
		}
	}
	
	// Use these controls for reordering troop items
	bool IsReordering  { get; set; }

	/// <summary>
	/// Troop slot indices 0 to 3, not item indices: the slot being moved and the slot it would swap
	/// with.
	/// </summary>
	int ReorderSlot { get; set; }
	int ReorderStartSlot { get; set; }
	#endregion

	public TeamListParent Parent { get; private set; }

	#region UIBehaviours
	/// <summary>
	/// Subscribed here and removed in OnDestroy, so the static event does not keep calling a
	/// destroyed list.
	/// </summary>
	public void Start()
	{
		GameController.OnPrimaryControlMethodChanged += OnControllerSchemeChanged;
	}

	public void OnDestroy()
	{
		GameController.OnPrimaryControlMethodChanged -= OnControllerSchemeChanged;
	}

	/// <summary>
	/// Instantiates the prefab under the given transform with a reset local transform, then wires
	/// the parent.
	/// </summary>
	public static TeamList Create(TeamListParent parent, GameObject prefab, Transform transform, int panelDepth = -1)
	{
		GameObject newPrefab = GameObject.Instantiate(prefab);
		newPrefab.transform.parent = transform;
		newPrefab.transform.localPosition = Vector3.zero;
		newPrefab.transform.localScale = Vector3.one;
		newPrefab.transform.localRotation = Quaternion.identity;

		TeamList o = newPrefab.GetComponent<TeamList>();
		o.Parent = parent;

		// Binds the touch background to the parent cast as GWMenu. A parent that is not a GWMenu
		// passes null.
		o.CalloutTouchButtonBackground.Init(parent as GWMenu);

        // A panelDepth of -1 keeps the prefab's depths. Otherwise the inner team panel sits one
        // above the root, so 10 gives the root 10 and TeamPanel 11.
        if (panelDepth != -1)
        {
            UIPanel panel = newPrefab.GetComponent<UIPanel>();
            panel.depth = panelDepth;
            o.TeamPanel.depth = panelDepth + 1;
        }

        return o;
	}
	
	// initialize a UI for an existing team/user
    public void Init(GWUserData userData, int teamIndex, ConfigFlags configuration, UIDragScrollView scrollView = null, int guildWarsSlotId = -1)
	{
		// Used for a user's own teams. The order matters: items must exist before SetupTeamTeams
		// and SetupTeamTroops fill them, and SetupUI runs last because it reads TeamItems and may
		// replace Team and TeamIndex.
		UserData = userData;
		Configuration = configuration;
        // Caps the index at the last team, so asking for index 5 with 3 teams selects team 2.
        TeamIndex = Mathf.Min(teamIndex, UserData.Teams.Length - 1); //Ensure there's always a team
		GuildWarsId = guildWarsSlotId;

		Team = UserData.Teams[TeamIndex];
		SelectedTeam = null;
		ScoutButton.Init(Parent as GWMenu);
		
		CreateListItems(scrollView);
		SetupTeamTeams(userData, TeamIndex);
		SetupTeamTroops();
		
		SetupUI();
        //show the team group parent to force recalculations of size and center on selected
        bool initActive = TeamsGroupParent.activeSelf;
        TeamsGroupParent.SetActive(true);
        //ensure the ScrollViewList.ItemSizer is properly positioned
        if (TeamsGroup.ItemSizer.gameObject.activeInHierarchy)
            TeamsGroup.ItemSizer.ForceRefresh();
        TeamsGroupParent.SetActive(initActive);
	}

	// initialize a UI only for a 'Spyglass Mode' use
	public void Init(Team team, ConfigFlags configuration)
	{
		// no need to save the userData here
		Team = team;
		// -1 marks a team with no slot in a user's list. UpdateTeamScore then scores the Team
		// object directly, and UserData keeps whatever value it had.
		TeamIndex = -1;
		Configuration = configuration;
		SelectedTeam = null;
		ScoutButton.Init(Parent as GWMenu);

		CreateListItems();
		// Builds a single team entry at index 0, which SetupTeamTeam marks as selected because its
		// default selected index is 0.
		SetupTeamTeam(team, 0);
		SetupTeamTroops();
		
		SetupUI();

	}

	public void OnRefresh(GWUserData userData)
	{
		// Init resets the mode, selection and callout, so they are saved first and restored
		// afterwards.
		TeamList.UIModes currentUIMode = UIMode;
		int currentSelectedIndex = SelectedIndex;
		bool wasActionCalloutActive = ActionCallout.gameObject.activeSelf;
		// External teams are rebuilt from the Team object already held. Other teams reload from
		// the fresh user data at the same TeamIndex.
		if (IsAnyFlagSet(TeamList.ConfigFlags.ExternalPlayerTeam))
		{
			Init(Team, Configuration);
		} 
		else 
		{
			Init(userData, TeamIndex, Configuration, null);
		}

		// Restoring the mode also resets the title, and the panels' visibility is set to match
		// because Init may have chosen a different mode.
		UIMode = currentUIMode;
		if (TeamIsSelected)
		{
			TeamPanel.alpha = 0;
			TeamsGroupParent.SetActive(false);
			TroopsGroup.alpha = 1;
		}
		else
		{
			TeamPanel.alpha = 1;
			TeamsGroupParent.SetActive(true);
			TroopsGroup.alpha = 0;
		}
		// Restores the old index, then clears every highlight. Highlights return only when
		// ReselectSelectedItem asks for them.
		SelectedIndex = currentSelectedIndex;
		if (SelectedItem != null)
			SelectedItem.Selected = false;

		if (SelectedTeam != null)
			SelectedTeam.Selected = false;

		// draw handling for "TroopSelect" status
		if (currentUIMode == TeamList.UIModes.TroopSelect)
		{
			if (SelectedTeamItems[0] != null)
				SelectedTeamItems[0].Selected = false;
			if (SelectedTeam != null)
				SelectedTeam.Selected = true;
		}
		if (ReselectSelectedItem)
		{
			if (SelectedItem != null) SelectedItem.Selected = true;
			if (AreAllFlagsSet(TeamList.ConfigFlags.NoRestraints) || RedrawCanEditTeam)
			{
				ShowActionCallout(wasActionCalloutActive);
				RedrawCanEditTeam = false;
			}
		}
		ReselectSelectedItem = false;
	}

	/// <summary>
	/// Picks the starting mode and the visibility of panels and callout from the flags. The first
	/// matching branch of attacking or external, editable, or other runs, then scout mode and arena
	/// may override it.
	/// </summary>
	void SetupUI()
	{
		SideBarTextLabel.enabled = false;
		FooterHelpText.enabled = false;
		// Enemy views use a red sidebar and all others blue. The sidebar is then hidden until
		// something else shows it.
		SideBarParent.color = (AreAllFlagsSet(TeamList.ConfigFlags.DefendingTeam) || AreAllFlagsSet(TeamList.ConfigFlags.ScoutMode))
			? HelperFunctions.GemColorToColor(GemColor.Red, false) : HelperFunctions.GemColorToColor(GemColor.Blue, false);
        SideBarParent.gameObject.SetActive(false);

		// Applies the callout text for the mode left from before. The first branch below calls it
		// again once the new mode is set.
		OnControllerSchemeChanged(GameInput.Inst.PrimaryController.CurrentInputType);

		if (AreAllFlagsSet(TeamList.ConfigFlags.AttackingTeam) || IsAnyFlagSet(TeamList.ConfigFlags.ExternalPlayerTeam))
		{
			UIMode = TeamList.UIModes.TroopSelect;
			TeamPanel.alpha = 0;
			TroopsGroup.alpha = 1;
			TeamsGroupParent.SetActive(false);
            if (!IsAnyFlagSet(TeamList.ConfigFlags.ExternalPlayerTeam))
            {
                // If TeamIndex does not name a team item, falls back to the defense or last
                // selected team and adopts that team's index. External teams skip this and keep
                // the Team they were given.
                if (TeamIndex >= 0 && TeamIndex < TeamItems.Count)
                {
                    SelectedTeam = TeamItems[TeamIndex];
                }
                else
                {
                    SelectedTeam = IsSelectingDefenseTeam ? TeamItems[UserData.DefenseTeam] : TeamItems[UserData.LastSelectedTeam];
                    TeamIndex = SelectedTeam.TeamIndex;
                }

                Team = SelectedTeam.TeamData;
            }

			OnControllerSchemeChanged(GameInput.Inst.PrimaryController.CurrentInputType);
			SetupTeamTroops();
			ShowActionCallout(false);
		}
		else if (IsAnyFlagSet(TeamList.ConfigFlags.CanEditTeams)) // edit mode
		{
            // With ShowTeamSelection, editable lists open directly on the chosen team's troops
            // instead of the team list.
            if (ShowTeamSelection)
            {
                UIMode = TeamList.UIModes.TroopSelect;
                TeamPanel.alpha = 0;
                TroopsGroup.alpha = 1;
                TeamsGroupParent.SetActive(false);

                if (TeamIndex >= 0 && TeamIndex < TeamItems.Count)
                {
                    SelectedTeam = TeamItems[TeamIndex];
                }
                else
                {
                    SelectedTeam = IsSelectingDefenseTeam ? TeamItems[UserData.DefenseTeam] : TeamItems[UserData.LastSelectedTeam];
                    TeamIndex = SelectedTeam.TeamIndex;
                }

                Team = SelectedTeam.TeamData;

                SetupTeamTroops();
                ShowActionCallout(false);
            }
            else
            {
                UIMode = TeamList.UIModes.TeamSelect;

                TeamPanel.alpha = 1;
                TroopsGroup.alpha = 0;
                TeamsGroupParent.SetActive(true);
                // From the team list the callout is shown at once only when all DefenseTeam bits
                // are set.
                ShowActionCallout(AreAllFlagsSet(TeamList.ConfigFlags.DefenseTeam));
            }
		}
		else
		{
			// Any other configuration, such as DefendingTeam or ArenaTeam, shows the troops only.
			UIMode = TeamList.UIModes.TroopSelect;
			TroopsGroup.alpha = 1;
			TeamPanel.alpha = 0;
			
			TeamsGroupParent.SetActive(false);
			
			ShowActionCallout(false);
		}
		
		// Runs after the branches above and overrides their mode and panels, leaving only the
		// scout button group visible.
		if (IsAnyFlagSet(TeamList.ConfigFlags.IsScoutMode)) 
		{
			UIMode = TeamList.UIModes.ScoutMode;
			
			ShowActionCallout(false);
			
			ScoutGroup.SetActive(true);
			
			TeamPanel.alpha = 0;
			TroopsGroup.alpha = 0;
            TeamsGroupParent.SetActive(false);
			
			if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP)
			{
				// Only PvP shows the opponent's defense score. Other modes hide the score
				// background.
				ScoutTeamScore.text = HelperFunctions.LocalizeInt(UserData.TeamScoreDefense);
			}
			else
			{
				ScoutTeamScoreBackground.SetActive(false);
			}
			
			// Gold cost and help text both read the local player's ScoutCost, the same value
			// OnScoutSelectedCoroutine checks against their gold.
			ScoutButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.UserData.ScoutCost));
			
			UILabelExtensionEx.TextId(ScoutHelpMessage, "[SCOUT_HELP0]", GWGameState.Inst.UserData.ScoutCost); 
		}
		else 
		{
			ScoutGroup.SetActive(false);
		}

		// Exact comparison: only a configuration of precisely ArenaTeam, with no extra bits, hides
		// the team panel again here.
		if (Configuration == TeamList.ConfigFlags.ArenaTeam) 
		{
			TeamPanel.alpha = 0;
			TeamsGroupParent.SetActive(false);
		}
	}
	
	/// <summary>
	/// Places a fresh instance under a plain parent at the origin, with no rotation and unit scale.
	/// </summary>
	TeamListItem CreateListItem(TeamListItem prefab, GameObject parent)
	{
		TeamListItem teamItem = Instantiate(prefab);
		teamItem.transform.parent = parent.transform;
		teamItem.transform.position = Vector3.zero;
		teamItem.transform.localScale = Vector3.one;
		teamItem.transform.rotation = Quaternion.identity;
		teamItem.transform.localPosition = Vector3.zero;
		
		return teamItem;
	}
	
	/// <summary>
	/// Adds the instance through the scrolling list and gives it the list's drag view, so dragging
	/// the card scrolls the list.
	/// </summary>
	TeamListItem CreateListItem(TeamListItem prefab, GWButtonScrollingList parentList)
	{
		TeamListItem teamItem = Instantiate(prefab);
		
		parentList.AddNewEntry(teamItem);
		teamItem.transform.localPosition = Vector3.zero;
		
		UIDragScrollView dragScrollView = parentList.GetComponent<UIDragScrollView>();
		teamItem.ParentDragScrollView = dragScrollView;
		
		return teamItem;
	}
	
	// init the items in the list
	void CreateListItems(UIDragScrollView scrollView = null)
	{

		// The first call creates the team entry, four troop items and the hidden slot selector.
		// Later calls keep those objects and only clean up stray children.
		if( SelectedTeamItems == null || SelectedTeamItems.Count == 0)	// create new items
		{
			SelectedTeamItems = new List<TeamListItem>();
			
			TeamListItem teamItem = CreateListItem(TeamPrefab, TroopsGroup.gameObject);
			// Each lambda captures its own item so a click reports that item. Clicks during a mode
			// change are dropped.
			EventDelegate.Set(teamItem.OnClick, () => { if (ChangingUIMode) return; OnTroopItemSelected(teamItem); });
			
			
			// For horizontal lists, drags on the cards scroll the outer view. Troop cards also
			// lose their drag-and-drop, so they cannot be dragged out to sort.
			if (scrollView != null && IsAnyFlagSet(TeamList.ConfigFlags.HorizontalList))
			{
				teamItem.ParentDragScrollView = scrollView;
			}
			
			SelectedTeamItems.Add(teamItem);
			
			for (int troopIndex = 0; troopIndex < 4; ++troopIndex)
			{
				TeamListTroop troopItem = (TeamListTroop)CreateListItem(TroopPrefab, TroopsGroup.gameObject);
				EventDelegate.Set(troopItem.OnClick, () => { if (ChangingUIMode) return; OnTroopItemSelected(troopItem); });
				
				if (scrollView != null && IsAnyFlagSet(TeamList.ConfigFlags.HorizontalList))
				{
					troopItem.ParentDragScrollView = scrollView;
					troopItem.DragDropController.enabled = false;
				}
				
				SelectedTeamItems.Add(troopItem);
			}
			
			// Created like a troop card but not added to SelectedTeamItems, so selection and
			// indexing never reach it.
			SlotSelectorItem = CreateListItem(TroopPrefab, TroopsGroup.gameObject);
			
			TroopsOriginal = (System.Nullable<int>[])Team.Troops.Clone();
		}
		else // reuse current items
		{
			// destroy any new entries
			int troopCount = TroopsGroup.transform.childCount;
			// Walks the children from last to first. Anything that is neither the selector nor one
			// of the five items, such as a dragged copy, is destroyed.
			for (int childIdx = troopCount - 1; childIdx >= 0; childIdx--)
			{
				Transform item = TroopsGroup.transform.GetChild(childIdx);
				if (item != SlotSelectorItem.transform)
				{
					int i = 0;
					for (; i < SelectedTeamItems.Count; ++i)
					{
						if (item == SelectedTeamItems[i].transform)
							break;
					}
					
					if (i >= SelectedTeamItems.Count)
					{
						// not found in list, destory
						Destroy(item.gameObject);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Creates or reuses one item per team at its index, then the locked slot at index Teams.Length
	/// while the user is below the slot level cap. For example, 3 teams give items 0 to 2 plus a
	/// locked item at 3.
	/// </summary>
	void SetupTeamTeams(GWUserData userData, int teamIndex)
	{
		for (int teamItemNum = 0; teamItemNum < userData.Teams.Length; teamItemNum++) 
		{
			SetupTeamTeam(userData.Teams[teamItemNum], teamItemNum, teamIndex);
		}
		if (userData.Level < GWGameState.Inst.Features.MaxLevelForTeamSlots) 
		{
			SetupTeamTeam(null, userData.Teams.Length);
		}
	}
	
	/// <summary>
	/// Creates or refreshes the team-list item at teamIndex. It highlights the item and scrolls to
	/// it when it is the selected index.
	/// </summary>
	void SetupTeamTeam(Team team, int teamIndex, int selectedIndex = 0)
	{
		if (TeamItems == null) 
		{
			TeamItems = new List<TeamListTeam>();
		}
		TeamListTeam teamItem = null;
		
		// Items are kept between calls and looked up by position, so refreshing reuses the same
		// objects and click handlers.
		if (teamIndex < TeamItems.Count)
		{
			// we already have an item for this index
			teamItem = TeamItems[teamIndex];
		}
		else
		{
			teamItem = (TeamListTeam) CreateListItem(TeamPrefab, TeamsGroup);
			TeamItems.Add(teamItem);
			
			EventDelegate.Set(teamItem.OnClick, () => { if (ChangingUIMode) return; OnTeamSelected(teamItem); });
		}
		
		// Initialize it with the current information

		if (team == null) // a locked slot
		{
			// A null team marks the locked slot. It is placed at the end and named so it can be
			// told apart in the hierarchy.
			teamItem.Init(this);

			// Entries stack downward by TeamHeight. With a TeamHeight of 120, index 2 sits at y =
			// -240.
			teamItem.transform.localPosition = new Vector3(0, teamIndex * -LayoutData.TeamHeight);
			
			teamItem.name = "Locked";
		}
		else
		{
			teamItem.Init(this, team, teamIndex, OnTeamReordered);
			
			teamItem.transform.localPosition = new Vector3(0, teamIndex * -LayoutData.TeamHeight);
			
			teamItem.name = teamItem.Name.GetText();
			
			// Only the entry matching selectedIndex becomes SelectedTeam. With several entries,
			// the last match wins, and a locked slot is never chosen.
			if (teamIndex == selectedIndex)
			{
				SelectedTeam = teamItem;
				SelectedTeam.Selected = true;

				TeamsGroup.ShowEntry(selectedIndex);
                TeamsGroup.KeepShownEntryOnscreen();
			}
		}		
	}
	
	/// <summary>
	/// Fills the team entry and the four troop items from Team, then resets the default selection
	/// and callout text. It is called again after every team change.
	/// </summary>
	void SetupTeamTroops()
	{
		// setup each item
		// Team entry
		SelectedTeamItems[0].Init(this, Team, TeamIndex);
		// The team entry sits above the troops, which start at y = 0 and go downward.
		SelectedTeamItems[0].transform.localPosition = new Vector3(0, 130);
		
		TeamListTeam teamEntry = SelectedTeamItems[0] as TeamListTeam;
		bool isDefenseTeam = (AreAllFlagsSet(ConfigFlags.DefendingTeam) || AreAllFlagsSet(ConfigFlags.ScoutMode));
		// Outside arena, a PvP enemy view blanks the name and takes its score from the PvP
		// opponent, while a non-enemy view shows the team's computed score. Arena lists switch
		// UserData to the local player.
		if (teamEntry != null && GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
		{
			if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && isDefenseTeam)
			{
				teamEntry.name = "PvP Opponent";
				teamEntry.Name.text = string.Empty;
				teamEntry.SetTitlePosition(true);

				// Replacing UserData here means later lookups, such as suggestions and the info
				// menus, use the opponent's data.
				UserData = GWGameState.Inst.PvPUserData;
				teamEntry.TeamScoreAmount = UserData.TeamScoreDefense;
			}
			else if (!isDefenseTeam)
			{
				teamEntry.SetTitlePosition(true);
				teamEntry.TeamScoreAmount = Team.GetTeamScore(teamEntry.TeamData, false);
			}

			if (AreAllFlagsSet(TeamList.ConfigFlags.ExternalPlayerTeam) && !isDefenseTeam)
			{
				UserData = GWGameState.Inst.UserData;
			}
		}
		else if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
		{
			UserData = GWGameState.Inst.UserData;
		}

		// Only fully unrestrained lists offer a suggested troop, and only in one slot.
		bool limitSuggestATroop = AreAllFlagsSet(TeamList.ConfigFlags.NoRestraints);
		bool useTeamOverrideData = AreAllFlagsSet(ConfigFlags.UseTeamOverrideData);
		bool limitShowingDelveHeroes = false;

		int arenaTroopOffset = 0;
		for (int troopIndex = 0; troopIndex < 4; ++troopIndex)
		{
			bool overrideSuggestTroop = false;
			// With override data, the displayed id comes from the override entry for that slot
			// instead of the team's own troop.
			System.Nullable<int> troopOrWeaponId = Team.GetTroop(troopIndex);
			if (useTeamOverrideData 
			    && Team.TeamOverrideData != null 
			    && Team.TeamOverrideData.Troops.Length > troopIndex)
			{
				troopOrWeaponId = Team.TeamOverrideData.Troops[troopIndex].Id;
			}

			// Ids above 0 and below BASE_TROOP_ID are hero or weapon entries. The first one seen
			// only sets limitShowingDelveHeroes, and any later one is dismissed in the loop below.
			if (troopOrWeaponId.HasValue 
			    && troopOrWeaponId < GWTroopData.BASE_TROOP_ID) 
			{
				if (troopOrWeaponId.HasValue 
				    && 0 < troopOrWeaponId)
				{
					if (limitShowingDelveHeroes)
					{
						while (troopOrWeaponId.HasValue
						       && troopOrWeaponId < GWTroopData.BASE_TROOP_ID 
						       && troopOrWeaponId.HasValue 
						       && 0 < troopOrWeaponId)
						{
							Team.DismissTroop(troopIndex);
							
							if (IsAnyFlagSet(ConfigFlags.IsArena))
							{
								// Picks a filler from the default arena team, never entry 0. With
								// 4 entries, slot 2 and offset 0 take entry 2, and slot 0 takes
								// entry 1 because Max raises 0 to 1. The offset advances with each
								// refill.
								int arenaTroopIndex = Mathf.Max(1, (troopIndex + arenaTroopOffset) % GWGameState.Inst.Features.Default_Arena_Team.Length);
								Team.RecruitTroop(Team.Troops.Length - 1, GWGameState.Inst.Features.Default_Arena_Team[arenaTroopIndex]); // don't fill the leader slot with a filler troop
								
								arenaTroopOffset += 1;
							}
							
							troopOrWeaponId = Team.GetTroop(troopIndex);
							if (useTeamOverrideData 
							    && Team.TeamOverrideData != null 
							    && Team.TeamOverrideData.Troops.Length > troopIndex)
							{
								troopOrWeaponId = Team.TeamOverrideData.Troops[troopIndex].Id;
								// Override data is not changed by dismissal, so reading it again cannot end the loop.
								break;
							}
						}
					}
					else
					{
						limitShowingDelveHeroes = true;
					}
				}
			}
			
			if (limitSuggestATroop)
			{
				// Null, 0 and 1 all count as an empty slot here. Only the first such slot can get
				// the suggestion, because the flag is cleared after the check.
				if (!troopOrWeaponId.HasValue || (troopOrWeaponId.HasValue && troopOrWeaponId == 0) || (troopOrWeaponId.HasValue && troopOrWeaponId == 1))
				{
					int suggestedTroopId = GetSuggestedTroopId();
					overrideSuggestTroop = suggestedTroopId >= 1000;
					
					limitSuggestATroop = false;
				}
			}
			
			TeamListItem teamListItem = SelectedTeamItems[troopIndex + 1];
			// The last argument is 1 for enemy views and 0 otherwise. The -1 is passed the same
			// way at every troop-card Init in this class.
			teamListItem.Init(this, troopOrWeaponId, -1, overrideSuggestTroop, isDefenseTeam ? 1 : 0);
			teamListItem.transform.localPosition = new Vector3(0, troopIndex * -LayoutData.TroopHeight);
		}
		
		// Frozen team lists start on the first troop because the team entry is not usable there.
		// Otherwise the team entry is selected, and highlighted unless NoDefaultSelection is set.
		SelectedIndex = IsAnyFlagSet(ConfigFlags.TeamsFrozen) ? 1 : 0;
		SelectedItem.Selected = !IsAnyFlagSet(TeamList.ConfigFlags.NoDefaultSelection);
		
		ActionBlocker.gameObject.SetActive(IsSelectingSlot);
		SlotSelectorItem.Visible = false;
		// Frozen non-arena troops point the callout at editing the team in the troop collection,
		// which OnActionCalloutSelect opens through StartTeamSelection.
		if (IsAnyFlagSet(ConfigFlags.TroopsFrozen) && !IsAnyFlagSet(ConfigFlags.IsArena))
		{
			ActionCallout.UpdateText("[EDIT_TEAMS]", ControllerIconMapper.Icons.West);
		}
        if (isDefenseTeam)
        {
            // Mirrors the sidebar to the other side for enemy views by negating its current x
            // position and the label's z rotation.
            SideBarParent.transform.localPosition = new Vector3(-SideBarParent.transform.localPosition.x, SideBarParent.transform.localPosition.y);
            Vector3 rotation = SideBarTextLabel.transform.localRotation.eulerAngles;
            rotation.z = -rotation.z;
            SideBarTextLabel.transform.localRotation = Quaternion.Euler(rotation);
        }
	}
	
	/// <summary>
	/// Sets callout visibility. forceOff always hides it. show = true can only turn it on, and show
	/// = false can only turn it off, each under the conditions below.
	/// </summary>
	void ShowActionCallout(bool show, bool forceOff = false)
	{
		if (forceOff)
		{
			ActionCallout.gameObject.SetActive(false);
			return;
		}
		
		// Troops count as unlocked unless they are frozen without edit or arena rights, and never
		// in scout mode.
		bool allTroopsUnlocked = (!IsAnyFlagSet(TeamList.ConfigFlags.TroopsFrozen) || IsAnyFlagSet(TeamList.ConfigFlags.CanEditTeams) || IsAnyFlagSet(TeamList.ConfigFlags.IsArena)) && !IsAnyFlagSet(TeamList.ConfigFlags.IsScoutMode);
		
		// A request to show hides the callout in arena. Otherwise it turns it on only when troops
		// are unlocked, leaving it as it was if not.
		if (show)
		{
			if (IsAnyFlagSet(TeamList.ConfigFlags.IsArena))
			{
				ActionCallout.gameObject.SetActive(false);
				return;
			}
			
			if (allTroopsUnlocked)
			{
				ActionCallout.gameObject.SetActive(true);
			}
		}
		else if ( GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller
		         || UIMode != TeamList.UIModes.TroopSelect && UIMode != TeamList.UIModes.TeamSelect && CanReorderTeam() 
		         || !allTroopsUnlocked
		         || IsAnyFlagSet(TeamList.ConfigFlags.IsArena))
		{
			// With show false, the callout is hidden only under a controller, in a mode other than
			// troop or team select while reordering is possible, when troops are locked, or in
			// arena. Otherwise its state is left unchanged.
			ActionCallout.gameObject.SetActive(false);
		}
	}
	
	/// <summary>
	/// Replaces any running fade on the same rect, so a new fade starts from zero elapsed time
	/// rather than stacking with the old one.
	/// </summary>
	void FadeObject(UIRect uiRect, float fadeTarget, float fadeDuration)
	{
		FadeObjectData foundObject = FadeObjects.Find(delegate(FadeObjectData e) { return e.UIRect == uiRect; });
		if (foundObject != null)
		{
			FadeObjects.Remove(foundObject);
		}

		FadeObjects.Add(new FadeObjectData
		                {
			UIRect = uiRect,
			FadeTarget = fadeTarget,
			FadeDuration = fadeDuration
		});
	}
	
	/// <summary>
	/// Ticks every fade, then drops finished ones after the loop, since removing inside the foreach
	/// would break the enumeration.
	/// </summary>
	public void Update()
	{
		// clear out completed fades
		foreach (FadeObjectData foData in FadeObjects)
			foData.Update();

		FadeObjects.RemoveAll(e => e.Completed);
	}
	#endregion

	#region Controller Support
	/// <summary>
	/// Entry point for controller input from the parent. A focus gain only grants focus and
	/// highlights, while other events go to the handler for the current mode. Everything except the
	/// focus gain is ignored while a transition runs.
	/// </summary>
	public void OnControllerEvent(ControllerEvent controllerEvent, bool gainedFocus = false)
	{
		// Support Controller Input here
		if (gainedFocus)
		{
			OnGainFocus();
			return;
		}
		else if (ChangingUIMode)
		{
			return;
		}
		
		switch (UIMode)
		{
		case UIModes.ScoutMode:
			OnScoutModeControllerEvent(controllerEvent);
			break;

		case UIModes.TeamSelect:
			OnTeamSelectControllerEvent(controllerEvent);
			break;

		default:
			OnTroopSelectControllerEvent(controllerEvent);
			break;
		}
	}
	
	/// <summary>
	/// Marks focus, tells the parent, and highlights the current element unless the caller passes
	/// false. It then shows the callout text that fits the mode and flags.
	/// </summary>
	void OnGainFocus(bool updateSelectedItem = true)
	{
		HasFocus = true;
		
		Parent.OnTeamListGainFocus(this);
		
		// Support Controller Input here
		if (UIMode == UIModes.ScoutMode) 
		{
			if (updateSelectedItem)
				ScoutButton.Selected = true;
		}
		else if (UIMode == UIModes.TeamSelect) 
		{
			if (updateSelectedItem)
				SelectedTeam.Selected = true;

			// Attacking lists hide the team-list callout. Otherwise the reorder hint appears only
			// when the troop collection menu is on top.
			if (AreAllFlagsSet(ConfigFlags.AttackingTeam))
			{
				ShowActionCallout(false);
			} 
			else if (CanReorderTeam()) 
			{
				ActionCallout.UpdateText("[TEAM_REORDER]", ControllerIconMapper.Icons.West);
				ShowActionCallout(true);
			}
		} 
		else 
		{
			if (updateSelectedItem)
				SelectedItem.Selected = true;

			if (AreAllFlagsSet(TeamList.ConfigFlags.AttackingTeam))
			{
				ShowActionCallout(true);
			}
			else if (Configuration == TeamList.ConfigFlags.ArenaTeam)
			{
				ActionCallout.UpdateText("[TROOP_REORDER]", ControllerIconMapper.Icons.West);
				ShowActionCallout(true);
			}
			else if (UIMode == TeamList.UIModes.TroopSelect)
			{
				// Slot 0 of the items is the team entry. Unrestrained lists offer renaming there,
				// and on a troop the callout shows only when one is selected.
				bool isSelectedSlotATroopEntry = (SelectedIndex != 0);

				if (!isSelectedSlotATroopEntry && AreAllFlagsSet(ConfigFlags.NoRestraints))
				{
					ActionCallout.UpdateText("[RENAME_TEAM]", ControllerIconMapper.Icons.West);
					ShowActionCallout(true);
				}
				else
				{
					ShowActionCallout(isSelectedSlotATroopEntry);
				}
			}
			else if (AreAllFlagsSet(ConfigFlags.DefenseTeam)) 
			{
				ShowActionCallout(true);
			} 
			else
			{
				ShowActionCallout(SelectedIndex != 0);
			}
		}
	}
	
	/// <summary>
	/// Removes focus from whichever element the current mode highlights.
	/// </summary>
	public void OnLostFocus()
	{
		// Support Controller Input here
		if (UIMode == UIModes.ScoutMode) 
			OnLostFocus(ScoutButton);
		else if (UIMode == UIModes.TeamSelect) 
			OnLostFocus(SelectedTeam);
		else if (UIMode == UIModes.TroopSelect) 
			OnLostFocus(SelectedItem);
	}
	
	public void OnLostFocus(GWButton selectedElement)
	{
		OnLostFocus(null, selectedElement);
	}
	
	/// <summary>
	/// Deselects the element, hides the callout if its rules allow, drops focus and passes the
	/// triggering event to the parent as FocusLost. A null event comes from non-controller paths.
	/// </summary>
	public void OnLostFocus(ControllerEvent controllerEvent, GWButton selectedElement)
	{
		if (selectedElement != null)
			selectedElement.Selected = false;
		
		ShowActionCallout(false);
		
		HasFocus = false;
		Parent.OnTeamListEvent(this, controllerEvent, "FocusLost");
	}
	
	/// <summary>
	/// Confirm runs the scout, and D-pad left leaves the list toward the other side.
	/// </summary>
	void OnScoutModeControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsConfirmButton)
		{
			OnScoutSelected();
		}
		else if (controllerEvent.Button == GameController.Buttons.DPadLeft)
		{
			OnLostFocus(controllerEvent, ScoutButton);
		}
	}
	
	/// <summary>
	/// Focus is taken first, so the element highlights and the parent learns which list acted
	/// before the coroutine starts.
	/// </summary>
	public void OnScoutSelected()
	{
		if (!HasFocus)
		{
			OnGainFocus();
		}
		
		StartCoroutine(OnScoutSelectedCoroutine());
	}
	
	/// <summary>
	/// Stops with a message if the player cannot pay. Otherwise it turns the scout view into an
	/// enemy troop view and, under a PuzzleIntroMenu, runs the scout load behind its loading
	/// screen.
	/// </summary>
	IEnumerator OnScoutSelectedCoroutine()
	{
		if (GWGameState.Inst.UserData.Gold < GWGameState.Inst.UserData.ScoutCost)
		{
			MessageDialog.ShowMessage("[NOT_ENOUGH_GOLD]", "[NOT_ENOUGH_GOLD_TO_SCOUT]", "[OK]");
			
			yield break;
		}
		
		ChangingUIMode = true;
		
		// From here the list behaves as a plain DefendingTeam, so scout mode cannot be entered
		// again without a new Init.
		Configuration = ConfigFlags.DefendingTeam;
		UIMode = UIModes.TroopSelect;
		
		ScoutGroup.SetActive(false);
		// forward in troop mode
		StartCoroutine(BringInTroops(false));
		
		// Resolves to the single-button overload with no button, so nothing is deselected but
		// focus is dropped and the parent is told.
		OnLostFocus(null);
		
		// Clears any highlight on the team entry, then points at the first troop without
		// highlighting it.
		SelectedIndex = 0;
		SelectedItem.Selected = false;
		
		SelectedIndex = 1;
		
		PuzzleIntroMenu puzzleIntro = Parent as PuzzleIntroMenu;
		
		if (puzzleIntro != null)
		{
			puzzleIntro.ActionStarted = true;
			
			yield return puzzleIntro.DoWithLoadingScreen(GWSimpleLoader.LoadAction("scout_opponent", null, null));
			
			puzzleIntro.ActionStarted = false;
		}
		
		ChangingUIMode = false;
		yield break;
	}
	
	/// <summary>
	/// While reordering, all input goes to the reorder handler. Otherwise confirm opens the
	/// highlighted team, West runs the callout action and the D-pad moves or leaves.
	/// </summary>
	void OnTeamSelectControllerEvent(ControllerEvent controllerEvent)
	{
		// Support Controller Input here
		if (IsReordering)
		{
			OnTeamReorderControllerEvent(controllerEvent);
			return;
		}
		
		if (controllerEvent.IsConfirmButton)
		{
			OnTeamSelected(SelectedTeam);
		}
		else if (controllerEvent.Button == GameController.Buttons.West)
		{
			OnActionCalloutSelect();
		}
		else if (controllerEvent.IsDPadButton)
		{
			
			
			if (controllerEvent.Button == GameController.Buttons.DPadUp || controllerEvent.Button == GameController.Buttons.DPadDown)
			{
				// Moves through TeamItems without wrapping. With 3 teams plus the locked slot at
				// 3, moving down from 3 stays at 3. The parent hears TeamChanged only for a real
				// team.
				int currentIndex = TeamItems.IndexOf(SelectedTeam);
				SelectedTeam.Selected = false;
				
				int dir = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
				
				int newIndex = Mathf.Clamp(currentIndex + dir, 0, (TeamItems.Count - 1));
				
				SelectedTeam = TeamItems[newIndex];
				SelectedTeam.Selected = true;
				
				if (!SelectedTeam.IsEmpty)
				{
					Parent.OnTeamListEvent(this, controllerEvent, "TeamChanged");
				}
			}
			else if 
			(
				(controllerEvent.Button == GameController.Buttons.DPadRight && Configuration != TeamList.ConfigFlags.DefendingTeam) 
				|| (controllerEvent.Button == GameController.Buttons.DPadLeft && Configuration == TeamList.ConfigFlags.DefendingTeam)
				|| IsAnyFlagSet(ConfigFlags.HorizontalList)
			)
			{
				// Right leaves normal lists and left leaves DefendingTeam lists. Horizontal lists
				// leave on either side.
				OnLostFocus(controllerEvent, SelectedTeam);
			}
		}
	}
	
	/// <summary>
	/// Switches to troop view for SelectedTeam and records the choice in UserData. It runs on
	/// GWGameState's coroutine host, so the transition is not bound to this component's coroutines.
	/// </summary>
	IEnumerator OnTeamSelectedCoroutine()
	{
		ChangingUIMode = true;

		// The mode is set before the troops are rebuilt, so title and selection logic see troop
		// view at once.
		UIMode = TeamList.UIModes.TroopSelect;
		ShowActionCallout(false, true);
		
		// begin fade out troops, and fadein
		Team = SelectedTeam.TeamData;
		TeamIndex = SelectedTeam.TeamIndex;
		SetupTeamTroops();
		
		// bring in troops
		SoundManager.Inst.PlayByPath("Sounds/FX/ItemOpen");

		// Attacking lists and ShowTeamSelection lists remember the team as last selected, except
		// while picking a defense team, which writes DefenseTeam instead.
		if (AreAllFlagsSet(TeamList.ConfigFlags.AttackingTeam) || ShowTeamSelection)
		{
			if (!IsSelectingDefenseTeam)
				UserData.LastSelectedTeam = TeamIndex;
		}
		if (IsSelectingDefenseTeam)
		{
			UserData.DefenseTeam = TeamIndex;
		}

		// BringInTroops returns once its tweens are started, so this wait covers its 0.5 s fade
		// rather than the slide-in.
		yield return GWGameState.Inst.StartCoroutine(BringInTroops(true));

		SelectedTeam.SetTitlePosition(true);

		// need to wait a frame to make sure the anchors are updated
		//  (it shouldn't be a visual change)
		yield return HelperFunctions.waitForEndOfFrame;
        // The team entry is highlighted only if the list still has focus, so a list that lost
        // focus during the fade shows no highlight.
        SelectedIndex = 0;
        SelectedItem.Selected = this.HasFocus;

        // Waits for the troop slide-in before choosing the callout. DefenseTeam lists keep the
        // callout as it was.
        yield return new WaitForSeconds(.4f);

		if (AreAllFlagsSet(ConfigFlags.NoRestraints))
		{
			ActionCallout.UpdateText("[RENAME_TEAM]", ControllerIconMapper.Icons.West);
			ShowActionCallout(true);
		}
		else if (AreAllFlagsSet(TeamList.ConfigFlags.AttackingTeam))
		{
			ShowActionCallout(true);
		} 
		else if (!AreAllFlagsSet(TeamList.ConfigFlags.DefenseTeam))
		{
			ShowActionCallout(false);
		}

		ChangingUIMode = false;
		yield break;
	}
	
	/// <summary>
	/// Parks the troop cards at y = 110, fades the troop group in and optionally the team panel
	/// out, then slides the cards down bottom-first.
	/// </summary>
	IEnumerator BringInTroops(bool fromTeamPanel)
	{
		TroopsGroup.alpha = 0;
		
		for (int troopIndex = 0; troopIndex < 4; ++troopIndex)
		{
			SelectedTeamItems[troopIndex + 1].transform.localPosition = new Vector3(0, 110);
		}
		
		if (fromTeamPanel)
		{
			FadeObject(TeamPanel, 0, 0.5f);
			// The team list is switched off only after its fade finishes, matching the 0.5 s
			// duration.
			HelperFunctions.DoActionAfterDelay(() => { TeamsGroupParent.SetActive(false); }, 0.5f);
		}

		FadeObject(TroopsGroup, 1, 0.5f);
		
		yield return new WaitForSeconds(0.5f);
		
		
		// Delay is (3 - index) × 0.05 s, so troop 3 moves at once and troop 0 starts 0.15 s later.
		for (int troopIndex = 3; troopIndex >= 0; --troopIndex)
		{
			iTween.MoveTo(SelectedTeamItems[troopIndex+1].gameObject, iTween.Hash("islocal", true, 
			                                                                    "y", troopIndex * -LayoutData.TroopHeight, 
			                                                                    "time", 0.25f,
			                                                                    "delay", (3 - troopIndex) * 0.05f,
			                                                                    "easetype", iTween.EaseType.easeInCirc));
		}
		
	}
	
	/// <summary>
	/// Slot selection and troop reordering take all input first. Otherwise West runs the callout
	/// action, up and down cycle items, a side button leaves and confirm acts on the item.
	/// </summary>
	void OnTroopSelectControllerEvent(ControllerEvent controllerEvent)
	{
		// Support Controller Input here
		if (IsSelectingSlot)
		{
			OnSlotSelectorControllerEvent(controllerEvent);
			return;
		}
		
		if (IsReordering)
		{
			OnTroopReorderControllerEvent(controllerEvent);
			return;
		}
		
		if (controllerEvent.Button == GameController.Buttons.West)
		{
			OnActionCalloutSelect();
		}
		else if (controllerEvent.IsDPadButton)
		{
			if (controllerEvent.Button == GameController.Buttons.DPadUp || controllerEvent.Button == GameController.Buttons.DPadDown)
			{
				int dir = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
				SelectItem(dir);
			}
			else if
			(
				(controllerEvent.Button == GameController.Buttons.DPadRight && Configuration != TeamList.ConfigFlags.DefendingTeam) 
				|| (controllerEvent.Button == GameController.Buttons.DPadLeft && Configuration == TeamList.ConfigFlags.DefendingTeam)
				|| IsAnyFlagSet(ConfigFlags.HorizontalList)
			)
			{
				OnLostFocus(controllerEvent, SelectedItem);
			}
		}
		else if (controllerEvent.IsConfirmButton)
		{
			OnTroopItemSelected(SelectedItem);
		}
	}
	
	/// <summary>
	/// Returns to the team list: hides the troop cards, re-enables the list and scrolls to the
	/// current team, then cross-fades the panels over 0.5 s.
	/// </summary>
	IEnumerator OnTeamUnSelected()
	{
		ChangingUIMode = true;

		UIMode = TeamList.UIModes.TeamSelect;

		ShowActionCallout(false, true);
		
		// Every item but the team entry is raised to y = 100 and made transparent so it cannot be
		// seen during the fade.
		for (int troopIndex = 1; troopIndex < SelectedTeamItems.Count; ++troopIndex)
		{
			Vector3 position = SelectedTeamItems[troopIndex].gameObject.transform.localPosition;
			position.y = 100;
			
			SelectedTeamItems[troopIndex].gameObject.transform.localPosition = position;
			SelectedTeamItems[troopIndex].Alpha = 0;
		}
		
		SoundManager.Inst.PlayByPath("Sounds/FX/ItemClose");
		
		// The list must be active before ForceRefresh and ShowEntry, or its size and scroll
		// position would not be computed.
		TeamsGroupParent.SetActive(true);
		TeamsGroup.ItemSizer.ForceRefresh();

		foreach (TeamListTeam teamItem in TeamItems)
		{
			if (teamItem.ButtonHighlight != null)
			{
				teamItem.ButtonHighlight.Active = false;
			}
			teamItem.SetTitlePosition(false);
		}
		
		TeamsGroup.ShowEntry(TeamIndex);
		
		float duration = 0.5f;
		
		FadeObject(TeamPanel, 1, duration);
		FadeObject(TroopsGroup, 0, duration);
		
		yield return new WaitForSeconds(duration);
		
		// Highlights come back only after the fade, and any tween left on the team panel is
		// stopped.
		foreach (TeamListTeam teamItem in TeamItems)
		{
			if (teamItem.ButtonHighlight != null)
			{
				teamItem.ButtonHighlight.Active = true;
			}
			
			iTween.Stop(TeamPanel.gameObject, true);
		}
		
		ActionCallout.UpdateText("[TEAM_REORDER]", ControllerIconMapper.Icons.West);
		// After returning to the team list, the callout shows only when team reordering is
		// possible.
		ShowActionCallout(AreAllFlagsSet(TeamList.ConfigFlags.AttackingTeam) && UIMode == TeamList.UIModes.TroopSelect || UIMode == TeamList.UIModes.TeamSelect && CanReorderTeam());
		ChangingUIMode = false;
		yield break;
	}
	
	/// <summary>
	/// Steps the selection by dir, wrapping over the five items and skipping empty troop slots. The
	/// team entry is skipped unless editing is allowed.
	/// </summary>
	void SelectItem(int dir)
	{
		SelectedItem.Selected = false;
		
		bool allTroopsUnlocked = IsAnyFlagSet(ConfigFlags.CanEditTeams);
		
		for (int itemIndex = 1; itemIndex < 5; ++itemIndex)
		{
			// From item 4 with dir 1, the first candidate is (4 + 1 + 5) % 5 = 0. With dir 0,
			// every candidate is the current index, so it is kept if not empty, else the selection
			// does not move.
			int itemNumber = ((SelectedIndex + dir * itemIndex + 5) % 5);
			
			if (itemNumber == 0 && !allTroopsUnlocked)
				continue;
			
			if (!SelectedTeamItems[itemNumber].IsEmpty || SelectedTeamItems[itemNumber].IsSuggestTroop)
			{
				SelectedIndex = itemNumber;
				break;
			}
		}
		
		SelectedItem.Selected = true;
		
		// Frozen or hidden troops leave the callout alone. DefenseTeam shows it only on the team
		// entry, and unrestrained lists pick rename or reorder text.
		if (AreAllFlagsSet(ConfigFlags.DefenseTeam))
		{
			ShowActionCallout(SelectedIndex == 0);
		}
		else if (IsAnyFlagSet(ConfigFlags.TroopsFrozen | ConfigFlags.TroopsHidden))
		{
			return;
		}
		else if (AreAllFlagsSet(TeamList.ConfigFlags.NoRestraints))
		{
			bool showActionCallout = true;
			if (SelectedIndex == 0 || GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch)
			{
				ActionCallout.UpdateText("[RENAME_TEAM]", ControllerIconMapper.Icons.West);
			}
			else if (!SelectedTeamItems[SelectedIndex].IsSuggestTroop && Team.GetNumTroops() > 1)
			{
				ActionCallout.UpdateText("[TROOP_REORDER]", ControllerIconMapper.Icons.West);
			}
			else
			{
				showActionCallout = false;
			}
			ShowActionCallout(showActionCallout);
		}
		else
		{
			ActionCallout.UpdateText("[TROOP_REORDER]", ControllerIconMapper.Icons.West);
			
			ShowActionCallout(SelectedIndex != 0);
		}
	}
	#endregion Controller Support

	#region TroopUsageHandler
	/// <summary>
	/// Applies a recruit or removal reported from a troop info menu or drag, then refreshes the
	/// suggestion entry, selection and score.
	/// </summary>
	public void OnTroopUsageChanged(int troopId, bool recruited) 
	{
		if (recruited) 
		{
			// Heroes and weapons prefer their own slot and fall back to an empty one. If the team
			// is full, the player is asked to pick a slot to replace.
			int slotIndex = Team.GetEmptySlot();
			if (troopId < GWTroopData.BASE_TROOP_ID)
			{
				slotIndex = Team.GetHeroSlot();
				if (slotIndex == -1)
				{
					slotIndex = Team.GetEmptySlot();
				}
			}
			if (slotIndex != -1)
			{
				Team.RecruitTroop(slotIndex, troopId);
				SelectedTeamItems[slotIndex + 1].Init(this, Team.GetTroop(slotIndex), -1, false, 0);
				Parent.OnTroopChanged(this, -1, troopId);
			}
			else
			{
				StartSelectingItemSlot(troopId);
			}
		} 
		else 
		{
			// Removal always targets the currently selected item's slot, so callers must set
			// SelectedIndex to the troop first.
			Team.DismissTroop(SelectedIndex - 1);
			
			for (int troopIndex = 0; troopIndex < 4; ++troopIndex)
			{
				SelectedTeamItems[troopIndex + 1].Init(this, Team.GetTroop(troopIndex), -1, false, 0);
			}
			
			// If the slot is now empty, the selection steps up. Otherwise it stays on the same
			// item.
			SelectItem(SelectedTeamItems[SelectedIndex].IsEmpty ? -1 : 0);
			Parent.OnTroopChanged(this, troopId, -1);
		}
		
		// This runs after a recruit or a removal, so the suggestion entry moves to the team's
		// current first empty slot.
		CreateSuggestedTroopEntry();
		
		if (wasSuggestedTroop)
		{
			SelectItem(0);
			wasSuggestedTroop = false;
		}
		
		UpdateTeamScore();
	}

	/// <summary>
	/// Asks HeroUtilities for a troop that fits the current kingdom, class and color filters among
	/// the user's available troops, given what is already on the team.
	/// </summary>
	protected int GetSuggestedTroopId()
	{
		int activeKingdom = GWGameState.Inst.GetCurrentKingdomFilter();
		string activeClass = GWGameState.Inst.GetCurrentTroopTypeFilter();
		bool filterByColor;
		List<GemColor> colorFilters = GWGameState.Inst.GetCurrentManaColorFilter(out filterByColor);
		List<GWTroopDataProgress> troopsOnTeam = UserData.GetTroops(Team.Troops, false);
		List<GWTroopDataProgress> possibleTroops = UserData.GetAvailableTroops(Team, activeKingdom, activeClass, colorFilters, filterByColor);

		return HeroUtilities.GetSuggestedTroop(UserData, troopsOnTeam, possibleTroops, true, 1f, Team.Class);
	}
	
	void CreateSuggestedTroopEntry()
	{
		// GetEmptySlot gives a troop slot, and adding 1 makes it an item index. A full team yields
		// -1 + 1 = 0, which skips the entry. A result of 1000 or more marks a suggestion.
		int nextSlot = Team.GetEmptySlot() + 1;
		if (nextSlot > 0)
		{
			int suggestedTroopId = GetSuggestedTroopId();
			SelectedTeamItems[nextSlot].Init(this, null, -1, (suggestedTroopId >= 1000), 0);
		}
	}

	/// <summary>
	/// Rebuilds from the game state's attacking team so a newly recruited arena troop shows up.
	/// </summary>
	public void OnArenaTroopRecruited()
	{
		Init(GWGameState.Inst.AttackingTeam, Configuration);
	}
	#endregion

	/// <summary>
	/// Returns the first suggestion entry, or null when none is shown.
	/// </summary>
	public TeamListItem GetFirstEmptyItem()
	{
		return SelectedTeamItems.Find(el => el.IsSuggestTroop);
	}

	/// <summary>
	/// Bounds-checked lookup into the five items, with 0 as the team entry.
	/// </summary>
	public TeamListItem GetTroopListItem(int index)
	{
		return (index < SelectedTeamItems.Count) ? SelectedTeamItems[index] : null;
	}

	/// <summary>
	/// Only answers true in troop view, where the items reflect the shown team.
	/// </summary>
	public bool SelectedTeamHasTroop(int troopId)
	{
		if (UIMode == TeamList.UIModes.TroopSelect)
		{
			for (int i = 0; i < SelectedTeamItems.Count; i++)
			{
				if (SelectedTeamItems[i] != null && SelectedTeamItems[i].TroopData != null && SelectedTeamItems[i].TroopData.Id == troopId)
				{
					return true;
				}
			}
		}

		return false;
	}

	public TeamListItem GetTeamListItem(int teamIndex)
	{
		TeamListItem teamItem = null;
		if (teamIndex < SelectedTeamItems.Count)
		{
			teamItem = SelectedTeamItems[teamIndex];
		}
		
		return teamItem;
	}

	/// <summary>
	/// Copies the new name to both the list entry and the detail entry. The name label is the only
	/// part refreshed.
	/// </summary>
	public void OnTeamRenamed()
	{
        SelectedTeam.Name.text = SelectedTeam.TeamData.Name;
		SelectedTeamItems[0].Name.text = SelectedTeam.TeamData.Name;
	}
	
	/// <summary>
	/// Compares the first four troop slots with the snapshot taken when the items were created. Any
	/// id difference, including null against a value, counts as a change.
	/// </summary>
	public bool HasTeamOrderChanged()
	{
		for (int troopId = 0; troopId < 4; ++troopId)
		{
			System.Nullable<int> originalTroopId = TroopsOriginal[troopId];
			System.Nullable<int> currentTroopId = Team.Troops[troopId];
			
			if (originalTroopId != currentTroopId || originalTroopId.HasValue ^ currentTroopId.HasValue)
				return true;
		}
		
		return false;
	}

	/// <summary>
	/// Runs the West-button action. In troop view it renames, reorders troops or opens team
	/// editing, depending on flags and the selected item. In the team list it starts or ends team
	/// reordering.
	/// </summary>
	public void OnActionCalloutSelect()
	{
		if (ChangingUIMode)
			return;
		
		if (UIMode == TeamList.UIModes.TroopSelect) 
		{
			if (!IsAnyFlagSet(ConfigFlags.TroopsFrozen) || IsAnyFlagSet(ConfigFlags.IsArena))
			{
                // On touch, outside arena, the callout always means rename, because troop
                // reordering there is done by dragging.
                if (SelectedIndex == 0 || (GameController.PrimaryController.CurrentInputType == GameController.InputType.Touch && !IsAnyFlagSet(ConfigFlags.IsArena)))
				{
					if (AreAllFlagsSet(TeamList.ConfigFlags.NoRestraints))
					{
						Parent.OnTeamListEvent(this, new ControllerEvent(GameController.Buttons.West), "RenameTeam");
					}
				}
				else
				{
					StartTroopReordering();
				}
			} 
			else if (IsAnyFlagSet(ConfigFlags.CanEditTeams))
			{
				StartTeamSelection();
			}
		} 
		else if (UIMode == TeamList.UIModes.TeamSelect)
		{
			if (CanReorderTeam())
			{
				if (IsReordering)
				{
					StopTeamReordering();
				}
				else
				{
					StartTeamReordering();
				}
			}
		}
	}
	
	/// <summary>
	/// Opens a team from the list after taking focus. Locked slots and clicks during reordering are
	/// ignored.
	/// </summary>
	public void OnTeamSelected(TeamListTeam selectedTeam) 
	{
		if (!HasFocus) 
		{
			OnGainFocus();
		}
		
		if (selectedTeam.IsEmpty || IsReordering) 
		{
			return;
		}
		
		TeamIndex = selectedTeam.TeamIndex;
		
		SelectedTeam.Selected = false;
		SelectedTeam = selectedTeam;
		SelectedTeam.Selected = true;
		
		GWGameState.Inst.StartCoroutine(OnTeamSelectedCoroutine());
		
		// The parent hears about the selection right away, while the troop view animation is still
		// running.
		Parent.OnTeamListEvent(this, new ControllerEvent(GameController.Buttons.South), "TeamSelected");
		Parent.OnTeamChanged(this, null, Team);
	}
	
	// use this to handle the selection of a troop item when using touch screen interaction
	public void OnTroopItemSelected(TeamListItem selectedItem)
	{
        // Enemy views ignore taps on the team entry. A null item is also ignored.
        if (selectedItem == null || Configuration == ConfigFlags.DefendingTeam && selectedItem.IsTeam)
        {
            return;
        }

		if (!HasFocus) 
		{
			OnGainFocus();
		}
		
		SelectedItem.Selected = false;
		
		// Finds the tapped item's position in the list. Clicks come only from the five items, so
		// the index is in range.
		SelectedIndex = SelectedTeamItems.FindIndex(delegate(TeamListItem el) { return el == selectedItem; });
		
		SelectedItem.Selected = true;

		// During slot selection a tap picks its slot directly. The team entry maps to slot 0, and
		// troop items map to their own slot.
		if (IsSelectingSlot)
		{
			SelectedSlot = Mathf.Clamp(SelectedIndex - 1, 0, 4);
			OnSlotSelectorControllerEvent(new ControllerEvent(GameController.Buttons.South));
		}
		else
		{
            // Swapping is offered only when troops are not frozen. Team bonuses are computed for
            // the enemy side when the list is a DefendingTeam.
            TroopInfoMenu.ButtonFlags buttonFlags = (TroopInfoMenu.ButtonFlags)(IsAnyFlagSet(ConfigFlags.TroopsFrozen) ? 0 : TroopInfoMenu.ButtonFlags.Swapping);
            List<TeamBonus> bonuses = this.Team.GetBonuses(UserData, false, AreAllFlagsSet(ConfigFlags.DefendingTeam) ? 1 : 0);
			// Enemy cards have no owned progress, so a throwaway progress is built from the team's
			// level, AI traits and difficulty.
			if (Configuration == ConfigFlags.DefendingTeam)
			{
                List<int> aiTraitsOfTroops = Hero.GetAITraits(this.Team.Troops, Team.GetLevel());
                GWTroopDataProgress troopProgress = null;
                if (selectedItem.IsWeapon)
                {
                    GWHeroDataProgress heroProgress = new GWHeroDataProgress(true, Team.Class);
                    heroProgress.BelongsToLocalPlayer = false;
                    
                    buttonFlags |= TroopInfoMenu.ButtonFlags.Bonuses;
                    heroProgress.WeaponOverride = selectedItem.WeaponData.Id;
                    
                    HeroBonusProgress bonusProgress = new HeroBonusProgress(heroProgress, bonuses);
                    
                    GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, buttonFlags, weaponOverride: heroProgress.WeaponOverride);
                }
                else
                {
                    int difficulty = Parent.GetCurrentDifficulty();
                    
                    // The difficulty's Monster value adds to a base of 1, so 0.5 gives a 1.5
                    // multiplier for non-PvP enemies.
                    float difficutyMonsterMultiplier = GWGameState.Inst.EconomyModel.DifficultySettings[difficulty].Monster;
                    GWTroopData troop = GWGameState.Inst.WorldData.GetTroop(selectedItem.TroopData.Id);
                    if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP)
                    {
                        troopProgress = GWGameState.Inst.PvPUserData.GetTroopProgress(selectedItem.TroopData.Id);
                        
                        if (troopProgress == null)
                        {
                            troopProgress = new GWTroopDataProgress();
                            troopProgress.TroopId = -1;
                            troopProgress.TroopData = troop;
                            // Teams with a defense override use their level as is. Others are
                            // capped at the max level for the troop's rarity.
                            if (this.Team.HasDefenseTeamOverride())
                            {
                                troopProgress.Level = Team.GetLevel(SelectedIndex - 1);
                            }
                            else
                            {
                                troopProgress.Level = Mathf.Min(Team.GetLevel(SelectedIndex - 1), GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[troopProgress.CurrentRarity]);
                            }
                            troopProgress.TraitsOwned = aiTraitsOfTroops[SelectedIndex - 1];
                        }
                        troopProgress.IsPvP = true;
                        troopProgress.DifficultyMultiplier = 1f;
                    }
                    else
                    {
                        troopProgress = new GWTroopDataProgress();
                        troopProgress.TroopId = -1;
                        troopProgress.TroopData = troop;
                        if (this.Team.HasDefenseTeamOverride())
                        {
                            troopProgress.Level = Team.GetLevel(SelectedIndex - 1);
                        }
                        else
                        {
                            troopProgress.Level = Mathf.Min(Team.GetLevel(SelectedIndex - 1), GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[troopProgress.CurrentRarity]);
                        }
                        troopProgress.TraitsOwned = aiTraitsOfTroops[SelectedIndex - 1];
                        troopProgress.DifficultyMultiplier = 1 + difficutyMonsterMultiplier;
                        
                        int overriddenRarity = Team.GetRarityOverride(SelectedIndex - 1);
                        if (overriddenRarity != -1)
                        {
                            troopProgress.CurrentRarity = overriddenRarity;
                        }
                    }
                    troopProgress.BelongsToLocalPlayer = false;

					TroopBonusProgress bonusProgress = new TroopBonusProgress(troopProgress, bonuses);

					buttonFlags |= (TroopInfoMenu.ButtonFlags.Recruited | TroopInfoMenu.ButtonFlags.Bonuses);
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, buttonFlags);
				}
			}
			else if (IsAnyFlagSet(ConfigFlags.IsArena))
			{
                // Arena shows fixed-level cards with bonuses only, and the team entry does
                // nothing.
                if (selectedItem.IsTeam)
                {
                    return;
                }
				GWTroopDataProgress troopProgress = null;
				
				if (selectedItem.IsWeapon)
				{
					troopProgress = new GWHeroDataProgress(false, "none");
				}
				else
				{
					troopProgress = new GWTroopDataProgress();
					troopProgress.TroopData = selectedItem.TroopData;
					troopProgress.TroopId = selectedItem.TroopData.Id;
					troopProgress.Level = GWGameState.Inst.EconomyModel.ArenaTroopLevels;
				}
				
				GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(troopProgress, TroopInfoMenu.ButtonFlags.Bonuses);
			}
			else
			{
				// Frozen teams not being edited as an external team open read-only info. The
				// user's own progress is used when present, and arena level otherwise.
				if (IsAnyFlagSet(ConfigFlags.TeamsFrozen) 
				    && !AreAllFlagsSet(TeamList.ConfigFlags.ExternalPlayerEditTeam)
				    && UserData != null)
				{
					if (selectedItem.IsTeam)
					{
						return;
					}
					else if (selectedItem.IsWeapon)
					{
						string classCode = this.Team.Class;

						GWHeroDataProgress heroProgress = new GWHeroDataProgress(false, classCode);
						heroProgress.SetAlternateUserData(UserData);
                        // Ownership is decided by comparing the shown user's name code with the
                        // local player's.
                        heroProgress.BelongsToLocalPlayer = UserData.NameCode == GWGameState.Inst.UserData.NameCode;
								
						heroProgress.WeaponOverride = selectedItem.WeaponData.Id;
						HeroBonusProgress bonusProgress = new HeroBonusProgress(heroProgress, bonuses);
						GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, TroopInfoMenu.ButtonFlags.Bonuses, weaponOverride: bonusProgress.WeaponOverride);
					}
					else if (selectedItem.TroopData != null)
					{
						GWTroopDataProgress troopProgress = UserData.GetTroopProgress(selectedItem.TroopData.Id);
						if (troopProgress == null)
						{
							troopProgress = new GWTroopDataProgress();
							troopProgress.TroopData = selectedItem.TroopData;
							troopProgress.TroopId = selectedItem.TroopData.Id;
							troopProgress.Level = GWGameState.Inst.EconomyModel.ArenaTroopLevels;
						}
						TroopBonusProgress bonusProgress = new TroopBonusProgress(troopProgress, bonuses);
						GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, TroopInfoMenu.ButtonFlags.Bonuses);
					}
				}
				else if (selectedItem.IsTeam && !IsAnyFlagSet(ConfigFlags.TeamsFrozen))
				{
					// Tapping the team entry in an editable list goes back to the team list.
					StartCoroutine(OnTeamUnSelected());
					
					Parent.OnTeamListEvent(this, new ControllerEvent(GameController.Buttons.South), "TeamUnSelected");
					Parent.OnTeamChanged(this, Team, null);
				}
				else if (selectedItem.IsTroop)
				{
                    // Non-attacking lists offer removal from the team. Unrestrained lists add the
                    // Removing flag as well.
                    buttonFlags = (TroopInfoMenu.ButtonFlags)(AreAllFlagsSet(ConfigFlags.AttackingTeam) ? 0 : TroopInfoMenu.ButtonFlags.Remove);
                    buttonFlags |= TroopInfoMenu.ButtonFlags.Recruited | TroopInfoMenu.ButtonFlags.Bonuses;
                    if (AreAllFlagsSet(ConfigFlags.NoRestraints))
                    {
                        buttonFlags |= TroopInfoMenu.ButtonFlags.Removing;
                    }

                    GWTroopDataProgress troopProgress = selectedItem.TroopData.GetProgress();
                    // Delve battles after the first take level, traits and rarity from the
                    // override entry for the slot, clamped to 0 to 3, and allow no editing
                    // buttons.
                    if (AreAllFlagsSet(ConfigFlags.DelveModeSubsequentBattle))
                    {
                        int teamSelection = Mathf.Clamp(SelectedIndex - 1, 0, 3);

                        troopProgress = new GWTroopDataProgress();
                        troopProgress.TroopData = selectedItem.TroopData;
                        troopProgress.TroopId = selectedItem.TroopData.Id;
                        troopProgress.Level = Team.TeamOverrideData.Troops[teamSelection].Level;
                        troopProgress.TraitsOwned = Team.TeamOverrideData.Troops[teamSelection].Traits;
                        troopProgress.CurrentRarity = Team.TeamOverrideData.Troops[teamSelection].RarityOverride;

                        buttonFlags = TroopInfoMenu.ButtonFlags.Recruited | TroopInfoMenu.ButtonFlags.Bonuses;
                    }

                    TroopBonusProgress bonusProgress = new TroopBonusProgress(troopProgress, bonuses);
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, buttonFlags);
					TroopInfoMenu troopInfoMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
					// Registering as handler lets the info menu's recruit and remove actions reach
					// OnTroopUsageChanged.
					troopInfoMenu.TroopUsageHandler = this;
				}
				else if (selectedItem.IsWeapon)
				{
                    string classCode = this.Team.Class;

					HeroBonusProgress bonusProgress = new HeroBonusProgress(new GWHeroDataProgress(false, classCode)
					{
						WeaponOverride = selectedItem.WeaponData.Id
					}, bonuses);
					
                    buttonFlags |= TroopInfoMenu.ButtonFlags.Bonuses;
					GWMenuSuperSystem.Inst.LaunchTroopInfoMenu(bonusProgress, buttonFlags, weaponOverride: selectedItem.WeaponData.Id);
					TroopInfoMenu troopInfoMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as TroopInfoMenu;
					troopInfoMenu.TroopUsageHandler = this;
				}
				else if (selectedItem.IsSuggestTroop && !selectedItem.Disabled)
				{
					// The suggestion is recomputed on tap and recruited like a normal choice.
					// wasSuggestedTroop makes the handler re-highlight afterwards.
					int suggestedTroopId = GetSuggestedTroopId();
					if (suggestedTroopId >= 1000)
					{
						wasSuggestedTroop = true;
						
						OnTroopUsageChanged(suggestedTroopId, true);
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Enters slot selection for a team with no free slot. It blocks the parent UI and shows the
	/// selector card for the incoming troop at slot 0.
	/// </summary>
	void StartSelectingItemSlot(int troopId)
	{
		IsSelectingSlot = true;
		SelectedSlot = 0;
		
		Parent.BlockUI(this, true);
		Parent.OnTeamListEvent(this, null, "SelectingSlot");
		
		ActionBlocker.gameObject.SetActive(true);
		SelectedTeamItems[0].HideTitleAndBanner(true);
		UILabelExtensionEx.TextId(ActionLabel, "[CHOOSE_TROOP_SLOT]");
		
		SlotSelectorItem.Init(this, troopId, 10 /*max rarity for this use*/, false, 0);
		SlotSelectorItem.name = "SlotSelector";	
		SlotSelectorItem.Selected = true;
		
		// disable the slot selector collider
		SlotSelectorItem.GetComponentInChildren<BoxCollider>().enabled = false;
	}
	
	/// <summary>
	/// Leaves slot selection and, if a slot was confirmed, writes the troop into it.
	/// </summary>
	void StopSelectingItemSlot(bool slotSelected)
	{
		IsSelectingSlot = false;
		
		Parent.BlockUI(this, false);
		OnLostFocus(null);
		
		ActionBlocker.gameObject.SetActive(false);
		SelectedTeamItems[0].HideTitleAndBanner(false);
		
		if (slotSelected)
		{
			// Weapons are placed without an OnTroopChanged report. Troops report the replaced id,
			// or -1 for an empty slot.
			if (SlotSelectorItem.IsWeapon)
			{
				Team.RecruitTroop(SelectedSlot, SlotSelectorItem.WeaponData.Id);
				SelectedTeamItems[SelectedSlot + 1].Init(this, Team.GetTroop(SelectedSlot), -1, false, 0);
			}
			else
			{
				int currentTroop = Team.GetTroop(SelectedSlot) ?? -1;
				Team.RecruitTroop(SelectedSlot, SlotSelectorItem.TroopData.Id);
				SelectedTeamItems[SelectedSlot + 1].Init(this, Team.GetTroop(SelectedSlot), -1, false, 0);
				Parent.OnTroopChanged(this, currentTroop, SlotSelectorItem.TroopData.Id);
			}
			
			Parent.OnTeamListEvent(this, null, "TroopsChanged");
		}
		
		UpdateTeamScore();
	}

	/// <summary>
	/// External teams and teams without a user slot are scored from the Team object. Others are
	/// scored by their index in the user's list. Arena shows no score.
	/// </summary>
	void UpdateTeamScore()
	{
		TeamListTeam teamEntry = SelectedTeamItems[0] as TeamListTeam;
		if (teamEntry != null && GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena)
		{
			if (TeamIndex < 0 || IsAnyFlagSet(TeamList.ConfigFlags.ExternalPlayerTeam))
			{
				teamEntry.TeamScoreAmount = Team.GetTeamScore(Team, false);
			}
			else
			{
				teamEntry.TeamScoreAmount = Team.GetTeamScore(TeamIndex, false);
			}
		}
	}
	
	/// <summary>
	/// Up and down wrap over slots 0 to 3, confirm places the troop, and back cancels.
	/// </summary>
	void OnSlotSelectorControllerEvent(ControllerEvent controllerEvent)
	{
		// move up or down
		if (controllerEvent.IsDPadButton)
		{
			int direction = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
			// Wraps around, so moving up from slot 0 gives (0 - 1 + 4) % 4 = 3.
			SelectedSlot = (SelectedSlot + direction + 4) % 4;
		}
		else if (controllerEvent.IsConfirmButton)
		{
			StopSelectingItemSlot(true);
		}
		else if (controllerEvent.IsBackButton)
		{
			StopSelectingItemSlot(false);
		}
	}
	
	/// <summary>
	/// Team reordering is offered only while the troop collection menu is on top.
	/// </summary>
	protected bool CanReorderTeam()
	{
		GWMenu menu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu();
		
		return menu is TroopCollectionMenu;
	}
	
	// Call back for touch screen reordering usage
	protected void OnTeamReordered(int startIndex, int direction)
	{
		// Swaps two adjacent teams in the user's list after a touch reorder button. Out-of-range
		// targets, such as moving the first team up, are ignored.
		if (ChangingUIMode)
		{
			return;
		}

		int endIndex = startIndex + direction;
		if (TeamItems == null || startIndex < 0 || startIndex >= TeamItems.Count || endIndex < 0 || endIndex >= TeamItems.Count || endIndex == startIndex)
		{
			return;
		}

		TeamListTeam currentTeamItem = TeamItems[startIndex];
		TeamListTeam replacingTeamItem = TeamItems[endIndex];
		
		// The moving team is cloned before its slot is overwritten, so both teams survive the
		// swap. The clone, not the original object, goes into the other slot.
		Team replacingTeam = HelperFunctions.Clone<Team>(currentTeamItem.TeamData);
		UserData.Teams[currentTeamItem.TeamIndex] = replacingTeamItem.TeamData;
		currentTeamItem.Init(this, replacingTeamItem.TeamData, currentTeamItem.TeamIndex);

		UserData.Teams[replacingTeamItem.TeamIndex] = replacingTeam;
		replacingTeamItem.Init(this, replacingTeam, replacingTeamItem.TeamIndex);

		// Saved indices that point at either team are swapped too, so they keep following the same
		// teams.
		TeamReorderedSwapTeamSpecialIndexes(startIndex, endIndex);

		// Data has already moved between the two items, so only their positions are animated.
		SwapTeamButtonPositions(currentTeamItem.transform, replacingTeamItem.transform);
	}
	
	/// <summary>
	/// Swaps LastSelectedTeam, DefenseTeam and guild wars team indices between two positions. It
	/// works on the game state's user data, not on this list's UserData.
	/// </summary>
	protected void TeamReorderedSwapTeamSpecialIndexes(int beforeTeamIndex, int afterTeamIndex)
	{
		GWUserData userData = GWGameState.Inst.UserData;
		if (userData == null)
		{
			return;
		}

		// If LastSelectedTeam is 1 and teams 1 and 2 swap, it becomes 2. A value equal to neither
		// index is left alone.
		if (userData.LastSelectedTeam == beforeTeamIndex)
		{
			userData.LastSelectedTeam = afterTeamIndex;
		}
		else if (userData.LastSelectedTeam == afterTeamIndex)
		{
			userData.LastSelectedTeam = beforeTeamIndex;
		}

		if (userData.DefenseTeam == beforeTeamIndex)
		{
			userData.DefenseTeam = afterTeamIndex;
		}
		else if (userData.DefenseTeam == afterTeamIndex)
		{
			userData.DefenseTeam = beforeTeamIndex;
		}

		// The array is edited in place and assigned back only when something changed, so the
		// property setter runs just for real changes.
		int[] guildWarsTeam = userData.GuildWarsTeams;
		if (guildWarsTeam != null)
		{
			bool teamChanged = false;
			for (int teamIdx = 0; teamIdx < guildWarsTeam.Length; teamIdx++)
			{
				if (guildWarsTeam[teamIdx] == beforeTeamIndex)
				{
					guildWarsTeam[teamIdx] = afterTeamIndex;
					teamChanged = true;
				}
				else if (guildWarsTeam[teamIdx] == afterTeamIndex)
				{
					guildWarsTeam[teamIdx] = beforeTeamIndex;
					teamChanged = true;
				}
			}

			if (teamChanged)
			{
				userData.GuildWarsTeams = guildWarsTeam;
			}
		}
	}

	protected Coroutine SwapTeamButtonPositions (Transform originalItem, Transform otherItem)
	{
		return StartCoroutine(SwapTeamButtonPositionsAsync(originalItem, otherItem));
	}
	
	/// <summary>
	/// Teleports each item to the other's start, then tweens both back to their own starts. With
	/// data already swapped, the cards appear to slide past each other. Input is held off until the
	/// second tween ends.
	/// </summary>
	protected IEnumerator SwapTeamButtonPositionsAsync (Transform originalItem, Transform otherItem, float duration = 0.2f)
	{
		ChangingUIMode = true; //block while swapping
		Vector3 originalItemStartPos = originalItem.localPosition;
		Vector3 otherItemStartPos = otherItem.localPosition;
		
		otherItem.localPosition = originalItemStartPos;
		originalItem.localPosition = otherItemStartPos;
		
		HelperFunctions.MoveToTransform(otherItem, otherItemStartPos, duration, -1f, iTween.EaseType.easeInCirc);
		yield return HelperFunctions.MoveToTransform(originalItem, originalItemStartPos, duration, -1f, iTween.EaseType.easeInCirc);
		
		ChangingUIMode = false;
	}
	
	protected void EnableTeamReorderButtons(bool show)
	{
		if (TeamItems == null)
		{
			return;
		}

		for (int i = 0; i < TeamItems.Count; i++)
		{
			TeamItems[i].ShowTeamReorderButtons(show);
		}
	}
	
	/// <summary>
	/// Needs at least two teams. It blocks the parent UI, switches the callout to finish and shows
	/// each team's reorder buttons.
	/// </summary>
	protected void StartTeamReordering()
	{
        if (UserData.Teams == null || UserData.Teams.Length <= 1)
        {
            return;
        }

		IsReordering = true;
		
		Parent.BlockUI(this, true);
		
		ActionCallout.UpdateText("[FINISH_TEAM_REORDER]", ControllerIconMapper.Icons.Back);
		
		ShowActionCallout(true);
		
		EnableTeamReorderButtons(true);
	}
	
	/// <summary>
	/// Ends team reordering and restores the normal reorder hint and parent input.
	/// </summary>
	protected void StopTeamReordering()
	{
		IsReordering = false;
        ActionCallout.UpdateText("[TEAM_REORDER]", ControllerIconMapper.Icons.West);
		ShowActionCallout(true);
		
		Parent.BlockUI(this, false);
		
		EnableTeamReorderButtons(false);
	}
	
	/// <summary>
	/// In reorder mode, the D-pad moves the highlight, North moves the team up and confirm moves it
	/// down, with the highlight following. Back finishes reordering.
	/// </summary>
	void OnTeamReorderControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			
			if (controllerEvent.Button == GameController.Buttons.DPadUp || controllerEvent.Button == GameController.Buttons.DPadDown)
			{
				int currentIndex = TeamItems.IndexOf(SelectedTeam);
				SelectedTeam.Selected = false;
				
				int dir = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
				
				int newIndex = Mathf.Clamp(currentIndex + dir, 0, (TeamItems.Count - 1));
				
				SelectedTeam = TeamItems[newIndex];
				SelectedTeam.Selected = true;

				EnableTeamReorderButtons(true);
			}
		}
		else if (controllerEvent.Button == GameController.Buttons.North || controllerEvent.IsConfirmButton)
		{
			int currentIndex = TeamItems.IndexOf(SelectedTeam);
			TeamListTeam currentTeamItem = TeamItems[currentIndex];
			// North moves by -1 and confirm by +1. After a move, a matching D-pad event moves the
			// highlight to the team's new position.
			int dir = (controllerEvent.Button == GameController.Buttons.North) ? -1 : 1;
			
			if (currentTeamItem != null && currentTeamItem.CanReorder(dir))
			{
				currentTeamItem.ChangeTeamOrder(dir);
				
				if (controllerEvent.Button == GameController.Buttons.North)
				{
					OnTeamReorderControllerEvent(new ControllerEvent(GameController.Buttons.DPadUp));
				}
				else
				{
					OnTeamReorderControllerEvent(new ControllerEvent(GameController.Buttons.DPadDown));
				}
			}
		}
		else if (controllerEvent.IsBackButton)
		{
			OnActionCalloutSelect();
		}
	}
	
	/// <summary>
	/// Starts a troop swap from the selected slot. A team with one troop or a suggestion entry
	/// selected cannot start one.
	/// </summary>
	void StartTroopReordering()
	{
		if (Team.GetNumTroops() <= 1 || SelectedTeamItems[SelectedIndex].IsSuggestTroop) return;
		
		IsReordering = true;
		
		ReorderStartSlot = SelectedIndex - 1;
		
		SelectedItem.Blocked = true;
		SelectedItem.Selected = false;
		
		// The first target is slot 1 when starting from slot 0, else slot 0, so the target never
		// equals the origin.
		ReorderSlot = (ReorderStartSlot == 0) ? 1 : 0;
		SelectedIndex = ReorderSlot + 1;
		
		SelectedItem.Selected = true;
		
		Parent.BlockUI(this, true);
		SelectedTeamItems[0].HideTitleAndBanner(true);
		ShowActionCallout(true);
		
		ActionBlocker.gameObject.SetActive(true);
		UILabelExtensionEx.TextId(ActionLabel, "[CHOOSE_TROOP_SWAP]");
	}
	
	/// <summary>
	/// Ends a troop swap. On confirm, the two slots exchange ids and the selection follows the
	/// target. On cancel, the origin is unblocked and reselected.
	/// </summary>
	void StopTroopReordering(bool slotSelected)
	{
		IsReordering = false;
		ShowActionCallout(true);
		
		Parent.BlockUI(this, false);
		
		SelectedTeamItems[0].HideTitleAndBanner(false);
		ActionBlocker.gameObject.SetActive(false);
		
		SelectedItem.Selected = false;
		
		if (slotSelected)
		{
			// Empty slots are read as 0, so a swap involving an empty slot recruits id 0 there.
			int startTroop = Team.GetTroop(ReorderStartSlot) ?? 0;
			int endTroop = Team.GetTroop(ReorderSlot) ?? 0;
			
			Team.RecruitTroop(ReorderSlot, startTroop);
			Team.RecruitTroop(ReorderStartSlot, endTroop);
			
			SelectedTeamItems[ReorderStartSlot + 1].Init(this, Team.GetTroop(ReorderStartSlot), -1, false, 0);
			SelectedTeamItems[ReorderSlot + 1].Init(this, Team.GetTroop(ReorderSlot), -1, false, 0);
			
			SelectedIndex = ReorderSlot + 1;
		}
		else
		{
			SelectedTeamItems[ReorderStartSlot + 1].Blocked = false;
			SelectedIndex = ReorderStartSlot + 1;
		}
		
		SelectedItem.Selected = true;
	}
	
	/// <summary>
	/// Moves the swap target, skipping the origin and empty slots. If no other slot qualifies, the
	/// loop wraps back to the current target and it stays.
	/// </summary>
	void OnTroopReorderControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			int direction = (controllerEvent.Button == GameController.Buttons.DPadUp) ? -1 : 1;
			
			// With the origin at 0, the target at 1 and slot 2 empty, moving down checks 2, skips
			// it, then lands on 3.
			int nextSlot = (ReorderSlot + direction + 4) % 4;
			while (nextSlot != ReorderSlot)
			{
				if (nextSlot != ReorderStartSlot && !SelectedTeamItems[nextSlot + 1].IsEmpty)
					break;
				
				nextSlot = (nextSlot + direction + 4) % 4;
			}
			
			SelectedItem.Selected = false;
			
			ReorderSlot = nextSlot;
			SelectedIndex = ReorderSlot + 1;
			
			SelectedItem.Selected = true;
		}
		else if (controllerEvent.IsConfirmButton)
		{
			StopTroopReordering(true);
		}
		else if (controllerEvent.IsBackButton)
		{
			StopTroopReordering(false);
		}
	}
	
	/// <summary>
	/// Opens the troop collection preset to this team and the current filters. External teams are
	/// passed as an override object.
	/// </summary>
	void StartTeamSelection()
	{
		TroopCollectionMenu troopCollection = GWMenuSuperSystem.Inst.TroopsMenu;
		
		troopCollection.SetDefendMode(IsSelectingDefenseTeam);
		troopCollection.ShowSelectedTeam = true;
		troopCollection.SelectedTeam = TeamIndex;
        troopCollection.OverrideTeam = (IsAnyFlagSet(ConfigFlags.ExternalPlayerTeam)) ? Team : null;
		
		int activeKingdom = GWGameState.Inst.GetCurrentKingdomFilter();
		string activeClass = GWGameState.Inst.GetCurrentTroopTypeFilter();

		bool filterByColor;
		List<GemColor> colorFilters = GWGameState.Inst.GetCurrentManaColorFilter(out filterByColor);

		PuzzleIntroMenu puzzleIntroParent = Parent as PuzzleIntroMenu;
		int tutorialTroopId = -1;
		// Only a tutorial puzzle intro supplies a troop id to feature. All other cases pass -1.
		if (puzzleIntroParent != null && puzzleIntroParent.Mode == PuzzleIntroMenu.IntroModes.Tutorial)
		{
			tutorialTroopId = puzzleIntroParent.GetTutorialRecruitmentTroopId();
		}
		
		GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Troops, tutorialTroopId, forceAddTutorialTroop: false, activeKingdom: activeKingdom, filterClass: activeClass, colorFilters: colorFilters, filterByColor: filterByColor);
	}
	
	// call back for users customizing a custom team information
	
	// change the team's banner (or leader's ) picture
	public void ChangeTeamBanner(int bannerId)
	{
		// Updates the team data, then both the list entry and the detail entry.
		Team.Banner = bannerId;
		SelectedTeam.UpdateBanner();
		SelectedTeamItems[0].UpdateBanner();
	}
	
	// change the team's class
	public void ChangeTeamClass(string classCode)
	{
		// Updates both entries showing the class. Only non-PvP data checks the class achievement.
		Team.Class = classCode;
		SelectedTeam.UpdateTeamClass(Team);
		
		if (SelectedTeamItems[0] as TeamListTeam != null)
		{
			(SelectedTeamItems[0] as TeamListTeam).UpdateTeamClass(Team);
		}

		if (!UserData.IsPvPData)
		{
			UserData.CheckHeroClassEquippedAchievement(Team.HasClass);
		}
	}

	/// <summary>
	/// Returns the class label of the detail entry, or null when that entry is not a TeamListTeam.
	/// </summary>
	public UILabel GetSelectedTeamClassNameLabel()
	{
		if (SelectedTeamItems[0] as TeamListTeam != null)
		{
			return (SelectedTeamItems[0] as TeamListTeam).ClassLabel;
		}

		return null;
	}
	
	// callback for users dragging a troop item on the troop selection list
	public void OnTroopItemDragSort(TeamListTroop draggingTroop, TeamListTroop hoveringOverListItem, bool removeTroopFromSelectedTeam)
	{ // hoveringOverListItem could be the suggested troop
		// Only troop and weapon cards can be dropped. Indices are troop slots, so -1 means the
		// card did not come from this team.
		if (!draggingTroop.IsTroop && !draggingTroop.IsWeapon) 
			return;
		int draggingSelectedIndex = SelectedTeamItems.FindIndex(el => el == draggingTroop) - 1; // draggingIndex will evaluate to -1 if this is the hero slot
		int draggingIdOrWeaponId = draggingTroop.IsTroop ? draggingTroop.TroopData.Id : draggingTroop.WeaponData.Id;
		int replacementIndex = (hoveringOverListItem != null) ? SelectedTeamItems.FindIndex(el => el == hoveringOverListItem) - 1 : -1;

        bool canReplaceItem = true;
        // Ids at or above BASE_TROOP_ID can be added only while the user owns more copies than the
        // team holds. Owning 2 with 1 on the team allows a drop, and 2 on the team blocks it.
        if (draggingIdOrWeaponId >= GWTroopData.BASE_TROOP_ID)
        {
            int numOwnedInTeam = 0;
            GWTroopDataProgress weaponProgress = UserData.GetTroopProgress(draggingIdOrWeaponId);
            for (int i = 0; i < Team.Troops.Length; ++i)
            {
                if (Team.Troops[i].HasValue && Team.Troops[i].Value == draggingIdOrWeaponId)
                {
                    ++numOwnedInTeam;
                }
            }

            canReplaceItem = weaponProgress != null && weaponProgress.Amount > numOwnedInTeam;
        }

		// Dropping outside removes the troop. Locked teams snap the card back, editable teams
		// dismiss it, and cards dragged in from elsewhere are discarded.
		if (removeTroopFromSelectedTeam)
		{
			if ((!IsAnyFlagSet(ConfigFlags.CanEditTeams) || IsAnyFlagSet(ConfigFlags.TroopsFrozen) || IsAnyFlagSet(ConfigFlags.IsArena)) && draggingSelectedIndex >= 0)
			{
				MoveTeamListTroopItemToIndex(SelectedTeamItems[draggingSelectedIndex + 1].gameObject, draggingSelectedIndex);
			}
			else if (draggingSelectedIndex >= 0)
			{
				// SelectedIndex must name the dragged slot, because OnTroopUsageChanged removes
				// the selected slot.
				SelectedIndex = draggingSelectedIndex + 1;
				SelectedTeamItems[SelectedIndex].transform.localPosition = new Vector3(0, draggingSelectedIndex * -LayoutData.TroopHeight);
				draggingTroop.GetComponent<UIDragDropItem>().StopDragging();
				OnTroopUsageChanged(draggingIdOrWeaponId, false);
				UpdateTeamScore();
			}
			else
			{
				Destroy(draggingTroop.gameObject);
			}
		}
		else if (replacementIndex >= 0 && hoveringOverListItem != null)
		{
			// A drag within the team swaps the two slots when the target holds a troop or weapon.
			// Otherwise the card returns to its slot.
			if (draggingSelectedIndex >= 0)
			{
                if (hoveringOverListItem.IsTroop || hoveringOverListItem.IsWeapon)
				{
					SwapTroops(draggingSelectedIndex, (hoveringOverListItem.IsTroop ? hoveringOverListItem.TroopData.Id : hoveringOverListItem.WeaponData.Id), replacementIndex, (draggingTroop.IsTroop ? draggingTroop.TroopData.Id : draggingTroop.WeaponData.Id), true);
					Parent.OnTeamListEvent(this, null, "TroopsChanged");
				}
				else // move back to starting position
				{
					MoveTeamListTroopItemToIndex(SelectedTeamItems[draggingSelectedIndex + 1].gameObject, draggingSelectedIndex);
				}
			}
			else if (canReplaceItem)
			{
				// Dropping on an empty or suggestion slot fills the first empty slot instead.
				// Without one, it keeps the hovered slot.
				if (!hoveringOverListItem.IsTroop && !hoveringOverListItem.IsWeapon || hoveringOverListItem.IsSuggestTroop)
				{
                    int sameIdOrFirstEmpty = Team.GetEmptySlot();
					replacementIndex = (sameIdOrFirstEmpty >= 0) ? sameIdOrFirstEmpty : replacementIndex;
				}

				// For a hero entry, the team's current weapon slot decides the target. On an
				// occupied slot, the weapon entry moves there and is then overwritten, and the
				// displaced troop goes to the old weapon slot. On the empty slot, the hero takes
				// the weapon's slot.
				if (draggingIdOrWeaponId < GWTroopData.BASE_TROOP_ID)
				{
					int weaponIndex = SelectedTeamItems.FindIndex(el => el.IsWeapon) - 1; // This will evaluate -1 if no weaponIndex
					if (weaponIndex >= 0 && weaponIndex != replacementIndex)
					{
						TeamListItem enabledTempItem = SelectedTeamItems[replacementIndex + 1];
						if (replacementIndex != Team.GetEmptySlot())
						{
							SwapTroops(replacementIndex, Team.GetTroop(weaponIndex) ?? -1, weaponIndex, Team.GetTroop(replacementIndex) ?? -1, false);
							MoveTeamListTroopItemToIndex(enabledTempItem.gameObject, weaponIndex, 0.1f);
						}
						else
						{
							replacementIndex = weaponIndex;
						}
					}
				}

				TeamListItem replacingItem = SelectedTeamItems[replacementIndex + 1];
				int currentTroop = Team.GetTroop(replacementIndex) ?? -1;
				
				Team.RecruitTroop(replacementIndex, draggingIdOrWeaponId);
				
				replacingItem.Init(this, Team.GetTroop(replacementIndex), -1, false, 0);
				Parent.OnTroopChanged(this, currentTroop, draggingIdOrWeaponId);
				CreateSuggestedTroopEntry();
				
				// The drop point is taken before the drag card is destroyed. At end of frame, the
				// new card starts there and tweens into its slot.
				Vector3 draggingTroopWorldPosition = draggingTroop.transform.position;
				
				HelperFunctions.DoActionAtEndOfFrame(() => { replacingItem.transform.localPosition = replacingItem.transform.parent.InverseTransformPoint(draggingTroopWorldPosition); // keep the position during the swap
					MoveTeamListTroopItemToIndex(replacingItem.gameObject, replacementIndex); });

				Destroy(draggingTroop.gameObject);
			}
			else // troop cards are non-unique and full, revert back to original position
			{
				Destroy(draggingTroop.gameObject);
			}
			
			UpdateTeamScore();
		}
		else if (draggingSelectedIndex >= 0) // revert to original position
		{
			MoveTeamListTroopItemToIndex(SelectedTeamItems[draggingSelectedIndex + 1].gameObject, draggingSelectedIndex);
		}
		else // revert to original position and destroy this drag card
		{
			Destroy(draggingTroop.gameObject);
		}
	}
	
	/// <summary>
	/// Swaps the two list items along with the team data, so each card object keeps its troop and
	/// only changes position.
	/// </summary>
	void SwapTroops(int toTeamIndex, int toTeamId, int fromTeamIndex, int fromId, bool moveEntries)
	{
		TeamListItem temp = SelectedTeamItems[fromTeamIndex + 1];
		SelectedTeamItems[fromTeamIndex + 1] = SelectedTeamItems[toTeamIndex + 1];
		SelectedTeamItems[toTeamIndex + 1] = temp;
		
		Team.RecruitTroop(toTeamIndex, toTeamId);
		Team.RecruitTroop(fromTeamIndex, fromId);
		
		if (moveEntries)
		{
			MoveTeamListTroopItemToIndex(SelectedTeamItems[fromTeamIndex + 1].gameObject, fromTeamIndex);
			MoveTeamListTroopItemToIndex(SelectedTeamItems[toTeamIndex + 1].gameObject, toTeamIndex);
		}
	}
	
	/// <summary>
	/// Tweens to the slot's resting position: x 0 and y = index × -TroopHeight.
	/// </summary>
	void MoveTeamListTroopItemToIndex(GameObject obj, int index, float time = 0.15f)
	{
		iTween.MoveTo(obj, iTween.Hash("islocal", true, "x", 0f, "y", index * -LayoutData.TroopHeight, "time", time, "easetype", iTween.EaseType.easeInCirc));
	}
	
	/// <summary>
	/// Rebuilds callout text for the new input type. Controllers get mode-specific hints, and touch
	/// restores rename text and any reorder buttons in progress.
	/// </summary>
	void OnControllerSchemeChanged(GameController.InputType newInputType)
	{
		// update UI for controller input
		if (newInputType == GameController.InputType.Controller)
		{
			// This logic is duplicated in the OnGainFocus function
			bool isActionCalloutActive = true;
			if (UIMode == TeamList.UIModes.TroopSelect)
			{
                if (!IsAnyFlagSet(ConfigFlags.TroopsFrozen) || IsAnyFlagSet(ConfigFlags.IsArena))
                {
                    bool isSelectedSlotATroopEntry = (SelectedIndex != 0);

                    if (!isSelectedSlotATroopEntry && AreAllFlagsSet(ConfigFlags.NoRestraints))
                    {
                        ActionCallout.UpdateText("[RENAME_TEAM]", ControllerIconMapper.Icons.West);
                    }
                    else
                    {
                        ActionCallout.UpdateText("[TROOP_REORDER]", ControllerIconMapper.Icons.West);
                    }
                }
                else
                {
                    ActionCallout.UpdateText("[EDIT_TEAMS]", ControllerIconMapper.Icons.West);
                }
			}
			else if (UIMode == UIModes.TeamSelect)
			{
				if (CanReorderTeam())
				{
					if (IsReordering)
					{
						ActionCallout.UpdateText("[FINISH_TEAM_REORDER]", ControllerIconMapper.Icons.East);
					}
					else
					{
						ActionCallout.UpdateText("[TEAM_REORDER]", ControllerIconMapper.Icons.West);
					}

					EnableTeamReorderButtons(IsReordering);
				}
				else
				{
					isActionCalloutActive = false;
				}
			}
			else
			{
				ActionCallout.UpdateText("[EDIT_TEAMS]", ControllerIconMapper.Icons.West);
			}
			
			// Under a controller, the callout shows only when this list has focus and the mode has
			// an action.
			ShowActionCallout(HasFocus && isActionCalloutActive);
		}
		else
		{
			if (UIMode == TeamList.UIModes.TroopSelect && AreAllFlagsSet(ConfigFlags.NoRestraints))
			{
				ActionCallout.UpdateText("[RENAME_TEAM]", ControllerIconMapper.Icons.West);
			}

			if (UIMode == UIModes.TeamSelect && CanReorderTeam())
			{
				//if it's the touch interface is regained and the player is in the middle of reordering then show the little re-order icons
				EnableTeamReorderButtons(IsReordering);
			}
			
			// On touch, a show request is sent unless all ArenaTeam bits are set.
			// ShowActionCallout's own rules still decide the result.
			ShowActionCallout(!AreAllFlagsSet(TeamList.ConfigFlags.ArenaTeam));
		}
	}

	/// <summary>
	/// Empty overrides, so a press on the list's own background does nothing. Input comes through
	/// the item callbacks and OnControllerEvent.
	/// </summary>
	protected override void OnClick() { }
	protected override void OnDrag(Vector2 delta) { }
	protected override void OnHover(bool isOver) { }
}

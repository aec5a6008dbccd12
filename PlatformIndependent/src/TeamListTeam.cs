/*
 * Extends the list item for a whole team with a score badge, a hero class label and icon, and
 * up/down buttons that move the team in the user's team order. Reordering works only when a
 * callback has been passed through the four-argument Init. The buttons call ChangeTeamOrder, which
 * hands the team index and a direction of -1 or 1 to that callback. Button visibility and
 * CanReorder are both bounded by the length of the user's Teams array. The one-argument Init
 * instead shows a locked placeholder that names the level at which the next team slot opens.
 */
using UnityEngine;

public class TeamListTeam : TeamListItem
{
	public GameObject TeamScoreBackground;
	public UILabel TeamScore;
	public UILabel ClassLabel;
	public UITexture ClassIcon;
	public GWButtonDraggable[] ReorderButtons;

	private int _teamScoreAmount;

	// callbacks
	protected System.Action<int, int> OnTeamListOrderChanged;

	/// <summary>
	/// At creation no callback exists yet, so the reorder buttons and the score badge start hidden.
	/// </summary>
	void Awake()
	{
		ShowTeamReorderButtons(false);
		SetTitlePosition(false);
	}

	/// <summary>
	/// A value of zero or less hides the badge, but the label text is rewritten in every case.
	/// </summary>
	public int TeamScoreAmount
	{
		get
		{
			return _teamScoreAmount;
		}
		set
		{
			_teamScoreAmount = value;
			if ( _teamScoreAmount <= 0 )
			{
				// hide
				TeamScoreBackground.SetActive(false);
			}
			else if ( !TeamScoreBackground.activeSelf )
			{
				// show
				TeamScoreBackground.SetActive(true);
			}

			TeamScore.text = string.Format("{0}: {1}", LocalizationMgr.GetText("[TEAM_SCORE]"), HelperFunctions.LocalizeInt(_teamScoreAmount));
		}
	}

	/// <summary>
	/// Stores the reorder callback and then runs the normal team setup; without this overload the
	/// callback stays null and reordering is disabled.
	/// </summary>
	public void Init( TeamList teamList, Team team, int teamIndex, System.Action<int, int> orderChangedCallback )
	{
		OnTeamListOrderChanged = orderChangedCallback;
		Init(teamList, team, teamIndex);
	}

	public override void Init( TeamList teamList, Team team, int teamIndex )
	{
		base.Init(teamList, team, teamIndex);

		if ( ButtonHighlight != null )
		{
			ButtonHighlight.Init(true);
		}

		Alpha = 1;
		Selected = false;
		Banner.gameObject.SetActive(GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena);

		SetTitlePosition(false);

		UpdateTeamClass(team);
	}

	/// <summary>
	/// Builds the locked-slot placeholder. TeamIndex -1 marks it, which makes CanReorder return
	/// false.
	/// </summary>
	public void Init( TeamList teamList )
	{
		TeamList = teamList;
		TeamIndex = -1;
		TeamData = null;

		Blocked = false;

		if ( ButtonHighlight != null )
		{
			ButtonHighlight.Init(true);
		}

		Alpha = 1;
		Selected = false;

		int nextTeamListLevel = GetNextTeamListLevel();
		Name.TextId("[TEAM_UNLOCKED_AT]", nextTeamListLevel);

		// only show last kingdom since the kingdoms locked team list should only be the same for everyone
		int teamAmount = Mathf.Min(20, TeamList.UserData.Teams.Length);
		string kingdomBackground = string.Format("K{0:00}", teamAmount);
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena)
		{
			kingdomBackground = "Arena";
		}
		HelperFunctions.SetTextureAndCalculateUVs(Image, HelperFunctions.GetBackgroundTextureFilePath(kingdomBackground), kingdomBackground);

		Banner.SetTextureName(string.Format("Graphics/{0}/Banners/Banners.png", GWAssetManager.ASSETS_QUALITY), "Locked", false, true);

		ClassLabel.gameObject.SetActive(false);

		SetTitlePosition(false);
	}

	/// <summary>
	/// Returns -1 when slots never unlock by level or the user is at the cap. Otherwise it rounds
	/// the next level up to a multiple of the interval: level 12 with interval 5 gives ceil(13/5)*5
	/// = 15, and level 15 gives 20.
	/// </summary>
	protected int GetNextTeamListLevel()
	{
		Features features = GWGameState.Inst.Features;
		GWUserData userData = GWGameState.Inst.UserData;
		int teamSlotLevelInterval = features.TeamSlotLevelInterval;
		if (teamSlotLevelInterval <= 0 || userData.Level >= features.MaxLevelForTeamSlots)
		{
			return -1;
		}

		float nextTeamslotLevel = (float)(userData.Level + 1) / (float)(teamSlotLevelInterval);
		return Mathf.CeilToInt(nextTeamslotLevel) * teamSlotLevelInterval;
	}

	public void SetTitlePosition(bool showTeamScore)
	{
		TeamScoreBackground.SetActive(showTeamScore);
	}

	/// <summary>
	/// The buttons are hidden when there is no callback, or when a controller is in use and this
	/// team is not selected. Button 0 (up) is also hidden for the first team and button 1 (down)
	/// for the last.
	/// </summary>
	public void ShowTeamReorderButtons( bool show )
	{
		if ( OnTeamListOrderChanged == null )
		{
			show = false;
		}

		// if showing with controller, then only show if selected (suppress showing up teams if don't use this condition
		if ( show && GameController.PrimaryController.CurrentInputType == GameController.InputType.Controller && !Selected)
		{
			show = false;
		}

		// if only 1 team, don't show the arrow buttons
		GWUserData userData = GWGameState.Inst.UserData;
		// Treats a null Teams array as a single team at index 0.
		int maxTeamIndex = userData.Teams != null ? userData.Teams.Length - 1 : 0;
		for ( int i = 0; i < ReorderButtons.Length; i++ )
		{
			bool showButton = show;
			if (i == 0 && TeamIndex == 0)
			{
				// just don't show the up arrow since this is the first team
				showButton = false;
			}
			else if ( i == 1 && TeamIndex == maxTeamIndex)
			{
				// just don't show the down arrow since this is the last team
				showButton = false;
			}
			
			// show/hide the button
			ReorderButtons[i].gameObject.SetActive(showButton);

			// update drag drop parents
			if ( ReorderButtons[i].ParentDragScrollView != this.ParentDragScrollView )
			{
				ReorderButtons[i].ParentDragScrollView = ParentDragScrollView;
			}
		}
	}

	public void OnTeamListButtonUpPressed()
	{
		ChangeTeamOrder(-1);
	}
	
	public void OnTeamListButtonDownPressed()
	{
		ChangeTeamOrder(1);
	}

	public void ChangeTeamOrder( int dir )
	{
		if ( OnTeamListOrderChanged != null )
		{
			OnTeamListOrderChanged(TeamIndex, dir);
		}
	}

	/// <summary>
	/// With 3 teams, index 2 and dir 1, the target 3 exceeds the max index 2, so the result is
	/// false. dir 0 checks only the callback and a non-negative index.
	/// </summary>
	public bool CanReorder(int dir = 0 )
	{
		if ( OnTeamListOrderChanged == null || TeamIndex < 0 )
		{
			return false;
		}

		GWUserData userData = GWGameState.Inst.UserData;
		int maxTeamIndex = userData.Teams != null ? userData.Teams.Length - 1 : 0;
		int newTeamIndex = TeamIndex + dir;
		if ( newTeamIndex < 0 || newTeamIndex > maxTeamIndex )
		{
			return false;
		}
		
		return true;
	}

	/// <summary>
	/// The label is hidden when the team has no class, in Arena mode, or when the class id has no
	/// hero class data; the icon loads in a coroutine on the game state.
	/// </summary>
	public void UpdateTeamClass( Team team )
	{
		// make sure we're not in arena mode & have such a class
		bool showClassLabel = team.HasClass && (GWGameState.Inst.BattleMode != GWGameState.BattleModes.Arena);

		// get team class data
		if ( showClassLabel)
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(team.Class);
			if ( heroClass != null )
			{
				ClassLabel.TextId(heroClass.Name);
				GWGameState.Inst.StartCoroutine(IconTextureHelper.SetHeroClassImage(ClassIcon, team.Class, null, false));
			}
			else
			{
				showClassLabel = false;
			}
		}

		ClassLabel.gameObject.SetActive(showClassLabel);
	}
}

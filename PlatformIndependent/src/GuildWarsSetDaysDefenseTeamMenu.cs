/*
 * Lets the player choose which of their teams defends one guild war. Two GuildWarsTeamDisplay
 * panels alternate: each D-pad press fills the hidden panel with the next or previous team and
 * slides it in while the shown one slides out. ConfirmDefenseTeam saves only when the choice
 * differs from the one at push time, and Saving blocks input until the save ends and the menu
 * closes.
 */
using UnityEngine;
using System.Collections;
using System;

public class GuildWarsSetDaysDefenseTeamMenu : GWMenu
{
	public UILabel WarTitleLabel;
	public GuildWarsTeamDisplay[] TeamDisplayItems;
	public UIPanel TeamDisplayPanel;
	
	[Serializable]
	public class GuildWarsTeamDisplay
	{
		public GameObject ParentObject;
		public UITexture TeamBannerImage;
		public UILabel[] TroopNameLabels;
		public UISprite[] TroopManaSprites;
		public UILabel TeamNameLabel;
		
		public GuildWarsTeamDisplay(){}
		
		public void SetData(Team team, int teamIndex)
		{
			string teamName = team.Name;
			// An unnamed team is titled by its one-based position, e.g. index 2 gives "[TEAM_N]"
			// with 3.
			if(string.IsNullOrEmpty(teamName))
			{
				teamName = LocalizationMgr.GetText("[TEAM_N]", teamIndex+1);
			}
			SetData(team.Troops, teamName, team.Banner);
		}
		
		public void SetData(int?[] teamTroopIds, string teamName, int bannerKingdomId)
		{
			KingdomData bannerKingdomData = GWGameState.Inst.WorldData.GetKingdom(bannerKingdomId);
			TeamBannerImage.SetTextureName(string.Format("Graphics/{0}/Banners/Banners.png", GWAssetManager.ASSETS_QUALITY), bannerKingdomData.FileBase);
			TeamNameLabel.text = teamName;
			
			GWTroopData troopData = null;
			string troopName = string.Empty;
			string manaSpriteName = string.Empty;
			for(int i = 0; i < TroopNameLabels.Length; ++i)
			{
				troopName = "-";
				manaSpriteName = "ball_soul_1";
				if(i < teamTroopIds.Length)
				{
					troopData = GWTroopDataMgr.Inst.GetTroopData(teamTroopIds[i].GetValueOrDefault(0));
					if(troopData != null)
					{
						troopName = troopData.GetTroopLocalizedName();
						manaSpriteName = troopData.ManaColors.GetColorsString();
					}
					else
					{
						Weapon weaponData = GWGameState.Inst.WorldData.GetWeapon(teamTroopIds[i].GetValueOrDefault(0));
						if(weaponData != null)
						{
							troopName = LocalizationMgr.GetText(weaponData.LocalizedName);
							manaSpriteName = weaponData.ManaColors.GetColorsString();
						}
					}
				}
				
				TroopNameLabels[i].text = troopName;
				TroopManaSprites[i].enabled = !string.IsNullOrEmpty(manaSpriteName);
				if(TroopManaSprites[i].enabled)
				{
					TroopManaSprites[i].spriteName = manaSpriteName;
				}
			}
		}
	}
	
	public class InitData : GWMenuData
	{
		public int InitialDefenseTeamIndex;
		public int WarIndex;
		
		public InitData(int defenseTeamIndex, int warIndex)
		{
			InitialDefenseTeamIndex = defenseTeamIndex;
			WarIndex = warIndex;
		}
	}
	
	/// <summary>
	/// ChosenDefenseTeamIndex indexes UserData.Teams; TeamDisplayIndex picks the TeamDisplayItems
	/// entry on screen.
	/// </summary>
	private int ChosenDefenseTeamIndex;
	private int TeamDisplayIndex;
	/// <summary>
	/// Set in Init to the clip region's z, the distance panels travel off to either side.
	/// </summary>
	private float OffscreenXOffset;
	public float TeamChangeTransitionTime = 0.15f;
	/// <summary>
	/// Compared on confirm to tell whether anything needs saving.
	/// </summary>
	private int ChosenDefenseTeamIndexOnPush;
	
	public int Next
	{
		get
		{
			return 1;
		}
	}
	public int Previous
	{
		get
		{
			return -1;
		}
	}
	
	private bool Saving = false;
	private int WarIndex = 0;
	
	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		OffscreenXOffset = TeamDisplayPanel.finalClipRegion.z;
	}
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData data = menuData as InitData;
		if(data != null)
		{
			// With no InitData the previous values stay, and the title still shows WarIndex+1.
			ChosenDefenseTeamIndex = data.InitialDefenseTeamIndex;
			WarIndex = data.WarIndex;
			ChosenDefenseTeamIndexOnPush = ChosenDefenseTeamIndex;
		}
		
		WarTitleLabel.text = LocalizationMgr.GetText("[WAR]") + " " + (WarIndex+1); 
	}
	
	public override void OnEnter()
	{
		base.OnEnter();
		
		TeamDisplayItems[0].SetData(GWGameState.Inst.UserData.Teams[ChosenDefenseTeamIndex], ChosenDefenseTeamIndex);
	}
	
	public override bool InputBlocked
	{
		get
		{
			// Input is blocked when the base menu blocks input or a save is running.
			return base.InputBlocked || Saving == true;
		}
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// While blocked, every controller event is reported as handled so nothing else reacts.
		if(InputBlocked) return true;
		
		if(controllerEvent.Button == GameController.Buttons.DPadLeft || controllerEvent.Button == GameController.Buttons.DPadRight)
		{
			IncrementDefeseTeam(controllerEvent.Button == GameController.Buttons.DPadRight ? 1 : -1);
			return true;
		}
		
		return base.OnControllerEvent (controllerEvent);
	}
	
	public void IncrementDefeseTeam(int direction)
	{
		StartCoroutine(MoveToNextTeam(direction));
		
	}
	
	public void ConfirmDefenseTeam()
	{
		// An unchanged choice just closes; a changed one needs an existing team with at least one
		// troop, otherwise an error message shows.
		if(ChosenDefenseTeamIndexOnPush != ChosenDefenseTeamIndex)
		{
			if(GWGameState.Inst.UserData.Teams.Length > ChosenDefenseTeamIndex 
			   && GWGameState.Inst.UserData.Teams[ChosenDefenseTeamIndex].GetNumTroops() > 0)
			{
				GWMenuSuperSystem.Inst.DoWithConnectingMenu(StartCoroutine(SaveNewTeamAndExit()));
			}
			else
			{
				MessageDialog.ShowMessage("[ERROR]", "[NO_TROOPS_IN_TEAM]", "[OK]", null);
			}
		}
		else
		{
			CloseMenu();
		}
	}
	
	public void LaunchTroopCollectionMenu()
	{
		GWMenuSuperSystem.Inst.LaunchTroopsMenu(TroopCollectionMenu.UIModes.Troops);
	}
	
	private IEnumerator MoveToNextTeam(int direction)
	{
		Team[] userTeams = GWGameState.Inst.UserData.Teams;
		int displayedStepObjectIndex = TeamDisplayIndex;
		
		// Display slots alternate, e.g. with two items 0, 1, 0.
		TeamDisplayIndex = (TeamDisplayIndex+1)%TeamDisplayItems.Length;
		
		GuildWarsTeamDisplay currentStepObject = TeamDisplayItems[displayedStepObjectIndex];
		GuildWarsTeamDisplay nextStepObject = TeamDisplayItems[TeamDisplayIndex];
		
		// Adding userTeams.Length keeps the index non-negative going back: with 3 teams at index 0
		// and direction -1, (0 - 1 + 3) % 3 = 2.
		ChosenDefenseTeamIndex = (ChosenDefenseTeamIndex + direction + userTeams.Length) % userTeams.Length;
		nextStepObject.SetData(userTeams[ChosenDefenseTeamIndex], ChosenDefenseTeamIndex);
		
		// Running tweens are stopped first so a quick second press starts from the current
		// positions.
		iTween.Stop(currentStepObject.ParentObject);
		iTween.Stop(nextStepObject.ParentObject);
		iTween.MoveTo(currentStepObject.ParentObject, iTween.Hash("x", OffscreenXOffset * (direction * -1), "y", 0, "islocal", true, "time", TeamChangeTransitionTime, "easetype", iTween.EaseType.easeOutQuad));
		
		// The incoming panel starts one offset away on the side of the movement and eases to 0
		// while the outgoing one leaves the opposite way.
		nextStepObject.ParentObject.transform.localPosition = new Vector3(OffscreenXOffset * direction, 0);
		iTween.MoveTo(nextStepObject.ParentObject, iTween.Hash("x", 0, "y", 0, "islocal", true, "time", TeamChangeTransitionTime, "easetype", iTween.EaseType.easeOutQuad));
		
		yield return new WaitForSeconds(TeamChangeTransitionTime);
	}
	
	private IEnumerator SaveNewTeamAndExit()
	{
		// Set before the save so InputBlocked rejects input; cleared only after CloseMenu.
		Saving = true;
		GWGuildWarsSaveDefenseTeamsLoader loader = GWGuildWarsSaveDefenseTeamsLoader.Inst;
		int[] defenseTeams = GWGameState.Inst.UserData.GuildWarsTeams;
		// Writes the chosen team index into the GuildWarsTeams array at this war's slot and hands
		// that array to the loader.
		defenseTeams[WarIndex] = ChosenDefenseTeamIndex;
		loader.GuildWarsTeams = defenseTeams;
		yield return loader.Load();
		
		CloseMenu();
		Saving = false;
	}
}

/*
 * Lists the stat bonuses that apply to troops: three fixed rows for kingdom, guild and renown
 * bonuses come first, and the selected team's own bonuses follow. UpdateTeamBonuses rebuilds this
 * data on activation and on every team change. It reuses existing list items and creates new ones
 * only when more rows are needed. When no team is selected, a prompt is shown and nothing is
 * focused.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;
using System.Xml.Serialization;
using ICSharpCode.SharpZipLib.Zip;
using System.Security.Cryptography;
using GooglePlayGames;
using Facebook.Unity;
using ICSharpCode.SharpZipLib.Tar;
using ICSharpCode.SharpZipLib.GZip;
using UnityEngine.Purchasing;


public class TroopCollectionTabPanelBonuses : TroopCollectionTabPanel
{
	public TroopCollectionBonusesDisplayItem BonusesDisplayPrefab;
	public GWButtonScrollingList BonusesList;
	public UIDragScrollView DragScrollParent;
	/// <summary>
	/// Grows as rows are needed and is cleared only when the new bonus count is smaller than its
	/// size.
	/// </summary>
	private List<TroopCollectionBonusesDisplayItem> BonusesEntries = new List<TroopCollectionBonusesDisplayItem>();

	public GameObject SelectTeamMessage;
	
	public override void Activate()
	{
		// The object is activated and its data updated before base.Activate, so the sizers
		// refreshed there see the current rows.
		gameObject.SetActive(true);

		//Update the data
		UpdateTeamBonuses();

		//Base activate to set singleline states, refresh sizers etc
		base.Activate();
	}
	
	public override void Deactivate()
	{
		gameObject.SetActive(false);
	}

	public override void TeamListTeamChanged(bool teamUnselected)
	{
		SetSelectTeamMessageActive(teamUnselected);
		// Focus goes back to the team list when the team was deselected and the team list is not
		// already active.
		if (teamUnselected && !CollectionMenuParent.TeamListActive)
		{
			CollectionMenuParent.SelectTeamList();
		}
		UpdateTeamBonuses();
	}
	
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsDPadButton)
		{
			if (controllerEvent.Button == GameController.Buttons.DPadUp ||
				controllerEvent.Button == GameController.Buttons.DPadDown ||
				(controllerEvent.Button == GameController.Buttons.DPadLeft && Menu.SelectedElement == BonusesEntries[0]))
			{
				CollectionMenuParent.SelectTeamList();
				return true;
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	// The no team message.
	void SetSelectTeamMessageActive(bool active)
	{
		SelectTeamMessage.SetActive(active);
	}

	// Sets up the display of the team bonuses and hooks them up to the sizer, called from the team list update
	void UpdateTeamBonuses()
	{
		bool teamIsSelected = CollectionMenuParent.TeamList.TeamIsSelected;
		SetSelectTeamMessageActive(!teamIsSelected);

		// Create list of bonuses
		List<TeamBonus> bonuses = new List<TeamBonus>();
		bonuses.Add(GetKingdomTeamBonusObject());
		bonuses.Add(GetGuildTeamBonusObject());
		bonuses.Add(GetRenownTeamBonusObject());

		// Only add team bonuses if a team is selected
		if (teamIsSelected)
		{
			bonuses.AddRange(CollectionMenuParent.TeamList.Team.GetBonuses(GWGameState.Inst.UserData, false, 1));
		}

		// When the list would shrink, every item is destroyed and rebuilt instead of hiding the
		// extra ones. For example, going from 5 rows to 3 clears all 5 and creates 3 new ones.
		if (bonuses.Count < BonusesEntries.Count)
		{
			ClearBonusesObjects();
		}

		bool addedNew = false;
		TroopCollectionBonusesDisplayItem newListItem = null;

		// Counts how many rows so far share a DisplayKingdomFileBase; each row gets its running
		// count. For example, two bonuses with the same base receive 1 and 2.
		Dictionary<string, int> troopNameCounts = new Dictionary<string, int>();

		// Create bonuses objects
		for (int i = 0; i < bonuses.Count; i++)
		{
			// If it's a new thing...
			if (i >= BonusesEntries.Count)
			{
				newListItem = Instantiate(BonusesDisplayPrefab);
				BonusesList.AddNewEntry(newListItem);
				newListItem.Init(CollectionMenuParent);
				BonusesEntries.Add(newListItem);
				addedNew = true;
			}
			else
			{
				newListItem = BonusesEntries[i];
			}

			//Increment custom fileder name counter.
			if (troopNameCounts.ContainsKey(bonuses[i].DisplayKingdomFileBase))
			{
				troopNameCounts[bonuses[i].DisplayKingdomFileBase]++;
			}
			else
			{
				troopNameCounts.Add(bonuses[i].DisplayKingdomFileBase, 1);
			}

			// And SetS bonus data to the bonus thing...
			newListItem.SetData(bonuses[i],troopNameCounts[bonuses[i].DisplayKingdomFileBase]);
		}

		//If we added a new one, jump to it to make sure extension colliders are right. 
		if (addedNew)
		{
			BonusesList.ShowEntry(0);
		}

		// The first row is focused only when a team is selected; otherwise the menu's selection is
		// cleared.
		if (BonusesEntries.Count > 0  && teamIsSelected)
		{
			InitialSelection = BonusesEntries[0];
		}
		else
		{
			InitialSelection = null;
		}

		Menu.SelectedElement = InitialSelection;
	}

	void ClearBonusesObjects()
	{
		BonusesList.ClearEntries();
		BonusesList.ItemSizer.ClearSizingList();
		BonusesEntries.Clear();
	}

	TeamBonus GetKingdomTeamBonusObject()
	{
		GWUserData userData = GWGameState.Inst.UserData;

		TeamBonusData bonusData = new TeamBonusData();
		bonusData.Armor = userData.TroopArmorBonus;
		bonusData.Attack = userData.TroopAttackBonus;
		bonusData.Health = userData.TroopHealthBonus;
		bonusData.SpellPower = userData.TroopMagicBonus;

		// The kingdom row is built from the user's account-wide troop bonus fields.
		return new TeamBonus("[KINGDOM_BONUSES]", "[LEVELS_&_POWER]", "icon_bonuses_kingdomlevel", "Arena", bonusData);
	}

	TeamBonus GetGuildTeamBonusObject()
	{
		GWUserData userData = GWGameState.Inst.UserData;

		TeamBonusData bonusData = new TeamBonusData();
		// Outside a guild the four bonus fields are not assigned and keep the values of a new
		// TeamBonusData.
		if (userData.IsInGuild)
		{
			bonusData.Armor = userData.GuildTroopArmorBonus;
			bonusData.Attack = userData.GuildTroopAttackBonus;
			bonusData.Health = userData.GuildTroopHealthBonus;
			bonusData.SpellPower = userData.GuildTroopMagicBonus;
		}

		return new TeamBonus("[GUILD_BONUSES]", "[GUILD_BONUSES_DESCRIPTION]", "icon_bonuses_guild", "Guild", bonusData);
	}

	TeamBonus GetRenownTeamBonusObject()
	{
		GWUserData userData = GWGameState.Inst.UserData;

		TeamBonusData bonusData = new TeamBonusData();
		bonusData.Armor = userData.RenownTroopArmorBonus;
		bonusData.Attack = userData.RenownTroopAttackBonus;
		bonusData.Health = userData.RenownTroopHealthBonus;
		bonusData.SpellPower = userData.RenownTroopMagicBonus;

		return new TeamBonus("[RENOWN_BONUSES]", "[RENOWN_BONUSES_DESCRIPTION]", "icon_bonuses_renown", "K34", bonusData);
	}
}

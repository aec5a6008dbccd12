/*
 * Fills the PvP tab of a profile from the user's PvPStats. The rank icon loads in a coroutine
 * started on the parent menu, while the ranks, score, streaks and attack and defence counts are
 * written to labels; the method then waits for the icon. If the user has no PvPStats, it returns
 * at once and leaves every label as it was.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

public class ProfileMenuTabPvP : ProfileMenuTab
{
	public UITexture		PvPRankIcon;
	public UILabel			HighestRank;
	public UILabel			CurrentRank;
	public UILabel			Points;
	public UILabel			WinStreak;
	public UILabel			LongestWinStreak;
	public UILabel			AttackWins;
	public UILabel			AttackLosses;
	public UILabel			DefenseWins;
	public UILabel			DefenseLosses;
	public UILabel			TotalAttackWins;
	public UILabel			TotalAttackLosses;
	public UILabel			TotalDefenseWins;
	public UILabel			TotalDefenseLosses;

	protected override IEnumerator InitProfileDataAsync(GWUserData userData)
	{
		PvPStats stats = userData.PvPStats;
		if (stats == null)
		{
			yield break;
		}
		List<Coroutine> runningCoroutines = new List<Coroutine>();

		// Started on the parent menu, so the coroutine's lifetime follows the menu rather than
		// this tab panel.
		runningCoroutines.Add(
			ParentTabPanelMenu.StartCoroutine
			(	IconTextureHelper.SetPvPRankImage(PvPRankIcon, userData.PvPTier)
			)
		);

		HighestRank.text			= HelperFunctions.LocalizeInt(stats.GlobalRankHighest);
		CurrentRank.text			= HelperFunctions.LocalizeInt(stats.PvPRank);
		Points.text					= HelperFunctions.LocalizeInt(userData.PvPScore);
		WinStreak.text				= HelperFunctions.LocalizeInt(userData.PvPWinStreak);
		LongestWinStreak.text		= HelperFunctions.LocalizeInt(stats.WinStreakLongest);
		// Attack maps to invades and defence to defends. The unprefixed labels show weekly counts;
		// the Total labels show all-time counts.
		AttackWins.text				= HelperFunctions.LocalizeInt(stats.InvadesWonWeekly);
		AttackLosses.text			= HelperFunctions.LocalizeInt(stats.InvadesLostWeekly);
		DefenseWins.text			= HelperFunctions.LocalizeInt(stats.DefendsWonWeekly);
		DefenseLosses.text			= HelperFunctions.LocalizeInt(stats.DefendsLostWeekly);
		TotalAttackWins.text		= HelperFunctions.LocalizeInt(stats.InvadesWon);
		TotalAttackLosses.text		= HelperFunctions.LocalizeInt(stats.InvadesLost);
		TotalDefenseWins.text		= HelperFunctions.LocalizeInt(stats.DefendsWon);
		TotalDefenseLosses.text		= HelperFunctions.LocalizeInt(stats.DefendsLost);

		for (int i = 0; i < runningCoroutines.Count; i++)
		{
			yield return runningCoroutines[i];
		}
		runningCoroutines.Clear();
	}
}

/*
 * Builds one button per challenge battle of a kingdom, taking the kingdom from the menu data or,
 * failing that, the player's current kingdom. Challenges are sorted by ChallengeId, and each
 * button's unlock level is read from saved progress at its position in that sorted order. Clicking
 * a button makes the battle the current challenge, with team levels from GetTeamLevels, and opens
 * the puzzle intro.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ChallengesChoiceMenu : BaseChoiceMenu
{
	public class ChallengeChoiceMenuData : BaseChoiceMenu.ChoiceMenuData
	{
		/// <summary>
		/// When this is null, InitialiseMenuData falls back to the player's current kingdom.
		/// </summary>
		public KingdomData SelectedKingdom;

		public ChallengeChoiceMenuData(BaseChoiceMenu.MenuType type) : base(type)
		{
		}
	}

	protected List<KingdomBattle> currentChallenges;

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		base.InitialiseMenuData(menuData);
		ChallengesChoiceMenu.ChallengeChoiceMenuData challengeChoiceMenuData = menuData as ChallengesChoiceMenu.ChallengeChoiceMenuData;
		KingdomData kingdomData = null;
		if (challengeChoiceMenuData != null)
		{
			kingdomData = challengeChoiceMenuData.SelectedKingdom;
		}
		if (kingdomData == null)
		{
			kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(GWGameState.Inst.UserData.CurrentKingdomId);
		}
		if (kingdomData == null)
		{
			return;
		}
		this.currentChallenges = kingdomData.GetChallenges();
		this.currentChallenges.Sort((KingdomBattle a, KingdomBattle b) => a.ChallengeId.CompareTo(b.ChallengeId));
		// An existing list is kept, so the new buttons are added after whatever it already holds.
		if (this.buttonInfo == null)
		{
			this.buttonInfo = new List<ChoiceButtonInfo>(this.currentChallenges.Count);
		}
		bool tutorialAdded = false;
		for (int i = 0; i < this.currentChallenges.Count; i++)
		{
			KingdomBattle challengeBattle = this.currentChallenges[i];
			// The loop index i, not ChallengeId, selects the progress slot, so the sort above
			// decides which saved level each challenge reads.
			ChallengeButtonInfo.ChallengeUnlockLevel unlockLevel = ChallengeButtonInfo.GetUnlockLevelFromKingdomBattle(challengeBattle.KingdomId, i);
			bool isUnlocked = unlockLevel != ChallengeButtonInfo.ChallengeUnlockLevel.Locked;
			ChallengeButtonInfo challengeButtonInfo = new ChallengeButtonInfo();
			challengeButtonInfo.Type = ChoiceButtonInfo.ChoiceButtonType.Challenge;
			challengeButtonInfo.Heading = challengeBattle.Name;
			challengeButtonInfo.UnlockLevel = unlockLevel;
			challengeButtonInfo.Description = (isUnlocked ? ("[DIFFICULTY_" + (int)unlockLevel + "]") : "[LOCKED]");
			challengeButtonInfo.ButtonText = "[FIGHT!]";
			challengeButtonInfo.Kingdom = kingdomData;
			challengeButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
			// Locked (0) gives -1, which is clamped to 0, so locked buttons use Difficulty0;
			// Mastered (6) gives Difficulty5.
			challengeButtonInfo.ShieldIconFileBase = "Difficulty" + Mathf.Clamp((int)(unlockLevel - 1), 0, 5);
			challengeButtonInfo.Disabled = !isUnlocked;
			challengeButtonInfo.DisabledMessage = "[COMPLETE_QUESTS_TO_UNLOCK]";
			// challengeBattle is declared inside the loop, so each callback captures its own
			// battle.
			challengeButtonInfo.OnClickCallback = delegate
			{
				int teamLevels = ChallengesChoiceMenu.GetTeamLevels(challengeBattle, 0);
				GWGameState.Inst.SetCurrentBattle(challengeBattle, GWGameState.BattleModes.Challenge, teamLevels);
				GWMenuSuperSystem.Inst.LaunchPuzzleIntro(PuzzleIntroMenu.Modes.Battle);
			};
			// Spreads the offsets evenly from 0 towards 1: with 4 challenges they are 0, 0.25, 0.5
			// and 0.75.
			challengeButtonInfo.BackgroundOffset = Mathf.Lerp(0f, 1f, (float)i / (float)this.currentChallenges.Count);
			// Only the first button carries the overview tutorial, and it is shown only while that
			// first challenge is unlocked.
			if (!tutorialAdded)
			{
				tutorialAdded = true;
				challengeButtonInfo.TutorialInfoArray = new ChoiceButtonInfo.TutorialInfo[]
				{
					new ChoiceButtonInfo.TutorialInfo
					{
						TutorialStep = TutorialMenu.TutorialStep.ChallengesOverview,
						Target = ChoiceButtonInfo.TutorialInfo.TutorialTarget.Button,
						ShowArrow = true,
						CanShowTutorial = (() => unlockLevel != ChallengeButtonInfo.ChallengeUnlockLevel.Locked)
					}
				};
			}
			this.buttonInfo.Add(challengeButtonInfo);
		}
		RichPresenceMgr.Inst.SetRichPresence("Challenge", null);
	}

	/// <summary>
	/// Reads the battle's saved status by ChallengeId, asks Hero for the AI troop levels at that
	/// status and difficulty, and returns the first level.
	/// </summary>
	public static int GetTeamLevels(KingdomBattle challengeBattle, int difficulty)
	{
		GWProgress kingdomProgressData = GWGameState.Inst.UserData.GetKingdomProgressData(challengeBattle.KingdomId);
		int battleStatus = kingdomProgressData.GetBattleStatus(challengeBattle.ChallengeId);
		List<int> aIChallengeTroopLevels = Hero.GetAIChallengeTroopLevels(challengeBattle.TroopIds, battleStatus, difficulty);
		return aIChallengeTroopLevels[0];
	}
}

/*
 * Partial PuzzleUI sets up a battle screen and its two players. Awake and InitialiseMenuData read
 * saved settings and the battle token. OnEnter fits the layout to the window. SetupPlayers
 * initialises player 0 as the local (or tutorial) side and player 1 as a PvP opponent or scripted
 * battle data. SetupAdaptiveAI then picks an AI strength from economy tables for the current mode,
 * and ApplyBonuses layers difficulty scaling, masteries, team bonuses and banner mana onto each
 * side. Player lookups clamp their index, so any turn value maps to one of the two players.
 */
using System.Collections.Generic;
using Dalnorex.Core;
using UnityEngine;

public partial class PuzzleUI : GWMenu
{
	protected void Awake(){
		GWGameState gWGameState = GWGameState.Inst;
		GWUserData gWUserData = gWGameState.UserData;
		this.animationSpeedArray = gWGameState.GetAnimationSpeeds();
		this.blockAnimationSpeedChange = false;
		this.FestiveGemType = gWGameState.GetFestiveGem(-1);
		// Festive gems stay off below the economy's minimum level; at or above it the saved local
		// preference decides.
		this.EnableFestiveGems = ((gWUserData.Level >= this.Economy.FestiveGames_Minimum_Level) ? GWLocalSave.FestiveGem : false);
		if (!gWUserData.IsSecondMapQuestComplete())
		{
			this.ChatMenuButton.SetActive(false);
		}
		// The condition reduces to: a battle tutorial that is neither the third nor the fourth
		// tutorial battle; only then are settings hidden and disabled globally.
		if ((gWUserData.IsBattleTutorial() || gWUserData.IsThirdTutorialBattle() || gWUserData.IsFourthTutorialBattle()) && !gWUserData.IsThirdTutorialBattle() && !gWUserData.IsFourthTutorialBattle())
		{
			this.SettingsMenuButton.SetActive(false);
			GWMenuSystem.DisableSettingsMenu = true;
		}
	}

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		InitData initData = menuData as InitData;
		// Any menu data that is not InitData is logged and ignored, leaving BattleToken and
		// SelfInitialiseBoard at their previous values.
		if (initData == null)
		{
			Debug.LogError("No initialise menu data for battle!", null);
			return;
		}
		this.BattleToken = initData.CurrentBattleToken;
		this.SelfInitialiseBoard = initData.SelfInitialise;
	}

	public override void OnExit(){
		// Animation speed is restored before the base exit runs, so leaving the battle does not
		// carry a temporary speed change into other menus.
		this.ModifyAnimationSpeed(true);
		this.isTopMenu = false;
		base.OnExit();
	}
	public override void OnEnter(){
		ProfileMenu.CanFightOpponent = false;
		this.SetupGameMusicState();
		// Stores the index of the configured speed closest to the saved speed, not the speed
		// itself.
		this.animationSpeed = HelperFunctions.ClosestIndex(ref this.animationSpeedArray, GWLocalSave.AnimationSpeed);
		this.isTopMenu = true;
		if (this.CheatButtonsPuzzle != null)
		{
			// The puzzle cheat buttons show only when cheats are on and the battle is neither
			// salty-bet nor treasure mode; the treasure buttons show only in treasure mode.
			this.CheatButtonsPuzzle.gameObject.SetActive(GoWApplication.CHEATS && !this.IsSaltyBet && !this.IsTreasureMode);
		}
		if (this.CheatButtonsTreasure != null)
		{
			this.CheatButtonsTreasure.gameObject.SetActive(GoWApplication.CHEATS && this.IsTreasureMode);
		}
		Vector2 windowSize = this.PuzzleUIPanel.GetWindowSize();
		float aspectRatio = windowSize.x / windowSize.y;
		// Windows narrower than 1.777 are scaled up, capped at the window width. Example: 1024x768
		// gives ratio 1.333 and scale 1.333; 1622 * 1.333 is about 2162, which exceeds 1024, so
		// scale becomes 1024 / 1622, about 0.631.
		if (aspectRatio < 1.777f)
		{
			float scale = 1.777f / aspectRatio;
			float scaledWidth = 1622f * scale;
			if (scaledWidth > windowSize.x)
			{
				scale = windowSize.x / 1622f;
			}
			base.transform.localScale = new Vector3(scale, scale, scale);
		}
		this.PlayArea.depth = -1;
		base.OnEnter();
	}
	public bool IsVault
	{
		get
		{
			return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Vault;
		}
	}
	public bool IsLiveEvent
	{
		get
		{
			return GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents;
		}
	}
	public bool IsDelve
	{
		get
		{
			return GWGameState.Inst.IsDelveMode();
		}
	}
	public bool IsSaltyBet
	{
		get
		{
			return GWGameState.Inst.BattleMode == GWGameState.BattleModes.SaltyBet;
		}
	}
	public bool IsBusy
	{
		get
		{
			// True while gems swap, during the other side's turn, while a move or turn start runs,
			// or before the game starts; any one is enough.
			return this.SwappingGems || !this.IsPlayerTurn || this.m_bStartedMove || this.m_bStartTurnRunning || !this.m_bGameStarted;
		}
	}
	public void SetSelectedGem(PuzzleGem gem)
	{
		// Clears highlight and shake on the previous gem only when a different gem is chosen, so
		// reselecting the same gem keeps its state.
		if (this.SelectedGem != null && this.SelectedGem != gem)
		{
			this.SelectedGem.IsHighlighted = false;
			this.SelectedGem.Shake = false;
		}
		this.SelectedGem = gem;
		this.SelectedGem.IsHighlighted = true;
		this.SelectedGemGrid = gem.Grid;
	}
	public void SetSelectedGem(int gridX, int gridY)
	{
		// Note the argument order: GetGemYX takes row (y) first, so x and y are swapped here.
		this.SetSelectedGem(this.GetGemYX(gridY, gridX));
	}
	public PuzzlePlayer GetPlayer(int playerIndex)
	{
		// Out-of-range indices are clamped rather than rejected: -1 gives player 0, and any index
		// past the end gives the last player.
		return this.Players[Mathf.Clamp(playerIndex, 0, this.Players.Length - 1)];
	}
	public PuzzlePlayer CurrentPlayer
	{
		get
		{
			return this.GetPlayer(this.m_nPlayerTurn);
		}
	}
	public PuzzlePlayer OtherPlayer
	{
		get
		{
			// Turn 0 yields player 1; any other turn value yields player 0.
			return this.GetPlayer((this.m_nPlayerTurn != 0) ? 0 : 1);
		}
	}
	public PuzzlePlayer GetOtherPlayer(PuzzlePlayer player)
	{
		// Any argument other than player 0, null included, yields player 0; only player 0 yields
		// player 1.
		return (player != this.GetPlayer(0)) ? this.GetPlayer(0) : this.GetPlayer(1);
	}
	public PuzzlePlayer HumanPlayer
	{
		get
		{
			return this.GetPlayer(0);
		}
	}
	public PuzzlePlayer AIPlayer
	{
		get
		{
			return this.GetPlayer(1);
		}
	}
	public int GetPlayerTurn()
	{
		return this.m_nPlayerTurn;
	}
	public bool InQuickCastMode { get; private set; }

	public bool IsQuickCastHumanPlayer { get; private set; }

	public bool IsShowingLootReward { get; set; }

	public float LootRewardSpeedMult { get; set; }

	public string PlayerEarnedGoldText
	{
		get
		{
			// Without a player 0, shows zero earned against the economy's battle maximum, for
			// example "0/50" when that maximum is 50.
			return (this.Players[0] != null) ? this.Players[0].GetEarnedGoldText() : string.Format("0/{0}", GWGameState.Inst.EconomyModel.Battle_Max_Gold);
		}
	}

	public string PlayerEarnedSoulsText
	{
		get
		{
			return (this.Players[0] != null) ? this.Players[0].GetEarnedSoulsText() : string.Format("0/{0}", GWGameState.Inst.EconomyModel.Battle_Max_Souls);
		}
	}

	public string PlayerEarnedMapsText
	{
		get
		{
			return (this.Players[0] != null) ? this.Players[0].GetEarnedMapsText() : string.Format("0/{0}", GWGameState.Inst.EconomyModel.Battle_Max_TreasureMaps);
		}
	}

	public string TreasureHuntMovesText
	{
		get
		{
			return this.m_nLootTurnTotal.ToString();
		}
	}

	public string TreasureHuntRunesEarntText
	{
		get
		{
			return this.m_nLootRunesGained.ToString();
		}
	}

	public bool IsPvP { get; private set; }

	public bool isCasualPvP { get; private set; }
	/// <summary>
	/// Reads IsPvP and isCasualPvP, which SetupPlayers assigns, so it gives PvP factors only after
	/// SetupPlayers has run. The general difficulty factor is the default; the first matching mode
	/// branch overrides it.
	/// </summary>
	private void SetupAdaptiveAI()
	{
		this.m_bStupidAI = false;
		this.m_bStopAICascade = false;
		this.m_comboBreakerOn = true;
		// Tutorial battles get factor 0, yet aiIndex below is still set from difficulty.
		this.m_adaptiveAIFactor = ((!this.UserData.IsBattleTutorial()) ? this.Economy.AdaptiveAIFactor_General[Mathf.Clamp(this.UserData.Difficulty, 0, this.Economy.AdaptiveAIFactor_General.Length - 1)] : 0f);
		this.aiIndex = Mathf.Clamp(this.UserData.Difficulty, 0, this.Economy.AdaptiveAIFactor_General.Length - 1);
		if (this.IsPvP && !this.isCasualPvP && !this.IsArenaMode && !this.IsGuildWar)
		{
			// Higher tiers give lower indices: with 10 tiers and tier 3 the index is 7, clamped
			// into the invade table.
			int factorIndex = Mathf.Clamp(this.Economy.NumPvPTiers - this.UserData.PvPTier, 0, this.Economy.AdaptiveAIFactor_Invade.Length - 1);
			this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_Invade[factorIndex];
			this.aiIndex = factorIndex;
		}
		else if (this.IsPvP && this.IsArenaMode)
		{
			int factorIndex = 0;
			if (this.UserData.ProgressArena != null)
			{
				factorIndex = Mathf.Clamp(this.UserData.ProgressArena.Wins, 0, this.Economy.AdaptiveAIFactor_Arena.Length - 1);
			}
			this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_Arena[factorIndex];
			this.aiIndex = factorIndex;
		}
		else if (this.IsPvP && this.isCasualPvP)
		{
			// Casual PvP uses one flat factor and leaves aiIndex at the difficulty value.
			this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_Defend;
		}
		else if (this.IsPvP && this.IsGuildWar)
		{
			int factorIndex = 0;
			if (GWGameState.Inst.GuildWarsData != null)
			{
				factorIndex = Mathf.Clamp(GWGameState.Inst.GuildWarsData.GuildWarsCurrentBattle, 0, this.Economy.AdaptiveAIFactor_GuildWars.Length - 1);
			}
			this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_GuildWars[factorIndex];
			this.aiIndex = factorIndex;
		}
		else if (this.IsDungeon && this.Economy.AdaptiveAIFactor_Dungeons != null)
		{
			int factorIndex = 0;
			if (GWGameState.Inst.DungeonData != null)
			{
				factorIndex = Mathf.Clamp(GWGameState.Inst.DungeonData.BattleIndex, 0, this.Economy.AdaptiveAIFactor_Dungeons.Length - 1);
			}
			this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_Dungeons[factorIndex];
			this.aiIndex = factorIndex;
		}
		else if (this.IsDelve && this.Economy.AdaptiveAIFactor_Delve != null)
		{
			DelveDataProgress currentDelveDataProgress = GWGameState.Inst.GetCurrentDelveDataProgress();
			if (currentDelveDataProgress != null)
			{
				int level = currentDelveDataProgress.Level;
				// Splits the maximum delve level evenly across the table. With max level 500 and 5
				// factors, levelsPerFactor is 100; level 250 gives index 2, and level 500 gives 5,
				// capped to 4.
				int levelsPerFactor = Mathf.RoundToInt((float)GWGameState.Inst.Features.DelveMaxLevel / (float)this.Economy.AdaptiveAIFactor_Delve.Length);
				this.aiIndex = Mathf.Min(Mathf.FloorToInt((float)level / (float)levelsPerFactor), this.Economy.AdaptiveAIFactor_Delve.Length - 1);
				this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_Delve[this.aiIndex];
			}
			else
			{
				this.m_adaptiveAIFactor = this.Economy.AdaptiveAIFactor_General[0];
				this.aiIndex = 0;
			}
		}
		else if (this.IsLiveEvent && this.Economy.AdaptiveAIFactor_LiveEvents != null)
		{
			float[] adaptiveAIFactor_LiveEvents = this.Economy.AdaptiveAIFactor_LiveEvents;
			LiveEventsData liveEventDataFromId = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
			if (liveEventDataFromId != null && adaptiveAIFactor_LiveEvents.Length > 0 && liveEventDataFromId.StageArray != null && liveEventDataFromId.StageArray.Length > 0)
			{
				int currentStage = liveEventDataFromId.GetCurrentStage();
				// Maps stage progress onto the table. Mathf.Lerp clamps its fraction, so stage 3
				// of 6 with 5 factors gives lerp(0, 4, 0.5) = 2, and stages past the end stay on
				// the last factor. If any check fails, the general factor stays.
				int factorIndex = Mathf.RoundToInt(Mathf.Lerp(0f, (float)(adaptiveAIFactor_LiveEvents.Length - 1), (float)currentStage / (float)liveEventDataFromId.StageArray.Length));
				this.m_adaptiveAIFactor = adaptiveAIFactor_LiveEvents[factorIndex];
				this.aiIndex = factorIndex;
			}
		}
		int highestWinStreak = this.UserData.GetHighestWinStreak(this.isCasualPvP);
		// In PvP, a win streak below the cap scales the factor down in proportion. Guild wars need
		// the GWAIWSApply flag; other PvP needs a positive cap. Example: streak 3 with cap 10
		// multiplies the factor by 0.3.
		if (this.IsPvP && ((this.IsGuildWar && GWGameState.Inst.EconomyModel.GWAIWSApply) || (!this.IsGuildWar && GWGameState.Inst.EconomyModel.AIMaxStreak > 0)) && highestWinStreak < GWGameState.Inst.EconomyModel.AIMaxStreak && GWGameState.Inst.EconomyModel.AIMaxStreak > 0)
		{
			float b = Mathf.Clamp01((float)highestWinStreak / (float)GWGameState.Inst.EconomyModel.AIMaxStreak);
			this.m_adaptiveAIFactor *= b;
		}
		if (GoWApplication.CHEATS)
		{
			this.CheatButtonsPuzzle.transform.Find("Row 3/AI Value/label").GetComponentInChildren<UILabel>(true).text = $"AI x{m_adaptiveAIFactor}";
		}
	}
	private void SetupPlayers()
	{
		this.IsPvP = false;
		this.isCasualPvP = false;
		if (this.UserData.IsBattleTutorial())
		{
			// Player 0 takes tutorial troops during a battle tutorial; otherwise it takes the
			// local player's troops.
			this.Players[0].Init(PuzzlePlayer.TroopSources.TutorialPlayer, this, 0);
		}
		else
		{
			this.Players[0].Init(PuzzlePlayer.TroopSources.LocalPlayer, this, 0);
		}
		// An opponent's user data makes the battle PvP and takes casual mode from the game state;
		// otherwise player 1 comes from battle data.
		if (this.OtherUserData != null)
		{
			this.IsPvP = true;
			this.isCasualPvP = GWGameState.Inst.IsCasual;
			this.Players[1].Init(PuzzlePlayer.TroopSources.PvPPlayer, this, 1);
		}
		else
		{
			this.Players[1].Init(PuzzlePlayer.TroopSources.BattleData, this, 1);
		}
		for (int i = 0; i < this.Players.Length; i++)
		{
			string[] currentGlobalTraits = GWGameState.Inst.GetCurrentGlobalTraits(i, true);
			if (currentGlobalTraits != null)
			{
				this.AddTraitsToPlayer(this.Players[i], currentGlobalTraits, -1);
			}
			// Earnings setup runs for each player even when there are no global traits, receiving
			// null in that case.
			this.Players[i].SetupPuzzlePlayerEarnings(currentGlobalTraits);
		}
		this.BattleStartTime = GWGameState.Inst.CurrentServerTime;
	}
	public void AddTraitsToPlayer(PuzzlePlayer player, string[] traits, int troopIndex = -1)
	{
		if (player == null || traits == null)
		{
			return;
		}
		List<PuzzleTroop> troops = player.Troops;
		if (troops == null)
		{
			return;
		}
		for (int i = 0; i < traits.Length; i++)
		{
			string traitName = traits[i];
			// Null, empty, "none" and names without a known description are skipped silently.
			if (!string.IsNullOrEmpty(traitName) && !(traitName == "none"))
			{
				TraitDescription description = GWGameState.Inst.TraitsMgr.GetDescription(traitName);
				if (description != null)
				{
					for (int j = 0; j < troops.Count; j++)
					{
						PuzzleTroop puzzleTroop = troops[j];
						// Dead troops never receive traits; a negative troopIndex targets every
						// living troop, otherwise only that slot.
						if (puzzleTroop != null && !puzzleTroop.IsDead && (troopIndex < 0 || j == troopIndex))
						{
							this.AddTrait(puzzleTroop, description);
						}
					}
				}
			}
		}
	}
	public void ApplyBonuses()
	{
		this.ApplyBonuses(0, -1);
		this.ApplyBonuses(1, -1);
	}
	public void ApplyBonuses(int nPlayerId, int nTroopIndex = -1)
	{
		PuzzlePlayer player = this.GetPlayer(nPlayerId);
		List<PuzzleTroop> troops = player.Troops;
		int[] gemMasteries = player.GetGemMasteries();
		// Difficulty scaling applies only to player 1 in non-PvP, casual PvP or arena battles, and
		// never in dungeons, live events, salty bet or delve.
		if (nPlayerId == 1 && (!this.IsPvP || (this.IsPvP && this.isCasualPvP) || this.IsArenaMode) && !this.IsDungeon && !this.IsLiveEvent && !this.IsSaltyBet && !this.IsDelve)
		{
			int difficulty = this.HumanPlayer.UserData.Difficulty;
			Difficulty[] difficultySettings = this.Economy.DifficultySettings;
			for (int i = 0; i < troops.Count; i++)
			{
				if (nTroopIndex == i || nTroopIndex == -1)
				{
					PuzzleTroop puzzleTroop = troops[i];
					if (puzzleTroop != null)
					{
						// Each stat grows by the difficulty's Monster fraction, truncated: health
						// 100 with 0.25 becomes 125, attack 7 becomes 7 + 1 = 8.
						int hp = puzzleTroop.GetHealth() + (int)((float)puzzleTroop.GetHealth() * difficultySettings[difficulty].Monster);
						int attack = puzzleTroop.GetAttack() + (int)((float)puzzleTroop.GetAttack() * difficultySettings[difficulty].Monster);
						int armor = puzzleTroop.GetArmor() + (int)((float)puzzleTroop.GetArmor() * difficultySettings[difficulty].Monster);
						int spellPower = puzzleTroop.GetSpellPower() + (int)((float)puzzleTroop.GetSpellPower() * difficultySettings[difficulty].Monster);
						// Maximum and current values are both set, so troops start at full scaled
						// health and armor.
						puzzleTroop.SetStat(ref puzzleTroop.HealthMax, hp);
						puzzleTroop.SetStat(ref puzzleTroop.Health, hp);
						puzzleTroop.SetStat(ref puzzleTroop.Attack, attack);
						puzzleTroop.SetStat(ref puzzleTroop.ArmorBase, armor);
						puzzleTroop.SetStat(ref puzzleTroop.Armor, armor);
						puzzleTroop.SetStat(ref puzzleTroop.SpellPower, spellPower);
						puzzleTroop.UpdateTroopCardStats();
					}
				}
			}
		}
		// Masteries change only on whole-team passes (troop index -1), so single-troop
		// reapplication never adds them twice. Statue levels are added per colour, and only when
		// the statue array covers every mastery slot.
		if (nTroopIndex == -1 && player.UserData != null && player.UserData.IsInGuild && player.UserData.GuildStatueLevels != null)
		{
			int[] guildStatueLevels = player.UserData.GuildStatueLevels;
			if (guildStatueLevels.Length >= gemMasteries.Length)
			{
				for (int j = 0; j < gemMasteries.Length; j++)
				{
					gemMasteries[j] += guildStatueLevels[j];
				}
			}
		}
		if (nTroopIndex == -1)
		{
			List<KingdomLevelEffect> kingdomLevelEffect = this.Economy.KingdomLevelEffect;
			Dictionary<int, KingdomLevelData> kingdomLevelData = this.Economy.KingdomLevelData;
			Dictionary<int, int> kingdomLevels = (player.UserData != null) ? player.UserData.KingdomLevels : null;
			if (kingdomLevels != null)
			{
				using (Dictionary<int, int>.KeyCollection.Enumerator enumerator = kingdomLevels.Keys.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						int kingdom = enumerator.Current;
						int kingdomLevel = kingdomLevels[kingdom];
						// Kingdom level indexes the effect list, and the mastery gained goes to
						// that kingdom's colour; kingdoms missing from the level data are skipped.
						int mastery = kingdomLevelEffect[kingdomLevel].Mastery;
						if (mastery > 0 && kingdomLevelData.ContainsKey(kingdom))
						{
							KingdomLevelData kingdomData = kingdomLevelData[kingdom];
							gemMasteries[kingdomData.Color] += mastery;
						}
					}
				}
			}
		}
		// Arena battles get no team bonuses, and SetGemMasteries is called only inside this
		// branch.
		if (!this.IsArenaMode)
		{
			List<TeamBonus> bonuses = player.Team.GetBonuses(player.UserData, false, 1);
			for (int k = 0; k < bonuses.Count; k++)
			{
				if (bonuses[k] != null)
				{
					TeamBonus teamBonus = bonuses[k];
					if (teamBonus != null && teamBonus.Data != null)
					{
						if (nTroopIndex == -1 && teamBonus.Data.Masteries != null)
						{
							for (int l = 0; l < gemMasteries.Length; l++)
							{
								gemMasteries[l] += teamBonus.Data.Masteries[l];
							}
						}
						for (int m = 0; m < troops.Count; m++)
						{
							if (nTroopIndex == m || nTroopIndex == -1)
							{
								PuzzleTroop bonusTroop = troops[m];
								if (bonusTroop != null)
								{
									if (teamBonus.Data.Health != 0)
									{
										// Team bonus stats are added through the troop adjust
										// methods rather than overwritten, so they stack on any
										// difficulty scaling applied above.
										bonusTroop.AdjustHealth(teamBonus.Data.Health, false, false, false, 0, false, null, false);
									}
									if (teamBonus.Data.Attack != 0)
									{
										bonusTroop.AdjustAttack(teamBonus.Data.Attack, false, null);
									}
									if (teamBonus.Data.Armor != 0)
									{
										bonusTroop.AdjustArmor(teamBonus.Data.Armor, true, false, false, false, null);
									}
									if (teamBonus.Data.SpellPower != 0)
									{
										bonusTroop.AdjustSpellPower(teamBonus.Data.SpellPower, null);
									}
								}
							}
						}
					}
				}
			}
			if (nTroopIndex == -1)
			{
				player.SetGemMasteries(gemMasteries);
			}
			int banner = player.Team.Banner;
			// Banners are checked against the local user's first tutorial battle even when player
			// 1 is being processed.
			if (banner != 0 && !this.UserData.IsFirstTutorialBattle())
			{
				int[] kingdomManaBonuses = Hero.GetKingdomManaBonuses(banner);
				// Copies six mana bonus entries, indices 0 to 5, into this player's row.
				for (int n = 0; n <= 5; n++)
				{
					this.m_nManaBonus[nPlayerId][n] = kingdomManaBonuses[n];
				}
			}
		}
	}
	public bool IsGameOver
	{
		get
		{
			return this.m_bGameOver;
		}
	}
}

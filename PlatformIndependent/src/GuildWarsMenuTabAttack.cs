/*
 * Shows the attack tab: guild and opponent scores, three progress bars for the player, their guild
 * and the enemy guild, and a row of battle entries for the current opponent guild. RefreshData
 * rebuilds all of it from GWGameState.Inst.GuildWarsData, deciding per entry whether it shows a
 * finished result, the live opponent or a placeholder, and wires only the current entry to
 * StartGuildBattle. Battle entries are created once, on first Activate, after Init has read the
 * daily battle count. Skipping an opponent guild asks for confirmation, sends the skip action,
 * reloads guild data and refreshes. Starting a battle sets the global PvP state and pushes the
 * puzzle intro menu.
 */
using UnityEngine;

public class GuildWarsMenuTabAttack : GuildWarsMenuTab
{
    public UILabel MyGuildNameLabel;
    public UILabel EnemyGuildNameLabel;

    public UILabel MyGuildPointsLabel;
    public UILabel EnemyGuildPointsLabel;

    public UILabel RemainingBattlesLabel;
    public UILabel WarLabel;
    public UILabel CurrentWarLabel;
    public UILabel SkipGuildLabel;
    public UISprite WarIconBackground;

    public GuildWarsAttackBattle GuildWarsAttackBattlePrefab;
    public GWSizer GuildWarsBattlesParent;
    public GWMenu PuzzleIntroPrefab;
    public UILabel GuildWarsBattleMessagesLabel;
    public GameObject SkipGuildWarsParent;
    public GameObject ActiveBattlesRemainingDisplayParent;

    public GameObject GuildWarProgressParent;
    public GWButton FightButton;

    public UILabel MyProgressBattlesLabel;
    public UILabel MyProgressPointsLabel;
    public GWArcProgressBar MyProgressBar;

    public UILabel GuildBattlesProgressLabel;
    public UILabel GuildProgressPointsLabel;
    public GWArcProgressBar GuildProgressBar;

    public UILabel EnemyProgressBattlesLabel;
    public UILabel EnemyProgressPointsLabel;
    public GWArcProgressBar EnemyProgressBar;

    /// <summary>
    /// Replaced in Init by the feature setting, so the 5 only applies if entries are created before
    /// Init.
    /// </summary>
    private int NumGuildBattles = 5;

    private GuildWarsAttackBattle[] AttackBattles;

    private bool Skipping = false;

    /// <summary>
    /// Skip needs more tokens than one guild's battles, e.g. 6 tokens with 5 battles per guild, and
    /// active participation.
    /// </summary>
    private bool IsSkipGuildAvailable => GuildWarsData != null && GuildWarsData.UserGuildWarsTokens > NumGuildBattles && GuildWarsData.IsPlayingGuildWars;

    public override void Init(GWMenuElement parent)
    {
        base.Init(parent);
        NumGuildBattles = GWGameState.Inst.Features.DailyGuildWarsBattles;
    }

    public override void Activate()
    {
        // Entries are built lazily on the first Activate and reused afterwards, so their count is
        // fixed to NumGuildBattles at that time.
        if (AttackBattles == null)
        {
            AttackBattles = CreateBattleEntries();
        }

        GuildWarProgressParent.SetActive(false);
        if (GuildWarProgressParent.GetComponent<UIPanel>() != null)
        {
            // Two above the menu's panel depth keeps the progress overlay drawn over the tab.
            GuildWarProgressParent.GetComponent<UIPanel>().depth = GuildWarsMenu.GetComponent<UIPanel>().depth + 2;
        }

        base.Activate();
    }

    public override void RefreshData()
    {
        // Cleared on every refresh, which re-enables skip prompting after a skip completes.
        Skipping = false;

        GuildWarsDataClass gwData = GuildWarsData;

        if (gwData == null || !gwData.IsPlayingGuildWars)
        {
            GuildWarsMenu.NotInvolvedInCurrentWarMessage.gameObject.SetActive(true);
            GuildWarsBattleMessagesLabel.gameObject.SetActive(false);
            ActiveBattlesRemainingDisplayParent.gameObject.SetActive(false);
            return;
        }

        // A battle counts as in progress when there is an opponent, the current day is not -1, and
        // either no job is processing or the player has no tokens left.
        bool battleInProgress = gwData.GuildWarsOpponent != null
            && (!gwData.GuildWarsJobProcessing || gwData.UserGuildWarsTokens <= 0)
            && gwData.GuildWarsCurrentDay != -1;
        if (battleInProgress)
        {
            GuildWarsBattleMessagesLabel.gameObject.SetActive(false);
            GuildWarsBattlesParent.gameObject.SetActive(true);
        }
        else
        {
            GuildWarsBattleMessagesLabel.gameObject.SetActive(true);
            ActiveBattlesRemainingDisplayParent.SetActive(false);
            // When a processing or no-battles text exists it is shown and the rest of the refresh
            // is skipped.
            if (!string.IsNullOrEmpty(gwData.JobProcessingText))
            {
                GuildWarsBattleMessagesLabel.TextId(gwData.JobProcessingText);
                return;
            }
            else if (!string.IsNullOrEmpty(gwData.NoBattlesText))
            {
                GuildWarsBattleMessagesLabel.TextId(gwData.NoBattlesText);
                return;
            }
            else
            {
                GuildWarsBattleMessagesLabel.gameObject.SetActive(false);
                ActiveBattlesRemainingDisplayParent.SetActive(true);
            }
        }

        int currentGuild = gwData.GuildWarsCurrentGuild;
        int currentBattle = gwData.GuildWarsCurrentBattle;
        int battlesRemaining = gwData.UserGuildWarsTokens;

        if (SkipGuildWarsParent != null && SkipGuildWarsParent.gameObject != null)
        {
            SkipGuildWarsParent.gameObject.SetActive(IsSkipGuildAvailable);
            // The skip count is whole guilds' worth of tokens: 12 tokens with 5 battles per guild
            // gives 2.
            SkipGuildLabel.text = $"{LocalizationMgr.GetText("[SKIP]")} ({Mathf.FloorToInt((float)GuildWarsData.UserGuildWarsTokens / (float)NumGuildBattles)})";
        }

        // use data from the guilds results object to populate from, as it contains battle count info
        int G1_score = 0;
        int G1_uniqueBattles = 0;
        int G1_totalBattles = 0;
        GuildWarsResultsData G1_resultData = gwData.GuildWarsResults != null && gwData.GuildWarsResults.Length > currentGuild ? gwData.GuildWarsResults[currentGuild] : null;
        if (G1_resultData != null)
        {
            G1_score = G1_resultData.S; // Battle score is S (for score)
            G1_totalBattles += (G1_resultData.L + G1_resultData.W ); // battles played is L (for losses) + W (for wins)
            G1_uniqueBattles = G1_resultData.L; // Unique battles is L (for loss)
        }

        // use our guild data to get the supplied guild name
        int G2_score = 0;
        // The enemy guild is the schedule entry at the current guild index, and its own results
        // are read at that same index.
        GuildWarsGuildData G2_guildData = gwData.GuildWarsSchedule[currentGuild];
        GuildWarsResultsData G2_resultData = G2_guildData.GuildWarsResults.Length > currentGuild ? G2_guildData.GuildWarsResults[currentGuild] : null;
        int G2_battlesPlayed = 0;
        if (G2_resultData != null)
        {
            G2_score = G2_resultData.S;
            G2_battlesPlayed = G2_resultData.L + G2_resultData.W;
        }
        // Progress is battles played over members × daily battles: 45 played of 30 × 5 = 150 gives
        // 0.3.
        int G2_totalBattles = gwData.OpponentGuildTotalMembers * NumGuildBattles;
        float G2_BattleProgress = ((float)G2_battlesPlayed) / (float)G2_totalBattles;
        EnemyProgressBar.FillAmountPercent = G2_BattleProgress;
        EnemyProgressPointsLabel.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(G2_score));
        EnemyProgressBattlesLabel.text = $"{G2_battlesPlayed}/{G2_totalBattles}";

        // headers
        MyGuildNameLabel.text = GuildData.Name;
        EnemyGuildNameLabel.text = G2_guildData.Name;

        // guild points earned
        MyGuildPointsLabel.text = HelperFunctions.LocalizeInt(G1_score);
        EnemyGuildPointsLabel.text = HelperFunctions.LocalizeInt(G2_score);

        RemainingBattlesLabel.text = HelperFunctions.LocalizeInt(battlesRemaining);
        CurrentWarLabel.text = (currentGuild + 1).ToString();

        // The default gem colour is replaced by fixed tints for green, brown and yellow bonuses.
        Color warIconColor = HelperFunctions.GemColorToColor((GemColor)gwData.GuildWarsBonuses[currentGuild], true);
        switch ((GemColor)gwData.GuildWarsBonuses[currentGuild])
        {
            case GemColor.Green:
                warIconColor = new Color32(5, 100, 3, 255);
                break;
            case GemColor.Brown:
                warIconColor = new Color32(85, 72, 38, 255);
                break;
            case GemColor.Yellow:
                warIconColor = new Color32(201, 181, 0, 255);
                break;
        }
        WarIconBackground.color = warIconColor;

        // battles won!
        int userScore = gwData.UserGuildWarsScore != null && currentGuild < gwData.UserGuildWarsScore.Length ? gwData.UserGuildWarsScore[currentGuild] : 0;
        // Player progress is battles played against this guild over the daily count, e.g. 3 / 5 =
        // 0.6.
        float userBattleProgress = ((float)gwData.GuildWarsBattlesPlayedForGuild / (float)NumGuildBattles);
        int G1_totalBattles_inCurrentWar = GuildData.TotalMembers * NumGuildBattles;
        float G1_BattleProgress = ((float)G1_totalBattles) / (float)G1_totalBattles_inCurrentWar;
        GuildProgressBar.FillAmountPercent = G1_BattleProgress;
        GuildProgressPointsLabel.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(G1_score));
        GuildBattlesProgressLabel.text = $"{G1_totalBattles}/{G1_totalBattles_inCurrentWar}";

        MyProgressBar.FillAmountPercent = userBattleProgress;
        MyProgressPointsLabel.text = LocalizationMgr.GetText("[%_POINTS_EARNED]", HelperFunctions.LocalizeInt(userScore));
        MyProgressBattlesLabel.text = $"{gwData.GuildWarsBattlesPlayedForGuild}/{NumGuildBattles}";

        // "battles"
        GuildWarsAttackBattle battle = null;
        GuildWarsBattleResultData results = null;

        for (int battleIndex = 0; battleIndex < AttackBattles.Length; battleIndex++)
        {
            battle = AttackBattles[battleIndex];
            if (battle != null)
            {
                results = gwData.GuildWarsBattleResults != null && currentGuild < gwData.GuildWarsBattleResults.Length && battleIndex < gwData.GuildWarsBattleResults[currentGuild].Length ? gwData.GuildWarsBattleResults[currentGuild][battleIndex] : null;
                // Entries before the current battle, or the current one when there is no opponent,
                // show stored results.
                if (battleIndex < currentBattle || (battleIndex == currentBattle && gwData.GuildWarsOpponent == null))
                {
                    // previously completed battle!
                    battle.InitialiseBattleData(battleIndex, results);
                }
                else if (battleIndex == currentBattle && gwData.UserGuildWarsTokens > 0)
                {
                    // active battle!
                    battle.InitialiseBattleData(battleIndex, gwData.GuildWarsOpponent);
                }
                else
                {
                    // Placeholders mark the last G1_uniqueBattles entries as losses: with 5
                    // entries and 2 losses, indices 3 and 4.
                    bool lossList = battleIndex >= AttackBattles.Length - G1_uniqueBattles;
                    battle.InitialiseBattleData(battleIndex, lossList);
                }
                // Every entry is disarmed here; only the current one is re-enabled and given the
                // click handler below.
                battle.OnClick.Clear();
                battle.Disabled = true;
                battle.Background.enabled = true;
            }
        }

        if (currentBattle < AttackBattles.Length)
        {
            bool stillHaveTokens = battlesRemaining > 0;
            // The current entry is only focused while tokens remain.
            Menu.SelectedElement = (stillHaveTokens ? AttackBattles[currentBattle] : null);
            battle = AttackBattles[currentBattle];
            if (battle.OnClick.Count == 0)
            {
                battle.OnClick.Add(new EventDelegate(StartGuildBattle));
            }
            battle.Disabled = false;
            const string fightText = "[FIGHT]";
            FightButton.Label.text = $"{LocalizationMgr.GetText(fightText)} {gwData.GuildWarsBattlesPlayedForGuild}/{NumGuildBattles}";
            
        }
        else
        {
            Menu.SelectedElement = null;
        }

        // With no tokens left the fight label is replaced by the completed text and the button
        // disabled.
        if (gwData.UserGuildWarsTokens <= 0)
        {
            FightButton.Disabled = true;
            FightButton.Label.TextId("[COMPLETED_ALL_GUILD_WAR_BATTLES]");
        }
        else
        {
            FightButton.Disabled = false;
        }

        GuildWarsBattlesParent.ForceRefresh();
        battle = null;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While the menu blocks input every event is consumed here and none reaches the base
        // handler.
        if (InputBlocked)
        {
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.North && IsSkipGuildAvailable)
        {
            SkipCurrentGuildWar();
            return true;
        }

        if (controllerEvent.Button == GameController.Buttons.West)
        {
            ShowProgressParent(!GuildWarProgressParent.activeSelf);
            return true;
        }
        // Back first closes the progress overlay, and reaches the base handler only when it is
        // hidden.
        if (controllerEvent.IsBackButton && GuildWarProgressParent.activeSelf)
        {
            ShowProgressParent(false);
            return true;
        }

        return base.OnControllerEvent(controllerEvent);
    }

    public void SkipCurrentGuildWar()
    {
        // A confirmed skip still in flight suppresses further prompts.
        if (Skipping)
        {
            return;
        }
        MessageDialog.ShowMessage("[GUILD_WARS_SKIP]", "[REALLY_SKIP_GUILD_IN_GUILD_WARS]", "[NO]", "[SKIP]", OnConfirmSkipCurrentGuildWar);
    }

    private void OnConfirmSkipCurrentGuildWar(int results)
    {
        // Only a result of 1 from the two-button dialog starts the skip.
        if (results == 1)
        {
            Skipping = true;
            GWMenuSuperSystem.Inst.DoWithConnectingMenu(SkipGuildAndUpdateData(), "[SKIPPING]", false);
        }
    }

    Coroutine SkipGuildAndUpdateData()
    {
        return StartCoroutine(SkipGuildAndUpdateDataAsync());
    }
    System.Collections.IEnumerator SkipGuildAndUpdateDataAsync()
    {
        // The skip action completes before guild data is reloaded, so the refresh shows post-skip
        // state.
        yield return GWSimpleLoader.LoadAction("guild_wars_skip");
        GWGetGuildDataLoader guildDataLoader = GWGetGuildDataLoader.Inst;
        yield return guildDataLoader.Load();
        RefreshData();
    }

    public void StartGuildBattle()
    {
        // Without an opponent nothing happens; without tokens a dialog explains instead.
        if (GuildWarsData.GuildWarsOpponent == null)
        {
            return;
        }
        if (GuildWarsData.UserGuildWarsTokens > 0)
        {
            // These global flags select a guild war PvP fight; GuildWarsMenu.OnPop clears
            // IsGuildWar again.
            GWGameState.Inst.BattleMode = GWGameState.BattleModes.PvP;
            GWGameState.Inst.IsGuildWar = true;
            GWGameState.Inst.IsInvade = false;
            GWGameState.Inst.IsTraining = false;
            GWGameState.Inst.IsCasual = false;
            GWGameState.Inst.DefenseTeamOverride.IsActive = false;
            GWUserData user = GuildWarsData.GuildWarsOpponent;
            // The defense score is computed before the opponent becomes PvPUserData and its
            // defense team is set as defender.
            user.TeamScoreDefense = Team.GetTeamScore(user.GetDefenseTeamIndex(), false, user);
            user.IsPvPData = true;
            user.DefenseTeamPreferences = null; // Force new gem colors got use on battle start
            GWGameState.Inst.PvPUserData = user;
            GWGameState.Inst.SetDefendingTeam(user.GetDefenseTeam());
            GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PuzzleIntroPrefab, null, false, false, new PuzzleIntroMenu.InitData(PuzzleIntroMenu.Modes.Battle, false));
		}
        else
        {
            MessageDialog.ShowMessage("[MORE_GUILDWAR_TOKENS]", "[NOT_ENOUGH_GUILDWAR_TOKENS]", "[OK]", null);
        }
    }

    public void HideProgress()
    {
        ShowProgressParent(false);
    }

    public void ShowProgress()
    {
        ShowProgressParent(true);
    }

    void ShowProgressParent(bool show)
    {
        GuildWarProgressParent.SetActive(show);
    }

    private GuildWarsAttackBattle[] CreateBattleEntries()
    {
        GuildWarsAttackBattle[] battles = new GuildWarsAttackBattle[NumGuildBattles];

        for (int battleIndex = 0; battleIndex < battles.Length; battleIndex++)
        {
            // A failed instantiation leaves a null slot, which the RefreshData loop skips.
            GuildWarsAttackBattle battle = GameObject.Instantiate(GuildWarsAttackBattlePrefab, GuildWarsBattlesParent.transform);
            if (battle)
            {
                battle.transform.localScale = Vector3.one;
                battle.Init(GuildWarsMenu);
                battle.Disabled = true; //disable battles until we get called to refresh the data
                battles[battleIndex] = battle;
            }
            else
            {
                Debug.LogError("Failed to create guild wars attack battle at index " + battleIndex);
            }
        }

        // Relayout once after all entries are parented.
        GuildWarsBattlesParent.ForceRefresh();

        return battles;
    }
}

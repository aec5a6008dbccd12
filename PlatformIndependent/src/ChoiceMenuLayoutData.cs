/*
 * Builds the button descriptions (ChoiceButtonInfo) shown in the game's choice menus: the popup
 * for a kingdom, the minigame and live-event list, the guild menus and the clan orb menu. Each
 * builder reads live state from GWGameState.Inst when it is called and stores text keys, the
 * disabled flag and its message, currency costs, textures, help entries, tutorial hints and a
 * click callback. Most callbacks set the current kingdom or check a cost at click time and then
 * hand off to GWMenuSuperSystem. GetKingdomPopupButtons combines four kingdom buttons with an
 * optional minigame and spreads their background offsets. The builders share ConvertHelpData and
 * three tutorial-condition delegates held in static fields, so a returned list reflects the game
 * state at the moment it was built.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public static class ChoiceMenuLayoutData
{
    /// <summary>
    /// Tutorial condition for the treasure hunt location. It is evaluated whenever the tutorial
    /// system asks, not when the field is created, so it reads the current unlock state and map
    /// count. It passes only if the minigame is available and at least one treasure map is held.
    /// </summary>
    private static ChoiceButtonInfo.TutorialInfo.CanShowCondition treasureHuntTutorialInfo_CanShowTutorialCondition = (() => GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.TreasureHunt, -1) && GWGameState.Inst.UserData.TreasureMaps > 0);

    /// <summary>
    /// Quest tutorial condition: passes only while the player's level is below the economy model's
    /// free-gem-keys level and the current kingdom is BrokenSpire. Both values are read on each
    /// call.
    /// </summary>
    private static ChoiceButtonInfo.TutorialInfo.CanShowCondition questInfo_CanShowTutorialCondition = (() => GWGameState.Inst.UserData.Level < GWGameState.Inst.EconomyModel.TutorialFreeGemKeysLevel && GWGameState.Inst.UserData.CurrentKingdomId == KingdomIds.BrokenSpire);

    /// <summary>
    /// Challenge tutorial condition. The available count is incremented before the comparison, so
    /// the test passes once two challenges are available. Example: 2 available becomes 3 and meets
    /// "&gt;= 3" if the level is also below GrowthPack_ShowLevel; 1 available becomes 2 and fails.
    /// </summary>
    private static ChoiceButtonInfo.TutorialInfo.CanShowCondition challengesInfo_CanShowTutorialCondition = delegate()
    {
        int availableChallenges = GWGameState.Inst.UserData.CountAvailableChallengesInKingdom(GWGameState.Inst.UserData.CurrentKingdomId);
        availableChallenges++;
        return GWGameState.Inst.UserData.Level < GWGameState.Inst.EconomyModel.GrowthPack_ShowLevel && availableChallenges >= 3;
    };

    /// <summary>
    /// Result handler for the "not enough gold to create a guild" dialog. A result of 1 opens the
    /// store on its gold tab; any other result does nothing.
    /// </summary>
    private static MessageDialog.Delegate noGoldToCreateGuild_Action = delegate(int results)
    {
        if (results == 1)
        {
            GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gold);
        }
    };

    /// <summary>
    /// Builds the popup for one kingdom in a fixed order: quest, challenge, explore, kingdom
    /// management, then that kingdom's minigame if it has one. With a null kingdomData every
    /// builder returns null and GetMinigameForKingdom adds nothing, so the loop removes all four
    /// entries and the method returns an empty list. The loop runs from the back so that RemoveAt
    /// does not shift indices that have not been visited yet.
    /// </summary>
    public static List<ChoiceButtonInfo> GetKingdomPopupButtons(KingdomData kingdomData)
    {
        List<ChoiceButtonInfo> buttons = new List<ChoiceButtonInfo>();
        buttons.Add(ChoiceMenuLayoutData.QuestButton(kingdomData));
        buttons.Add(ChoiceMenuLayoutData.ChallengeButton(kingdomData));
        buttons.Add(ChoiceMenuLayoutData.ExploreButton(kingdomData));
        buttons.Add(ChoiceMenuLayoutData.KingdomButton(kingdomData));
        // Only BrokenSpire, ZhulKari, BlightedLands and DriftingSands yield a button here. For any
        // other kingdom the list keeps four entries.
        ChoiceButtonInfo minigameForKingdom = ChoiceMenuLayoutData.GetMinigameForKingdom(kingdomData);
        if (minigameForKingdom != null)
        {
            buttons.Add(minigameForKingdom);
        }
        // lastSpreadIndex is the index of the last button that still needs an offset. It shrinks for every
        // button that already carries its own offset, so the rest still reach 1. Example: five
        // buttons with the Arena last at 0.1: the Arena keeps 0.1, lastSpreadIndex drops to 3, and indices 3,
        // 2, 1, 0 get 1, 0.67, 0.33, 0.
        int lastSpreadIndex = buttons.Count - 1;
        for (int i = lastSpreadIndex; i >= 0; i--)
        {
            ChoiceButtonInfo choiceButtonInfo = buttons[i];
            if (choiceButtonInfo == null)
            {
                buttons.RemoveAt(i);
            }
            else if (Mathf.Approximately(choiceButtonInfo.BackgroundOffset, 0f))
            {
                // A button without a preset offset is spaced evenly over 0 to 1 by its own index.
                // Example with four buttons and no minigame: lastSpreadIndex stays 3, giving 0,
                // 0.33, 0.67 and 1.
                choiceButtonInfo.BackgroundOffset = Mathf.Lerp(0f, 1f, (float)i / (float)lastSpreadIndex);
            }
            else
            {
                // Presets are taken out of the spread so the remaining buttons still end at 1.
                // Null entries do not lower lastSpreadIndex.
                lastSpreadIndex--;
            }
        }
        return buttons;
    }

    /// <summary>
    /// Quest entry for a kingdom. Progress text reads "label: done/total" from the user's objective
    /// counts, for example "Progress: 4/10". The button is disabled when the user has no current
    /// quest id (0) in this kingdom.
    /// </summary>
    private static ChoiceButtonInfo QuestButton(KingdomData kingdomData)
    {
        if (kingdomData == null)
        {
            return null;
        }
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[QUESTS]";
        int kingdomId = kingdomData.Id;
        int objectivesDoneInKingdom = GWGameState.Inst.UserData.GetObjectivesDoneInKingdom(kingdomId);
        int objectivesInKingdom = GWGameState.Inst.UserData.GetObjectivesInKingdom(kingdomId);
        choiceButtonInfo.Description = string.Format("{0}: {1}/{2}", LocalizationMgr.GetText("[QUEST_PROGRESS]", new object[0]), objectivesDoneInKingdom, objectivesInKingdom);
        choiceButtonInfo.ButtonText = "[QUEST]";
        choiceButtonInfo.Kingdom = kingdomData;
        choiceButtonInfo.DisabledMessage = "[NO_AVAILABLE_QUESTS_IN_KINGDOM]";
        choiceButtonInfo.Disabled = (GWGameState.Inst.UserData.GetKingdomQuestId(kingdomId) == 0);
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Quest";
        // ConvertHelpData is given an empty text array here, so it returns zero help entries and
        // the shield icon passed with it is not used.
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[0], new ChoiceButtonInfo.AssetBundleLink[]
        {
            choiceButtonInfo.ShieldIcon
        }, null);
        // kingdomId is captured by value, so the click selects this kingdom as current before
        // opening the quest menu, even if the current kingdom changes in between.
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWGameState.Inst.UserData.CurrentKingdomId = kingdomId;
            GWMenuSuperSystem.Inst.LaunchQuestMenu();
        };
        choiceButtonInfo.TutorialInfoArray = new ChoiceButtonInfo.TutorialInfo[]
        {
            new ChoiceButtonInfo.TutorialInfo
            {
                TutorialStep = TutorialMenu.TutorialStep.WorldMapBrokenSpireQuests,
                CanShowTutorial = ChoiceMenuLayoutData.questInfo_CanShowTutorialCondition,
                ShowArrow = true
            }
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Challenge entry. It shows earned points out of a maximum of 5 per challenge in the kingdom's
    /// list. It is never disabled, and its tutorial uses the shared challenge condition.
    /// </summary>
    private static ChoiceButtonInfo ChallengeButton(KingdomData kingdomData)
    {
        if (kingdomData == null)
        {
            return null;
        }
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[CHALLENGES]";
        int kingdomId = kingdomData.Id;
        int totalPoints = 0;
        int earnedPoints = 0;
        List<KingdomBattle> challenges = kingdomData.GetChallenges();
        if (challenges != null)
        {
            // With no challenge list the total stays 0, so the text reads "0 of 0" unless progress
            // data adds earned points.
            totalPoints = challenges.Count * 5;
        }
        GWProgress kingdomProgressData = GWGameState.Inst.UserData.GetKingdomProgressData(kingdomId);
        if (kingdomProgressData != null && kingdomProgressData.Battles != null)
        {
            // Each battle slot stores a value that maps to points as value minus 1, clamped to
            // 0..5. Examples: an empty slot (null -> 0) or a stored 1 gives 0; a stored 4 gives 3;
            // a stored 8 gives 7, which is clamped to 5. Three challenges with stored values 4, 6
            // and null give 3 + 5 + 0 = 8 of 15.
            for (int i = 0; i < kingdomProgressData.Battles.Length; i++)
            {
                int storedValue = kingdomProgressData.Battles[i].GetValueOrDefault(0);
                int points = storedValue - 1;
                if (points < 0)
                {
                    points = 0;
                }
                else if (points >= 6)
                {
                    points = 5;
                }
                earnedPoints += ((points <= 0) ? 0 : points);
            }
        }
        choiceButtonInfo.Description = LocalizationMgr.GetText("[PROGRESS_N_OF_N]", new object[]
        {
            earnedPoints,
            totalPoints
        });
        choiceButtonInfo.ButtonText = "[TO_BATTLE]";
        choiceButtonInfo.Kingdom = kingdomData;
        choiceButtonInfo.DisabledMessage = string.Empty;
        choiceButtonInfo.Disabled = false;
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Challenges";
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWGameState.Inst.UserData.CurrentKingdomId = kingdomId;
            // The captured kingdomData is passed on, so the challenges menu opens for the kingdom
            // this popup was built for.
            GWMenuSuperSystem.Inst.LaunchChallengesChoiceMenu(kingdomData);
        };
        choiceButtonInfo.TutorialInfoArray = new ChoiceButtonInfo.TutorialInfo[]
        {
            new ChoiceButtonInfo.TutorialInfo
            {
                TutorialStep = TutorialMenu.TutorialStep.LocationChallenges,
                CanShowTutorial = ChoiceMenuLayoutData.challengesInfo_CanShowTutorialCondition,
                ShowArrow = true
            }
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Explore entry. It is disabled until Explore is available for this kingdom. When the economy
    /// model lists after-battle runes for the kingdom, the help panel shows one entry per rune with
    /// a quantity above 1, and the shield shows a rune sub-icon. Otherwise the help panel shows two
    /// intro texts.
    /// </summary>
    private static ChoiceButtonInfo ExploreButton(KingdomData kingdomData)
    {
        if (kingdomData == null)
        {
            return null;
        }
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[MINIGAME_EXPLORE]";
        int kingdomId = kingdomData.Id;
        choiceButtonInfo.Description = "[EXPLORE_INTRO_1]";
        choiceButtonInfo.ButtonText = "[EXPLORE]";
        choiceButtonInfo.Kingdom = kingdomData;
        choiceButtonInfo.DisabledMessage = "[COMPLETE_QUESTS_TO_UNLOCK_EXPLORE]";
        choiceButtonInfo.Disabled = !GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Explore, kingdomId);
        Dictionary<string, int[]> rune_AfterBattleKingdomData = GWGameState.Inst.EconomyModel.Rune_AfterBattleKingdomData;
        // Rune_AfterBattleKingdomData is keyed by the kingdom id written as a decimal string, for
        // example id 12 looks up "12".
        string key = kingdomData.Id.ToString();
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Explore";
        // Fallback help: two intro texts sharing the shield icon. The HelpType[2] array holds the
        // enum's default value for both entries.
        if (rune_AfterBattleKingdomData == null || !rune_AfterBattleKingdomData.ContainsKey(key) || rune_AfterBattleKingdomData[key].Length <= 0)
        {
            choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
            {
                "[EXPLORE_INTRO_1]",
                "[EXPLORE_INTRO_2]"
            }, new ChoiceButtonInfo.AssetBundleLink[]
            {
                choiceButtonInfo.ShieldIcon
            }, new BaseChoiceHelpData.HelpType[2]);
        }
        else
        {
            // The else branch is reached only when the key exists and its array is non-empty, so
            // runeIds is always replaced by the dictionary array.
            int[] runeIds = new int[]
            {
                39
            };
            if (rune_AfterBattleKingdomData.ContainsKey(key))
            {
                runeIds = rune_AfterBattleKingdomData[key];
            }
            // The sub-icon uses the second-to-last rune only when there are more than two runes;
            // otherwise it keeps the literal id. Example: [5, 9, 14] picks 9, while [5, 9] keeps
            // the literal id.
            int subIconRuneId = 39;
            if (runeIds.Length > 2)
            {
                subIconRuneId = runeIds[runeIds.Length - 2];
            }
            string runeTextureFilePath = HelperFunctions.GetRuneTextureFilePath();
            choiceButtonInfo.ShieldSubIconFileName = runeTextureFilePath;
            choiceButtonInfo.ShieldSubIconFileBase = HelperFunctions.GetRuneTextureFileBase(subIconRuneId);
            // The first entry is the intro text. Rune entries follow in runeIds order, so the
            // array can hold fewer than runeIds.Length + 1 entries.
            List<BaseChoiceHelpData> helpData = new List<BaseChoiceHelpData>(runeIds.Length);
            helpData.Add(new BaseChoiceHelpData("[EXPLORE_INTRO_3]", null, BaseChoiceHelpData.HelpType.Normal));
            int[] explore_RuneNumber = GWGameState.Inst.EconomyModel.Explore_RuneNumber;
            for (int i = 0; i < runeIds.Length; i++)
            {
                int runeId = runeIds[i];
                // The rarity index selects a quantity from Explore_RuneNumber and is clamped into
                // the array's range. Example: with a four-element table, an index of 6 becomes 3
                // and an index of -1 becomes 0.
                int runeRarityIndex = GWGameState.GetRuneRarityIndex(runeId);
                if (runeRarityIndex >= explore_RuneNumber.Length)
                {
                    runeRarityIndex = explore_RuneNumber.Length - 1;
                }
                else if (runeRarityIndex < 0)
                {
                    runeRarityIndex = 0;
                }
                int runeCount = explore_RuneNumber[runeRarityIndex];
                // Runes whose quantity is 0 or 1 get no help entry. Inside this branch the
                // quantity is always above 1, so the heading is always "Nx", for example "3x". The
                // file base is the rune id padded to two digits, for example "Rune07".
                if (runeCount > 1)
                {
                    string heading = (runeCount <= 1) ? string.Empty : (runeCount + "x");
                    string fileBase = string.Format("Rune{0:D2}", runeId);
                    helpData.Add(new BaseChoiceHelpData(heading, new ChoiceButtonInfo.AssetBundleLink(runeTextureFilePath, fileBase), BaseChoiceHelpData.HelpType.Runes));
                }
            }
            choiceButtonInfo.HelpData = helpData.ToArray();
        }
        // The battle mode is set to Explore before the explore mode is launched, alongside
        // selecting this kingdom.
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWGameState.Inst.UserData.CurrentKingdomId = kingdomId;
            GWGameState.Inst.BattleMode = GWGameState.BattleModes.Explore;
            GWMenuSuperSystem.Inst.LaunchExploreMode();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Kingdom management entry. It is always enabled, has no shield or help data, and opens the
    /// kingdom menu after selecting the kingdom.
    /// </summary>
    private static ChoiceButtonInfo KingdomButton(KingdomData kingdomData)
    {
        if (kingdomData == null)
        {
            return null;
        }
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[KINGDOM]";
        int kingdomId = kingdomData.Id;
        choiceButtonInfo.Description = "[KINGDOM_DESCRIPTION]";
        choiceButtonInfo.ButtonText = "[MANAGE]";
        choiceButtonInfo.Kingdom = kingdomData;
        choiceButtonInfo.DisabledMessage = string.Empty;
        choiceButtonInfo.Disabled = false;
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWGameState.Inst.UserData.CurrentKingdomId = kingdomId;
            GWMenuSuperSystem.Inst.LaunchKingdomMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Null-safe overload: a missing kingdom has no minigame.
    /// </summary>
    public static ChoiceButtonInfo GetMinigameForKingdom(KingdomData kingdomData)
    {
        if (kingdomData == null)
        {
            return null;
        }
        return ChoiceMenuLayoutData.GetMinigameForKingdom(kingdomData.Id);
    }

    /// <summary>
    /// Maps the four kingdoms that host a minigame to their buttons: BrokenSpire to Arena, ZhulKari
    /// to Treasure Hunt, BlightedLands to Soulforge and DriftingSands to Dungeon. Any other id
    /// returns null, and GetKingdomPopupButtons then skips the entry.
    /// </summary>
    public static ChoiceButtonInfo GetMinigameForKingdom(int kingdomId)
    {
        if (kingdomId == KingdomIds.BrokenSpire)
        {
            return ChoiceMenuLayoutData.ArenaButton();
        }
        if (kingdomId == KingdomIds.ZhulKari)
        {
            return ChoiceMenuLayoutData.TreasureHuntButton();
        }
        if (kingdomId == KingdomIds.BlightedLands)
        {
            return ChoiceMenuLayoutData.SoulForgeButton();
        }
        if (kingdomId == KingdomIds.DriftingSands)
        {
            return ChoiceMenuLayoutData.DungeonButton();
        }
        return null;
    }

    /// <summary>
    /// Minigame and live-event list in a fixed order of eight buttons. Soulforge is not in this
    /// list; it appears only in the BlightedLands popup through GetMinigameForKingdom.
    /// </summary>
    public static List<ChoiceButtonInfo> GetMinigameButtons()
    {
        return new List<ChoiceButtonInfo>
        {
            ChoiceMenuLayoutData.TreasureHuntButton(),
            ChoiceMenuLayoutData.ArenaButton(),
            ChoiceMenuLayoutData.VaultButton(),
            ChoiceMenuLayoutData.DungeonButton(),
            ChoiceMenuLayoutData.BountyButton(),
            ChoiceMenuLayoutData.PetRescueButton(),
            ChoiceMenuLayoutData.ClassEventButton(),
            ChoiceMenuLayoutData.DelveEventButton()
        };
    }

    /// <summary>
    /// Arena entry. The same in-progress check decides the display: a run in progress shows
    /// continue text and no cost, otherwise the gold cost is shown. LoadArena repeats the check at
    /// click time, so a stale button still takes the correct path.
    /// </summary>
    private static ChoiceButtonInfo ArenaButton()
    {
        bool arenaInProgress = GWGameState.Inst.UserData.IsArenaInProgress();
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[ARENA]";
        choiceButtonInfo.Description = "[MINIGAME_3000_DESCRIPTION]";
        choiceButtonInfo.Kingdom = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
        if (!arenaInProgress)
        {
            choiceButtonInfo.CurrencyCost = new List<GWButtonCurrency.RewardCost>
            {
                new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.EconomyModel.MiniGameCost3000_Gold)
            };
        }
        else
        {
            choiceButtonInfo.ButtonText = "[CONTINUE_ARENA]";
        }
        choiceButtonInfo.DisabledMessage = "[COMPLETE_3000_QUESTS_TO_UNLOCK]";
        // Disabled purely by availability, not by gold; the gold check happens in LoadArena when
        // clicked.
        choiceButtonInfo.Disabled = !GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Arena, -1);
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Arena");
        choiceButtonInfo.BackgroundFileBase = "Arena";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Arena";
        // The first help line shows the user's current gold formatted through the gold-gained text
        // and is paired with the gold icon. The second line has no icon.
        string goldHeading = LocalizationMgr.GetText("[GOLD_GAINED]", new object[]
        {
            HelperFunctions.LocalizeInt(GWGameState.Inst.UserData.Gold)
        });
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetCommonRewardsFilePath(), "icon_gold");
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            goldHeading,
            "[MINIGAME_INTRO_3000_2]"
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        // Preset offset: GetKingdomPopupButtons leaves it alone and spreads the other buttons
        // without it.
        choiceButtonInfo.BackgroundOffset = 0.1f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.66f, 0.55f), new Vector2(0.31311f, 0.33f));
        choiceButtonInfo.OnClickCallback = delegate()
        {
            ChoiceMenuLayoutData.LoadArena();
        };
        choiceButtonInfo.TutorialInfoArray = new ChoiceButtonInfo.TutorialInfo[]
        {
            new ChoiceButtonInfo.TutorialInfo
            {
                TutorialStep = TutorialMenu.TutorialStep.LocationArena,
                CanShowTutorial = (() => GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Arena, -1) && GWGameState.Inst.UserData.CurrentKingdomId == KingdomIds.BrokenSpire),
                ShowArrow = true
            }
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Click path for the Arena, with three outcomes. A run in progress resumes in battling mode
    /// under the loading screen. Gold below the Arena cost shows a message and starts no load.
    /// Otherwise the async load runs on GWGameState's coroutine runner inside the loading screen.
    /// Each outcome returns its Coroutine.
    /// </summary>
    public static Coroutine LoadArena()
    {
        GWUserData userData = GWGameState.Inst.UserData;
        if (GWGameState.Inst.UserData.IsArenaInProgress())
        {
            return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWMenuSuperSystem.Inst.LaunchArena(GWMenuSuperSystem.ArenaModes.Battling));
        }
        // A strict less-than means gold exactly equal to the cost is enough to start.
        if (GWGameState.Inst.UserData.Gold < GWGameState.Inst.EconomyModel.MiniGameCost3000_Gold)
        {
            return MessageDialog.ShowMessage("[MORE_GOLD]", "[NOT_ENOUGH_GOLD]", "[OK]", null, null, null, null, null);
        }
        return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWGameState.Inst.StartCoroutine(ChoiceMenuLayoutData.LoadArenaAsync()));
    }

    /// <summary>
    /// The battle mode is switched to Arena before the start loader runs. Arena recruiting is
    /// launched only after the loader's Load has finished, because both are yielded in order.
    /// </summary>
    public static IEnumerator LoadArenaAsync()
    {
        GWGameState.Inst.BattleMode = GWGameState.BattleModes.Arena;
        GWStartArenaLoader arenaLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWStartArenaLoader)) as GWStartArenaLoader;
        yield return arenaLoader.Load();
        yield return GWMenuSuperSystem.Inst.LaunchArena(GWMenuSuperSystem.ArenaModes.RecruitingTroops);
        yield break;
    }

    /// <summary>
    /// Treasure hunt entry. The cost shown is MiniGameCost3029_TreasureMaps, but the button is
    /// disabled only when no maps are held (0 or fewer), not when fewer than the cost are held.
    /// </summary>
    private static ChoiceButtonInfo TreasureHuntButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        int treasureMaps = GWGameState.Inst.UserData.TreasureMaps;
        choiceButtonInfo.Heading = "[MENU_MINIGAME_3029]";
        choiceButtonInfo.Description = "[MINIGAME_3029_DESCRIPTION]";
        choiceButtonInfo.Kingdom = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.ZhulKari);
        choiceButtonInfo.CurrencyCost = new List<GWButtonCurrency.RewardCost>
        {
            new GWButtonCurrency.RewardCost(RewardType.TreasureMaps, GWGameState.Inst.EconomyModel.MiniGameCost3029_TreasureMaps)
        };
        choiceButtonInfo.DisabledMessage = "[MINIGAME_3029_LOCKED_TEXT]";
        choiceButtonInfo.Disabled = (treasureMaps <= 0);
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt");
        choiceButtonInfo.BackgroundFileBase = "TreasureHunt";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "TreasureHunt";
        // A guild member gets the guild's green statue bonus added to the base loot turns. For
        // example, a base of 10 turns with a bonus of 2 displays 12. Outside a guild, or without
        // guild data, the bonus stays 0.
        int statueBonusTurns = 0;
        if (GWGameState.Inst != null && GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.IsInGuild && GWGameState.Inst.GuildData != null)
        {
            statueBonusTurns += GWGameState.Inst.GuildData.GetStatueBonusDataAmount(GemColor.Green);
        }
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetCommonRewardsFilePath(), "icon_map");
        string heading = LocalizationMgr.GetText("[SHOP_TREASURE_MAPS]", new object[]
        {
            HelperFunctions.LocalizeInt(treasureMaps)
        });
        string turnsHeading = LocalizationMgr.GetText("[MINIGAME_INTRO_3029]", new object[]
        {
            GWGameState.Inst.EconomyModel.LootTurns + statueBonusTurns
        });
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            heading,
            turnsHeading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.BackgroundOffset = 0.29f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.69f, 0.69f), new Vector2(0.22f, 0.23f));
        choiceButtonInfo.TutorialInfoArray = new ChoiceButtonInfo.TutorialInfo[]
        {
            new ChoiceButtonInfo.TutorialInfo
            {
                // This tutorial hint is placed to the left of and below the button, unlike the
                // other hints in this file, which use the default placement.
                TutorialStep = TutorialMenu.TutorialStep.TreasureMapLocation,
                CanShowTutorial = ChoiceMenuLayoutData.treasureHuntTutorialInfo_CanShowTutorialCondition,
                HorizontalAlignment = TutorialMenu.HorizontalAlignments.Left,
                VerticalAlignment = TutorialMenu.VerticalAlignments.Below,
                ShowArrow = true
            }
        };
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchTreasureHuntMinigame();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Soulforge entry, public unlike most builders. It is reached here only through the
    /// BlightedLands popup. It is disabled until Soulforge is available, and its single-icon help
    /// input produces no entries because the text array is empty.
    /// </summary>
    public static ChoiceButtonInfo SoulForgeButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[MINIGAME_SOULFORGE]";
        choiceButtonInfo.Description = "[MINIGAME_HELP_3021]";
        choiceButtonInfo.ButtonText = "[MINIGAME_HELP_3021]";
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Soulforge");
        choiceButtonInfo.BackgroundFileBase = "Soulforge";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Soulforge";
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.37f, 0.39f), new Vector2(0.29f, 0.09f));
        choiceButtonInfo.DisabledMessage = "[MINIGAME_3021_LOCKED_TEXT]";
        choiceButtonInfo.Disabled = !GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Soulforge, -1);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[0], new ChoiceButtonInfo.AssetBundleLink[]
        {
            choiceButtonInfo.ShieldIcon
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchSoulforgeMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Dungeon entry. The button text stays empty unless small dungeon data exists with a
    /// non-negative battle index.
    /// </summary>
    private static ChoiceButtonInfo DungeonButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[MINIGAME_DUNGEON]";
        choiceButtonInfo.Description = "[MINIGAME_HELP_3024]";
        string buttonText = string.Empty;
        if (GWGameState.Inst.DungeonDataSmall != null && GWGameState.Inst.DungeonDataSmall.BattleIndex >= 0)
        {
            int battleIndex = GWGameState.Inst.DungeonDataSmall.BattleIndex;
            // Below the daily battle count the text shows the index as progress, for example an
            // index of 2 shows progress 2. An index at or above the count shows the completed key.
            if (battleIndex < DungeonData.NUM_DUNGEON_BATTLES_PER_DAY)
            {
                buttonText = LocalizationMgr.GetText("[DUNGEON_PROGRESS]", new object[]
                {
                    battleIndex
                });
            }
            else
            {
                buttonText = "[DUNGEON_COMPLETE]";
            }
        }
        choiceButtonInfo.ButtonText = buttonText;
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Dungeon");
        choiceButtonInfo.BackgroundFileBase = "Dungeon";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Dungeon";
        choiceButtonInfo.BackgroundOffset = 0.73f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.13f, 0.46f), new Vector2(0.26f, 0.27f));
        choiceButtonInfo.DisabledMessage = "[MINIGAME_3024_LOCKED_TEXT]";
        choiceButtonInfo.Disabled = !GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Dungeon, -1);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[0], new ChoiceButtonInfo.AssetBundleLink[]
        {
            choiceButtonInfo.ShieldIcon
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchDungeonMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Vault entry. Unlike Treasure Hunt, it is disabled whenever the keys held are fewer than the
    /// vault cost.
    /// </summary>
    private static ChoiceButtonInfo VaultButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[MINIGAME_VAULT]";
        choiceButtonInfo.Description = "[MINIGAME_HELP_VAULT]";
        choiceButtonInfo.CurrencyCost = new List<GWButtonCurrency.RewardCost>
        {
            new GWButtonCurrency.RewardCost(RewardType.VaultKeys, GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys)
        };
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Vault");
        choiceButtonInfo.BackgroundFileBase = "Vault";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Vault";
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.27f, 0.4f), new Vector2(0.26f, 0.28f));
        choiceButtonInfo.DisabledMessage = "[MINIGAME_VAULT_LOCKED_TEXT]";
        choiceButtonInfo.Disabled = (GWGameState.Inst.UserData.VaultKeys < GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys);
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetCommonRewardsFilePath(), "icon_vaultkey");
        int vaultKeys = GWGameState.Inst.UserData.VaultKeys;
        // The singular key is used only for exactly one key; 0 and 2 or more use the plural key.
        string heading = LocalizationMgr.GetText((vaultKeys != 1) ? "[N_VAULT_KEYS]" : "[N_VAULT_KEY]", new object[]
        {
            HelperFunctions.LocalizeInt(vaultKeys)
        });
        string helpHeading = LocalizationMgr.GetText("[MINIGAME_HELP_VAULT]", new object[0]);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            heading,
            helpHeading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchVaultBattle();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Bounty entry, driven by the live event's start and end times in epoch milliseconds. With no
    /// event it is simply disabled with the locked message. With an event, the button is enabled
    /// only while the current server time lies between start and end inclusive, and a countdown key
    /// replaces either the button text or the disabled message.
    /// </summary>
    private static ChoiceButtonInfo BountyButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[BOUNTY]";
        choiceButtonInfo.Description = "[BOUNTY_HELP_SHORT]";
        choiceButtonInfo.ButtonText = "[BOUNTY_HELP_SHORT]";
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Bounty");
        choiceButtonInfo.BackgroundFileBase = "Bounty";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "Bounty";
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.27f, 0.4f), new Vector2(0.26f, 0.28f));
        choiceButtonInfo.DisabledMessage = "[BOUNTY_LOCKED]";
        LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Bounty);
        long currentServerTime = GWGameState.Inst.CurrentServerTime;
        if (liveEventStartEndTime != null)
        {
            // Outside the window the button is disabled. The countdown target is the end time
            // while the event runs and the start time otherwise, so after an event ends the target
            // lies in the past.
            choiceButtonInfo.Disabled = (liveEventStartEndTime.EndDateMilliseconds < currentServerTime || liveEventStartEndTime.StartDateMilliseconds > currentServerTime);
            bool disabled = choiceButtonInfo.Disabled;
            choiceButtonInfo.ExpiresTime = ((!disabled) ? liveEventStartEndTime.EndDateMilliseconds : liveEventStartEndTime.StartDateMilliseconds);
            DateTime dateTime = TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true);
            string textKey;
            // TimeSpan.Days counts whole days. Example: 30 hours away gives 1 and selects the days
            // key; 20 hours, or any past target, gives 0 and selects the hours key.
            if ((dateTime - GWGameState.Inst.ServerTime).Days > 0)
            {
                textKey = ((!disabled) ? "[BOUNTY_ENDS_IN_DAYS]" : "[BOUNTY_STARTS_IN_DAYS]");
            }
            else
            {
                textKey = ((!disabled) ? "[BOUNTY_ENDS_IN_HOURS]" : "[BOUNTY_STARTS_IN_HOURS]");
            }
            if (choiceButtonInfo.Disabled)
            {
                choiceButtonInfo.DisabledMessage = textKey;
            }
            else
            {
                choiceButtonInfo.ButtonText = textKey;
            }
        }
        else
        {
            choiceButtonInfo.Disabled = true;
        }
        // The help icon comes from the live events atlas for the current asset quality. An empty
        // first text keeps that entry icon-only, paired with the icon.
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(string.Format("Graphics/{0}/LiveEvents/LiveEvents.png", GWAssetManager.ASSETS_QUALITY), "event_point_4");
        string heading = LocalizationMgr.GetText("[BOUNTY_HELP]", new object[0]);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            string.Empty,
            heading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchBountyMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Pet rescue entry. The defaults use the "PetRescue" background and shield. While an event
    /// exists, they are replaced by the event pet's shield and the background of the pet's colour
    /// kingdom, falling back to BrokenSpire when that kingdom is unknown. The help icon keeps the
    /// default PetRescue shield either way.
    /// </summary>
    private static ChoiceButtonInfo PetRescueButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.PetRescue);
        string fileBase = "PetRescue";
        choiceButtonInfo.Heading = "[PETRESCUE]";
        choiceButtonInfo.Description = "[PETRESCUE_HELP_SHORT]";
        choiceButtonInfo.ButtonText = "[PETRESCUE_HELP_SHORT]";
        choiceButtonInfo.BackgroundFileBase = fileBase;
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(choiceButtonInfo.BackgroundFileBase);
        choiceButtonInfo.ShieldIconFileBase = choiceButtonInfo.BackgroundFileBase;
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.27f, 0.4f), new Vector2(0.26f, 0.28f));
        choiceButtonInfo.DisabledMessage = "[PETRESCUE_LOCKED]";
        long currentServerTime = GWGameState.Inst.CurrentServerTime;
        if (liveEventStartEndTime != null)
        {
            PetData petData = PetDataMgr.Inst.GetPetData(liveEventStartEndTime.GachaTroop);
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(petData.GetColourKingdom());
            if (kingdomData == null)
            {
                kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
            }
            choiceButtonInfo.BackgroundFileBase = kingdomData.FileBase;
            choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase);
            choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetPetTextureFilePath(petData.FileBase);
            choiceButtonInfo.ShieldIconFileBase = petData.FileBase;
            // Uses the same window test and countdown target as the bounty button.
            choiceButtonInfo.Disabled = (liveEventStartEndTime.EndDateMilliseconds < currentServerTime || liveEventStartEndTime.StartDateMilliseconds > currentServerTime);
            bool disabled = choiceButtonInfo.Disabled;
            choiceButtonInfo.ExpiresTime = ((!disabled) ? liveEventStartEndTime.EndDateMilliseconds : liveEventStartEndTime.StartDateMilliseconds);
            DateTime dateTime = TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true);
            TimeSpan timeSpan = dateTime - GWGameState.Inst.ServerTime;
            string textKey;
            // Adds a third case to the bounty logic. A target that is not in the future
            // (TotalSeconds <= 0), such as the start of an event that has already ended, shows the
            // locked key instead of a countdown.
            if (timeSpan.Days > 0)
            {
                textKey = ((!disabled) ? "[PETRESCUE_ENDS_IN_DAYS]" : "[PETRESCUE_STARTS_IN_DAYS]");
            }
            else if (timeSpan.TotalSeconds > 0.0)
            {
                textKey = ((!disabled) ? "[PETRESCUE_ENDS_IN_HOURS]" : "[PETRESCUE_STARTS_IN_HOURS]");
            }
            else
            {
                textKey = "[PETRESCUE_LOCKED]";
            }
            if (choiceButtonInfo.Disabled)
            {
                choiceButtonInfo.DisabledMessage = textKey;
            }
            else
            {
                choiceButtonInfo.ButtonText = textKey;
            }
        }
        else
        {
            choiceButtonInfo.Disabled = true;
        }
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(true, 0), "PetRescue");
        string heading = LocalizationMgr.GetText("[PETRESCUE_HELP_SHORT]", new object[0]);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            string.Empty,
            heading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchPetRescueMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Class event entry. The event's GachaTroop value is used as a hero class id, and -1 is used
    /// when there is no event. The button is disabled unless both the event and the class are
    /// found.
    /// </summary>
    private static ChoiceButtonInfo ClassEventButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Class);
        string fileBase = SetKingdomBackdrop.GetLiveEventsBackgroundName(LiveEventsData.EventType.Class);
        choiceButtonInfo.Heading = "[CLASS_EVENT]";
        choiceButtonInfo.Description = "[CLASS_EVENT_HELP_SHORT]";
        choiceButtonInfo.ButtonText = "[CLASS_EVENT_HELP_SHORT]";
        choiceButtonInfo.BackgroundFileBase = fileBase;
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(choiceButtonInfo.BackgroundFileBase);
        choiceButtonInfo.ShieldIconFileBase = choiceButtonInfo.BackgroundFileBase;
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.27f, 0.4f), new Vector2(0.26f, 0.28f));
        choiceButtonInfo.DisabledMessage = "[CLASS_EVENT_LOCKED]";
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(true, 0), choiceButtonInfo.BackgroundFileBase);
        long currentServerTime = GWGameState.Inst.CurrentServerTime;
        HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass((liveEventStartEndTime != null) ? liveEventStartEndTime.GachaTroop : -1);
        if (liveEventStartEndTime != null && heroClass != null)
        {
            // Events longer than one day use the "_NEW" heading. Example: 7 days gives
            // "[CLASS_EVENT_NEW]", and 1 day gives "[CLASS_EVENT]".
            choiceButtonInfo.Heading = string.Format("[CLASS_EVENT{0}]", (liveEventStartEndTime.EventDurationDays > 1) ? "_NEW" : string.Empty);
            // The background comes from the class's kingdom, falling back to BrokenSpire. The
            // shield comes from the class shield atlas, keyed by the class code.
            KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(heroClass.KingdomId);
            if (kingdomData == null)
            {
                kingdomData = KingdomDataMgr.Inst.GetKingdomData(KingdomIds.BrokenSpire);
            }
            choiceButtonInfo.BackgroundFileBase = kingdomData.FileBase;
            choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase);
            choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetClassShieldFilePath();
            choiceButtonInfo.ShieldIconFileBase = heroClass.Code;
            // The window test, countdown target and three-way key choice match the pet rescue
            // button.
            choiceButtonInfo.Disabled = (liveEventStartEndTime.EndDateMilliseconds < currentServerTime || liveEventStartEndTime.StartDateMilliseconds > currentServerTime);
            bool disabled = choiceButtonInfo.Disabled;
            choiceButtonInfo.ExpiresTime = ((!disabled) ? liveEventStartEndTime.EndDateMilliseconds : liveEventStartEndTime.StartDateMilliseconds);
            DateTime dateTime = TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true);
            TimeSpan timeSpan = dateTime - GWGameState.Inst.ServerTime;
            string textKey;
            if (timeSpan.Days > 0)
            {
                textKey = ((!disabled) ? "[CLASS_EVENT_ENDS_IN_DAYS]" : "[CLASS_EVENT_STARTS_IN_DAYS]");
            }
            else if (timeSpan.TotalSeconds > 0.0)
            {
                textKey = ((!disabled) ? "[CLASS_EVENT_ENDS_IN_HOURS]" : "[CLASS_EVENT_STARTS_IN_HOURS]");
            }
            else
            {
                textKey = "[CLASS_EVENT_LOCKED]";
            }
            if (choiceButtonInfo.Disabled)
            {
                choiceButtonInfo.DisabledMessage = textKey;
            }
            else
            {
                choiceButtonInfo.ButtonText = textKey;
            }
            // The help icon is rebuilt from the final shield, so the help panel shows the class
            // shield rather than the default.
            icon = new ChoiceButtonInfo.AssetBundleLink(choiceButtonInfo.ShieldIconFileName, choiceButtonInfo.ShieldIconFileBase);
        }
        else
        {
            choiceButtonInfo.Disabled = true;
        }
        string heading = LocalizationMgr.GetText("[CLASS_EVENT_HELP_SHORT]", new object[0]);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            string.Empty,
            heading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchClassEventMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Delve event entry. It combines the time window with an unlock rule: the Underworld map must
    /// be unlocked or the player's level must reach FactionEventLevelUnlock. A locked player sees
    /// an unlock message instead of a countdown.
    /// </summary>
    private static ChoiceButtonInfo DelveEventButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Delve);
        string fileBase = SetKingdomBackdrop.GetLiveEventsBackgroundName(LiveEventsData.EventType.Delve);
        choiceButtonInfo.Heading = "[DELVE_EVENT]";
        choiceButtonInfo.Description = "[DELVE_EVENT_HELP_SHORT]";
        choiceButtonInfo.ButtonText = "[DELVE_EVENT_HELP_SHORT]";
        choiceButtonInfo.BackgroundFileBase = fileBase;
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(choiceButtonInfo.BackgroundFileBase);
        choiceButtonInfo.ShieldIconFileBase = choiceButtonInfo.BackgroundFileBase;
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.BackgroundOffset = 0.455f;
        choiceButtonInfo.MinigameButtonUVRect = new Rect(new Vector2(0.27f, 0.4f), new Vector2(0.26f, 0.28f));
        choiceButtonInfo.DisabledMessage = "[DELVE_EVENT_LOCKED]";
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(HelperFunctions.GetShieldTextureFilePath(true, 0), choiceButtonInfo.BackgroundFileBase);
        if (liveEventStartEndTime != null)
        {
            int factionEventLevelUnlock = GWGameState.Inst.Features.FactionEventLevelUnlock;
            // Example: with an unlock level of 30, a level-30 player is unlocked; a level-29
            // player is unlocked only with the Underworld map.
            bool unlocked = GWGameState.Inst.UserData.IsMapUnlocked(WorldMapManager.MapType.Underworld) || factionEventLevelUnlock <= GWGameState.Inst.UserData.Level;
            long currentServerTime = GWGameState.Inst.CurrentServerTime;
            choiceButtonInfo.Disabled = (liveEventStartEndTime.EndDateMilliseconds < currentServerTime || liveEventStartEndTime.StartDateMilliseconds > currentServerTime);
            bool disabled = choiceButtonInfo.Disabled;
            // disabled keeps only the time-window result, so the countdown target and key reflect
            // the event timing. The button's Disabled flag also includes the lock. Example: an
            // event that is running for a locked player leaves the button disabled while disabled
            // stays false and ExpiresTime is the end time.
            choiceButtonInfo.Disabled = (choiceButtonInfo.Disabled || !unlocked);
            choiceButtonInfo.ExpiresTime = ((!disabled) ? liveEventStartEndTime.EndDateMilliseconds : liveEventStartEndTime.StartDateMilliseconds);
            // Events longer than one day use the "_NEW" heading, as with class events.
            choiceButtonInfo.Heading = string.Format("[DELVE_EVENT{0}]", (liveEventStartEndTime.EventDurationDays > 1) ? "_NEW" : string.Empty);
            // With the event troop known, its first kingdom supplies the background and a kingdom
            // shield chosen by map index. The icon link object is modified in place, so the help
            // entry built later shows the same shield.
            GWTroopData eventTroop = GWTroopDataMgr.Inst.GetTroopData(liveEventStartEndTime.GachaTroop);
            if (eventTroop != null && eventTroop.GetKingdoms() != null)
            {
                KingdomData kingdom = eventTroop.GetKingdom(0);
                choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(kingdom.FileBase);
                choiceButtonInfo.BackgroundFileBase = kingdom.FileBase;
                icon.FileName = HelperFunctions.GetShieldTextureFilePath(false, kingdom.MapIndex);
                icon.FileBase = kingdom.FileBase;
                choiceButtonInfo.ShieldIconFileName = icon.FileName;
                choiceButtonInfo.ShieldIconFileBase = icon.FileBase;
            }
            if (unlocked)
            {
                DateTime dateTime = TimeUtil.EpochToDateTime(choiceButtonInfo.ExpiresTime, true);
                string textKey;
                if ((dateTime - GWGameState.Inst.ServerTime).Days > 0)
                {
                    textKey = ((!disabled) ? "[DELVE_EVENT_ENDS_IN_DAYS]" : "[DELVE_EVENT_STARTS_IN_DAYS]");
                }
                else
                {
                    textKey = ((!disabled) ? "[DELVE_EVENT_ENDS_IN_HOURS]" : "[DELVE_EVENT_STARTS_IN_HOURS]");
                }
                if (choiceButtonInfo.Disabled)
                {
                    choiceButtonInfo.DisabledMessage = textKey;
                }
                else
                {
                    choiceButtonInfo.ButtonText = textKey;
                }
            }
            else
            {
                // An unlock level of int.MaxValue cannot be reached, so it is treated as having no
                // level threshold and the message points to unlocking the Underworld. Otherwise
                // the message reads the unlock text, a space and the localized level.
                choiceButtonInfo.DisabledMessage = ((factionEventLevelUnlock < int.MaxValue) ? (LocalizationMgr.GetText("[UNLOCKS_AT_LEVEL]", new object[0]) + " " + HelperFunctions.LocalizeInt(factionEventLevelUnlock)) : "[DELVE_EVENT_LOCKED_UNLOCK_UNDERWORLD]");
            }
        }
        else
        {
            choiceButtonInfo.Disabled = true;
        }
        string heading = LocalizationMgr.GetText("[DELVE_EVENT_HELP_SHORT]", new object[0]);
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            string.Empty,
            heading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon,
            null
        }, null);
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchDelveEventMenu();
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Returns two fixed buttons, your guild and guild wars, both 600 wide with preset offsets of
    /// 0.5 and 0.95.
    /// </summary>
    public static List<ChoiceButtonInfo> GetGuildButtons()
    {
        return new List<ChoiceButtonInfo>
        {
            ChoiceMenuLayoutData.YourGuildButton(),
            ChoiceMenuLayoutData.GuildWarsButton()
        };
    }

    /// <summary>
    /// Returns two fixed buttons, search and create, both 600 wide with a preset offset of 0.5.
    /// </summary>
    public static List<ChoiceButtonInfo> GetGuildNoneButtons()
    {
        return new List<ChoiceButtonInfo>
        {
            ChoiceMenuLayoutData.GuildSearchButton(),
            ChoiceMenuLayoutData.GuildCreateButton()
        };
    }

    /// <summary>
    /// Your-guild entry. It opens the guild menu on the statues tab, and its help input produces no
    /// entries because the text array is empty.
    /// </summary>
    private static ChoiceButtonInfo YourGuildButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[YOUR_GUILD]";
        choiceButtonInfo.Description = "[YOUR_GUILD_DESCRIPTION]";
        choiceButtonInfo.ButtonText = "[ENTER]";
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Guild");
        choiceButtonInfo.BackgroundFileBase = "Guild";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "GuildWars";
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[0], new ChoiceButtonInfo.AssetBundleLink[]
        {
            choiceButtonInfo.ShieldIcon
        }, null);
        choiceButtonInfo.Width = 600;
        choiceButtonInfo.BackgroundOffset = 0.5f;
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchGuildMenu(GuildMenu.GuildTabs.Statues);
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// Create-guild entry. The cost is only displayed, and the button is never disabled; gold is
    /// checked when it is clicked.
    /// </summary>
    private static ChoiceButtonInfo GuildCreateButton()
    {
        return new ChoiceButtonInfo
        {
            Heading = "[CREATE_GUILD]",
            Description = "[CREATE_GUILD_DESCRIPTION]",
            ButtonText = "[CREATE]",
            BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("GuildWars"),
            BackgroundFileBase = "GuildWars",
            CurrencyCost = new List<GWButtonCurrency.RewardCost>
            {
                new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.EconomyModel.CreateGuild_Gold)
            },
            ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0),
            ShieldIconFileBase = "GuildWars",
            Width = 600,
            BackgroundOffset = 0.5f,
            OnClickCallback = delegate()
            {
                // The check reads GWGameState.Inst.Gold, while the Arena code reads UserData.Gold.
                // Gold exactly equal to CreateGuild_Gold is enough.
                bool hasEnoughGold = GWGameState.Inst.Gold >= GWGameState.Inst.EconomyModel.CreateGuild_Gold;
                if (!hasEnoughGold)
                {
                    // Shows a cancel/store dialog whose result goes to noGoldToCreateGuild_Action,
                    // which opens the gold store on result 1.
                    MessageDialog.ShowMessage("[NOT_ENOUGH_GOLD]", "[NOT_ENOUGH_GOLD_CREATE_GUILD]", "[CANCEL]", "[STORE]", ChoiceMenuLayoutData.noGoldToCreateGuild_Action, null, null, null);
                }
                else
                {
                    GWMenuSuperSystem.Inst.LaunchGuildCreateMenu();
                }
            }
        };
    }

    /// <summary>
    /// Join-guild entry. It has no cost, no disabled state and no help data, and opens the guild
    /// join menu.
    /// </summary>
    private static ChoiceButtonInfo GuildSearchButton()
    {
        return new ChoiceButtonInfo
        {
            Heading = "[JOIN_GUILD]",
            Description = "[JOIN_GUILD_DESCRIPTION]",
            ButtonText = "[SEARCH]",
            BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("K15"),
            BackgroundFileBase = "K15",
            ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0),
            ShieldIconFileBase = "GuildShield",
            Width = 600,
            BackgroundOffset = 0.5f,
            OnClickCallback = delegate()
            {
                GWMenuSuperSystem.Inst.LaunchGuildJoinMenu();
            }
        };
    }

    /// <summary>
    /// Guild wars entry. It opens the guild wars menu with true, and its help input produces no
    /// entries because the text array is empty.
    /// </summary>
    private static ChoiceButtonInfo GuildWarsButton()
    {
        ChoiceButtonInfo choiceButtonInfo = new ChoiceButtonInfo();
        choiceButtonInfo.Heading = "[GUILD_WARS]";
        choiceButtonInfo.Description = "[GUILD_WARS_DESCRIPTION]";
        choiceButtonInfo.ButtonText = "[BATTLE]";
        choiceButtonInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("GuildWars");
        choiceButtonInfo.BackgroundFileBase = "GuildWars";
        choiceButtonInfo.ShieldIconFileName = HelperFunctions.GetShieldTextureFilePath(true, 0);
        choiceButtonInfo.ShieldIconFileBase = "GuildWars";
        choiceButtonInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[0], new ChoiceButtonInfo.AssetBundleLink[]
        {
            choiceButtonInfo.ShieldIcon
        }, null);
        choiceButtonInfo.Width = 600;
        choiceButtonInfo.BackgroundOffset = 0.95f;
        choiceButtonInfo.OnClickCallback = delegate()
        {
            GWMenuSuperSystem.Inst.LaunchGuildWarsMenu(true);
        };
        return choiceButtonInfo;
    }

    /// <summary>
    /// One button each for the Clans and ClansMajor orb types, in that order.
    /// </summary>
    public static List<ChoiceButtonInfo> GetUseClanOrbButtons()
    {
        return new List<ChoiceButtonInfo>
        {
            ChoiceMenuLayoutData.ClanOrbButton(OrbType.Clans),
            ChoiceMenuLayoutData.ClanOrbButton(OrbType.ClansMajor)
        };
    }

    /// <summary>
    /// Builds an orb button as a ClanOrbChoiceButtonInfo so that the orb type stays available to
    /// the click callback. Text keys are formed from orbType.ToStringIndex("00") inside
    /// "[ORB_..._HELP]", "[ORB_..._REQUIRED]" and "[ORB_..._USE_CONFIRM]". The help and confirm
    /// texts take the power increment indexed by the orb type's integer value.
    /// </summary>
    private static ChoiceButtonInfo ClanOrbButton(OrbType orbType)
    {
        int numOrbs = GWGameState.Inst.UserData.GetNumOrbs(orbType);
        ClanOrbChoiceButtonInfo clanOrbInfo = new ClanOrbChoiceButtonInfo();
        clanOrbInfo.ClanOrbType = orbType;
        clanOrbInfo.Heading = orbType.GetLocalizedName(false, false, 0);
        clanOrbInfo.Description = LocalizationMgr.GetText(string.Format("[ORB_{0}_HELP]", orbType.ToStringIndex("00")), new object[]
        {
            HelperFunctions.LocalizeInt(GWGameState.Inst.EconomyModel.OrbPowerIncrements[(int)orbType])
        });
        clanOrbInfo.CurrencyCost = new List<GWButtonCurrency.RewardCost>
        {
            new GWButtonCurrency.RewardCost(RewardType.Orb, (int)orbType, 1)
        };
        clanOrbInfo.DisabledMessage = LocalizationMgr.GetText(string.Format("[ORB_{0}_REQUIRED]", orbType.ToStringIndex("00")), new object[0]);
        // Disabled when no orbs of this type are held, that is, a count of 0 or below.
        clanOrbInfo.Disabled = (numOrbs <= 0);
        clanOrbInfo.BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("AlchemyLab");
        clanOrbInfo.BackgroundFileBase = "AlchemyLab";
        clanOrbInfo.ShieldIconFileName = string.Format("Graphics/{0}/Orbs/Orbs.png", GWAssetManager.ASSETS_QUALITY);
        clanOrbInfo.ShieldIconFileBase = string.Format("Orb_{0}", orbType);
        ChoiceButtonInfo.AssetBundleLink icon = new ChoiceButtonInfo.AssetBundleLink(clanOrbInfo.ShieldIconFileName, clanOrbInfo.ShieldIconFileBase);
        // The single help line is the orb name followed by the held count, for example "Name x3",
        // paired with the orb icon.
        string heading = string.Format("{0} x{1}", clanOrbInfo.Heading, HelperFunctions.LocalizeInt(numOrbs));
        clanOrbInfo.HelpData = ChoiceMenuLayoutData.ConvertHelpData(new string[]
        {
            heading
        }, new ChoiceButtonInfo.AssetBundleLink[]
        {
            icon
        }, null);
        clanOrbInfo.Width = 600;
        // Clans sits near the left edge (0.05) and any other type near the right edge (0.95).
        clanOrbInfo.BackgroundOffset = ((orbType == OrbType.Clans) ? 0.05f : 0.95f);
        // The click does not spend the orb directly. It asks for confirmation, and only result 1
        // runs the claim request for the stored orb type under the loading screen.
        clanOrbInfo.OnClickCallback = delegate()
        {
            MessageDialog.ShowMessage(clanOrbInfo.Heading, LocalizationMgr.GetText(string.Format("[ORB_{0}_USE_CONFIRM]", clanOrbInfo.ClanOrbType.ToStringIndex("00")), new object[]
            {
                HelperFunctions.LocalizeInt(GWGameState.Inst.EconomyModel.OrbPowerIncrements[(int)clanOrbInfo.ClanOrbType])
            }), "[NO]", "[YES]", delegate(int results)
            {
                if (results == 1)
                {
                    GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWClaimSealsLoader.DoRequest(clanOrbInfo.ClanOrbType));
                }
            }, null, null, null);
        };
        return clanOrbInfo;
    }

    /// <summary>
    /// Zips parallel arrays into help entries, producing one entry per text. A null texts array
    /// yields an empty array, and an empty texts array also yields an empty array whatever icons
    /// are passed.
    /// </summary>
    public static BaseChoiceHelpData[] ConvertHelpData(string[] texts, ChoiceButtonInfo.AssetBundleLink[] icons, BaseChoiceHelpData.HelpType[] helpTypes = null)
    {
        if (texts == null)
        {
            return new BaseChoiceHelpData[0];
        }
        BaseChoiceHelpData[] helpData = new BaseChoiceHelpData[texts.Length];
        BaseChoiceHelpData.HelpType type = BaseChoiceHelpData.HelpType.Normal;
        for (int i = 0; i < texts.Length; i++)
        {
            ChoiceButtonInfo.AssetBundleLink icon = null;
            // Icons cycle when there are fewer icons than texts. Example: three texts with two
            // icons use icons 0, 1, 0. A null or empty icons array gives every entry a null icon.
            if (icons != null && icons.Length > 0)
            {
                icon = icons[i % icons.Length];
            }
            // Entries past the end of helpTypes, or every entry when helpTypes is null, fall back
            // to Normal. The reset is done on each pass, so a type from an earlier index never
            // carries over.
            if (helpTypes != null && i < helpTypes.Length)
            {
                type = helpTypes[i];
            }
            else
            {
                type = BaseChoiceHelpData.HelpType.Normal;
            }
            helpData[i] = new BaseChoiceHelpData(texts[i], icon, type);
        }
        return helpData;
    }
}

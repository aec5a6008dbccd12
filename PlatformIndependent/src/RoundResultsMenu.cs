/*
 * Runs the end-of-battle results screen. Init reads the battle outcome from the loaders in
 * GWLoaderMgr, builds the reward cards and fills the nested AttackerAndDefender panel, then starts
 * AnimateElements. That coroutine plays the shield and nameplate intro, brings in the results
 * group and the avatars with their XP bar, animates the cards, and finally shows either Continue
 * or the repeat buttons. Closing runs OnCloseUI on GWGameState, which steps through the chaos orb,
 * level-up and PvP rank menus before moving to the next screen. Static flags such as IsVictory,
 * LevellingUp, SkipIntro and AnyAnimationRunning are shared by the menu, its nested classes and
 * the input handlers, so Init must set them before anything reads them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic; 

/// <summary>
/// The static properties below belong to the type, not to an instance, so every instance of this
/// menu reads and writes the same flags.
/// </summary>
public class RoundResultsMenu : GWMenu
{		
	[System.Serializable]
	public class AttackerAndDefender
	{
		public GameObject RuleTop;
		public GameObject RuleBottom;
		public GameObject AvatarPrefab;

		public GameObject AttackerGroup;
		public UITexture AttackerImage;
		public Transform AttackerAvatarHolder;
		public UITexture AttackerBackground;
		public UISprite AttackerGradient;
		public UILabel AttackerName;
		public UILabel AttackerGuildName;
		public GameObject AttackerLevelGroup;
		public UISlider XPSlider;
		public UILabel LevelLabel;

		public GameObject DefenderGroup;
		public UITexture DefenderImage;
		public Transform DefenderAvatarHolder;
		public UITexture DefenderBackground;
		public UISprite DefenderGradient;
		public UILabel DefenderName;
		public UILabel DefenderField1;
		public UILabel DefenderField2;
		public UILabel DefenderField3;
		public List<UISprite> DefenderChallengeStars = new List<UISprite>();

		/// <summary>
		/// Overridable layout values that SetupHero passes to Avatar.Init, localScale and
		/// ClipTorsoPct. A subclass can override them to place the avatar differently.
		/// </summary>
		public virtual Vector3 AvatarScale{ get{return new Vector3(0.417f,0.417f,0.417f);} }
		public virtual float AvatarXOffset{ get{return 71f;} }
		public virtual float AvatarYOffset{ get{return -33f;} }
		public virtual float AvatarClipTorsoPct{ get{return 0.5f;} }

		/// <summary>
		/// Hides both rules and both groups so that AnimateTheseGuys can fade them in. It runs
		/// after setup, and again from ReplayAnimations before a replay.
		/// </summary>
		public void SetInitialPositions()
		{
			RuleTop.gameObject.SetActive(false);
			RuleBottom.gameObject.SetActive(false);
			
			AttackerGroup.gameObject.SetActive(false);
			DefenderGroup.gameObject.SetActive(false);
		}
	
		/// <summary>
		/// Coroutine yielded by AnimateElements. The rules fade in over 0.15 s. The attacker group
		/// then fades over 0.2 s starting at 0.15 s, and the defender group fades starting at 0.65
		/// s. After a wait of 0.35 s the XP slider animates, so the defender may still be fading
		/// while the bar fills.
		/// </summary>
		public IEnumerator AnimateTheseGuys()
		{
			AttackerGroup.gameObject.SetActive(true);
			DefenderGroup.gameObject.SetActive(true);

			RuleTop.gameObject.SetActive(true);
			RuleBottom.gameObject.SetActive(true);
			iTween.FadeFrom(RuleTop.gameObject, 0.0f, FIRST_GROUP_FADEIN_SECS);
			iTween.FadeFrom(RuleBottom.gameObject, 0.0f, FIRST_GROUP_FADEIN_SECS);

			// Starts the defender fade 0.5 s after the attacker fade, which puts it at 0.15 + 0.5
			// = 0.65 s.
			float defenderOffsetDelay = 0.5f;
			// This value is used both as the fade length of both groups and as the duration of the
			// XP bar lerp below.
			float xpTime = 0.2f;
			
			iTween.FadeFrom(AttackerGroup.gameObject, iTween.Hash("isLocal", true, "alpha", 0f, "time", xpTime, "delay", FIRST_GROUP_FADEIN_SECS));
			iTween.FadeFrom(DefenderGroup.gameObject, iTween.Hash("isLocal", true, "alpha", 0f, "time", xpTime, "delay", FIRST_GROUP_FADEIN_SECS+defenderOffsetDelay));

			// Waits 0.15 + 0.2 = 0.35 s, until the attacker group has finished fading in.
			yield return new WaitForSeconds(FIRST_GROUP_FADEIN_SECS + PLAYER_GROUP_FADEIN_SECS);
			if(XPSlider != null)
			{
				float oldXP = GWGameState.Inst.UserData.OldGlory;
				float xp = GWGameState.Inst.UserData.Glory;
				float oldXPTarget =  GWGameState.Inst.UserData.GloryTargetOld;
				float nextXPTarget = GWGameState.Inst.UserData.GloryTargetNext;
				float prevXPTarget = GWGameState.Inst.UserData.GloryTargetPrev;

				float XpBarStartPercentage = 0.0f;
				float XpBarEndPercentage  = 0.0f;

				// When not levelling up, both ends are fractions of the prev..next span. For
				// example, with prev 100, next 200, old 130 and new 170, the bar goes from 0.3 to
				// 0.7. When levelling up, the start uses the old and prev targets, and the bar
				// always fills to 1.
				if (RoundResultsMenu.LevellingUp)
				{
					//animate to first slot of next level
					XpBarStartPercentage = (oldXP - oldXPTarget) / (prevXPTarget - oldXPTarget);
					XpBarEndPercentage = 1.0f;
				}
				else
				{
					XpBarStartPercentage = (oldXP - prevXPTarget) / (nextXPTarget - prevXPTarget);
					XpBarEndPercentage = (xp - prevXPTarget) / (nextXPTarget - prevXPTarget);
				}

				// The bar animates only when it grows. If the start is equal or higher, for
				// example after glory was lost, the slider keeps the value set in
				// SetupAvatarTextAndGraphics.
				if (XpBarStartPercentage < XpBarEndPercentage) {
					float elapsedTime = 0.0f;
					// Runs one lerp step per frame, advancing by Time.deltaTime until 0.2 s have
					// passed.
					while (elapsedTime < xpTime) {
						float xpVal = Mathf.Lerp(XpBarStartPercentage, XpBarEndPercentage, (elapsedTime / xpTime));
						XPSlider.value = xpVal;
						elapsedTime += Time.deltaTime;
						yield return null;
					}

					// The last lerp step runs with t below 1, so this snaps the bar to its exact
					// end value.
					XPSlider.value = XpBarEndPercentage;	
				}
			}

			// Only a level-up replaces the label with LevelNew. Otherwise it keeps the Level
			// written during setup.
			if(LevelLabel && LevellingUp)
			{
				LevelLabel.TextId("[LEVEL_NUMBER]", GWGameState.Inst.UserData.LevelNew);
			}

			yield return null;
		}

		/// <summary>
		/// Fills text and graphics first, then hides the groups, so nothing shows until
		/// AnimateTheseGuys runs.
		/// </summary>
		public void SetupAvatarInfo(GWSubmitResultLoader GameResultsLoader, GWSubmitLootLoader TreasureResultsLoader, bool isTutorial, int treasureMoves = 0, int treasureScore = 0)
		{
			SetupAvatarTextAndGraphics(GameResultsLoader, TreasureResultsLoader, isTutorial, treasureMoves, treasureScore);
			SetInitialPositions();
		}
	
		/// <summary>
		/// Picks the defender panel's content from the first matching case, in this order: end of
		/// quest or non-tutorial quest battle, Challenge, Explore, PvP, Arena, Treasure, Vault,
		/// Dungeon, Delve, LiveEvents, battle tutorial, and finally a plain kingdom icon.
		/// IsEndOfQuest depends on InBattle rather than BattleMode, so it takes priority over every
		/// mode.
		/// </summary>
		void SetupAvatarTextAndGraphics (GWSubmitResultLoader GameResultsLoader, GWSubmitLootLoader TreasureResultsLoader, bool isTutorial, int treasureMoves = 0, int treasureScore = 0)
		{
			// Background
			SetupHero(true, GWGameState.Inst.UserData);
			// The attacker side always shows the local user's avatar and home kingdom background.
			SetupKingdomBackground(GWGameState.Inst.UserData.HomeKingdomId, AttackerBackground);

			// Stars
			SetStarsVisible(0);

			// Progress Bar
			if(XPSlider != null && null != GWGameState.Inst.UserData)
			{
				// Sets the same start value that AnimateTheseGuys computes, so the bar does not
				// jump when the animation begins.
				float oldXP = GWGameState.Inst.UserData.OldGlory;
				float oldXPTarget =  GWGameState.Inst.UserData.GloryTargetOld;
				float nextXPTarget = GWGameState.Inst.UserData.GloryTargetNext;
				float prevXPTarget = GWGameState.Inst.UserData.GloryTargetPrev;

				float xpVal = 0f;

				if (RoundResultsMenu.LevellingUp)
				{
					//animate to first slot of next level
					xpVal = (oldXP - oldXPTarget) / (prevXPTarget - oldXPTarget);
				}
				else
				{
					xpVal = (oldXP - prevXPTarget) / (nextXPTarget - prevXPTarget);
				}
									
				XPSlider.value = xpVal;
			}

			if(LevelLabel != null)
			{
				// Shows the current Level. AnimateTheseGuys overwrites it with LevelNew on a
				// level-up.
				LevelLabel.TextId("[LEVEL_NUMBER]", GWGameState.Inst.UserData.Level);
			}

			// Names
			if (isTutorial)
			{
				// In a tutorial the hero gets a generic title and the guild line is hidden.
				AttackerName.TextId("[TUTORIAL_YOUR_HERO]");
				AttackerGuildName.gameObject.SetActive(false);
			}
			else
			{
				AttackerName.TextId(GWGameState.Inst.UserData.Name);
				AttackerGuildName.gameObject.SetActive(true);
				// Players not in a guild get a dash in place of a guild name.
				AttackerGuildName.TextId(GWGameState.Inst.UserData.IsInGuild ? GWGameState.Inst.UserData.GuildName : "-");
			}
			
			// Opponent
			DefenderName.text = string.Empty;
			// All defender fields are cleared first, so a branch that skips a field, or finds null
			// data, leaves that field blank.
			DefenderField1.text = string.Empty;
			DefenderField2.text = string.Empty;
			DefenderField3.text = string.Empty;

			// Quest battles count here unless they are the battle tutorial, which has its own
			// branch further down.
			if (RoundResultsMenu.IsEndOfQuest || (RoundResultsMenu.IsQuestBattle && !GWGameState.Inst.UserData.IsBattleTutorial()))
			{
				QuestData questData = GWGameState.Inst.UserData.GetCurrentQuestData();
				if (null != questData)
				{
					SetupKingdomIcon(questData.KingdomId, DefenderImage);
					SetupKingdomBackground(questData.KingdomId, DefenderBackground);
					
					DefenderName.TextId("[QUEST]");
					DefenderField1.TextId(questData.Name);

					KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(questData.KingdomId);
					DefenderField2.TextId(kingdom != null ? kingdom.Name : string.Empty);

					// Counts only objectives whose Data is above zero. For example, Data values
					// {3, 0, 5} give 2.
					var numObjectives = 0;
					if (questData.Objectives != null)
					{
						for (var i = 0; i < questData.Objectives.Length; i++)
						{
							numObjectives += questData.Objectives[i].Data > 0 ? 1 : 0;
						}
					}
					
					var finishedObjectives = GWGameState.Inst.UserData.CurrentObjectiveIndex;
					if (RoundResultsMenu.IsVictory)
					{
						// On a victory one more objective counts as finished, capped at the total.
						// For example, index 1 of 2 becomes 2, and index 2 of 2 stays 2.
						finishedObjectives = Mathf.Min(numObjectives, finishedObjectives + 1);
					}
					// Both counts are passed even when the key is [COMPLETE].
					DefenderField3.TextId(RoundResultsMenu.IsEndOfQuest ? "[COMPLETE]" : "[PROGRESS_N_OF_N]", finishedObjectives, numObjectives);
				}
			}
			else if (RoundResultsMenu.IsChallenge)
			{
				int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
				SetupKingdomIcon(kingdomId, DefenderImage);
				SetupKingdomBackground(kingdomId, DefenderBackground);

				DefenderName.TextId("[CHALLENGE]");
				
				KingdomBattle battle = GWGameState.Inst.CurrentBattle;
				DefenderField1.TextId(battle != null ? battle.Name : string.Empty);
				KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData (kingdomId);
				DefenderField2.TextId(kingdom != null ? kingdom.Name : string.Empty);

				DefenderField3.text = string.Empty;

				GWProgress kingdomProgData = GWGameState.Inst.UserData.GetKingdomProgressData(kingdomId);
				// Stars shown = status − 1, minus one more on a victory. For example, status 3
				// shows 1 star after a win and 2 after a loss. A zero or negative count hides
				// every star.
				int finalChallengeStatus = kingdomProgData != null ? kingdomProgData.GetBattleStatus(battle.ChallengeId) : 0;
				SetStarsVisible(finalChallengeStatus - 1 - (RoundResultsMenu.IsVictory ? 1 : 0));			
			}
			else if (RoundResultsMenu.IsExplore)
			{
				int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
				SetupKingdomIcon(kingdomId, DefenderImage);
				SetupKingdomBackground(kingdomId, DefenderBackground);
				
				DefenderName.TextId("[MINIGAME_EXPLORE]");
				
				KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData (kingdomId);
				DefenderField1.TextId(kingdom != null ? kingdom.Name : string.Empty);
				DefenderField2.text = string.Empty;
				DefenderField3.text = string.Empty;
			}
			else if (RoundResultsMenu.IsPvP)
			{
				if (GWGameState.Inst.PvPUserData != null)
				{
					// SetupHero puts the opponent's avatar on the defender side and clears
					// DefenderImage's texture.
					SetupHero(false, GWGameState.Inst.PvPUserData);
					SetupKingdomBackground(GWGameState.Inst.PvPUserData.HomeKingdomId, DefenderBackground);

					DefenderName.TextId(GWGameState.Inst.PvPUserData.Name);
					DefenderField1.TextId(HelperFunctions.FormatGuildName(GWGameState.Inst.PvPUserData.GuildName));
					DefenderField2.TextId("[LEVEL_NUMBER]", GWGameState.Inst.PvPUserData.Level);
					DefenderField3.TextId(GWGameState.Inst.IsCasual ? "[CASUAL]" : "[RANKED]");
				}
			}
			else if (RoundResultsMenu.IsArena)
			{
				if (GWGameState.Inst.PvPUserData != null)
				{
					SetupHero(false, GWGameState.Inst.PvPUserData);
					SetupKingdomBackground(GWGameState.Inst.PvPUserData.HomeKingdomId, DefenderBackground);
					
					DefenderName.TextId(GWGameState.Inst.PvPUserData.Name);
					DefenderField1.TextId(HelperFunctions.FormatGuildName(GWGameState.Inst.PvPUserData.GuildName));
					DefenderField2.TextId("[LEVEL_NUMBER]", GWGameState.Inst.PvPUserData.Level);

					// The battle number is wins plus losses. For example, 3 wins and 2 losses
					// gives 5.
					DefenderField3.TextId("[BATTLE_N]", GWGameState.Inst.UserData.ProgressArena.Wins + GWGameState.Inst.UserData.ProgressArena.Losses);
				}
			}
			else if (RoundResultsMenu.IsTreasureHunt)
			{
				SetupKingdomBackground(3029, DefenderBackground);
				SetCustomIcon (RewardType.TreasureMaps, DefenderImage);
				// Size is set explicitly to 180 × 180, the same size the shield-loading callbacks
				// use.
				DefenderImage.width = 180;
				DefenderImage.height = 180;
				DefenderName.TextId("[MINIGAME_3029]");
				DefenderField1.TextId("[TREASURE_HUNT_TURNS]", treasureMoves);
				DefenderField2.TextId("[TREASURE_HUNT_SCORE]", treasureScore);
			}
			else if (RoundResultsMenu.IsVault) 
			{
				SetupKingdomIconMinigameShield("Vault", DefenderImage);
				SetupKingdomBackground(3038, DefenderBackground);

				// Uses the troop's name when that troop data exists, and a localized fallback
				// otherwise.
				GWTroopData vaultTroop = GWTroopDataMgr.Inst.GetTroopData(6498);
				if (null != vaultTroop)
				{
					DefenderName.TextId(vaultTroop.Name);
				}
				else
				{
					DefenderName.TextId("[MINIGAME_VAULT]");
				}
				DefenderField1.TextId("[MINIGAME_VAULT]");
				DefenderField2.text = string.Empty;
				DefenderField3.text = string.Empty;
			}
			else if(RoundResultsMenu.IsDungeon)
			{
				SetupKingdomIconMinigameShield("Dungeon", DefenderImage);
				
				string backdropName =  "Dungeon";
				// The Dungeon and Delve backgrounds are loaded by a fixed name rather than through
				// kingdom data.
				HelperFunctions.SetTextureAndCalculateUVs(DefenderBackground, HelperFunctions.GetBackgroundTextureFilePath(backdropName) , backdropName, false); 

				var dungeonData = GWGameState.Inst.DungeonData;
				var dungeonBattle = dungeonData != null ? dungeonData.FindDungeonBattle(GWGameState.Inst.DungeonBattleId) : null;
				DefenderName.TextId("[DUNGEON]");
				if (dungeonBattle != null)
				{
					var enemyTroopData = GWTroopDataMgr.Inst.GetTroopData(dungeonBattle.DisplayTroopId);
					DefenderField1.TextId(enemyTroopData != null ? enemyTroopData.Name : string.Empty);
					// BattleIndex starts at zero, so one is added for display.
					DefenderField2.TextId("[BATTLE_N]", GWGameState.Inst.DungeonData.BattleIndex+1);
					DefenderField3.TextId(string.Empty);
				}
			}
			else if(RoundResultsMenu.IsDelve)
			{
				var delveData = GWGameState.Inst.GetCurrentDelveDataProgress();
				DefenderName.TextId("[DELVE]");
				string backdropName = "Delve";
				HelperFunctions.SetTextureAndCalculateUVs(DefenderBackground, HelperFunctions.GetBackgroundTextureFilePath(backdropName), backdropName, false);
				if(delveData != null)
				{
					SetupKingdomIcon(delveData.KingdomId, DefenderImage);
					DefenderField1.TextId(delveData.Name);

					// Starts at 1 and adds one per Complete room. For example, two completed rooms
					// show battle 3.
					var roomNumber = 1;
					var rooms = delveData.Rooms;
					if (rooms != null)
					{
						//count the lost rooms since they have all been revealed
						for(var i = 0; i < rooms.Length; ++i)
						{
							if(rooms[i] != null && rooms[i].Status == DelveRoomData.RoomStatus.Complete)
							{
								roomNumber++;
							}
						}
						
						var currentRoomName = string.Empty;
						// The index is bounds-checked, so a negative or too-large CurrentRoomIndex
						// leaves the room name empty.
						if (delveData.CurrentRoomIndex >= 0 && delveData.CurrentRoomIndex < rooms.Length)
						{
							var currentRoom = rooms[delveData.CurrentRoomIndex];
							if (currentRoom != null
								&&  currentRoom.RoomProgress != null 
								&& currentRoom.RoomProgress.RoomData != null)
							{
								currentRoomName = currentRoom.RoomProgress.RoomData.Name;
							}
						}
						DefenderField2.TextId(currentRoomName);
					}
					// Written even when Rooms is null, in which case it shows 1.
					DefenderField3.TextId("[BATTLE_N]", roomNumber);
				}
			}
			else if (RoundResultsMenu.IsLiveEvent)
			{
				LiveEventsData liveEvent = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);

				if (liveEvent != null)
				{
					// The type-based name drives both the background and the header key built
					// below.
					var backdropName = SetKingdomBackdrop.GetLiveEventsBackgroundName(liveEvent.Type);

					// Special cases for kingdom crest or shield
					switch(liveEvent.Type)
					{
						case LiveEventsData.EventType.Class:
							// The background uses the type-based name before backdropName is
							// replaced with "CLASS_EVENT". The background and the header therefore
							// use different names for class events.
							HelperFunctions.SetTextureAndCalculateUVs(DefenderBackground, HelperFunctions.GetBackgroundTextureFilePath(backdropName), backdropName, false);
							backdropName = "CLASS_EVENT";
							var classCode = GWUserData.GetClassCodeFromId(liveEvent.GachaTroop);
							DefenderImage.SetTextureName( HelperFunctions.GetClassShieldFilePath(), classCode, false, true, new Rect(0,0,0,0), () => {
								// Setting width and height modifies keepAspectRatio!!
								DefenderImage.FitInWidget(HelperFunctions.GetClassShieldFilePath(), classCode);
								DefenderImage.width = 180;
								DefenderImage.height = 180;
							});

							break;
						default:
							SetupKingdomIconMinigameShield(backdropName, DefenderImage);
							HelperFunctions.SetTextureAndCalculateUVs(DefenderBackground, HelperFunctions.GetBackgroundTextureFilePath(backdropName), backdropName, false);
							break;
					}
					
					// Builds the localization key by upper-casing the name and bracketing it. For
					// example, "CLASS_EVENT" becomes "[CLASS_EVENT]".
					DefenderName.TextId(string.Format("[{0}]", backdropName.SafeToString().ToUpperInvariant()));

					var liveEventStage = liveEvent.GetCurrentStageData();
					var topText = string.Empty;
					var middleText = string.Empty;
					var bottomText = string.Empty;

					if(liveEventStage != null)
					{
						// By default a victory adds one finished task.
						var addedScore = RoundResultsMenu.IsVictory ? 1 : 0;
						// When the stage has a negative Total, or the event is a Bounty, progress
						// comes from the current reward stage if one exists. The added score then
						// comes from the server-reported LiveEventScore whenever a results loader
						// exists.
						if (liveEventStage.Total < 0 || liveEvent.Type == LiveEventsData.EventType.Bounty)
						{
							LiveEventsReward reward = liveEvent.GetCurrentRewardStage();
							liveEventStage = reward != null ? reward : liveEventStage;

							if (GameResultsLoader != null)
							{
								addedScore = GameResultsLoader.RewardData.LiveEventScore;
							}
						}
						
						
						// Keeps progress within the stage total. For example, Current 4 plus 1
						// with Total 5 gives 5, and Current 5 plus 1 also stays at 5.
						int finishedTasks = Mathf.Clamp(liveEventStage.Current + addedScore, 0, liveEventStage.Total);
						if (liveEvent.Type == LiveEventsData.EventType.Class)
						{
							// Class events show the battle number and a position in the battle
							// cycle instead of the stage name.
							topText = LocalizationMgr.GetText("[BATTLE_N]", GWGameState.Inst.CurrentBattle.Id + 1);

							var stageCount = liveEvent.BattleArray.Length;
							var progress = liveEvent.GetProgress(LiveEventsData.ScoreType.IndividualBattlesWon);
							// The position in the cycle is wins modulo the number of battles. For
							// example, 7 wins with 3 battles gives 1, shown as "2 of 3".
							var stage = progress % stageCount;
							middleText = LocalizationMgr.GetText("[PROGRESS_N_OF_N]", stage + 1, stageCount);
						}
						else
						{
							topText = liveEventStage.Name;

							middleText = LocalizationMgr.GetText("[PROGRESS_N_OF_N]", finishedTasks, liveEventStage.Total);
						}

					}

					// Special cases for progress text
					if (liveEvent.Type == LiveEventsData.EventType.TowerOfDoom)
					{
						// Tower of Doom overrides the top and middle text with room data and adds
						// the floor number at the bottom.
						var tower = GWGameState.Inst.GetCurrentDelveDataProgress();

						if (tower != null)
						{
							var roomsCleared = 1;
							DelveRoomData[] rooms = tower.Rooms;
							var roomCount = 0;

							if (rooms != null)
							{
								//count the lost rooms since they have all been revealed
								for(var i = 0; i < rooms.Length; ++i)
								{
									if(rooms[i] != null && rooms[i].Status == DelveRoomData.RoomStatus.Complete)
									{
										roomsCleared++;
									}
								}
								// The count is at least the cleared value, so progress never reads
								// above its total. For example, 4 rooms all complete gives 5 of 5.
								roomCount = Mathf.Max(roomsCleared, rooms.Length);
								
								var currentRoomName = string.Empty;
								if (tower.CurrentRoomIndex >= 0 && tower.CurrentRoomIndex < rooms.Length)
								{
									var currentRoom = rooms[tower.CurrentRoomIndex];
									if (currentRoom != null
										&&  currentRoom.RoomProgress != null 
										&& currentRoom.RoomProgress.RoomData != null)
									{
										currentRoomName = currentRoom.RoomProgress.RoomData.Name;
									}
								}
								topText = currentRoomName;
							}
							middleText = LocalizationMgr.GetText("[PROGRESS_N_OF_N]", roomsCleared, roomCount);
							// CurrentBattleIndex starts at zero, so the floor shown is one higher.
							bottomText = LocalizationMgr.GetText("[FLOOR_N]",liveEvent.CurrentBattleIndex + 1);
						}
					}

					// Hide end of Invasion progress bar
					if (liveEvent.Type == LiveEventsData.EventType.Invasion && liveEvent.GetCurrentStage() == liveEvent.StageArray.Length - 1)
					{
						// On the last Invasion stage the middle field is deactivated. Its text is
						// still written below.
						DefenderField2.gameObject.SetActive(false);
					}
					
					// Texts are written last so that the special cases above can override the
					// stage text.
					DefenderField1.TextId(topText);
					DefenderField2.TextId(middleText);
					DefenderField3.TextId(bottomText);
				}
			}
			else if (GWGameState.Inst.UserData.IsBattleTutorial())
			{
				// Same objective count as the quest branch, but the tutorial shows progress in the
				// second field.
				QuestData questData = GWGameState.Inst.UserData.GetCurrentQuestData();
				if (null != questData)
				{
					SetupKingdomIcon(questData.KingdomId, DefenderImage);
					SetupKingdomBackground(questData.KingdomId, DefenderBackground);

					DefenderName.TextId("[TUTORIAL]");

					KingdomData kingdom = GWGameState.Inst.KingdomDataMgr.GetKingdomData(questData.KingdomId);
					DefenderField1.TextId(kingdom != null ? kingdom.Name : string.Empty);

					var numObjectives = 0;
					for (var i = 0; i < questData.Objectives.Length; i++)
					{
						numObjectives += questData.Objectives[i].Data > 0 ? 1 : 0;
					}
					
					var finishedObjectives = GWGameState.Inst.UserData.CurrentObjectiveIndex;
					if (RoundResultsMenu.IsVictory)
					{
						finishedObjectives = Mathf.Min(numObjectives, finishedObjectives + 1);
					}
					
					DefenderField2.TextId("[PROGRESS_N_OF_N]", finishedObjectives, numObjectives);
				}
			}
			else
			{
				// Any other case shows only the current kingdom's icon and background.
				var kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
				SetupKingdomIcon(kingdomId, DefenderImage);
				SetupKingdomBackground(kingdomId, DefenderBackground);
			}
		}

		/// <summary>
		/// Does nothing when userData is null. Otherwise each call instantiates a new avatar
		/// prefab, initializes it against the side's holder, and clears that side's flat image so
		/// only the avatar shows.
		/// </summary>
		void SetupHero(bool attacker, GWUserData userData)
		{
			if (userData != null)
			{
				Transform avatarHolder = attacker ? AttackerAvatarHolder : DefenderAvatarHolder;
				
				GameObject avatarContainer = GameObject.Instantiate(AvatarPrefab) as GameObject;
				Avatar avatarRef = avatarContainer.GetComponent<Avatar>();
				avatarRef.Init(userData, avatarHolder, AvatarXOffset, AvatarYOffset);
				avatarRef.transform.localScale = AvatarScale;
				avatarRef.ClipTorsoPct(AvatarClipTorsoPct);
				(attacker ? AttackerImage : DefenderImage).mainTexture = null;
			}
		}

		/// <summary>
		/// Leaves the background unchanged when the kingdom id has no data.
		/// </summary>
		void SetupKingdomBackground(int kingdomId, UITexture Image)
		{
			KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
			if (kingdomData != null) {
				HelperFunctions.SetTextureAndCalculateUVs (Image, HelperFunctions.GetBackgroundTextureFilePath (kingdomData.FileBase), kingdomData.FileBase, false);
			}
		}

		void SetCustomIcon(RewardType rewardType, UITexture Image)
		{
			IconTextureHelper.SetTextureFromType(rewardType, 0, Image);
		}

		/// <summary>
		/// Loads the shield synchronously with placeholders allowed. The callback refits the
		/// texture and then forces the size to 180 × 180.
		/// </summary>
		void SetupKingdomIcon(int kingdomId, UITexture Image)
		{
			KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData( kingdomId );
			if (kingdomData != null)
			{
				bool isAsync = false;
				bool usePlaceholders = true;
				Image.SetTextureName(HelperFunctions.GetKingdomShieldTextureFilePath(kingdomId), kingdomData.FileBase, isAsync, usePlaceholders, new Rect(0, 0, 0, 0), () => {
					Image.FitInWidget(HelperFunctions.GetKingdomShieldTextureFilePath(kingdomId), kingdomData.FileBase);
					Image.width = 180;
					Image.height = 180;
				});
			}
		}

		/// <summary>
		/// Same pattern as SetupKingdomIcon, but it picks a sprite by name from the generic shield
		/// texture.
		/// </summary>
		void SetupKingdomIconMinigameShield(string imageName, UITexture Image)
		{
			Image.SetTextureName(HelperFunctions.GetShieldTextureFilePath(true, 0), imageName, false, true, new Rect(0, 0, 0, 0), () => {
				Image.FitInWidget(HelperFunctions.GetShieldTextureFilePath(true, 0), imageName);
				Image.width = 180;
				Image.height = 180;
			});
		}

		/// <summary>
		/// Star i shows only when i &lt; numActive. Null entries are skipped.
		/// </summary>
		void SetStarsVisible(int numActive)
		{
			for(int i = 0; i < DefenderChallengeStars.Count; ++i)
			{ 
				UISprite starSprite = DefenderChallengeStars[i];
				if(starSprite)
				{
					starSprite.gameObject.SetActive(i < numActive);
				}
			}
		}

		/// <summary>
		/// Loads a troop texture. If it comes from an atlas, the callback maps the UV rect to the
		/// entry's top-left corner (UV origin is bottom-left, hence y = 1 − height). For example, a
		/// 1024 atlas with a 512 × 256 entry gives x 0, y 0.75, width 0.5, height 0.25. The widget
		/// is then sized 700 high, with its width from ScaledWidth / ScaledHeight × 700.
		/// </summary>
		IEnumerator LoadTroopImage( UITexture texture, GWTroopData troopData )
		{
			string filePath = HelperFunctions.GetTroopTextureFilePath(troopData.FileBase);
			
			yield return texture.SetTextureName(filePath, true, false, new Rect(0, 0, 0, 0), () => {

				GWTextureManager.Entry entry;
				GWTextureAtlas.Entry atlasEntry;
				bool entryExists = GWTextureManager.Inst.GetTextureAndAtlasEntries(filePath, troopData.FileBase, out entry, out atlasEntry);
				// Nothing is changed when the manager holds no entry for this path and name.
				if (!entryExists) { return; }

				if (atlasEntry != null)
				{
					Rect rect = new Rect(0, 0, 1, 1);
					
					float atlasWidth = texture.mainTexture.width;
					float atlasHeight = texture.mainTexture.height;
					
					rect.x = 0;
					rect.width = atlasEntry.Width / atlasWidth;
					rect.height = atlasEntry.Height / atlasHeight;
					rect.y = 1 - rect.height;
					
					texture.uvRect = rect;
					texture.SetDimensions((int)(atlasEntry.ScaledWidth / atlasEntry.ScaledHeight * 700), 700);
				}
			});
		}
	}	
	
	/// <summary>
	/// Shield and Nameplate belong to the intro only. Header is revealed after the intro, when
	/// AnimateElements fades it in.
	/// </summary>
	public UISprite Shield;
	public UILabel Nameplate;
	public UILabel Header;
	/// <summary>
	/// Covers the screen during the intro. AnimateElements fades it out and then deactivates it.
	/// </summary>
	public UITexture BlurBlocker;
	public UISprite[] BackgroundGradients;
	
	public GWButton ContinueButton;	
	public GWButtonCurrency RepeatButton;
	public GWButton RepeatContinueButton;
	/// <summary>
	/// Stays inactive until ActivateAndShowRepeatButtonGroup runs at the end of AnimateElements.
	/// </summary>
	public GameObject RepeatGroupParent;
	
	public AttackerAndDefender AttackerAndDefenderSection;
	public GameObject ResultsGroup;
	
	public ResourceCardManager CardManager;
		
	/// <summary>
	/// Init fills these loaders from GWLoaderMgr before the cards and the avatar panel read them.
	/// </summary>
	private GWSubmitResultLoader GameResultsLoader
	{
		get; set;
	}
	
	private GWSubmitLootLoader TreasureResultsLoader
	{
		get; set;
	}
	
	/// <summary>
	/// Null unless the menu opened at the end of a quest.
	/// </summary>
	private GWCompleteQuestLoader QuestResultsLoader
	{
		get; set;
	}

	/// <summary>
	/// Once set to true it stays true; both CheckIfWeaponUnlocked overloads return early when it is
	/// set.
	/// </summary>
	private bool WeaponUnlocked = false;
	
	private GWTroopData AttackerData
	{
		get; set;
	}
	
	private GWTroopData DefenderData
	{
		get; set;
	}
	
	private static bool IsVictory {get; set;}
	/// <summary>
	/// Apart from IsVictory, these are computed from GWGameState on every read. Their value
	/// therefore follows the game state at the moment of the read, not at Init.
	/// </summary>
	private static bool IsEndOfQuest { get { return !GWGameState.Inst.InBattle; } }
	private static bool IsQuestBattle { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Quest; } }
	private static bool IsChallenge { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Challenge; } }
	private static bool IsExplore { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Explore; } }
	private static bool IsPvP { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP; } }
	private static bool IsArena { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Arena; } }
	private static bool IsTreasureHunt { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Treasure; } }
	private static bool IsDungeon { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Dungeon; } }
	private static bool IsVault { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.Vault; } }
	private static bool IsLiveEvent { get { return GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents; } }
	private static bool IsDelve { get { return GWGameState.Inst.IsDelveMode(); } }

	private bool IsTutorial { get { return GWGameState.Inst.UserData.IsBattleTutorial() || (QuestResultsLoader != null && QuestResultsLoader.QuestId == 9012); } }
	
	private const float TIME_INSTANT		= 0.0f;
	private const float ALPHA_FULL 			= 1.0f;
	private const float INTRO_ANIMATION_TIME_SECS = 1.2f;
	private const float FIRST_GROUP_FADEIN_SECS = 0.15f;
	private const float ANIMATION_OFFSET_SECS = 0.1f;
	private const int SLIDEIN_OFFSET_PX = 220;
	private const float ALPHA_INVISIBLE = 0.0f;
	private const float OFFSCREEN_Y_VAL_PX = 2000.0f;
	private const float GRADIENT_MAX_ALPHA = 0.6f;
	private const float PLAYER_GROUP_FADEIN_SECS = 0.2f;
	private const float XP_BAR_ANIM_SECS = 0.2f;

	/// <summary>
	/// Static so that WaitForSecondsUnlessSkipIntro, which holds no menu reference, can read it.
	/// OnControllerEvent sets it during the intro.
	/// </summary>
	private static bool SkipIntro = false;
	public static bool IntroAnimationRunning {get; private set;}
	/// <summary>
	/// True from Init until either the repeat group appears or AnimateElements decides not to offer
	/// repeat. It switches the continue label between [SKIP] and [CONTINUE], and gates input.
	/// </summary>
	private static bool AnyAnimationRunning{get; set;}
	private static bool LevellingUp{get; set;}
	private static bool RewardAnimationsSkipped{get; set;}
	private bool Closing = false;

	private PuzzleTroop.TroopStatDataBundle PvPHighlightedTroop;

	private const int OFFSCREEN_PADDING_PX = 100;
	
	/// <summary>
	/// Order matters here. SetupElements moves the elements offscreen first. The flags, loaders and
	/// LevellingUp are set before SetupRewardCards and SetupAvatarInfo, because both read them. The
	/// coroutine starts last.
	/// </summary>
	public void Init(bool isVictory, int treasureMoves, int treasureScore, PuzzleTroop.TroopStatDataBundle pvpHighlightTroop )
	{		
		SetupElements();

		GWMenuSuperSystem.Inst.CloseSettingsMenu();
		GWMenuSystem.DisableSettingsMenu = true;
		
		IntroAnimationRunning = true;
		AnyAnimationRunning = true;
		SkipIntro = false;
		RewardAnimationsSkipped = false;

		PvPHighlightedTroop = pvpHighlightTroop;
				
		IsVictory = isVictory;
		
		TreasureResultsLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitLootLoader)) as GWSubmitLootLoader;
		GameResultsLoader = GWLoaderMgr.Inst.GetLoader(typeof(GWSubmitResultLoader)) as GWSubmitResultLoader;
		// The quest loader is fetched only when the battle is over.
		QuestResultsLoader = IsEndOfQuest ? GWLoaderMgr.Inst.GetLoader(typeof(GWCompleteQuestLoader)) as GWCompleteQuestLoader : null;
		LevellingUp = GWGameState.Inst.UserData.HasGainedLevel;
		
		SetupRewardCards();
		if (AttackerAndDefenderSection != null)
		{
			AttackerAndDefenderSection.SetupAvatarInfo(GameResultsLoader, TreasureResultsLoader, IsTutorial, treasureMoves, treasureScore);
		}	
		// Treasure hunts always get the loot shield, whatever the outcome.
		Shield.spriteName = IsTreasureHunt ? "loot_result_shield" : (IsVictory ? "victory_shield" : "defeat_shield");
		
		string headerText = GetHeaderText();
		
		Nameplate.TextId(headerText);
		
		Header.TextId(headerText);
		
		InitialSelectedElement = ContinueButton;
		SelectedElement = ContinueButton;
		
		StartCoroutine(AnimateElements(false));
	}

	/// <summary>
	/// End of quest takes priority over treasure hunt, which takes priority over the victory or
	/// defeat text.
	/// </summary>
	private string GetHeaderText()
	{
		if (IsEndOfQuest)
		{
			return "[QUEST_REWARDS]";
		}
		if (IsTreasureHunt)
		{
			return "[TREASURE_HUNT_COMPLETE]";
		}
		
		return IsVictory ? "[VICTORY]" : "[DEFEAT]";		
	}
	
	/// <summary>
	/// Caches unlock data first, because the branches read CachedUnlockList. Each mode prefers
	/// simple rewards when they exist and falls back to unlock data. A level-up card is appended,
	/// and the cards are sorted only after all of them have been created.
	/// </summary>
	private void SetupRewardCards()
	{
		GWGameState.Inst.CacheUnlockData();

		if (IsTreasureHunt)
		{
			if (TreasureResultsLoader)
			{
				if (TreasureResultsLoader.SimpleRewards != null) {
					// Duplicate rewards are collapsed first, then chaos orbs are consolidated,
					// before the cards are built.
					List<SimpleReward> simpleRewardList = HelperExtensions.ConsolidateChaosOrbs (HelperExtensions.CollapseSimpleRewards (TreasureResultsLoader.SimpleRewards));
					CardManager.AddCardsFromSimpleRewardList (simpleRewardList);
		
					List<UnlockData> unlockDataList = HelperExtensions.ConsolidateChaosOrbs (TreasureResultsLoader.UnlockData);
					CardManager.DebugCompareAllRewards (HelperExtensions.ConsolidateChaosOrbs (unlockDataList), simpleRewardList);
				} else {
					CardManager.AddCardsFromUnlockDataList (HelperExtensions.ConsolidateChaosOrbs (TreasureResultsLoader.UnlockData));
				}

				// Each link of the chain is null-checked, so null is passed when the loader has no
				// result.
				CardManager.AddCardsFromTreasureRewards(TreasureResultsLoader.LoadResult != null && TreasureResultsLoader.LoadResult.result != null ? TreasureResultsLoader.LoadResult.result.RewardData : null);
				// Adds an event points card only when the count is positive.
				if(TreasureResultsLoader.LootRewardData != null && TreasureResultsLoader.LootRewardData.EventPoints > 0 )
				{
					CardManager.CreateResourceCard(RewardType.EventPoints, TreasureResultsLoader.LootRewardData.EventPoints, 0, false, null);
				}
			}
		}
		else if (IsEndOfQuest)
		{
			if (QuestResultsLoader)
			{
				CardManager.AddCardsFromRewards(QuestResultsLoader.LoadResult.result.RewardData);
				if (null != QuestResultsLoader.LoadResult.result.SimpleRewardArray)
				{
					List<SimpleReward> simpleRewardList = HelperExtensions.ConsolidateChaosOrbs(HelperExtensions.CollapseSimpleRewards(QuestResultsLoader.LoadResult.result.SimpleRewardArray));
					CardManager.AddCardsFromSimpleRewardList(simpleRewardList);
					CheckIfWeaponUnlocked(QuestResultsLoader.LoadResult.result.SimpleRewardArray);

					List<UnlockData> unlockDataList = GWGameState.Inst.CachedUnlockList;
					CardManager.DebugCompareAllRewards(HelperExtensions.ConsolidateChaosOrbs(unlockDataList), simpleRewardList);
				}
				else
				{
					List<UnlockData> unlockDataList = GWGameState.Inst.CachedUnlockList;
					CardManager.AddCardsFromUnlockDataList(HelperExtensions.ConsolidateChaosOrbs(unlockDataList));
					CheckIfWeaponUnlocked(unlockDataList);
				}
			}
		}
		else
		{
			if (GameResultsLoader)
			{
				CardManager.AddCardsFromRewards(GameResultsLoader.RewardData);
				CardManager.AddCardsFromRankData(GameResultsLoader.RankData);
				List<UnlockData> unlockDataList = GWGameState.Inst.CachedUnlockList;
				if(null != GameResultsLoader.SimpleRewards)
				{
					List<SimpleReward> simpleRewardList = HelperExtensions.ConsolidateChaosOrbs(GameResultsLoader.SimpleRewards);
					CardManager.AddCardsFromSimpleRewardList(simpleRewardList);
					CheckIfWeaponUnlocked(GameResultsLoader.SimpleRewards);
					CardManager.DebugCompareAllRewards(HelperExtensions.ConsolidateChaosOrbs(unlockDataList), simpleRewardList);
				} 
				else if(null != unlockDataList)
				{
					CardManager.AddCardsFromUnlockDataList(HelperExtensions.ConsolidateChaosOrbs(unlockDataList));
					CheckIfWeaponUnlocked(unlockDataList);
				}
			}
		}

		// The level-up card carries the new level number.
		if (LevellingUp)
		{
			CardManager.CreateResourceCard(RewardType.LevelUp, GWGameState.Inst.UserData.LevelNew, 0, false);
		}
		
		CardManager.SortCardsAndAddToPanel();
	}

	/// <summary>
	/// Sets the flag when any unlock has a WeaponId above zero.
	/// </summary>
	private void CheckIfWeaponUnlocked(List<UnlockData> unlocks)
	{
		if (WeaponUnlocked) {
			return;
		}

		foreach (UnlockData data in unlocks) {
			if (data.WeaponId > 0) {
				WeaponUnlocked = true;
			}
		}
	}

	private void CheckIfWeaponUnlocked(SimpleReward[] rewards)
	{
		if (WeaponUnlocked) {
			return;
		}

		foreach (SimpleReward reward in rewards) {
			// Matches the reward type against "weapon" with ordinal, case-sensitive string
			// equality.
			if (reward.Type == "weapon") {
				WeaponUnlocked = true;
			}
		}
	}
	
	/// <summary>
	/// Puts the screen in its pre-intro state, from Init and again from ReplayAnimations.
	/// </summary>
	private void SetupElements()
	{
		Shield.gameObject.SetActive(true);
		BlurBlocker.gameObject.SetActive(true);
		Header.gameObject.SetActive(false);
		
		// A time of zero makes these fades take effect immediately.
		iTween.FadeTo(Shield.gameObject, ALPHA_FULL, TIME_INSTANT);
		iTween.FadeTo(Header.gameObject, ALPHA_INVISIBLE, TIME_INSTANT);
		if (!IsTreasureHunt)
		{
			Nameplate.gameObject.SetActive(true);
			iTween.FadeTo(Nameplate.gameObject, ALPHA_FULL, TIME_INSTANT);
		}
	
		// Places the shield just above the screen. For example, with a screen height of 1080 and a
		// shield height of 400, y = 1080 + 200 + 100 = 1380. The nameplate is placed the same
		// distance below.
		Shield.transform.localPosition = new Vector3(0, Screen.height + Shield.height * 0.5f + OFFSCREEN_PADDING_PX, 0);
		Nameplate.transform.localPosition = new Vector3(0, -(Screen.height + Nameplate.height * 0.5f + OFFSCREEN_PADDING_PX),0);
			
		BlurBlocker.alpha = ALPHA_FULL;
		foreach( UISprite gradient in BackgroundGradients)
		{
			gradient.alpha = ALPHA_INVISIBLE;
			
		}
		
		// Translate is relative, so each call adds another 2000 units. Every call must be matched
		// by the −2000 moves in AnimateElements, or the groups stay offscreen.
		ResultsGroup.transform.Translate( new Vector3(0, OFFSCREEN_Y_VAL_PX, 0) );
		CardManager.transform.Translate( new Vector3(0, OFFSCREEN_Y_VAL_PX, 0) );
		
		// The buttons stay hidden until AnimateElements reveals them.
		ContinueButton.gameObject.SetActive(false);
		RepeatGroupParent.SetActive(false);
	}

	private void UpdateCardControllerLinksDowns(GWMenuElement cardLinkDownElement)
	{
		// Only the three buttons are valid targets. Any other element, including null, leaves the
		// card links unchanged.
		if (cardLinkDownElement != ContinueButton && cardLinkDownElement != RepeatContinueButton && cardLinkDownElement != RepeatButton)
			return;

		foreach(ResourceCard card in CardManager.Cards)
		{
			card.LinkDown = cardLinkDownElement;
		}
	}

	/// <summary>
	/// Points all three buttons' LinkUp at one card. An empty card list or an out-of-range index
	/// changes nothing; AnimateElements passes Count − 1, which is −1 for no cards.
	/// </summary>
	private void SetCardControllerLinkUp(int dpadUpLinkCardIndex)
	{
		if (CardManager.Cards == null || CardManager.Cards.Count == 0)
			return;

		if (dpadUpLinkCardIndex < 0 || dpadUpLinkCardIndex >= CardManager.Cards.Count)
			return;

		ContinueButton.LinkUp = CardManager.Cards[dpadUpLinkCardIndex];
		RepeatContinueButton.LinkUp = CardManager.Cards[dpadUpLinkCardIndex];
		RepeatButton.LinkUp = CardManager.Cards[dpadUpLinkCardIndex];
	}
	
	/// <summary>
	/// Runs the full sequence: intro (skipped at end of quest), header and gradients, continue
	/// button, avatars, cards, and then the choice between repeat and continue. The flags are reset
	/// at the start so that a replay behaves like the first run.
	/// </summary>
	private IEnumerator AnimateElements(bool isReplay = false)
	{		
		IntroAnimationRunning = true;
		AnyAnimationRunning = true;
		SkipIntro = false;
		RewardAnimationsSkipped = false;
		
		if (IsEndOfQuest)
		{
			SkipIntro = true;
		}
		
		UpdateButtonText();

		if (!SkipIntro)
		{
			SoundManager.Inst.PlayByPath(IsVictory ? "Sounds/FX/Victory" : "Sounds/FX/Defeat");

			// Slides the shield down to y 85 and, after 0.3 s, the nameplate up to y −300.
			iTween.MoveTo(Shield.gameObject, iTween.Hash("isLocal", true, "y", 85f, "time", GRADIENT_MAX_ALPHA, "delay", ANIMATION_OFFSET_SECS, "easetype", iTween.EaseType.easeOutCubic));
			if (!IsTreasureHunt)
			{
				iTween.MoveTo(Nameplate.gameObject, iTween.Hash("isLocal", true, "y", -300f, "time", GRADIENT_MAX_ALPHA, "delay", 0.3f, "easetype", iTween.EaseType.easeOutCubic));
			}
			
			// Ends early as soon as SkipIntro is set.
			yield return new WaitForSecondsUnlessSkipIntro(INTRO_ANIMATION_TIME_SECS);
			
			iTween.FadeTo(Shield.gameObject, ALPHA_INVISIBLE, 0.3f);
			if (!IsTreasureHunt)
			{
				iTween.MoveTo(Nameplate.gameObject, iTween.Hash("isLocal", true, "y", 700f, "time", GRADIENT_MAX_ALPHA, "easetype", iTween.EaseType.easeInCubic));
				iTween.FadeTo(Nameplate.gameObject, iTween.Hash("alpha", ALPHA_INVISIBLE, "time", GRADIENT_MAX_ALPHA, "easetype", iTween.EaseType.easeInCubic));
			}
			iTween.FadeTo(BlurBlocker.gameObject, iTween.Hash("alpha", ALPHA_INVISIBLE, "time", GRADIENT_MAX_ALPHA, "easetype", iTween.EaseType.easeInCubic));
			
			yield return new WaitForSecondsUnlessSkipIntro(GRADIENT_MAX_ALPHA);
		}
		
		// Deactivated whether or not the intro ran, so a skipped intro leaves no intro elements on
		// screen.
		Shield.gameObject.SetActive(false);
		Nameplate.gameObject.SetActive(false);
		BlurBlocker.gameObject.SetActive(false);
		
		IntroAnimationRunning = false;
		
		// Cancels the +2000 offset applied in SetupElements.
		ResultsGroup.transform.Translate( new Vector3(0, -OFFSCREEN_Y_VAL_PX, 0) );
		Header.gameObject.SetActive(true);
		
		iTween.FadeTo(Header.gameObject, ALPHA_FULL, FIRST_GROUP_FADEIN_SECS);
		foreach( UISprite gradient in BackgroundGradients)
		{
			iTween.FadeTo(gradient.gameObject, GRADIENT_MAX_ALPHA, FIRST_GROUP_FADEIN_SECS);
		}

		ContinueButton.gameObject.SetActive(true);
		iTween.FadeTo(ContinueButton.gameObject, ALPHA_FULL, FIRST_GROUP_FADEIN_SECS);

		yield return new WaitForSeconds(ANIMATION_OFFSET_SECS);
		
		// Avatars
		yield return AttackerAndDefenderSection.AnimateTheseGuys();
		
		// Gives the avatars half a second before the cards arrive.
		yield return new WaitForSeconds(0.5f);
		
		// Cards
		CardManager.transform.Translate( new Vector3(0, -OFFSCREEN_Y_VAL_PX, 0) );
		// If skip was pressed earlier, the card animation does not run and only the no-rewards
		// check is shown.
		if (!RewardAnimationsSkipped)
		{
			CardManager.AnimateInResourceCards(CardManager.Cards, isReplay);
			// Polls every 0.3 s until the card manager reports that its animation has finished.
			while (CardManager.AnimationPlaying)
			{
				yield return new WaitForSeconds (0.3f);
			}
		}
		else
		{
			CardManager.ShowNoRewardsMessageIfNeeded(CardManager.Cards);
		}

		bool canRepeatChallenge = false;
		if (IsChallenge)
		{
			KingdomBattle challenge = GWGameState.Inst.CurrentBattle;
			ChallengeButtonInfo.ChallengeUnlockLevel unlockLevel = ChallengeButtonInfo.GetUnlockLevelFromKingdomBattle(challenge.KingdomId, challenge.ChallengeId);
			// && binds tighter than ||. Repeat is therefore allowed when the unlock level lies
			// strictly between LastChallenge and Starred3, or when the status-before check alone
			// holds.
			canRepeatChallenge = unlockLevel < ChallengeButtonInfo.ChallengeUnlockLevel.Starred3 && unlockLevel > ChallengeButtonInfo.ChallengeUnlockLevel.LastChallenge || GameResultsLoader.BattleStatusBefore == 6;
		}
		// Repeat is offered only for these modes and only once the user reaches the feature's
		// level.
		if ((IsTreasureHunt || IsExplore || canRepeatChallenge || IsVault) && GWGameState.Inst.UserData.Level >= GWGameState.Inst.Features.EnableRepeatBattleModesAfterLevel)
		{			
			SelectedElement = null;
			
			// Clears focus while Continue fades out. iTween then calls
			// ActivateAndShowRepeatButtonGroup by name on this object.
			iTween.FadeTo(ContinueButton.gameObject, iTween.Hash("alpha", ALPHA_INVISIBLE, "time", FIRST_GROUP_FADEIN_SECS, "oncomplete", "ActivateAndShowRepeatButtonGroup", "oncompletetarget", gameObject, "includechildren", false));

			
			if (IsTreasureHunt)
			{
				RepeatButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.TreasureMaps, GWGameState.Inst.EconomyModel.MiniGameCost3029_TreasureMaps), true );
			}
			else if (IsVault)
			{
				RepeatButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.VaultKeys, GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys), true );
			}
			else
			{
				// Explore and challenge repeats have no currency cost, so the button is simply
				// enabled.
				RepeatButton.Disabled = false;
			}
		}
		else
		{
			// Hide repeat
			AnyAnimationRunning = false;
			// AnyAnimationRunning is now false, so the label switches to [CONTINUE].
			UpdateButtonText();
		}

		// In the repeat case SelectedElement is null here, so the card links keep their previous
		// targets.
		UpdateCardControllerLinksDowns(SelectedElement);
		SetCardControllerLinkUp(CardManager.Cards.Count - 1);
		
		GWGameState.Inst.CheckForPetRescueNotification(false);
	}

	/// <summary>
	/// iTween calls this when the Continue fade finishes. Focus goes to the repeat button unless it
	/// is disabled, and animations are then marked as finished.
	/// </summary>
	private void ActivateAndShowRepeatButtonGroup()
	{
		RepeatGroupParent.SetActive(true);
		iTween.FadeTo(RepeatGroupParent.gameObject, iTween.Hash("alpha", ALPHA_FULL, "time", FIRST_GROUP_FADEIN_SECS, "includechildren", false));
		
		if (RepeatButton.Disabled)
		{
			SelectedElement = RepeatContinueButton;
		}
		else
		{
			SelectedElement = RepeatButton;
		}
		
		AnyAnimationRunning = false;
	}

	public void UpdateButtonText()
	{
		if (ContinueButton != null && ContinueButton.Label != null )
		{
			ContinueButton.Label.TextId( AnyAnimationRunning ? "[SKIP]" : "[CONTINUE]");
		}
	}
	
	/// <summary>
	/// Resets the rewards-skip flag and restores the offscreen layout, then replays everything
	/// after a 1 s delay, with the replay flag passed through to the card animation.
	/// </summary>
	public void ReplayAnimations()
	{	
		RewardAnimationsSkipped = false;
		SetupElements();
		if (AttackerAndDefenderSection != null)
		{
			AttackerAndDefenderSection.SetInitialPositions();
		}
		
		StartCoroutine(RunAnimations(true));
	}
	
	public IEnumerator RunAnimations(bool isReplay = false)
	{
		yield return  new WaitForSeconds(1.0f);
		
		StartCoroutine(AnimateElements(isReplay));
	}
	
	/// <summary>
	/// Forwards the skip to the card manager only once, and only while animations run. The flag is
	/// set regardless, so AnimateElements takes the no-animation path if it has not reached the
	/// cards yet.
	/// </summary>
	public void SkipRewardAnimations()
	{
		if (!RewardAnimationsSkipped && CardManager && AnyAnimationRunning)
		{
			CardManager.SkipRunningAnimation();
		}
		RewardAnimationsSkipped = true;
	}

	/// <summary>
	/// During the intro, confirm and back only skip it. Afterwards, back acts like Continue and
	/// confirm goes to the base menu. D-pad input is consumed while any animation runs. Otherwise
	/// Up re-links the cards' LinkDown to the selected button, and Down from a card points the
	/// buttons' LinkUp back at that card.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if(controllerEvent.IsConfirmButton || controllerEvent.IsBackButton)
		{
			if (IntroAnimationRunning)
			{
				SkipIntro = true;
				return true;
			}
			else
			{
				if (controllerEvent.IsBackButton)
				{
					OnContinuePressed();
					return true;
				}
				else
				{
					return base.OnControllerEvent(controllerEvent);
				}
			}
		}
		else if (controllerEvent.IsDPadButton)
		{
			if (AnyAnimationRunning)
				return true;

			if (controllerEvent.Button == GameController.Buttons.DPadUp)
			{
				UpdateCardControllerLinksDowns(SelectedElement);
			}
			else if (controllerEvent.Button == GameController.Buttons.DPadDown)
			{
				int selectedCardIndex = CardManager.Cards.FindIndex(el => el == SelectedElement);
				if (selectedCardIndex >= 0)
				{
					SetCardControllerLinkUp(selectedCardIndex);
				}
			}
		}

		return base.OnControllerEvent(controllerEvent);
	}

	/// <summary>
	/// Toggles the world map's battle tutorial overlay when a WorldMap menu is open, then closes
	/// without repeating.
	/// </summary>
	public override void CloseMenu()
	{
		WorldMap worldMap = GWMenuSuperSystem.Inst.PrimaryMenuSystem.FindMenuByType(typeof(WorldMap)) as WorldMap;
		
		if (worldMap != null)
		{
			worldMap.ToggleBattleTutorialOverlay();
		}
		
		CloseMenu(false);
	}
	
	public void CloseMenu(bool repeatBattle)
	{		
		// The cards are disabled first so that they take no more input while closing.
		CardManager.SetAllCardsDisabled(true);
		
		// Runs on GWGameState rather than on this menu, so the coroutine is tied to that object
		// instead of this one.
		GWGameState.Inst.StartCoroutine( OnCloseUI(repeatBattle) );
	}	
	
	/// <summary>
	/// While a special card animation plays, the press is ignored. Otherwise it either skips the
	/// running animations or closes the menu.
	/// </summary>
	public void OnContinuePressed()
	{
		if (AnyAnimationRunning)
		{
			if (!CardManager.SpecialCardAnimationPlaying)
			{
				SkipRewardAnimations();
			}
		}
		else
		{
			if (!CardManager.SpecialCardAnimationPlaying)
			{
				CloseMenu();
			}
		}
	}
	
	/// <summary>
	/// A press during animations only skips them and clears the flag, so the next press closes the
	/// menu in repeat mode.
	/// </summary>
	public void OnRepeatButtonPressed()
	{
		if (AnyAnimationRunning)
		{
			SkipRewardAnimations();
			AnyAnimationRunning = false;
		}
		else
		{
			CloseMenu(true);
		}
	}
	
	public delegate void GoToNextScreenFunction();
	
	private void FadeOutScreen()
	{
		if (Panel)
		{
			// Fades the panel from its current alpha to invisible over 0.3 s.
			HelperFunctions.FadePanel(Panel, Panel.alpha, ALPHA_INVISIBLE, 0.3f, -1);
		}
	}

	/// <summary>
	/// Returns false for anything other than a quest battle, and true for a battle partway through
	/// a quest. At the end of a quest it returns false for a tutorial, below the repeat level, for
	/// the last quest in line, or when the quest just played is the last released quest of the
	/// kingdom.
	/// </summary>
	private bool ShouldReturnToQuestMenu()
	{
		if (!IsQuestBattle) { return false; }
		
		if (IsTutorial && IsEndOfQuest) { return false; }
		
		if (IsEndOfQuest)
		{			
			// If repeating quests is disabled, do not return to quest
			if (GWGameState.Inst.UserData.Level < GWGameState.Inst.Features.EnableRepeatBattleModesAfterLevel)
			{
				return false;
			}
			
			// if server told client last quest was just completed, do not return to quest, move to next kingdom
			if (QuestResultsLoader && QuestResultsLoader.LoadResult.result.IsLastQuestInLine)
			{
				return false;
			}
			
			// if the quest we just played is the last one we own, do not return to quest
			List<QuestData> quests = GWGameState.Inst.QuestDataMgr.GetKingdomQuests(GWGameState.Inst.UserData.CurrentKingdomId);
			if (null != quests)
			{
				QuestData finalQuestData = null;
				// Walks back from the last quest to the first released one. If none is released,
				// the loop ends on quests[0].
				for (var i = quests.Count - 1; i >= 0; --i)
				{
					finalQuestData = quests[i];
					if (finalQuestData != null && GWGameState.Inst.EconomyModel.IsClassReleased(finalQuestData.Id))
					{
						break;
					}
				}

				if (finalQuestData != null && QuestResultsLoader != null && QuestResultsLoader.QuestId == finalQuestData.Id)
				{
					return false;
				}
			}
		}

		return true;
	}

	private GoToNextScreenFunction GetNextScreenFunction(bool repeatBattleMode)
	{
		var shouldReturnToQuestMenuOnComplete = ShouldReturnToQuestMenu();

		// In repeat mode each repeatable mode goes back to the map and starts the same activity
		// again. Every other case, including repeat in another mode, goes to ReturnToMapOrQuest
		// with the value computed above.
		if (repeatBattleMode)
		{
			if (IsExplore)
			{
				return delegate
				{	
					GWMenuSuperSystem.Inst.ReturnToMapAndStartExplore();	
				};
			}
			if (IsChallenge)
			{
				return delegate
				{
					GWMenuSuperSystem.Inst.ReturnToMapAndStartChallenge(GWGameState.Inst.CurrentBattle);
				};
			}
			if (IsTreasureHunt)
			{
				return delegate
				{
					GWMenuSuperSystem.Inst.ReturnToMapAndStartTreasureHunt();	
				};
			}
			if (IsVault)
			{
				return delegate
				{
					GWMenuSuperSystem.Inst.ReturnToMapAndStartVault();	
				};
			}
		}
		
		return delegate
		{
			GWMenuSuperSystem.Inst.ReturnToMapOrQuest(shouldReturnToQuestMenuOnComplete);
		};
	}
	
	/// <summary>
	/// The Closing flag makes a second close return at once. The steps run in order: chaos orb
	/// contents, clearing unlock data, level-up, PvP rank, then showing unlocks or calling
	/// nextFunc. The settings menu is re-enabled at the end.
	/// </summary>
	private IEnumerator OnCloseUI(bool repeatBattleMode)
	{
		if (Closing)
		{
			yield break;
		}
		Closing = true;
		// The next screen is chosen by this battle's mode now: a level-up's mastery choice below returns to the
		// map, which resets the mode to Quest.
		var nextFunc = GetNextScreenFunction(repeatBattleMode);
		
		// Treasure hunts take unlocks and simple rewards from the loot loader; other modes use the
		// cached unlocks and the results loader.
		UnlockData[] unlockData = IsTreasureHunt && TreasureResultsLoader ? TreasureResultsLoader.UnlockData : GWGameState.Inst.CachedUnlockList.ToArray();
		SimpleReward[] simpleRewards = IsTreasureHunt && TreasureResultsLoader ? TreasureResultsLoader.SimpleRewards : GameResultsLoader.SimpleRewards;
		yield return GWMenuSuperSystem.Inst.TryLaunchChaosOrbContentsMenu(unlockData, simpleRewards);
		
		RevealChaosOrbContentsMenu chaosOrbContentMenu = GWMenuSuperSystem.Inst.PrimaryMenuSystem.GetTopMenu() as RevealChaosOrbContentsMenu;
		while (null != chaosOrbContentMenu)
		{
			yield return null;
		}

		// Runs after the chaos orb menu has received the unlock data above.
		GWGameState.Inst.ClearUnlockData();
		
		if (LevellingUp)
		{
			// Up to the last mastery-choice level, the level-up menu opens once its backdrop
			// textures are preloaded. Above that level, the level-up request is sent directly
			// under a loading screen.
			if (GWGameState.Inst.UserData.LevelNew <= GWGameState.Inst.Features.Last_Mastery_Choice_Hero_Level) {
				FadeOutScreen ();

				// Builds one texture path per stat row of the level-up prefab.
				string[] assetNames = new string[GWMenuSuperSystem.Inst.LevelUpMenuPrefab.StatRows.Count];
				for (int i = 0; i < GWMenuSuperSystem.Inst.LevelUpMenuPrefab.StatRows.Count; i++) {
					assetNames [i] = HelperFunctions.GetTroopCardTextureFilePath (HelperFunctions.GetHeroBackdropTextureName (GWMenuSuperSystem.Inst.LevelUpMenuPrefab.StatRows [i].KingdomFilebase));
				}

				yield return GWTextureManager.Inst.PreloadTextures (assetNames);

				GWMenuSuperSystem.Inst.LaunchLevelUp (GetOldUserStats (), GetNewUserStats (), true, IsQuestBattle);

				// Checks every frame until both the level-up menu and the mastery choice menu are
				// closed.
				while (MenuSystem.FindMenuByType (typeof(LevelUpMenu)) != null || MenuSystem.FindMenuByType (typeof(MasteryChoiceMenu)) != null) {
					yield return HelperFunctions.waitForEndOfFrame;
				}

			}
			else
			{
				yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWSubmitLevelupLoader.DoRequest(-1));
			}
		}

		// The PvP rank menu appears only when the mode is PvP and rank data exists, and the method
		// waits until it closes.
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP && GWGameState.Inst.RankData != null) {
			FadeOutScreen ();
			yield return GWMenuSuperSystem.Inst.LaunchPvPRankMenu (PvPHighlightedTroop);

			while (MenuSystem.FindMenuByType (typeof(PvPRankMenu)) != null) {
				yield return HelperFunctions.waitForEndOfFrame;
			}
		}
		
		if (null != nextFunc)
		{
			bool showingAnotherMenu = false;

			var levelUpLoader = GWSubmitLevelupLoader.Inst;
			// If the level-up request returned simple rewards, those are shown first. Otherwise,
			// if queued unlocks exist after a level-up, they are shown. Either way nextFunc runs
			// from the menu's callback. showingAnotherMenu ensures nextFunc is not also called
			// directly.
			if (LevellingUp && null != levelUpLoader && levelUpLoader.LoadResult != null && levelUpLoader.LoadResult.result != null
					&& levelUpLoader.LoadResult.result.SimpleRewardArray != null && levelUpLoader.LoadResult.result.SimpleRewardArray.Length > 0)
			{
				FadeOutScreen();
				GWMenuSuperSystem.Inst.ShowAllUnlocks(levelUpLoader.LoadResult.result.SimpleRewardArray, false, true, null, ()=>{
					nextFunc();	
				});
				showingAnotherMenu = true;
			}
			else
			{
				var unlocksDataAlreadyShown = GWGameState.Inst.UnlockData;
				if (LevellingUp && null != unlocksDataAlreadyShown && unlocksDataAlreadyShown.Count > 0 && unlocksDataAlreadyShown.Peek() != null)
				{
					FadeOutScreen();
					GWMenuSuperSystem.Inst.ShowAllUnlocks(null, false, true, null, ()=>{
						nextFunc();	
					});
					showingAnotherMenu = true;
				}
			}
			
			if (!showingAnotherMenu)
			{
				nextFunc();	
			}
		}
		else
		{
			Debug.LogError("No next function defined after returning from RoundResults menu");
		}
		
		// Runs after nextFunc has been called or handed to a callback, which reopens settings and
		// allows another close.
		GWMenuSystem.DisableSettingsMenu = false;
		Closing = false;
	}
	/// <summary>
	/// Stats before and after the level-up, passed to LaunchLevelUp.
	/// </summary>
	private LevelUpMenu.StatGroup GetOldUserStats()
	{
		return new LevelUpMenu.StatGroup(GWGameState.Inst.UserData.Attack, GWGameState.Inst.UserData.Armor, GWGameState.Inst.UserData.SpellPower, GWGameState.Inst.UserData.MaxHealth);
	}
	
	private LevelUpMenu.StatGroup GetNewUserStats()
	{
		return new LevelUpMenu.StatGroup(GWGameState.Inst.UserData.AttackNew, GWGameState.Inst.UserData.ArmorNew, GWGameState.Inst.UserData.SpellPowerNew, GWGameState.Inst.UserData.MaxHealthNew);
	}
	
	/// <summary>
	/// Yield instruction that waits like WaitForSeconds on scaled Time.time but stops as soon as
	/// SkipIntro is set. For example, starting at 10 s with 1.2 s, it waits until 11.2 s unless a
	/// skip arrives first.
	/// </summary>
	public class WaitForSecondsUnlessSkipIntro : CustomYieldInstruction
	{
		float numSeconds;
		float startTime;
		
		public WaitForSecondsUnlessSkipIntro(float numSeconds)
		{
			startTime = Time.time;
			this.numSeconds = numSeconds;
		}	

		public override bool keepWaiting
		{
			get
			{
				bool isStillWaiting = (((Time.time - startTime) < numSeconds) && !SkipIntro);
				return isStillWaiting;
			}
		}
	}
}

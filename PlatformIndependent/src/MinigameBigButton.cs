/*
 * Sets up the large minigame and event buttons and builds the data that describes them. Each
 * static Populate method checks whether one minigame or live event is open and, if so, appends one
 * data entry with text keys, a troop for the icon, a background, a priority, a click action and an
 * optional cost. SetupBigButton then applies one entry to a button: it sets the text and click
 * handler, loads the background and troop icon textures in parallel, and sets HasLoaded once they
 * finish. AnimateIn fades the button's widgets in one after another.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class MinigameBigButton : BaseChoiceButton
{
	/// <summary>
	/// Describes one big button. TroopId picks the icon through the ranges in
	/// GetFileNamesForTroopId. The Populate methods set Priority to values from 1 to 7, and to 100
	/// for the default button.
	/// </summary>
	public class MinigameBigButtonData
	{
		public string HeadingText;

		public string SubtitleText;

		public int TroopId;

		public int Priority;

		public string BackgroundFileName;

		public string BackgroundFileBase;

		/// <summary>
		/// Applied to the background texture once it has loaded; the Rect holds position and then
		/// size, in UV space.
		/// </summary>
		public Rect BackgroundUVRect;

		/// <summary>
		/// When this is null, SetupBigButtonAsync leaves the button's existing click handlers
		/// untouched.
		/// </summary>
		public Action OnClickCallback;

		public bool Disabled;

		public List<GWButtonCurrency.RewardCost> CurrencyCost;
	}

	private const int TROOP_ID_MINOGOR = 6304;

	/// <summary>
	/// Delay before the first widget starts fading in AnimateIn.
	/// </summary>
	public float AnimationStartTime;

	/// <summary>
	/// Added to the delay after each active widget, which staggers the fades.
	/// </summary>
	public float AnimatedElementsDelayTime;

	public UIWidget[] AnimatedElements;

	public GWSizer DescriptionSizer;

	/// <summary>
	/// Runs the setup on GWGameState.Inst, so the coroutine's lifetime follows that object rather
	/// than this button.
	/// </summary>
	public Coroutine SetupBigButton(MinigameBigButton.MinigameBigButtonData bigButtonInfo)
	{
		return GWGameState.Inst.StartCoroutine(this.SetupBigButtonAsync(bigButtonInfo));
	}

	public IEnumerator SetupBigButtonAsync(MinigameBigButton.MinigameBigButtonData bigButtonInfo)
	{
		// A null entry ends the coroutine at once and leaves HasLoaded unset.
		if (bigButtonInfo == null)
		{
			yield break;
		}
		this.Heading.TextId(bigButtonInfo.HeadingText);
		this.Description.TextId(bigButtonInfo.SubtitleText);
		this.Button.Init(this.Parent);
		this.Button.Disabled = bigButtonInfo.Disabled;
		if (bigButtonInfo.CurrencyCost != null)
		{
			this.Button.SetCurrencies(bigButtonInfo.CurrencyCost.ToArray(), false);
		}
		if (bigButtonInfo.OnClickCallback != null)
		{
			// Kept per setup call. Every click closes the menu, but the callback runs only on the
			// first click.
			bool clicked = false;
			// Set replaces any handlers already on OnClick, so a reused button keeps only the
			// latest callback.
			EventDelegate.Set(this.Button.OnClick, delegate()
			{
				this.Menu.CloseMenu();
				if (clicked)
				{
					return;
				}
				if (bigButtonInfo.OnClickCallback != null)
				{
					bigButtonInfo.OnClickCallback();
				}
				clicked = true;
			});
		}
		if (this.Parent != null)
		{
			this.Button.ParentDragScrollView = this.Parent.GetComponentInChildren<UIDragScrollView>();
		}
		List<Coroutine> coroutineList = new List<Coroutine>();
		// Both names must be set to load a background. The default button leaves them null when
		// its kingdom is missing, so no background loads for it.
		if (bigButtonInfo.BackgroundFileName != null && bigButtonInfo.BackgroundFileBase != null)
		{
			string tmpFileName = bigButtonInfo.BackgroundFileName;
			string tmpFileBase = bigButtonInfo.BackgroundFileBase;
			// The UV rect is applied in the completion callback, after the texture has been
			// assigned.
			coroutineList.Add(this.Background.SetTextureName(tmpFileName, tmpFileBase, false, true, default(Rect), delegate
			{
				this.Background.uvRect = bigButtonInfo.BackgroundUVRect;
			}, false));
		}
		// Zero, negative or unknown ids give null, and no icon is loaded.
		AssetBundleLink? troopFileData = MinigameBigButton.GetFileNamesForTroopId(bigButtonInfo.TroopId);
		if (troopFileData != null)
		{
			AssetBundleLink fileData = troopFileData.Value;
			// These branches repeat the ranges of GetFileNamesForTroopId. Class shields are
			// centred, while pet and troop art is anchored bottom-left.
			if (bigButtonInfo.TroopId >= HeroClassData.BASE_CLASS_ID)
			{
				coroutineList.Add(this.Icon.SetTextureName(fileData.FileName, fileData.FileBase, false, false, default(Rect), delegate
				{
					this.Icon.FitInWidget(fileData.FileName, fileData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, false);
				}, false));
			}
			else if (bigButtonInfo.TroopId >= 13000 && bigButtonInfo.TroopId <= 13999)
			{
				coroutineList.Add(this.Icon.SetTextureName(fileData.FileName, fileData.FileBase, false, false, default(Rect), delegate
				{
					this.Icon.FitInWidget(fileData.FileName, fileData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, false);
				}, false));
			}
			else if (bigButtonInfo.TroopId > 0 && bigButtonInfo.TroopId <= 12999)
			{
				coroutineList.Add(this.Icon.SetTextureName(fileData.FileName, fileData.FileBase, false, false, default(Rect), delegate
				{
					this.Icon.FitInWidget(fileData.FileName, fileData.FileBase, GWTextureManager_UITextureExtensions.HorizontalAnchor.Left, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, false);
				}, false));
			}
		}
		// All loads were started above, so waiting on them in turn takes only as long as the
		// slowest one.
		for (int i = 0; i < coroutineList.Count; i++)
		{
			yield return coroutineList[i];
		}
		// Runs only after every load has finished, just before HasLoaded is set.
		if (this.DescriptionSizer)
		{
			this.DescriptionSizer.ForceRefresh();
		}
		this.HasLoaded = true;
	}

	/// <summary>
	/// Maps a troop id to its texture. Ids at or above BASE_CLASS_ID are hero classes, using the
	/// class shield file with the class code as base; 13000–13999 are pets, and 1–12999 are troops.
	/// The class check comes first, so it wins if BASE_CLASS_ID overlaps the other ranges. Returns
	/// null when the id fits no range or its data is not found.
	/// </summary>
	public static AssetBundleLink? GetFileNamesForTroopId(int troopid)
	{
		AssetBundleLink? result = null;
		if (troopid >= HeroClassData.BASE_CLASS_ID)
		{
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(troopid);
			if (heroClass != null)
			{
				string classShieldFilePath = HelperFunctions.GetClassShieldFilePath();
				string code = heroClass.Code;
				result = new AssetBundleLink?(new AssetBundleLink
				{
					FileName = classShieldFilePath,
					FileBase = code
				});
			}
		}
		else if (troopid >= 13000 && troopid <= 13999)
		{
			PetData petData = PetDataMgr.Inst.GetPetData(troopid);
			if (petData != null)
			{
				string petTextureFilePath = HelperFunctions.GetPetTextureFilePath(petData.FileBase);
				result = new AssetBundleLink?(new AssetBundleLink
				{
					FileName = petTextureFilePath,
					FileBase = petData.FileBase
				});
			}
		}
		else if (troopid > 0 && troopid <= 12999)
		{
			GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(troopid);
			if (troopData != null)
			{
				string troopTextureFilePath = HelperFunctions.GetTroopTextureFilePath(troopData.FileBase);
				result = new AssetBundleLink?(new AssetBundleLink
				{
					FileName = troopTextureFilePath,
					FileBase = troopData.FileBase
				});
			}
		}
		return result;
	}

	/// <summary>
	/// Hides each active widget and fades it in over 0.2 s, each fade starting
	/// AnimatedElementsDelayTime after the previous one. Null or inactive widgets are skipped and
	/// add no delay. Returns the delay after the last fade begins: a start of 0.1, a step of 0.05
	/// and three active widgets give fades at 0.1, 0.15 and 0.2 and a result of 0.25.
	/// </summary>
	public float AnimateIn()
	{
		float delay = this.AnimationStartTime;
		for (int i = 0; i < this.AnimatedElements.Length; i++)
		{
			UIWidget widget = this.AnimatedElements[i];
			if (widget && widget.isActiveAndEnabled)
			{
				widget.alpha = 0f;
				HelperFunctions.FadeWidget(widget, 0f, 1f, 0.2f, delay, null, null, null);
				delay += this.AnimatedElementsDelayTime;
			}
		}
		return delay;
	}

	/// <summary>
	/// Adds nothing if the arena is unavailable. Otherwise it adds a free continue button while a
	/// run is in progress, or a new-run button that costs gold.
	/// </summary>
	public static void PopulateArenaBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		if (!GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Arena, -1))
		{
			return;
		}
		bool arenaInProgress = GWGameState.Inst.UserData.IsArenaInProgress();
		if (arenaInProgress)
		{
			int[] arenaTroops = GWGameState.Inst.UserData.ArenaTroops;
			int troopId = 0;
			if (arenaTroops.Length > 0)
			{
				// Picks a random arena troop. If it is below MIN_TROOP_NUMBER, the next slot is
				// tried, wrapping to 0; if that one also fails, troopId becomes 0, which gives no
				// icon.
				int index = UnityEngine.Random.Range(0, arenaTroops.Length);
				troopId = arenaTroops[index];
				if (troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
				{
					index = (index + 1) % arenaTroops.Length;
					troopId = arenaTroops[index];
				}
				if (troopId < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
				{
					troopId = 0;
				}
			}
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[MINIGAME_3000]",
				SubtitleText = "[CONTINUE_ARENA_LONG]",
				TroopId = troopId,
				Priority = 5,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Arena"),
				BackgroundFileBase = "Arena",
				BackgroundUVRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					ChoiceMenuLayoutData.LoadArena();
				},
				Disabled = false
			});
		}
		else
		{
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[MINIGAME_3000]",
				SubtitleText = "[MINIGAME_3000_DESCRIPTION]",
				TroopId = TROOP_ID_MINOGOR,
				Priority = 7,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Arena"),
				BackgroundFileBase = "Arena",
				BackgroundUVRect = new Rect(new Vector2(0.18f, 0.46f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					ChoiceMenuLayoutData.LoadArena();
				},
				Disabled = false,
				CurrencyCost = new List<GWButtonCurrency.RewardCost>
				{
					new GWButtonCurrency.RewardCost(RewardType.Gold, GWGameState.Inst.EconomyModel.MiniGameCost3000_Gold)
				}
			});
		}
	}

	public static void PopulateTreasureHuntBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		// Shown only when treasure hunt is available and the player holds at least the map cost.
		if (GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.TreasureHunt, -1) && GWGameState.Inst.UserData.TreasureMaps >= GWGameState.Inst.EconomyModel.MiniGameCost3029_TreasureMaps)
		{
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[MINIGAME_3029]",
				SubtitleText = "[MINIGAME_3029_DESCRIPTION]",
				TroopId = 6084,
				Priority = 6,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("TreasureHunt"),
				BackgroundFileBase = "TreasureHunt",
				BackgroundUVRect = new Rect(new Vector2(0.02f, 0.45f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					GWMenuSuperSystem.Inst.LaunchTreasureHuntMinigame();
				},
				Disabled = false,
				CurrencyCost = new List<GWButtonCurrency.RewardCost>
				{
					new GWButtonCurrency.RewardCost(RewardType.TreasureMaps, GWGameState.Inst.EconomyModel.MiniGameCost3029_TreasureMaps)
				}
			});
		}
	}

	public static void PopulateVaultBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		// Same rule as treasure hunt, using vault keys instead of maps.
		if (GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Vault, -1) && GWGameState.Inst.UserData.VaultKeys >= GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys)
		{
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[MINIGAME_VAULT]",
				SubtitleText = "[VAULT_BIG_BUTTON_TEXT]",
				TroopId = 6498,
				Priority = 3,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Vault"),
				BackgroundFileBase = "Vault",
				BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					GWMenuSuperSystem.Inst.LaunchVaultBattle();
				},
				Disabled = false,
				CurrencyCost = new List<GWButtonCurrency.RewardCost>
				{
					new GWButtonCurrency.RewardCost(RewardType.VaultKeys, GWGameState.Inst.EconomyModel.MiniGameCostVault_VaultKeys)
				}
			});
		}
	}

	public static void PopulateDungeonBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		// Requires dungeon data whose BattleIndex runs from 0 up to NUM_DUNGEON_BATTLES_PER_DAY
		// minus one; the current boss troop supplies the icon.
		if (GWGameState.Inst.UserData.IsMiniGameAvailable(Minigame.Dungeon, -1) && GWGameState.Inst.DungeonDataSmall != null && GWGameState.Inst.DungeonDataSmall.BattleIndex >= 0 && GWGameState.Inst.DungeonDataSmall.BattleIndex < DungeonData.NUM_DUNGEON_BATTLES_PER_DAY)
		{
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[DUNGEON]",
				SubtitleText = "[DUNGEON_BIG_BUTTON_TEXT]",
				TroopId = GWGameState.Inst.DungeonDataSmall.CurrentBossTroopId,
				Priority = 4,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Dungeon"),
				BackgroundFileBase = "Dungeon",
				BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					GWMenuSuperSystem.Inst.LaunchDungeonMenu();
				},
				Disabled = false
			});
		}
	}

	public static void PopulateBountyBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		// The event counts as live only strictly between its start and end times, both in
		// milliseconds and compared with server time, and only while it is not completed.
		LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Bounty);
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		if (liveEventStartEndTime != null && liveEventStartEndTime.EndDateMilliseconds > currentServerTime && liveEventStartEndTime.StartDateMilliseconds < currentServerTime && !liveEventStartEndTime.Completed)
		{
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = "[BOUNTY]",
				SubtitleText = "[BOUNTY_BIG_BUTTON_TEXT]",
				TroopId = liveEventStartEndTime.GachaTroop,
				Priority = 2,
				BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath("Bounty"),
				BackgroundFileBase = "Bounty",
				BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					GWMenuSuperSystem.Inst.LaunchBountyMenu();
				},
				Disabled = false
			});
		}
	}

	public static void PopulatePetRescueBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.PetRescue);
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		if (liveEventStartEndTime != null && liveEventStartEndTime.EndDateMilliseconds > currentServerTime && liveEventStartEndTime.StartDateMilliseconds < currentServerTime && !liveEventStartEndTime.Completed)
		{
			// The event troop must be a pet. Its colour kingdom supplies the background, and
			// without that kingdom no button is added.
			PetData petData = PetDataMgr.Inst.GetPetData(liveEventStartEndTime.GachaTroop);
			if (petData != null)
			{
				KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(petData.GetColourKingdom());
				if (kingdomData == null)
				{
					return;
				}
				dataList.Add(new MinigameBigButton.MinigameBigButtonData
				{
					HeadingText = "[PETRESCUE]",
					SubtitleText = LocalizationMgr.GetText("[PETRESCUE_BIG_BUTTON_TEXT]", new object[]
					{
						petData.LocalizedName
					}),
					TroopId = liveEventStartEndTime.GachaTroop,
					Priority = 1,
					BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase),
					BackgroundFileBase = kingdomData.FileBase,
					BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
					OnClickCallback = delegate()
					{
						GWMenuSuperSystem.Inst.LaunchPetRescueMenu();
					},
					Disabled = false
				});
			}
		}
	}

	public static void PopulateClassEventBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Class);
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		if (liveEventStartEndTime != null && liveEventStartEndTime.EndDateMilliseconds > currentServerTime && liveEventStartEndTime.StartDateMilliseconds < currentServerTime && !liveEventStartEndTime.Completed)
		{
			// The event troop is read as a hero class id, and the class's kingdom supplies the
			// background.
			HeroClassData heroClass = GWGameState.Inst.WorldData.GetHeroClass(liveEventStartEndTime.GachaTroop);
			if (heroClass != null)
			{
				KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(heroClass.KingdomId);
				if (kingdomData == null)
				{
					return;
				}
				// Events longer than one day use the _NEW heading key, such as [CLASS_EVENT_NEW];
				// shorter events use [CLASS_EVENT].
				dataList.Add(new MinigameBigButton.MinigameBigButtonData
				{
					HeadingText = string.Format("[CLASS_EVENT{0}]", (liveEventStartEndTime.EventDurationDays > 1) ? "_NEW" : string.Empty),
					SubtitleText = LocalizationMgr.GetText("[CLASS_EVENT_BIG_BUTTON_TEXT]", new object[]
					{
						LocalizationMgr.GetText(heroClass.Name, new object[0])
					}),
					TroopId = liveEventStartEndTime.GachaTroop,
					Priority = 2,
					BackgroundFileName = HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase),
					BackgroundFileBase = kingdomData.FileBase,
					BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
					OnClickCallback = delegate()
					{
						GWMenuSuperSystem.Inst.LaunchClassEventMenu();
					},
					Disabled = false
				});
			}
		}
	}

	public static void PopulateDelveEventBigButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		LiveEventsStartEndTime liveEventStartEndTime = GWGameState.Inst.GetLiveEventStartEndTime(LiveEventsData.EventType.Delve);
		long currentServerTime = GWGameState.Inst.CurrentServerTime;
		// Besides the live window, this needs the Underworld map unlocked or a player level of at
		// least FactionEventLevelUnlock.
		if (liveEventStartEndTime != null && !liveEventStartEndTime.Completed && liveEventStartEndTime.EndDateMilliseconds > currentServerTime && liveEventStartEndTime.StartDateMilliseconds < currentServerTime && (GWGameState.Inst.UserData.IsMapUnlocked(WorldMapManager.MapType.Underworld) || GWGameState.Inst.Features.FactionEventLevelUnlock <= GWGameState.Inst.UserData.Level))
		{
			string filePath = HelperFunctions.GetBackgroundTextureFilePath("Delve");
			string delveFileBase = "Delve";
			string key = "[NEW_FACTION_UNLOCKED]";
			// Defaults to the Delve art and faction text. If the event troop has kingdoms, its
			// first kingdom's background and name replace them.
			GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(liveEventStartEndTime.GachaTroop);
			if (troopData != null && troopData.GetKingdoms() != null)
			{
				KingdomData kingdom = troopData.GetKingdom(0);
				filePath = HelperFunctions.GetBackgroundTextureFilePath(kingdom.FileBase);
				delveFileBase = kingdom.FileBase;
				key = kingdom.Name;
			}
			dataList.Add(new MinigameBigButton.MinigameBigButtonData
			{
				HeadingText = string.Format("[DELVE_EVENT{0}]", (liveEventStartEndTime.EventDurationDays > 1) ? "_NEW" : string.Empty),
				SubtitleText = LocalizationMgr.GetText("[DELVE_EVENT_BIG_BUTTON_TEXT]", new object[]
				{
					LocalizationMgr.GetText(key, new object[0])
				}),
				TroopId = liveEventStartEndTime.GachaTroop,
				Priority = 2,
				BackgroundFileName = filePath,
				BackgroundFileBase = delveFileBase,
				BackgroundUVRect = new Rect(new Vector2(0.45f, 0.52f), new Vector2(0.46f, 0.416f)),
				OnClickCallback = delegate()
				{
					GWMenuSuperSystem.Inst.LaunchDelveEventMenu();
				},
				Disabled = false
			});
		}
	}

	/// <summary>
	/// Adds a disabled placeholder with no click action and priority 100. Its background comes from
	/// kingdom 3031 when that kingdom exists; otherwise no background is loaded.
	/// </summary>
	public static void PopulateDefaultButtonData(List<MinigameBigButton.MinigameBigButtonData> dataList)
	{
		int kingdomId = 3031;
		KingdomData kingdomData = GWGameState.Inst.KingdomDataMgr.GetKingdomData(kingdomId);
		dataList.Add(new MinigameBigButton.MinigameBigButtonData
		{
			HeadingText = string.Empty,
			SubtitleText = "[NO_MINIGAMES_BIG_BUTTON_DESC]",
			TroopId = 6081,
			Priority = 100,
			BackgroundFileName = ((kingdomData == null) ? null : HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase)),
			BackgroundFileBase = ((kingdomData == null) ? null : kingdomData.FileBase),
			BackgroundUVRect = new Rect(new Vector2(0.31f, 0.32f), new Vector2(0.35f, 0.32f)),
			OnClickCallback = null,
			Disabled = true
		});
	}
}

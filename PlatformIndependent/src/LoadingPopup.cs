/*
 * Builds the loading screen shown before a battle. It titles the screen from the kingdom and
 * battle mode, picks a troop to show as portrait, troop card and spell card, loops a mana-trail
 * and progress-bar animation, and preloads the effects and textures listed in the inspector. Start
 * launches three coroutines in order; SetTroopAndCards picks troopData before its first yield, so
 * OnPlayAnimations, started next, can color its trails from that troop. The animation is steered
 * by flags: PlayAnimation, which this class only reads and clears, restarts it through
 * StartAnimation; StopAnimation ends the loop; PlayingAnimation stays true until the fade-out
 * ends. HidePopup stops the loop, waits for that fade-out and re-enables the settings menu that
 * Start disabled.
 */
using PlatformIndependent;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class LoadingPopup : GWMenu
{
	// Inspector
	public UILabel LoadingTitle;
	public UILabel LoadingByLine;
	public UISprite LoadingProgress;
	public UILabel LoadingText;
	public UITexture TroopPortrait;

	public GameObject TroopCardAnchor;
	public GameObject TroopSpellAnchor;

	public Transform AnchoredStartPosition;
	public Transform AnchoredEndPosition;

	/// <summary>
	/// Reset to 0 at the start of each three-second loop pass and raised by Update at one third per
	/// second, so it reaches 1 just as the pass's wait ends.
	/// </summary>
	public float ProgressAmount;

	/// <summary>
	/// Each entry is an effect name, optionally followed by '+' and a second argument; empty
	/// entries are skipped.
	/// </summary>
	public string[] PreloadableSCMLEffects;
	/// <summary>
	/// Paths relative to the quality-specific graphics folder, without the ".png" extension, which
	/// PreloadAssets adds.
	/// </summary>
	public string[] PreloadableTextures;

	/// <summary>
	/// Set in OnExit before the base exit runs.
	/// </summary>
	public bool Exiting = false;

	public bool PlayAnimation
	{
		get;
		set;
	}

	public bool StopAnimation
	{
		get;
		set;
	}

	public bool PlayingAnimation
	{
		get;
		set;
	}

	public bool PreloadingAssets
	{
		get;
		set;
	}

	public GWTroopData DisplayedLoadingTroopData
	{
		get;
		private set;
	}

	public bool CardTexturesLoaded
	{
		get;
		private set;
	}

	public GameObject ManaTrailPrefab;

	public GameObject ManaTrailsParent;

	public Transform[] ManaTrailLocations;

	// These are the trail effects
	private TrailEffect[] ManaTrailEffects;

	private GWTroopData troopData = null;
	/// <summary>
	/// Overwritten only by the fallback random pick in SetTroopAndCards.
	/// </summary>
	private int troopId = 6000;

	private void Start()
	{
		GWMenuSuperSystem.Inst.CloseSettingsMenu();
		// Kept disabled for the life of the popup and cleared again at the end of OnHidePopup.
		GWMenuSystem.DisableSettingsMenu = true;

		// cards
		this.SetText();
		// SetTroopAndCards must start before OnPlayAnimations: it runs up to its first yield at
		// once, so troopData is already chosen when the trails read its mana colors.
		this.StartCoroutine(this.SetTroopAndCards());
		this.StartCoroutine(this.OnPlayAnimations());
		this.StartCoroutine(this.PreloadAssets());
	}

	private IEnumerator PreloadAssets()
	{
		PreloadingAssets = true;
		// The one-second delay comes before any preload work, so the first frames of the screen
		// are not spent loading.
		yield return HelperFunctions.WaitOneSecond;
		// Preload the effects that were hardcoded in the inspector
		for (int i = 0; i < PreloadableSCMLEffects.Length; ++i)
		{
			if (string.IsNullOrEmpty(PreloadableSCMLEffects[i]) == true) { continue; }
			string[] chunks = PreloadableSCMLEffects[i].Split('+');
			// With "name+arg" the second chunk is passed; with no '+' or with more than one '+',
			// an empty string is passed instead.
			if (SCMLEffect.PreloadEffect(chunks[0], (chunks.Length == 2) ? chunks[1] : string.Empty) == true)
			{
				// Waits a frame only when PreloadEffect reports true, so entries that return false
				// cost no extra frame.
				yield return HelperFunctions.waitForEndOfFrame;
			}
		}

		for (int i = 0; i < PreloadableTextures.Length; ++i)
		{
			if (string.IsNullOrEmpty(PreloadableTextures[i]) == true) { continue; }
			// Textures load one after another; each load finishes before the next begins.
			yield return GWTextureManager.Inst.LoadTexture(string.Format("Graphics/{0}/{1}.png",
				GWAssetManager.ASSETS_QUALITY, PreloadableTextures[i]));
		}
		// Cleared only after both lists are done, so other code can poll it to know preloading is
		// over.
		PreloadingAssets = false;
	}

	private IEnumerator OnPlayAnimations()
	{
		PlayingAnimation = true;

		// Toggle this to reset the trail
		this.ManaTrailsParent.SetActive(false);
		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");
		yield return null;
		this.ManaTrailsParent.SetActive(true);

		// This is the order the colors will be applied to the fx trails
		List<int> colorOrder = new List<int>();
		// Colors are added in a fixed order, Blue, Brown, Green, Purple, Red, Yellow, for each
		// mana color the troop has.
		if (this.troopData != null)
		{
			// If we have valid troop data, base the trail colors on the troops mana colors
			if (this.troopData.ManaColors.ColorBlue == true)
			{
				colorOrder.Add((int)GemColor.Blue);
			}
			if (this.troopData.ManaColors.ColorBrown == true)
			{
				colorOrder.Add((int)GemColor.Brown);
			}
			if (this.troopData.ManaColors.ColorGreen == true)
			{
				colorOrder.Add((int)GemColor.Green);
			}
			if (this.troopData.ManaColors.ColorPurple == true)
			{
				colorOrder.Add((int)GemColor.Purple);
			}
			if (this.troopData.ManaColors.ColorRed == true)
			{
				colorOrder.Add((int)GemColor.Red);
			}
			if (this.troopData.ManaColors.ColorYellow == true)
			{
				colorOrder.Add((int)GemColor.Yellow);
			}
		}
		else
		{
			// We use a random color order, so ensure that every trail gets its own random color
			for (int i = 0; i < this.ManaTrailLocations.Length; i++)
			{
				// Pushes the indices 0 to n-1 as gem color values, so each location gets a
				// distinct color before shuffling.
				colorOrder.Add(i);
			}

			colorOrder.Shuffle();
		}

		this.ManaTrailEffects = new TrailEffect[this.ManaTrailLocations.Length];
		for (int i = 0; i < this.ManaTrailLocations.Length; i++)
		{
			// Colors repeat in turn when there are more locations than colors: with two colors and
			// five locations the trails get colors 0, 1, 0, 1, 0.
			int index = i % colorOrder.Count;
			GemColor gemColor = (GemColor)colorOrder[index];

			TrailEffect newTrail = this.CreateManaTrailEffect(this.ManaTrailLocations[i]);
			// The sprite name is built from the lowercased gem color name plus "1", so it must
			// match an asset named that way.
			newTrail.Init("ball_dot_" + HelperFunctions.GetGemColorString(gemColor).ToLower() + "1",
				HelperFunctions.GemColorToColor(gemColor), 2f, -15, true);

			this.ManaTrailEffects[i] = newTrail;
		}

		// Created once outside the loop and reused on every pass.
		WaitForSeconds waitFor3Seconds = new WaitForSeconds(3f);
		// Each pass shows a new random tip and restarts the progress bar; the loop only checks
		// StopAnimation between passes, so stopping can take up to three seconds.
		while (this.StopAnimation == false)
		{
			this.ProgressAmount = 0f;
			this.LoadingProgress.fillAmount = 0f;

			// Random.Range with ints excludes the upper bound, so the keys run from
			// [FUNNY_LOAD_TEXT_0] to [FUNNY_LOAD_TEXT_19].
			this.LoadingText.TextId("[FUNNY_LOAD_TEXT_" + UnityEngine.Random.Range(0, 20) + "]");

			SoundManager.Inst.PlayByPath("Sounds/FX/LoadProgress");

			yield return waitFor3Seconds;

			Vector3 pos = this.ManaTrailsParent.transform.localPosition;
			pos.Set(Input.mousePosition.x, Input.mousePosition.y, 1f);
			yield return HelperFunctions.waitForEndOfFrame;
		}

		SoundManager.Inst.PlayByPath("Sounds/FX/LoadWhoosh");

		// Shrinks the trails over the same 0.75 seconds waited on the next line, so they are gone
		// when PlayingAnimation clears.
		this.StartCoroutine(this.ModifyLengthOfParticleTrails(0.75f));

		yield return new WaitForSeconds(0.75f);

		// Clearing StopAnimation here is what lets StartAnimation leave its wait loop and start a
		// fresh run.
		this.StopAnimation = false;
		this.PlayingAnimation = false;
	}

	private IEnumerator StartAnimation()
	{
		// If we are already going to stop, don't
		if (this.StopAnimation == true)
		{
			yield break;
		}

		// OnPlayAnimations clears this flag when its fade-out ends, and the loop below waits for
		// that before starting a new run.
		this.StopAnimation = true;
		while (this.StopAnimation == true)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		this.StartCoroutine(this.OnPlayAnimations());
	}

	private void Update()
	{
		if (this.PlayAnimation == true)
		{
			// Cleared first so one request starts only one StartAnimation.
			this.PlayAnimation = false;
			this.StartCoroutine(this.StartAnimation());
		}

		if (this.PlayingAnimation == true)
		{
			// Example: after 1.5 seconds of the pass ProgressAmount is 0.5, so the bar is half
			// filled; the fill is capped at 1 if a frame overshoots.
			this.ProgressAmount += ((1f / 3f) * Time.deltaTime);

			this.LoadingProgress.fillAmount = Mathf.Min(1f, this.ProgressAmount);
		}
	}

	public Coroutine HidePopup()
	{
		// Started on GWGameState rather than on this menu, so the coroutine is tied to that
		// object's lifetime, not the popup's; callers can yield on the returned Coroutine.
		return GWGameState.Inst.StartCoroutine(this.OnHidePopup());
	}
	
	private IEnumerator OnHidePopup()
	{
		this.StopAnimation = true;
		// Waits for the fade-out in OnPlayAnimations to finish, which is when PlayingAnimation
		// turns false.
		while (this.PlayingAnimation == true)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		GWMenuSystem.DisableSettingsMenu = false;
	}
	/// <summary>
	/// Returns true without calling the base handler, so no button press reaches the base menu's
	/// handling while loading.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		//For now we dont handle any button presses on the loading screen.
		return true;
	}

	#region Mana trail stuff

	private IEnumerator ModifyLengthOfParticleTrails(float duration)
	{
		// If there are no mana trail effects, just return
		if (this.ManaTrailEffects == null || this.ManaTrailEffects.Length <= 0)
		{
			yield break;
		}

		float currentDuration = 0f;
		// The starting length is read from the first trail only and then applied to all trails.
		float maxLength = this.ManaTrailEffects[0].TrailRenderer.time;
		while (currentDuration < duration)
		{
			// Example: with a starting time of 2 and a duration of 0.75, after 0.375 seconds every
			// trail's time is 1, and it falls to 0 at the end.
			float currentTrailLength = Mathf.Lerp(maxLength, 0f, currentDuration / duration);
			for (int i = 0; i < this.ManaTrailEffects.Length; i++)
			{
				this.ManaTrailEffects[i].TrailRenderer.time = currentTrailLength;
			}
			yield return null;
			currentDuration += Time.deltaTime;
		}
	}

	private TrailEffect CreateManaTrailEffect(Transform parent)
	{
		// Spawned through the object pool and reset to the parent's local origin, unit scale and
		// no rotation.
		GameObject newTrailGO = ObjectPoolController.Instantiate(this.ManaTrailPrefab);

		newTrailGO.transform.parent = parent;
		newTrailGO.transform.localPosition = Vector3.zero;
		newTrailGO.transform.localScale = Vector3.one;
		newTrailGO.transform.localRotation = Quaternion.identity;

		return newTrailGO.GetComponent<TrailEffect>();
	}

	#endregion

	private void SetText()
	{
		// Outside PvP the player's current kingdom names the screen; in PvP, when opponent data
		// exists, the opponent's home kingdom is used.
		int kingdomId = GWGameState.Inst.UserData.CurrentKingdomId;
		if (GWGameState.Inst.BattleMode == GWGameState.BattleModes.PvP &&
			GWGameState.Inst.PvPUserData != null)
		{
			kingdomId = GWGameState.Inst.PvPUserData.HomeKingdomId;
		}
		KingdomData kingdom = KingdomDataMgr.Inst.GetKingdomData(kingdomId);
		// Set before the mode switch; Arena, Dungeon, Delve, events and Vault then replace the
		// title, and SaltyBet leaves both labels as they were.
		this.LoadingTitle.TextId(kingdom.Name);
		switch (GWGameState.Inst.BattleMode)
		{
		case GWGameState.BattleModes.Quest:
			this.LoadingByLine.TextId(kingdom.GetBattle(GWGameState.Inst.CurrentBattle.Id).Name);
			break;
		case GWGameState.BattleModes.Challenge:
			this.LoadingByLine.TextId(kingdom.GetBattle(GWGameState.Inst.CurrentBattle.Id).Name);
			break;
		case GWGameState.BattleModes.Arena:
			this.LoadingByLine.TextId(string.Empty);
			this.LoadingTitle.TextId("[ARENA]");
			break;
		case GWGameState.BattleModes.PvP:
			if (GWGameState.Inst.IsGuildWar == true)
			{
				this.LoadingByLine.TextId("[GUILD_WARS]");
			}
			else
			{
				this.LoadingByLine.TextId("[PVP]");
			}
			break;
		case GWGameState.BattleModes.Treasure:
			this.LoadingByLine.TextId(kingdom.ByLine);
			break;
		case GWGameState.BattleModes.Explore:
			this.LoadingByLine.TextId(kingdom.ByLine);
			break;
		case GWGameState.BattleModes.Dungeon:
			DungeonData dungeonData = GWGameState.Inst.DungeonData;
			GWTroopData troopData = GWTroopDataMgr.Inst.GetTroopData(
				dungeonData.BattleArray[dungeonData.BattleIndex].DisplayTroopId);
			this.LoadingByLine.TextId(troopData.Name);
			this.LoadingTitle.TextId("[DUNGEON]");
			break;
		case GWGameState.BattleModes.LiveEvents:
		case GWGameState.BattleModes.Delve:
			// Both LiveEvents and Delve can be delve runs; only the title key tells them apart.
			if (GWGameState.Inst.IsDelveMode() == true)
			{
				string title = GWGameState.Inst.BattleMode == GWGameState.BattleModes.LiveEvents ? "[DELVE_EVENT]" : "[DELVE]";
				string byLineStr = string.Empty;

				DelveDataProgress progData = GWGameState.Inst.GetCurrentDelveDataProgress();
				if (progData != null)
				{
					byLineStr = progData.Name;

					DelveRoomData[] rooms = progData.Rooms;
					if (rooms != null)
					{
						string roomName = string.Empty;
						if (progData.CurrentRoomIndex >= 0 && progData.CurrentRoomIndex < rooms.Length)
						{
							DelveRoomData room = rooms[progData.CurrentRoomIndex];
							if (room != null
								&& room.RoomProgress != null
								&& room.RoomProgress.RoomData != null)
							{
								roomName = room.RoomProgress.RoomData.Name;
							}
						}
						// Whenever a rooms array exists, the room name replaces the delve name,
						// even when it is empty because the index was out of range.
						byLineStr = roomName;
					}
				}

				this.LoadingTitle.TextId(title);
				this.LoadingByLine.TextId(byLineStr);
			}
			else
			{
				string headerLocStr = "[EVENTS]";
				string bylineStr = string.Empty;

				LiveEventsData eventData = GWGameState.Inst.GetLiveEventDataFromId(GWGameState.Inst.LiveEventId);
				if (eventData != null)
				{
					// The header key is the event type name in upper case inside brackets.
					headerLocStr = string.Format("[{0}]", eventData.Type.SafeToString().ToUpperInvariant());
					switch (eventData.Type)
					{
						case LiveEventsData.EventType.Class:
							// Battle ids start at zero, so the battle number shown is one higher.
							bylineStr = LocalizationMgr.GetText("[BATTLE_N]", GWGameState.Inst.CurrentBattle.Id + 1);
							break;
						case LiveEventsData.EventType.TowerOfDoom:
							DelveDataProgress progData = GWGameState.Inst.GetCurrentDelveDataProgress();
							if (progData != null)
							{
								bylineStr = progData.Name;

								DelveRoomData[] rooms = progData.Rooms;
										if (rooms != null)
								{
									string roomName = string.Empty;
									if (progData.CurrentRoomIndex >= 0 && progData.CurrentRoomIndex < rooms.Length)
									{
										DelveRoomData room = rooms[progData.CurrentRoomIndex];
										if (room != null
											&& room.RoomProgress != null
											&& room.RoomProgress.RoomData != null)
										{
											roomName = room.RoomProgress.RoomData.Name;
										}
									}
									bylineStr = roomName;
								}
							}
							break;
						default:
							LiveEventsBattle battle = eventData.NextBattle;
							if (battle != null)
							{
								// Preferred index 3 picks the troop in slot 3 when it is valid,
								// otherwise the last valid one before it.
								int troopId = GetTroopIdFromArray(battle.Troops, 3);
								GWTroopData eventTroopData = GWTroopDataMgr.Inst.GetTroopData(troopId);
								if (eventTroopData != null)
								{
									bylineStr = eventTroopData.Name;
								}
							}
							break;
					}
				}

				this.LoadingTitle.TextId(headerLocStr);
				this.LoadingByLine.TextId(bylineStr);
			}
			break;
		case GWGameState.BattleModes.Vault:
				this.LoadingTitle.TextId("[MINIGAME_VAULT]");
				GWTroopData vaultMimic = GWTroopDataMgr.Inst.GetTroopData(6498);
				if (vaultMimic != null)
				{
					this.LoadingByLine.TextId(vaultMimic.Name);
				}
				else
				{
					this.LoadingByLine.TextId(string.Empty);
				}
			break;
		case GWGameState.BattleModes.SaltyBet:
			break;
		}
	}

	private IEnumerator SetTroopAndCards()
	{
		// Stays false until the portrait texture has finished loading at the end of this method.
		this.CardTexturesLoaded = false;

		int kingdomID = 3000;
		int newTroopID = -1;
		int retry = 0;
		//pick a troop so load in, and then set the portrait, skill, card and spell
		int level = -1;
		int rarity = -1;
		this.troopData = null;
		string troopImageName = string.Empty;

		KingdomData kingdom = null;
		switch (GWGameState.Inst.BattleMode)
		{
		case GWGameState.BattleModes.Quest:
			//select the right troop for the story chapter being played
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
			kingdom = KingdomDataMgr.Inst.GetKingdomData(kingdomID);
			if (kingdom != null)
			{
				KingdomBattle battle = kingdom.GetBattle(GWGameState.Inst.CurrentBattle.Id);
				//select a random troop this battle might use
				//by getting the first randomally selected troop that exists
				while (this.troopData == null && retry++ < 20)
				{
					this.troopData = GWTroopDataMgr.Inst.GetTroopData(battle.TroopIds[UnityEngine.Random.Range(0, battle.TroopIds.Length)]);
				}
			}
			break;
		case GWGameState.BattleModes.Challenge:
			//Select the challenge to get the right troop
			//For now we always select the current troop
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;

			break;
		case GWGameState.BattleModes.Arena:
			//set up the troops for the newly selected arena level for the chapter
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;

			while (this.troopData == null && retry++ < 20)
			{
				//select a random troop from the array for the troop portrait
				//by getting the first randomally selected troop that exists
				this.troopData = GWTroopDataMgr.Inst.GetTroopData(GWGameState.Inst.UserData.ArenaTroops[UnityEngine.Random.Range(0, 4)]);
			}
			break;

		case GWGameState.BattleModes.PvP:
		case GWGameState.BattleModes.SaltyBet:
			kingdomID = GWGameState.Inst.PvPUserData.HomeKingdomId;
			Team team = GWGameState.Inst.PvPUserData.GetDefenseTeam();
			//select a valid troop
			this.troopData = GWTroopDataMgr.Inst.GetTroopData(team.Troops[UnityEngine.Random.Range(0, 4)].GetValueOrDefault());

			break;
		case GWGameState.BattleModes.Treasure:
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
			break;
		case GWGameState.BattleModes.Explore:
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
			break;
		case GWGameState.BattleModes.Dungeon:
			DungeonData dungeonData = GWGameState.Inst.DungeonData;
			if (dungeonData != null)
			{
				DungeonBattle dungeonBattle = (dungeonData.BattleArray != null && dungeonData.BattleIndex >= 0 && dungeonData.BattleIndex < dungeonData.BattleArray.Length) ? dungeonData.BattleArray[dungeonData.BattleIndex] : null;
				if (dungeonBattle != null)
				{
					this.troopData = GWTroopDataMgr.Inst.GetTroopData(dungeonBattle.DisplayTroopId);
				}
				kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
				if (GWGameState.Inst.EconomyModel.Dungeon_TroopLevels != null && dungeonData.BattleIndex >= 0 && dungeonData.BattleIndex < GWGameState.Inst.EconomyModel.Dungeon_TroopLevels.Length)
				{
					level = GWGameState.Inst.EconomyModel.Dungeon_TroopLevels[dungeonData.BattleIndex];
					// Level and rarity come from the economy tables at the same index as the
					// current dungeon battle.
					rarity = GWGameState.Inst.EconomyModel.Dungeon_RarityOverride[dungeonData.BattleIndex];
				}
			}
			break;

		case GWGameState.BattleModes.LiveEvents:
		case GWGameState.BattleModes.Delve:
			kingdomID = GWGameState.Inst.UserData.CurrentKingdomId;
			// Live events show slot 3 of the defending team; delve runs instead pick slot 0, 1 or
			// 2 at random.
			int activeTroopIndex = 3;
			if (GWGameState.Inst.IsDelveMode() == true)
			{
				DelveDataProgress progData = GWGameState.Inst.GetCurrentDelveDataProgress();
				if (progData != null)
				{
					kingdomID = progData.KingdomId;
				}

				activeTroopIndex = UnityEngine.Random.Range(0, 3);
			}

			Team defenseTeam = GWGameState.Inst.DefendingTeam;
			if (defenseTeam != null)
			{
				int activeTroopID = GetTroopIdFromArray(HelperFunctions.NullableIntArrayToIntArray(defenseTeam.Troops), activeTroopIndex);
				this.troopData = GWTroopDataMgr.Inst.GetTroopData(activeTroopID);

				TeamOverride teamOverride = defenseTeam.TeamOverrideData;
				if (teamOverride == null)
				{
					teamOverride = GWGameState.Inst.DefenseTeamOverride;
				}

				if (teamOverride != null && teamOverride.Troops != null)
				{
					// Searched from the end, so if several override entries share the id, the last
					// one wins.
					for (int i = teamOverride.Troops.Length - 1; i >= 0; --i)
					{
						TeamOverride.Data overrideData = teamOverride.Troops[i];
						if (overrideData.Id == activeTroopID)
						{
							level = overrideData.Level;
							rarity = overrideData.RarityOverride;
							break;
						}
					}
				}
			}
			break;
		case GWGameState.BattleModes.Vault:
			this.troopData = GWTroopDataMgr.Inst.GetTroopData(6498);
			kingdomID = 3038;
			break;
		default:
			kingdomID = 3000;
			break;
		}

		// Only Quest fills kingdom inside the switch; every other mode looks it up from kingdomID
		// here.
		if (kingdom == null)
		{
			kingdom = KingdomDataMgr.Inst.GetKingdomData(kingdomID);
		}

		if (this.troopData == null)
		{
			if (GWGameState.Inst.UserData.IsBattleTutorial() == true)
			{
				this.troopData = GWGameState.Inst.WorldData.GetTroop(6081);
			}
			else
			{
				int[] possibleTroops = null;
				if (kingdom != null)
				{
					possibleTroops = kingdom.ReleasedTroopIds;
				}

				// A kingdom with no released troops, or no kingdom at all, falls back to this
				// fixed list.
				if (possibleTroops == null || possibleTroops.Length <= 0)
				{
					possibleTroops = new int[] {
						6169, 6170, 6197, 6198, 6199, 6200, 6296, 6297, 6300, 6329, 6339, 6340, 
						6364, 6365, 6366, 6408, 6409, 6410, 6428, 6470, 6471, 6472, 6473, 6474, 
						6481, 6519, 6520, 6529, 6553, 6554, 6555
					};
				}

				retry = 0;
				// Stops on the first troop that is released and visible, or after 20 tries; in the
				// latter case troopData keeps whatever the last lookup returned.
				while (newTroopID < GWDataConstants.TroopData.MIN_TROOP_NUMBER)
				{
					this.troopId = possibleTroops[UnityEngine.Random.Range(0, possibleTroops.Length)];
					this.troopData = GWGameState.Inst.WorldData.GetTroop(this.troopId);
					if (this.troopData != null && this.troopData.IsReleased == true && this.troopData.Invisible == false)
					{
						newTroopID = this.troopId;
					}
					if (++retry >= 20) break;
				}
			}
		}

		// if cant find a troop, just show a troop image
		if (this.troopData == null)
		{
			this.troopData = GWGameState.Inst.WorldData.GetTroop(6081);
		}

		if (this.troopData != null)
		{
			// A negative rarity means no override was found, so the cards use the troop's base
			// rarity.
			bool useBaseRarity = rarity < 0;

			// Store this troop data to show in other places
			this.DisplayedLoadingTroopData = this.troopData;

			troopImageName = HelperFunctions.GetTroopTextureFilePath(this.troopData.FileBase);
			Coroutine setTroopImage = this.TroopPortrait.SetTextureName(troopImageName, true, true);

			TroopCard troop = TroopCardMgr.InitTroopCard(this.TroopCardAnchor, this.troopData.Id, null, true);
			TroopCard spell = TroopCardMgr.InitTroopCard(this.TroopSpellAnchor, TroopCard.CardStyles.LargeSpell, null, true);

			if (level < 0)
			{
				// Uses the max level for the troop's rarity when the economy table has an entry
				// for it, otherwise level 1.
				level = GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity.Length > this.troopData.GetRarityIndex() ?
					GWGameState.Inst.EconomyModel.TroopMaxLevelPerRarity[this.troopData.GetRarityIndex()] : 1;
			}
			GWTroopDataProgress leveledTroopData = GWGameState.Inst.UserData.GetTroopAtLevel(this.troopData.Id, level, rarity, false);
			troop.Init(this, leveledTroopData, TroopCard.CardStyles.LargeTroop, 0, false, useBaseRarity);
			troop.DisableProfileUpdates();
			// The troop card is drawn at depth 10 and the spell card at -10, so the troop card
			// stays on top.
			troop.SetUIDepth(10);
			spell.Init(this, leveledTroopData, TroopCard.CardStyles.LargeSpell, 0, false, useBaseRarity);
			spell.DisableProfileUpdates();
			spell.SetUIDepth(-10);

			// Waiting on the portrait load here is what delays CardTexturesLoaded until the
			// portrait is ready.
			yield return setTroopImage;

			this.CardTexturesLoaded = true;
		}
	}

	/// <summary>
	/// Returns 0 when the array is null or holds no id at or above MIN_TROOP_NUMBER; otherwise it
	/// keeps the last valid id seen until it stops.
	/// </summary>
	public static int GetTroopIdFromArray(int[] troopIdArray, int preferredIndex = -1)
	{
		if (troopIdArray == null) return 0;

		// Select the troop image to use
		int troopId = 0;
		for (int i = 0; i < troopIdArray.Length; i++)
		{
			if (troopIdArray[i] >= GWDataConstants.TroopData.MIN_TROOP_NUMBER)
			{
				troopId = troopIdArray[i];
				// If is preferred index
				if (preferredIndex == i)
				{
					// Example: with {0, 6100, 6200, 0} and preferred index 1 the result is 6100;
					// with preferred index 3, slot 3 is invalid, so the loop ends on 6200.
					break;
				}
				// If not explicitly asking for a certain troop,
				// randomly choose another troop or keep the current troop
				if ((preferredIndex < 0) && (Random.value > 0.5f))
				{
					break;
				}
			}
		}

		return troopId;
	}

	public override void OnExit()
	{
		Exiting = true;
		// After the base exit, the downloading notification menu is refreshed.
		base.OnExit();
		GWMenuSuperSystem.Inst.UpdateDownloadingNotificationMenu();
	}
}

// The game's main scene, built the way the engine would load it from the scene file: its GameObjects with the game's components and the links between them.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Start
{
	public static class MainScene
	{
		/// <summary>The scene's name, as the game loads it.</summary>
		public const string Name = "Main";

		/// <summary>Makes the scene loadable under its name; the engine builds it with SetUp on each load.</summary>
		public static void Register()
		{
			EngineHost.RegisterScene(Name, SetUp);
		}

		/// <summary>
		/// Builds the scene. Every object is made inactive, so that its links are set before it wakes,
		/// as they would be read from the scene file; then the objects are switched on in order.
		/// </summary>
		public static void SetUp()
		{
			Placeholders assets = new Placeholders(typeof(GWMaster).Assembly);
			List<GameObject> roots = new List<GameObject>();
			List<Component> components = new List<Component>();

			GameObject Root(string name)
			{
				GameObject go = new GameObject(name);
				go.SetActive(false);
				roots.Add(go);
				return go;
			}
			GameObject Child(GameObject parent, string name)
			{
				GameObject go = new GameObject(name);
				go.transform.SetParent(parent.transform, false);
				return go;
			}
			T Add<T>(GameObject go) where T : Component
			{
				T c = go.AddComponent<T>();
				components.Add(c);
				assets.AddSceneObject(c);
				return c;
			}

			IEnumerable<T> Parts<T>()
			{
				return roots.Concat(new[] { assets.Holder }).SelectMany(go => go.GetComponentsInChildren<T>(true));
			}

			// The master object and what hangs from it.
			GameObject masterGo = Root("GWMaster");
			GWMaster master = Add<GWMaster>(masterGo);
			master.GameInput = Add<GameInput>(masterGo);
			master.GameInput.PrimaryController = Add<GameController>(masterGo);
			master.Config = Add<GoWConfigComponent>(masterGo);
			master.LocalSave = Add<GWLocalSave>(masterGo);
			master.SoundManager = Add<SoundManager>(masterGo);
			master.MusicManager = Add<MusicManager>(masterGo);
			master.MusicStateManager = Add<GWMusicStateManager>(masterGo);
			// The saved blur quality (0 or 1) indexes this list when the settings are loaded.
			master.BlurShaders = new[] { Shader.Find("BlurLow"), Shader.Find("BlurHigh") };
			// The blur material, whose shader that quality sets.
			master.BlurMaterial = new Material(master.BlurShaders[0]);

			GWGameState gameState = Add<GWGameState>(Child(masterGo, "GWGameState"));
			master.GameState = gameState;
			gameState.URLRequests = Add<URLRequestManager>(Child(masterGo, "URLRequestManager"));

			GameObject loadersGo = Child(masterGo, "GWLoaderMgr");
			gameState.Loaders = Add<GWLoaderMgr>(loadersGo);
			gameState.Loaders.Loaders = new List<GWLoader>();
			// One object per loader, named after its class: menus name their loaders by object name.
			foreach (Type t in typeof(GWLoader).Assembly.GetTypes().Where(t => typeof(GWLoader).IsAssignableFrom(t) && !t.IsAbstract && !t.ContainsGenericParameters).OrderBy(t => t.Name, StringComparer.Ordinal))
			{
				GWLoader loader = (GWLoader)Child(loadersGo, t.Name).AddComponent(t);
				components.Add(loader);
				assets.AddSceneObject(loader);
				gameState.Loaders.Loaders.Add(loader);
			}
			gameState.WorldLoader = gameState.Loaders.Loaders.OfType<GWWorldLoader>().First();
			gameState.ShopDataLoader = gameState.Loaders.Loaders.OfType<GWShopDataLoader>().First();
			gameState.LoginLoader = gameState.Loaders.Loaders.OfType<GWLoginLoader>().First();

			GameObject dataGo = Child(masterGo, "DataManagers");
			gameState.TroopDataMgr = Add<GWTroopDataMgr>(dataGo);
			gameState.ShopDataMgr = Add<GWShopDataMgr>(dataGo);
			gameState.TroopImageMgr = Add<GWTroopImageMgr>(dataGo);
			gameState.CloudDataMgr = Add<CloudDataMgr>(dataGo);
			gameState.KingdomDataMgr = Add<KingdomDataMgr>(dataGo);
			gameState.QuestDataMgr = Add<QuestDataMgr>(dataGo);
			gameState.TrophyMgr = Add<GWTrophyMgr>(dataGo);
			gameState.RichPresenceMgr = Add<RichPresenceMgr>(dataGo);
			gameState.SaltyBetMgr = Add<SaltyBetMgr>(dataGo);
			gameState.PetDataMgr = Add<PetDataMgr>(dataGo);
			gameState.RoomDataMgr = Add<RoomDataMgr>(dataGo);
			gameState.WebViewMgr = Add<WebViewMgr>(dataGo);
			gameState.EmojiMgr = Add<GWEmojiMgr>(dataGo);

			// Objects that keep themselves across scene loads, each on its own object (a duplicate
			// destroys its object on the next load).
			Add<PlatformIndependent.PlatformManager>(Root("PlatformManager"));
			GameObject assetsGo = Root("GWAssetManager");
			GWAssetManager assetManager = Add<GWAssetManager>(assetsGo);
			assetManager.TextureManager = Add<GWTextureManager>(assetsGo);
			assetManager.AudioManager = Add<GWAudioManager>(assetsGo);
			assetManager.DataManager = Add<GWDataManager>(assetsGo);
			assetManager.GameObjectManager = Add<GWGameObjectManager>(assetsGo);
			Add<TaskManager>(Root("TaskManager"));
			// Found by this object name when its instance is asked for before it woke.
			Add<GWLocalizationMgr>(Root("GWLocalizationMgr"));
			Add<GWFontManager>(Root("GWFontManager"));
			Add<SocialMgr>(Root("SocialMgr"));
			Add<Chat>(Root("Chat"));
			// The card pools that troop, pet and room cards are taken from.
			Add<TroopCardMgr>(Root("TroopCardMgr"));
			Add<PetCardMgr>(Root("PetCardMgr"));
			Add<RoomCardMgr>(Root("RoomCardMgr"));
			// The pool that guild shields are taken from.
			// Its shields' colours (the admin menu's shield tab picks from them).
			GuildShieldMgr shields = Add<GuildShieldMgr>(Root("GuildShieldMgr"));
			shields.ShieldColors = shields.ShieldForegroundColors = new[] { Color.white, Color.black, Color.red, new Color(0f, 0f, 1f) };
			// The kingdoms' backdrop effects (the profile's backdrop asks it for its home kingdom's).
			Add<KingdomParticleEffectMgr>(Root("KingdomParticleEffectMgr"));

			// The world map's maps and camera.
			Add<WorldMapManager>(Root("WorldMapManager"));

			// The UI: the menu systems under the UI root.
			GameObject uiGo = Root("UIRoot");
			GWMenuSuperSystem menus = Add<GWMenuSuperSystem>(uiGo);
			menus.UIRoot = Add<UIRoot>(uiGo);
			// The root's panel draws the widgets that belong to no menu (the kingdom backdrop).
			Add<UIPanel>(uiGo);
			GWMenuSystem MenuSystem(string name, GWMenuSystem.MenuSystemTypes type)
			{
				GWMenuSystem system = Add<GWMenuSystem>(Child(uiGo, name));
				system.MenuSystemType = type;
				return system;
			}
			menus.BackgroundMenuSystem = MenuSystem("BackgroundMenuSystem", GWMenuSystem.MenuSystemTypes.Background);
			menus.PrimaryMenuSystem = MenuSystem("PrimaryMenuSystem", GWMenuSystem.MenuSystemTypes.Primary);
			menus.OverlayMenuSystem = MenuSystem("OverlayMenuSystem", GWMenuSystem.MenuSystemTypes.Popup);
			menus.LoadingMenuSystem = MenuSystem("LoadingMenuSystem", GWMenuSystem.MenuSystemTypes.Loading);
			menus.PopupMenuSystem = MenuSystem("PopupMenuSystem", GWMenuSystem.MenuSystemTypes.Popup);
			menus.ChatMenuSystem = MenuSystem("ChatMenuSystem", GWMenuSystem.MenuSystemTypes.Chat);
			menus.ErrorMenuSystem = MenuSystem("ErrorMenuSystem", GWMenuSystem.MenuSystemTypes.Error);
			menus.DebugMenuSystem = MenuSystem("DebugMenuSystem", GWMenuSystem.MenuSystemTypes.Debug);
			// The debug menu opens over any menu, and leaves a tutorial step under it as it is.
			menus.DebugMenuSystem.CloseTutorialMenuOnNewMenuPush = false;
			menus.WebViewMenuSystem = MenuSystem("WebViewMenuSystem", GWMenuSystem.MenuSystemTypes.WebView);

			// The default loading screen is the spinning one: the menu super system takes it as a LoadingSpinMenu.
			menus.DefaultLoadingMenuPrefab = assets.Asset<LoadingSpinMenu>();

			// Everything not linked above: prefabs, art and the objects' own parts, as blank placeholders.
			foreach (Component c in components)
				assets.FillLinks(c, 0);
			foreach (GWMenuSystem system in uiGo.GetComponentsInChildren<GWMenuSystem>(true))
			{
				// The menu systems start with empty stacks; the game pushes their menus.
				system.InitialMenu = null;
			}

			// The few prefab settings the boot needs.
			WorldMap worldMap = assets.Asset<WorldMap>();
			// The world map loads the world data and the trophy table while its loading screen shows, and runs its own
			// start-up steps around it.
			worldMap.RequiredOnceLoaders = new List<string> { nameof(GWWorldLoader), nameof(GWTroopCardLoader), nameof(GWRequestTrophyInfoLoader) };
			worldMap.HandleLoadersManually = true;
			// Its loading screen is the initial one, which the first asset download waits for.
			worldMap.LoadingMenu = assets.Asset<LoadingInitialMenu>();
			// Its notification icons pulse over this many seconds; at 0 their pulse loop never waits a frame.
			worldMap.IconPulseTime = 0.5f;
			// The player's avatar on the map is made from a prefab that carries an Avatar.
			worldMap.AvatarPrefab = assets.Asset<Avatar>().gameObject;

			// A hero portrait's mask clips the portrait to its size; character creation lays the portraits out by it.
			AvatarPortrait portrait = assets.Asset<AvatarPortrait>();
			portrait.AvatarMask.clipping = UIPanel.Clipping.SoftClip;
			portrait.AvatarMask.SetRect(0f, 0f, 100f, 100f);

			// The kingdom backdrop is shaken (by a quest's roar) as a menu of its own.
			menus.KingdomBackdrop.KingdomBackgroundMenu = menus.KingdomBackdrop.gameObject.AddComponent<GWMenu>();

			// An avatar draws each of its parts on a texture of its own, in the order of its part index.
			foreach (Avatar avatar in Parts<Avatar>())
				avatar.Textures = Enumerable.Range(0, (int)Avatar.PartIndex.Count).Select(i => Child(avatar.gameObject, ((Avatar.PartIndex)i).ToString()).AddComponent<UITexture>()).ToArray();

			// A team list is drawn in a panel of its own, whose depth the menu that makes it sets.
			assets.Asset<TeamList>().gameObject.AddComponent<UIPanel>();
			// Its scout view (the scout button with its price, the defence's score and the help line) sits in its scout
			// group, which it shows or hides as a whole.
			TeamList teamListPrefab = assets.Asset<TeamList>();
			foreach (Component part in new Component[] { teamListPrefab.ScoutButton, teamListPrefab.ScoutTeamScore, teamListPrefab.ScoutHelpMessage, teamListPrefab.ScoutTeamScoreBackground.transform })
				part.transform.SetParent(teamListPrefab.ScoutGroup.transform, false);

			// The troop collection has a tab button for each of its modes, in one group.
			TroopCollectionMenu troops = assets.Asset<TroopCollectionMenu>();
			GWToggleGroup troopTabGroup = Child(troops.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < (int)TroopCollectionMenu.UIModes.Count; i++)
			{
				troops.TabButtons.Add(Child(troops.gameObject, "Tab" + i).AddComponent<GWTabToggle>());
				troops.TabButtons[i].ToggleGroup = troopTabGroup;
				// Each tab shows its mode's panel: the weapons, banners, classes and bonuses have panels of their own.
				Type[] panelTypes = { typeof(TroopCollectionTabPanel), typeof(TroopCollectionTabPanelEquipment), typeof(TroopCollectionTabPanelBanners), typeof(TroopCollectionTabPanelClasses), typeof(TroopCollectionTabPanelBonuses), typeof(TroopCollectionTabPanel) };
				TroopCollectionTabPanel panel = (TroopCollectionTabPanel)Child(troops.gameObject, "TabPanel" + i).AddComponent(panelTypes[i]);
				panel.TabType = (TroopCollectionMenu.UIModes)i;
				panel.CollectionMenuParent = troops;
				troops.TabButtons[i].ActivatedPanel = panel;
				assets.FillLinks(panel, 2);
				assets.FillLinks(troops.TabButtons[i], 2);
			}

			// The classes tab's buttons go into its list's own entries.
			GWScrollingList classList = ((TroopCollectionTabPanelClasses)troops.TabButtons[(int)TroopCollectionMenu.UIModes.Class].ActivatedPanel).ScrollingList;
			classList.EntryParent = Child(classList.gameObject, "Entries");

			// The collection's filter menu: the pair of toggles for whether a troop must use all the chosen
			// colours, a toggle for each kind of card shown (owned, unowned, all) and a button for each
			// mana colour; it opens on its apply button.
			TroopCollectionFilterMenu filter = assets.Asset<TroopCollectionFilterMenu>();
			filter.ToggleOnMustUseManaColours = (GWToggle[])assets.Entries(typeof(GWToggle), "ToggleOnMustUseManaColours", filter.gameObject, 2, 1);
			filter.ToggleOnVisibility = (GWToggle[])assets.Entries(typeof(GWToggle), "ToggleOnVisibility", filter.gameObject, 3, 1);
			filter.FilterData.ManaColors = (GWButtonCycleState[])assets.Entries(typeof(GWButtonCycleState), "ManaColor", filter.gameObject, 6, 1);
			filter.InitialSelectedElement = filter.ApplyFilterButton;
			// A toggle's click (also made when it is set) hands its state, and the named values after it, to the method.
			void OnToggled(GWToggle toggle, MonoBehaviour target, string method, params string[] values)
			{
				EventDelegate click = new EventDelegate(target, method);
				click.parameters[0] = new EventDelegate.Parameter(toggle, nameof(toggle.Toggled));
				for (int i = 0; i < values.Length; i++)
					click.parameters[i + 1] = new EventDelegate.Parameter(target, values[i]);
				toggle.OnClick.Add(click);
			}
			// Rows of controls top down, each walked left and right; up and down go to the next row's control below (or its last).
			void Rows(params GWMenuElement[][] rows)
			{
				for (int r = 0; r < rows.Length; r++)
					for (int i = 0; i < rows[r].Length; i++)
					{
						rows[r][i].LinkLeft = i > 0 ? rows[r][i - 1] : null;
						rows[r][i].LinkRight = i + 1 < rows[r].Length ? rows[r][i + 1] : null;
						rows[r][i].LinkUp = r > 0 ? rows[r - 1][Math.Min(i, rows[r - 1].Length - 1)] : null;
						rows[r][i].LinkDown = r + 1 < rows.Length ? rows[r + 1][Math.Min(i, rows[r + 1].Length - 1)] : null;
					}
			}
			// A row of toggles in one group, of which one is on: a toggle's click turns it on.
			void OneOf(GameObject parent, GWToggle[] toggles)
			{
				GWToggleGroup group = Child(parent, "ToggleGroup").AddComponent<GWToggleGroup>();
				foreach (GWToggle toggle in toggles)
				{
					toggle.ToggleGroup = group;
					toggle.ToggleType = GWToggle.ToggleTypes.TurnTrue;
				}
			}
			// Top down: the mana colours (each cycles off, include and exclude, told to its colour's handler), the must-use
			// pair, the kingdom, troop type, spell effect and sort drop-downs (each, selected, names the filter that reset
			// clears), the kinds of card shown, the keyword, the banner suggestion, then apply, reset and save in a row.
			string[] cycles = { nameof(filter.CycleBlueMana), nameof(filter.CycleGreenMana), nameof(filter.CycleRedMana), nameof(filter.CycleYellowMana), nameof(filter.CyclePurpleMana), nameof(filter.CycleBrownMana) };
			for (int i = 0; i < cycles.Length; i++)
			{
				filter.FilterData.ManaColors[i].StateGroups = (GameObject[])assets.Entries(typeof(GameObject), "StateGroup", filter.FilterData.ManaColors[i].gameObject, 3, 2);
				filter.FilterData.ManaColors[i].OnStateChange.Add(new EventDelegate(filter, cycles[i]));
			}
			OneOf(filter.gameObject, filter.ToggleOnMustUseManaColours);
			OneOf(filter.gameObject, filter.ToggleOnVisibility);
			string[] showTypes = { nameof(filter.ShowTypeOwned), nameof(filter.ShowTypeUnowned), nameof(filter.ShowTypeAll) };
			for (int i = 0; i < showTypes.Length; i++)
				OnToggled(filter.ToggleOnVisibility[i], filter, nameof(filter.SetShowType), showTypes[i]);
			foreach ((GWButton dropDown, EventDelegate.Callback open, string reset) in new[] { (filter.KingdomDropMenu, (EventDelegate.Callback)filter.OpenKingdomOptions, nameof(filter.ResetKingdomFilterFn)),
				(filter.TroopTypeDropMenu, filter.OpenTroopTypeOptions, nameof(filter.ResetTypeFilterFn)), (filter.SpellEffectDropMenu, filter.OpenSpellEffectOptions, nameof(filter.ResetSpellEffectFilterFn)), (filter.SortByDropMenu, filter.OpenSortByOptions, nameof(filter.ResetSortOrderFilterFn)) })
			{
				EventDelegate.Set(dropDown.OnClick, open);
				EventDelegate selected = new EventDelegate(filter, nameof(filter.SetResetCurrentFilterFunction));
				selected.parameters[0] = new EventDelegate.Parameter(filter, reset);
				dropDown.OnSelected.Add(selected);
			}
			filter.FilterData.SaveFilterButton.transform.SetParent(filter.SaveFilterGroup.transform, false);
			EventDelegate.Set(filter.ApplyFilterButton.OnClick, filter.ApplyFilterAndClose);
			EventDelegate.Set(filter.ResetFilterButton.OnClick, filter.ResetAllFilters);
			EventDelegate.Set(filter.FilterData.SaveFilterButton.OnClick, filter.OnSaveFilter);
			EventDelegate.Set(filter.SuggestABannerBtn.OnClick, filter.OnSuggestABanner);
			filter.KeywordField.InputField.label = filter.FilterData.Keyword;
			Rows(filter.FilterData.ManaColors, filter.ToggleOnMustUseManaColours, new[] { filter.KingdomDropMenu }, new[] { filter.TroopTypeDropMenu }, new[] { filter.SpellEffectDropMenu }, new[] { filter.SortByDropMenu },
				filter.ToggleOnVisibility, new[] { filter.KeywordField }, new[] { filter.ApplyFilterButton, filter.ResetFilterButton, filter.FilterData.SaveFilterButton });
			filter.SuggestABannerBtn.LinkDown = filter.ApplyFilterButton;
			// The drop-downs' options are listed top down.
			filter.DropDownMenuPrefab.MenuOptionsScrollingList.LayoutType = GWButtonScrollingList.ListLayoutType.Vertical;

			// The cards are laid out four a row, a row below the last.
			troops.TroopLayoutData.TroopsInRow = 4;
			troops.TroopLayoutData.YOffset = -250f;
			troops.TroopLayoutData.CardScale = 1f;

			// The card pools' prefabs each carry their card's style, which the pools sort returned cards by.
			TroopCardMgr cardPools = Parts<TroopCardMgr>().First();
			cardPools.TroopCardLargeTroopPrefab.CardStyle = TroopCard.CardStyles.LargeTroop;
			cardPools.TroopCardLargeSpellPrefab.CardStyle = TroopCard.CardStyles.LargeSpell;
			cardPools.TroopCardLargeTraitPrefab.CardStyle = TroopCard.CardStyles.LargeTrait;

			// The upgrade menu has a tab for each of its kinds, in one group, each with its panel, shown while its tab is on.
			// The upgrade tab's buttons, the level-up first, open their popups; the level-up popup's submit button levels up.
			UpgradeMenu upgrade = assets.Asset<UpgradeMenu>();
			Type[] upgradePanelTypes = { typeof(UpgradeMenuTabPanelUpgrade), typeof(UpgradeMenuTabPanelOrbs), typeof(UpgradeMenuTabPanelDisenchant), typeof(UpgradeMenuTabPanelSkills), typeof(UpgradeMenuTabPanel) };
			GWToggleGroup upgradeTabGroup = Child(upgrade.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < upgradePanelTypes.Length; i++)
			{
				GWTabToggle tab = Child(upgrade.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = upgradeTabGroup;
				UpgradeMenuTabPanel panel = (UpgradeMenuTabPanel)Child(upgrade.gameObject, "TabPanel" + i).AddComponent(upgradePanelTypes[i]);
				panel.TabType = (UpgradeMenu.TabTypes)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				upgrade.TabButtons.Add(tab);
				assets.FillLinks(panel, 1);
				assets.FillLinks(tab, 2);
			}
			UpgradeMenuTabPanelUpgrade upgradeTab = (UpgradeMenuTabPanelUpgrade)upgrade.TabButtons[0].ActivatedPanel;
			upgradeTab.InitialSelection = upgradeTab.LevelUpButton;
			upgradeTab.LevelUpButton.LinkDown = upgradeTab.TraitsButton;
			upgradeTab.TraitsButton.LinkUp = upgradeTab.LevelUpButton;
			upgradeTab.TraitsButton.LinkDown = upgradeTab.AscensionButton;
			upgradeTab.AscensionButton.LinkUp = upgradeTab.TraitsButton;
			EventDelegate.Set(upgradeTab.LevelUpButton.OnClick, upgradeTab.OpenLevelUp);
			EventDelegate.Set(upgradeTab.TraitsButton.OnClick, upgradeTab.OpenTraits);
			EventDelegate.Set(upgradeTab.AscensionButton.OnClick, upgradeTab.OpenAscension);
			EventDelegate.Set(upgradeTab.ClassButton.OnClick, upgradeTab.OpenChampionTraitsMenu);
			// The orbs tab has a button for each orb an upgrade uses, in a row, the first selected; a click asks
			// to use the button's orb.
			UpgradeMenuTabPanelOrbs orbsTab = (UpgradeMenuTabPanelOrbs)upgrade.TabButtons[(int)UpgradeMenu.TabTypes.Orbs].ActivatedPanel;
			OrbType[] upgradeOrbs = { OrbType.Growth, OrbType.GrowthMajor, OrbType.Wisdom, OrbType.WisdomMajor, OrbType.Ascension, OrbType.AscensionMajor, OrbType.Power };
			orbsTab.OrbButtons = new UpgradeMenuOrbButton[upgradeOrbs.Length];
			MethodInfo useButtonsOrb = typeof(MainScene).GetMethod(nameof(UseButtonsOrb), BindingFlags.NonPublic | BindingFlags.Static);
			for (int i = 0; i < upgradeOrbs.Length; i++)
			{
				UpgradeMenuOrbButton orb = Child(orbsTab.gameObject, "Orb" + upgradeOrbs[i]).AddComponent<UpgradeMenuOrbButton>();
				assets.FillLinks(orb, 2);
				orb.OrbType = upgradeOrbs[i];
				EventDelegate.Set(orb.OnClick, (EventDelegate.Callback)Delegate.CreateDelegate(typeof(EventDelegate.Callback), orb, useButtonsOrb));
				if (i > 0)
				{
					orb.LinkLeft = orbsTab.OrbButtons[i - 1];
					orbsTab.OrbButtons[i - 1].LinkRight = orb;
				}
				orbsTab.OrbButtons[i] = orb;
			}
			orbsTab.InitialSelection = orbsTab.OrbButtons[0];
			// A class's dialog: customise (which the game selects first), below it the change of the team's class.
			ClassDialog classDialog = assets.Asset<ClassDialog>();
			classDialog.CustomizeBtn.LinkDown = classDialog.ChangeBtn;
			classDialog.ChangeBtn.LinkUp = classDialog.CustomizeBtn;
			EventDelegate.Set(classDialog.CustomizeBtn.OnClick, classDialog.CustomizeClass);
			EventDelegate.Set(classDialog.ChangeBtn.OnClick, classDialog.SelectClass);
			EventDelegate.Set(classDialog.ScreenshotBtn.OnClick, classDialog.ScreenshotClass);
			// The disenchant tab's buttons, the chosen count's first (left and right set the count), sell the
			// troop's copies: the count's, those past what its last rarity needs, and every troop's extras.
			UpgradeMenuTabPanelDisenchant disenchantTab = (UpgradeMenuTabPanelDisenchant)upgrade.TabButtons[2].ActivatedPanel;
			disenchantTab.InitialSelection = disenchantTab.DisenchantSelectedButton.Button;
			disenchantTab.DisenchantSelectedButton.Button.LinkDown = disenchantTab.DisenchantMaxButton.Button;
			disenchantTab.DisenchantMaxButton.Button.LinkUp = disenchantTab.DisenchantSelectedButton.Button;
			disenchantTab.DisenchantMaxButton.Button.LinkDown = disenchantTab.DisenchantAllButton.Button;
			disenchantTab.DisenchantAllButton.Button.LinkUp = disenchantTab.DisenchantMaxButton.Button;
			foreach (KeyValuePair<UpgradeMenuTabPanelDisenchant.DisenchantButton, string> sell in new Dictionary<UpgradeMenuTabPanelDisenchant.DisenchantButton, string> {
				{ disenchantTab.DisenchantSelectedButton, nameof(disenchantTab.DisenchantCount) }, { disenchantTab.DisenchantMaxButton, nameof(disenchantTab.DisenchantCountPastMythic) } })
			{
				EventDelegate click = new EventDelegate(disenchantTab, nameof(disenchantTab.TryDisenchantTroops));
				click.parameters[0] = new EventDelegate.Parameter(disenchantTab, sell.Value);
				sell.Key.Button.OnClick.Add(click);
			}
			EventDelegate.Set(disenchantTab.DisenchantAllButton.Button.OnClick, disenchantTab.DisenchantAllExtraTroops);
			UpgradeMenuLevelUp levelUp = assets.Asset<UpgradeMenuLevelUp>();
			levelUp.InitialSelectedElement = levelUp.SubmitButton;
			EventDelegate.Set(levelUp.SubmitButton.OnClick, levelUp.SubmitLevelUp);
			// The traits popup has a row of three traits, the first selected; a trait's button buys it (with
			// those before it). A trait's traitstones each show on a button that carries their count.
			UpgradeMenuTraits traits = assets.Asset<UpgradeMenuTraits>();
			traits.Traits = (UpgradeMenuTraits.TraitUI[])assets.Entries(typeof(UpgradeMenuTraits.TraitUI), "Trait", traits.gameObject, 3, 1);
			EventDelegate.Callback[] buyTrait = { traits.UpgradeEpicTrait, traits.UpgradeLegendaryTrait, traits.UpgradeMythicTrait };
			for (int i = 0; i < traits.Traits.Length; i++)
			{
				EventDelegate.Set(traits.Traits[i].Button.OnClick, buyTrait[i]);
				if (i > 0)
				{
					traits.Traits[i].Button.LinkLeft = traits.Traits[i - 1].Button;
					traits.Traits[i - 1].Button.LinkRight = traits.Traits[i].Button;
				}
			}
			traits.InitialSelectedElement = traits.Traits[0].Button;
			GameObject traitstoneGo = Child(assets.Holder, "TraitstoneDisplay");
			traits.TraitsDisplayPrefab = traitstoneGo.AddComponent<GWButton>();
			assets.FillLinks(traits.TraitsDisplayPrefab, 1);
			assets.FillLinks(traitstoneGo.AddComponent<GWButtonCurrencyDisplay>(), 1);

			// The soulforge has a tab for each of its kinds, in one group, in the order of its tab types: its level,
			// then the recipe lists, each with its crafting panel.
			SoulforgeMenu soulforge = assets.Asset<SoulforgeMenu>();
			GWToggleGroup soulforgeTabGroup = Child(soulforge.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			foreach (Type panelType in new[] { typeof(SoulforgeLevelTab), typeof(SoulforgeJewelsTab), typeof(SoulforgeTraitstonesTab), typeof(SoulforgeTroopsTab), typeof(SoulforgeWeaponsTab), typeof(SoulforgeOtherTab) })
			{
				GWTabToggle tab = Child(soulforge.gameObject, "Tab" + soulforge.TabButtons.Count).AddComponent<GWTabToggle>();
				tab.ToggleGroup = soulforgeTabGroup;
				SoulforgeTab panel = (SoulforgeTab)Child(soulforge.gameObject, panelType.Name).AddComponent(panelType);
				panel.TabType = (SoulforgeMenu.TabType)soulforge.TabButtons.Count;
				assets.FillLinks(panel, 1);
				assets.FillLinks(tab, 2);
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				soulforge.TabButtons.Add(tab);
			}
			// Its jewel counter loads its icons through the menu.
			soulforge.JewelCounterDialog.ParentMenu = soulforge;
			// A recipe picked in a list shows in its tab's crafting panel.
			SoulforgeRecipeEntry recipeEntry = assets.Asset<SoulforgeRecipeEntry>();
			EventDelegate.Add(recipeEntry.OnSelected, recipeEntry.onSelected);

			// The pet upgrade menu's buttons, its level-up first, open their popups; the level-up popup's
			// max-level button, selected first, and the next-bonus button on its right feed the pet the food they
			// show; the hand-feed button on the right of those shows the food to pick, whose submit button feeds it.
			PetUpgradeMenu petUpgrade = assets.Asset<PetUpgradeMenu>();
			GWButton petLevelButton = Child(petUpgrade.gameObject, "LevelButton").AddComponent<GWButton>();
			assets.FillLinks(petLevelButton, 2);
			petUpgrade.InitialSelectedElement = petLevelButton;
			petLevelButton.LinkDown = petUpgrade.AscensionButton;
			petUpgrade.AscensionButton.LinkUp = petLevelButton;
			petUpgrade.AscensionButton.LinkDown = petUpgrade.TradeButton;
			petUpgrade.TradeButton.LinkUp = petUpgrade.AscensionButton;
			EventDelegate.Set(petLevelButton.OnClick, petUpgrade.OnClickLevelPet);
			EventDelegate.Set(petUpgrade.AscensionButton.OnClick, petUpgrade.OnClickAscendPet);
			EventDelegate.Set(petUpgrade.TradeButton.OnClick, petUpgrade.OnClickTradePet);
			PetUpgradeMenuLevelUp petLevelUp = assets.Asset<PetUpgradeMenuLevelUp>();
			petLevelUp.InitialSelectedElement = petLevelUp.MaxLevelButton;
			EventDelegate.Set(petLevelUp.MaxLevelButton.OnClick, petLevelUp.OnMaxButtonClicked);
			petLevelUp.MaxLevelButton.LinkRight = petLevelUp.NextBonusLevelButton;
			petLevelUp.NextBonusLevelButton.LinkLeft = petLevelUp.MaxLevelButton;
			petLevelUp.NextBonusLevelButton.LinkRight = petLevelUp.CustomizeButton;
			petLevelUp.CustomizeButton.LinkLeft = petLevelUp.NextBonusLevelButton;
			EventDelegate.Set(petLevelUp.NextBonusLevelButton.OnClick, petLevelUp.OnNextBonusClicked);
			EventDelegate.Set(petLevelUp.CustomizeButton.OnClick, petLevelUp.OnCustomizeButtonClicked);
			EventDelegate.Set(petLevelUp.SubmitButton.OnClick, petLevelUp.OnFeedPetClicked);
			// The food picked by hand goes into a row of slots, each holding a button that gives it back.
			petLevelUp.PetFoodUseButtonHolders = (GWMenuElement[])assets.Entries(typeof(GWMenuChild), "PetFoodUseButtonHolder", petLevelUp.gameObject, PetUpgradeMenuLevelUp.NUM_SUBMIT_PET_BUTTONS, 1);
			for (int i = 1; i < petLevelUp.PetFoodUseButtonHolders.Length; i++)
				petLevelUp.PetFoodUseButtonHolders[i].LinkLeft = petLevelUp.PetFoodUseButtonHolders[i - 1];
			// The pet card pools' prefabs each carry their card's style, which the pools sort returned cards by.
			PetCardMgr petCardPools = Parts<PetCardMgr>().First();
			petCardPools.PetCardBonusPrefab.CardStyle = PetCard.CardStyles.Bonus;
			petCardPools.PetCardUnlockPrefab.CardStyle = PetCard.CardStyles.Unlock;
			// So do the room card pools' (a room card's sides: room, team, effect or scroll).
			RoomCardMgr roomCardPools = Parts<RoomCardMgr>().First();
			roomCardPools.RoomCardTeamPrefab.CardStyle = RoomCard.CardStyles.Team;
			roomCardPools.RoomCardEffectPrefab.CardStyle = RoomCard.CardStyles.Effect;
			roomCardPools.RoomCardScrollPrefab.CardStyle = RoomCard.CardStyles.Scroll;

			// The connecting screen pulses its arcs, a pair at a time, left and right.
			ConnectingMenu connecting = assets.Asset<ConnectingMenu>();
			for (int i = 0; i < 2; i++)
			{
				connecting.LeftArcs.Add(Child(connecting.gameObject, "LeftArc" + i).AddComponent<UISprite>());
				connecting.RightArcs.Add(Child(connecting.gameObject, "RightArc" + i).AddComponent<UISprite>());
			}

			// The debug menu (a development build's): a tab for each of its panels in the order of its
			// tab types, one group switched with the bumpers; each panel lists its cheats from top to bottom.
			DebugTabMenu debugMenu = assets.Asset<DebugTabMenu>();
			GWToggleGroup debugTabs = Child(debugMenu.gameObject, "Tabs").AddComponent<GWToggleGroup>();
			foreach (Type panelType in new[] { typeof(DebugTabMenuGeneralTab), typeof(DebugTabMenuTroopsTab), typeof(DebugTabMenuTasksTab), typeof(DebugTabMenuClassesTab), typeof(DebugTabMenuSoulforgeTab), typeof(DebugTabMenuLiveEventsTab), typeof(DebugTabMenuXboneTab) })
			{
				DebugTabMenuTab panel = (DebugTabMenuTab)Child(debugMenu.gameObject, panelType.Name).AddComponent(panelType);
				panel.TabType = (DebugTabMenu.TabType)debugMenu.TabButtons.Count;
				panel.ScrollInfo = new DebugTabMenuTab.ScrollListInfo { ButtonScrollingList = Child(panel.gameObject, "List").AddComponent<GWButtonScrollingList>() };
				panel.ScrollInfo.ButtonScrollingList.LayoutType = GWButtonScrollingList.ListLayoutType.Vertical;
				assets.FillLinks(panel.ScrollInfo.ButtonScrollingList, 2);
				assets.FillLinks(panel, 2);
				panel.gameObject.SetActive(false);
				GWTabToggle tab = Child(debugTabs.gameObject, "Tab" + panel.TabType).AddComponent<GWTabToggle>();
				tab.ToggleGroup = debugTabs;
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				debugMenu.TabButtons.Add(tab);
			}

			// The exhibition's intro and outro show each of the two sides in its own parts.
			SaltyBetIntroOutroMenu saltyBet = assets.Asset<SaltyBetIntroOutroMenu>();
			foreach (System.Reflection.FieldInfo field in typeof(SaltyBetIntroOutroMenu).GetFields())
			{
				if (field.FieldType.IsArray && field.DeclaringType == typeof(SaltyBetIntroOutroMenu))
					field.SetValue(saltyBet, assets.Entries(field.FieldType.GetElementType(), field.Name, saltyBet.gameObject, 2, 1));
			}

			// A scrolling list scrolls its view with a scroll bar.
			foreach (GWScrollingList list in Parts<GWScrollingList>())
				list.ScrollView.verticalScrollBar = Child(list.ScrollView.gameObject, "ScrollBar").AddComponent<UIProgressBar>();

			// A colour for each troop rarity, up to the hero's.
			gameState.TroopDataMgr.RarityColors = Enumerable.Repeat(Color.white, (int)TroopRarity.Hero + 1).ToList();

			// The battle board: its two sides, the gem's two atlases, and the cheat panel's AI label.
			PuzzleUI board = assets.Asset<PuzzleUI>();
			// The board covers the whole screen: the menus beneath it are hidden while it is up, and set up anew when it goes.
			board.PushType = GWMenu.ePushType.FullScreen;
			board.Players = new PuzzlePlayer[2];
			for (int i = 0; i < board.Players.Length; i++)
			{
				board.Players[i] = Child(board.gameObject, "Player" + i).AddComponent<PuzzlePlayer>();
				assets.FillLinks(board.Players[i], 1);
			}
			// The board covers the whole screen: the menus beneath it (the team screen's loading popup) are hidden.
			board.PushType = GWMenu.ePushType.FullScreen;
			// The sides' troop cards stand left and right of the gems, top down; spell effects fly from the caster's card.
			board.TroopYOffset = -150f;
			board.Players[0].TroopsGroup.transform.localPosition = new Vector3(-500f, 225f);
			board.Players[1].TroopsGroup.transform.localPosition = new Vector3(500f, 225f);
			// A damage effect shows each hit's number in a label of its own.
			assets.Asset<DamageEffect>().DamageTextPrefab = assets.Asset<UILabel>().gameObject;
			board.GemPrefab.Atlases = new[] { assets.Asset<UIAtlas>(), assets.Asset<UIAtlas>() };
			GameObject cheatLabel = board.CheatButtonsPuzzle.gameObject;
			foreach (string name in "Row 3/AI Value/label".Split('/'))
				cheatLabel = Child(cheatLabel, name);
			cheatLabel.AddComponent<UILabel>();
			// While a bumper is held for a quick cast, one of the board's two gem-area blockers shows.
			board.GemAreaBlockers = new[] { Child(board.gameObject, "GemAreaBlocker0"), Child(board.gameObject, "GemAreaBlocker1") };
			foreach (GameObject blocker in board.GemAreaBlockers)
				blocker.SetActive(false);
			// The large trait card lists a troop's three traits.
			TroopCardLargeTrait traitCard = assets.Asset<TroopCardLargeTrait>();
			traitCard.TraitItems = new TroopCard.TraitItem[3];
			for (int i = 0; i < traitCard.TraitItems.Length; i++)
			{
				GameObject item = Child(traitCard.gameObject, "Trait" + i);
				traitCard.TraitItems[i] = new TroopCard.TraitItem { Icon = item.AddComponent<UITexture>(), ProgressIcon = Child(item, "ProgressIcon").AddComponent<UISprite>(), Title = Child(item, "Title").AddComponent<UILabel>(), Description = Child(item, "Description").AddComponent<UILabel>() };
			}
			// The troop card opened in battle has its Cast button selected, and the button casts.
			TroopInfoMenu troopInfo = assets.Asset<TroopInfoMenu>();
			troopInfo.InitialSelectedElement = troopInfo.CastButton;
			EventDelegate.Set(troopInfo.CastButton.OnClick, troopInfo.CastSpell);
			// The battle's results go on with their Continue button.
			RoundResultsMenu results = assets.Asset<RoundResultsMenu>();
			EventDelegate.Set(results.ContinueButton.OnClick, results.OnContinuePressed);
			// A reward's card (a forged troop) goes on with its Continue button too.
			UnlockCardMenu unlockCard = assets.Asset<UnlockCardMenu>();
			EventDelegate.Set(unlockCard.ContinueButton.OnClick, unlockCard.OnContinuePressed);
			// A chaos orb's contents are revealed four orbs a page; each orb's animator, on its object, plays its
			// reveal on the spawn trigger, whose clip's events show the orb inside and end the reveal.
			RevealChaosOrbContentsMenu orbReveal = assets.Asset<RevealChaosOrbContentsMenu>();
			orbReveal.RevealOrbEffects = (RevealChaosOrbEffect[])assets.Entries(typeof(RevealChaosOrbEffect), "RevealOrb", orbReveal.gameObject, 4, 2);
			foreach (RevealChaosOrbEffect orb in orbReveal.RevealOrbEffects)
			{
				orb.AnimatorController = orb.gameObject.AddComponent<Animator>();
				orb.AnimatorController.TriggerEvents["Spawn"] = new[] { "RevealOrb", "AnimationComplete" };
			}
			// A delve's chest is revealed the same way, by its effect's animator on the effect's object.
			RevealDelveChestEffect chestReveal = assets.Asset<RevealDelveChestContentsMenu>().RevealChestEffect;
			chestReveal.AnimatorController = chestReveal.gameObject.AddComponent<Animator>();
			chestReveal.AnimatorController.TriggerEvents["Spawn"] = new[] { "RevealOrb", "AnimationComplete" };

			// The plain dialog has no background picture: with one, a dialog shown without layout data stops
			// in its opening animation and never takes input.
			assets.Asset<MessageDialog>().BackgroundTexture = null;
			// Its first button, selected first, answers 0 and its second, to the right, answers 1.
			MessageDialog dialog = assets.Asset<MessageDialog>();
			dialog.InitialSelectedElement = dialog.Button0;
			dialog.Button0.LinkRight = dialog.Button1;
			dialog.Button1.LinkLeft = dialog.Button0;
			EventDelegate.Set(dialog.Button0.OnClick, dialog.OnButtonCancel);
			EventDelegate.Set(dialog.Button1.OnClick, dialog.OnButtonConfirm);

			// Character creation with a pad, the naming dialog, the map shown, and the loading screen's backgrounds.
			// The world map menu shows the map: pushing a menu sets the map shown as that menu asks.
			worldMap.ShowWorldMap = true;
			// X on a portrait opens the customize panel, which selects its Continue button; the button
			// goes on to naming the hero.
			InitialCharacterCreationMenu creation = assets.Asset<InitialCharacterCreationMenu>();
			GWButton customizeContinue = Child(creation.CustomizeAvatarContentParent, "ContinueButton").AddComponent<GWButton>();
			assets.FillLinks(customizeContinue, 2);
			EventDelegate.Add(customizeContinue.OnClick, creation.CustomizationContinue);
			creation.CustomizeHeroInitiallySelectedElement = customizeContinue;
			// The input dialog's field is its text input, whose label shows and reports the text; the
			// field is selected first (confirm starts and ends typing) and leads down to the confirm button.
			MessageDialogInput inputDialog = assets.Asset<MessageDialogInput>();
			inputDialog.uiInput = inputDialog.InputField.InputField;
			inputDialog.uiInput.label = Child(inputDialog.uiInput.gameObject, "Label").AddComponent<UILabel>();
			inputDialog.InputText = inputDialog.uiInput.label;
			inputDialog.InitialSelectedElement = inputDialog.InputField;
			inputDialog.InputField.LinkDown = inputDialog.Button1;
			inputDialog.Button1.LinkUp = inputDialog.InputField;
			// The loading screen's backgrounds cycle through the two built-in loading splashes (until
			// the kingdoms are known), on two textures in turn.
			BackgroundAnimator backgrounds = assets.Asset<BackgroundAnimator>();
			backgrounds.KingdomAnimationData = new List<KingdomAnimationData>
			{
				new KingdomAnimationData { Id = 0, SplashIndex = 0 },
				new KingdomAnimationData { Id = 1, SplashIndex = 1 },
			};
			backgrounds.CycleTextures = new[]
			{
				Child(backgrounds.gameObject, "CycleTexture0").AddComponent<UITexture>(),
				Child(backgrounds.gameObject, "CycleTexture1").AddComponent<UITexture>(),
			};

			// The pad's way from the world map to a kingdom's battle.
			// The map's kingdom menu is the kingdom popup; its quests button, selected first, opens the kingdom's quest.
			KingdomPopupMenu kingdomPopup = assets.Asset<KingdomPopupMenu>();
			worldMap.KingdomMenu = kingdomPopup;
			kingdomPopup.InitialSelectedElement = kingdomPopup.QuestsBtn.ButtonComponent;
			EventDelegate.Set(kingdomPopup.QuestsBtn.ButtonComponent.OnClick, kingdomPopup.ShowQuestMenuIfPossible);
			// The underworld's faction popup: its buttons down a column (quests, delve, portals, hoard, faction), the delve first.
			FactionPopupMenu factionPopup = assets.Asset<FactionPopupMenu>();
			worldMap.FactionMenu = factionPopup;
			LocationPopupButton[] factionButtons = { factionPopup.QuestsBtn, factionPopup.DelveBtn, factionPopup.PortalsBtn, factionPopup.HoardBtn, factionPopup.FactionBtn };
			EventDelegate.Callback[] factionClicks = { factionPopup.ShowQuestMenuIfPossible, factionPopup.OnDelveButtonSelected, factionPopup.OnPortalButtonSelected, factionPopup.OnHoardButtonSelected, factionPopup.OnFactionButtonPressed };
			for (int i = 0; i < factionButtons.Length; i++)
			{
				EventDelegate.Set(factionButtons[i].ButtonComponent.OnClick, factionClicks[i]);
				if (i > 0)
				{
					factionButtons[i].ButtonComponent.LinkUp = factionButtons[i - 1].ButtonComponent;
					factionButtons[i - 1].ButtonComponent.LinkDown = factionButtons[i].ButtonComponent;
				}
			}
			factionPopup.InitialSelectedElement = factionPopup.DelveBtn.ButtonComponent;
			// Its faction button opens the faction's info menu: a row for each of the faction's three renown tasks, and a
			// label for each renown troop bonus (attack, health, armour, magic).
			FactionInfoMenu factionInfo = assets.Asset<FactionInfoMenu>();
			factionPopup.FactionInfoMenuPrefab = factionInfo;
			factionInfo.FactionRenownTaskDisplays = (FactionRenownTaskDisplay[])assets.Entries(typeof(FactionRenownTaskDisplay), "FactionRenownTask", factionInfo.gameObject, 3, 1);
			factionInfo.StatLabels = (UILabel[])assets.Entries(typeof(UILabel), "StatLabel", factionInfo.gameObject, 4, 1);
			// Its total renown button, selected first, opens the list of the total renown rewards.
			GWButton totalRenownButton = Child(factionInfo.gameObject, "TotalRenownRewardsButton").AddComponent<GWButton>();
			assets.FillLinks(totalRenownButton, 2);
			EventDelegate.Set(totalRenownButton.OnClick, factionInfo.ShowTotalRenownRewards);
			factionInfo.InitialSelectedElement = totalRenownButton;
			// Its list scrolls with a scroll bar, as the scene's other lists do.
			GWScrollingList totalRenownList = factionInfo.TotalRenownRewardsMenuPrefab.RewardList;
			totalRenownList.ScrollView.verticalScrollBar = Child(totalRenownList.ScrollView.gameObject, "ScrollBar").AddComponent<UIProgressBar>();
			// The faction's treasure hoard: its upgrade, hoard and quality tabs, in one group; the upgrade tab's treasure
			// cards (a card adds one of its treasure on confirm) and its upgrade button.
			FactionTreasureHoardMenu hoardMenu = assets.Asset<FactionTreasureHoardMenu>();
			Type[] hoardTabs = { typeof(FactionTreasureHoardUpgradeTab), typeof(FactionTreasureHoardHoardTab), typeof(FactionTreasureHoardQualityTab) };
			GWToggleGroup hoardTabGroup = Child(hoardMenu.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < hoardTabs.Length; i++)
			{
				GWTabToggle tab = Child(hoardMenu.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = hoardTabGroup;
				assets.FillLinks(tab, 2);
				FactionTreasureHoardMenuTab panel = (FactionTreasureHoardMenuTab)Child(hoardMenu.gameObject, "TabPanel" + i).AddComponent(hoardTabs[i]);
				assets.FillLinks(panel, 2);
				panel.TabType = (FactionTreasureHoardMenu.FactionTreasureTabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				hoardMenu.TabButtons.Add(tab);
			}
			FactionTreasureHoardUpgradeTab hoardUpgrade = (FactionTreasureHoardUpgradeTab)hoardMenu.TabButtons[0].ActivatedPanel;
			hoardUpgrade.TreasureCardHolders = Enumerable.Range(0, 4).Select(i => Child(hoardUpgrade.gameObject, "TreasureCardHolder" + i)).ToArray();
			EventDelegate.Set(hoardUpgrade.TreasureButtonPrefab.OnClick, hoardUpgrade.TreasureButtonPrefab.OnIncreaseButtonPressed);
			// Its help icon's button (x) takes one back.
			hoardUpgrade.TreasureButtonPrefab.HelpButtonIcon.IconType = ControllerIconMapper.Icons.West;
			// No reveal effect plays over the upgrade: its end comes from its animation clip's event, and no clip runs here.
			hoardUpgrade.ActionEffect = null;
			EventDelegate.Set(hoardUpgrade.UpgradeButton.OnClick, hoardUpgrade.OnUpgradeButtonPressed);
			// The delve's level choice: three choices in a row, the middle (the current level) selected first; a choice
			// starts the delve at its level.
			DelveChoiceMenu delveChoice = assets.Asset<DelveChoiceMenu>();
			delveChoice.DelveChoiceButtons = (DelveChoiceButton[])assets.Entries(typeof(DelveChoiceButton), "DelveChoiceButton", delveChoice.gameObject, 3, 1);
			for (int i = 0; i < delveChoice.DelveChoiceButtons.Length; i++)
			{
				DelveChoiceButton choiceButton = delveChoice.DelveChoiceButtons[i];
				EventDelegate start = new EventDelegate(delveChoice, nameof(delveChoice.StartDelve));
				start.parameters[0] = new EventDelegate.Parameter(choiceButton, nameof(choiceButton.DelveLevel));
				choiceButton.OnClick.Add(start);
				if (i > 0)
				{
					choiceButton.LinkLeft = delveChoice.DelveChoiceButtons[i - 1];
					delveChoice.DelveChoiceButtons[i - 1].LinkRight = choiceButton;
				}
			}
			delveChoice.InitialSelectedElement = delveChoice.DelveChoiceButtons[1];
			// A delve room's card: its fight button, selected first, above its use-scroll button.
			RoomInfoMenu roomInfo = assets.Asset<RoomInfoMenu>();
			roomInfo.InitialSelectedElement = roomInfo.FightCallout;
			roomInfo.FightCallout.LinkDown = roomInfo.UseScrollCallout;
			roomInfo.UseScrollCallout.LinkUp = roomInfo.FightCallout;
			EventDelegate.Set(roomInfo.FightCallout.OnClick, roomInfo.OnClickFightDelve);
			EventDelegate.Set(roomInfo.UseScrollCallout.OnClick, roomInfo.OnClickUseScroll);
			// The delve map (the delve's, the Tower of Doom's and the delve event's): its map's size, of which its rooms'
			// places are fractions, its room selector's size, and the selector's speed on the d-pad (the world map's).
			DelveMap delveMap = assets.Asset<DelveMap>();
			delveMap.MapTexture.width = 1200;
			delveMap.MapTexture.height = 900;
			delveMap.RoomSelector.width = delveMap.RoomSelector.height = 100;
			delveMap.SelectedHighlightSpeed = 3000;
			// The quest's conversation goes on with its continue and next buttons; its fight button starts the roar, then the team screen.
			QuestMenu quest = assets.Asset<QuestMenu>();
			EventDelegate.Set(quest.Dialogue.ContinueButton.OnClick, quest.GoToNextConversationStep);
			EventDelegate.Set(quest.Cutscene.NextButton.OnClick, quest.GoToNextConversationStep);
			EventDelegate.Set(quest.ObjectiveList.FightButton.OnClick, quest.InitiateRoar);
			// Once its battles are won, the reward button shows the quest's end conversation, whose end completes the quest.
			EventDelegate.Set(quest.ObjectiveList.RewardButton.OnClick, quest.ShowEndConversation);
			// A level-up's mastery choice: the left card selected first, the right beside it; the card clicked is chosen.
			MasteryChoiceMenu mastery = assets.Asset<MasteryChoiceMenu>();
			mastery.InitialSelectedElement = mastery.LeftChoice;
			mastery.LeftChoice.LinkRight = mastery.RightChoice;
			mastery.RightChoice.LinkLeft = mastery.LeftChoice;
			mastery.SelectEffects = Enumerable.Repeat(assets.Asset<ParticleEffect>(), 6).ToList();
			// Its row of the six colours' masteries: each colour's value, its icon and the icon's back.
			mastery.MasteryValues = Enumerable.Range(0, 6).Select(i => Child(mastery.gameObject, "MasteryValue" + i).AddComponent<UILabel>()).ToList();
			mastery.MasteryIcons = Enumerable.Range(0, 6).Select(i => Child(mastery.gameObject, "MasteryIcon" + i).AddComponent<UITexture>()).ToList();
			mastery.MasteryIconsBack = Enumerable.Range(0, 6).Select(i => Child(mastery.gameObject, "MasteryIconBack" + i).AddComponent<UITexture>()).ToList();
			EventDelegate.Callback chooseSelected = (EventDelegate.Callback)Delegate.CreateDelegate(typeof(EventDelegate.Callback), mastery, typeof(MainScene).GetMethod(nameof(ChooseSelectedCard), BindingFlags.NonPublic | BindingFlags.Static));
			EventDelegate.Set(mastery.LeftChoice.OnClick, chooseSelected);
			EventDelegate.Set(mastery.RightChoice.OnClick, chooseSelected);
			// The level-up screen has a row for each stat, in StatType's order: its value with its name, and its increase
			// with the increase's effect (the blank effect, as the mastery choice's).
			LevelUpMenu levelUpScreen = assets.Asset<LevelUpMenu>();
			string[] statNames = { "[ATTACK]", "[ARMOR]", "[MAGIC]", "[LIFE]" };
			for (int i = 0; i < statNames.Length; i++)
			{
				LevelUpMenu.StatRow row = (LevelUpMenu.StatRow)assets.Entries(typeof(LevelUpMenu.StatRow), "Row", Child(levelUpScreen.StatsGroup.gameObject, ((LevelUpMenu.StatType)i) + "Row"), 1, 1).GetValue(0);
				row.StatName = statNames[i];
				row.IncreaseEffect = assets.Asset<ParticleEffect>();
				levelUpScreen.StatRows.Add(row);
			}
			// Each show state's parts sit in its group, which the menu shows or hides as a whole; the quest progress strip is a sprite.
			foreach (object part in new object[] { quest.Cutscene, quest.Dialogue, quest.ObjectiveList, quest.MonsterRoar, quest.BossRoar, quest.TutorialDialogue, quest.Blank })
			{
				Transform group = ((GameObject)part.GetType().GetField("Group").GetValue(part)).transform;
				foreach (System.Reflection.FieldInfo field in part.GetType().GetFields())
				{
					object value = field.GetValue(part);
					Transform t = value is GameObject go ? go.transform : value is Component c ? c.transform : null;
					if (t != null && t != group && t.parent == quest.transform)
						t.SetParent(group, false);
				}
			}
			quest.ObjectiveList.ProgressGroup.AddComponent<UISprite>();
			// The team screen shows each side's team in a team list; its battle button, selected first, starts the battle.
			PuzzleIntroMenu teamScreen = assets.Asset<PuzzleIntroMenu>();
			// The two team lists are made from that prefab when the screen starts: the prefab links none.
			UnityEngine.Object.DestroyImmediate(teamScreen.TeamListAttacker.gameObject);
			UnityEngine.Object.DestroyImmediate(teamScreen.TeamListDefender.gameObject);
			teamScreen.TeamListAttacker = teamScreen.TeamListDefender = null;
			EventDelegate.Set(teamScreen.BattleButton.OnClick, teamScreen.StartBattle);
			// In the arena, the retire button (right of the battle button) ends the run; a mark for each win and
			// loss, a line for each reward tier; the draft shows three cards a pick.
			EventDelegate.Set(teamScreen.RetireBtn.OnClick, teamScreen.ConfirmRetireFromArena);
			teamScreen.ArenaWins = (UISprite[])assets.Entries(typeof(UISprite), "ArenaWin", teamScreen.gameObject, 8, 1);
			teamScreen.ArenaLosses = (UISprite[])assets.Entries(typeof(UISprite), "ArenaLoss", teamScreen.gameObject, 3, 1);
			teamScreen.ArenaRewards = (GameObject[])assets.Entries(typeof(GameObject), "ArenaReward", teamScreen.gameObject, 4, 1);
			ArenaTroopSelect draft = assets.Asset<ArenaTroopSelect>();
			draft.TroopCardLocs = (GameObject[])assets.Entries(typeof(GameObject), "TroopCardLoc", draft.gameObject, 3, 1);

			// An avatar draws each of its parts on a texture of its own.
			foreach (Avatar avatar in Parts<Avatar>())
			{
				avatar.Textures = new UITexture[(int)Avatar.PartIndex.Count];
				for (int i = 0; i < avatar.Textures.Length; i++)
					avatar.Textures[i] = Child(avatar.gameObject, ((Avatar.PartIndex)i).ToString()).AddComponent<UITexture>();
			}

			// The hero menu has a tab button for each of its tabs, in one group, each showing its tab's panel.
			HeroMenu heroMenu = assets.Asset<HeroMenu>();
			Type[] heroPanels = { typeof(HeroMenuTabPanelSkills), typeof(HeroMenuTabPanelMasteries), typeof(HeroMenuTabPanelArmour), typeof(HeroMenuTabPanelAppearance), typeof(HeroMenuTabPanelInventory), typeof(HeroMenuTabPanelBonuses) };
			GWToggleGroup heroTabGroup = Child(heroMenu.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < (int)HeroMenu.HeroTabs.Count; i++)
			{
				GWTabToggle tab = Child(heroMenu.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = heroTabGroup;
				GWHeroMenuTabPanel panel = (GWHeroMenuTabPanel)Child(heroMenu.gameObject, ((HeroMenu.HeroTabs)i) + "Panel").AddComponent(heroPanels[i]);
				panel.TabType = (HeroMenu.HeroTabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				// A panel's list is filled down to its entries' parent.
				assets.FillLinks(panel, 1);
				heroMenu.TabButtons.Add(tab);
			}
			// An armour in the armour tab's list is put on with its button; the appearance tab's list, made from a
			// copy of that prefab, puts on a costume.
			HeroMenuArmourDisplayItem armourItem = assets.Asset<HeroMenuArmourDisplayItem>();
			EventDelegate.Set(armourItem.OnClick, armourItem.OnArmourSelected);
			HeroMenuArmourDisplayItem costumeItem = UnityEngine.Object.Instantiate(armourItem, assets.Holder.transform);
			costumeItem.SetCostume = true;
			heroMenu.GetComponentInChildren<HeroMenuTabPanelAppearance>(true).HeroMenuArmourDisplayItemPrefab = costumeItem;
			// A weapon's level in the upgrade menu is bought with its button.
			WeaponUpgradeLevelButton weaponLevel = assets.Asset<WeaponUpgradeMenu>().WeaponLevelButtonPrefab;
			EventDelegate.Set(weaponLevel.OnClick, weaponLevel.OnTryLevel);
			// Below the appearance tab's list, its rename button (where the pad goes down to first) renames the hero.
			HeroMenuTabPanelAppearance appearance = heroMenu.GetComponentInChildren<HeroMenuTabPanelAppearance>(true);
			appearance.InitialSelection = appearance.ChangeNameButton;
			appearance.BelowArmourListButtons = new GWButton[] { appearance.ChangeNameButton };
			EventDelegate.Set(appearance.ChangeNameButton.OnClick, appearance.OnChangeNameBtn);
			// The profile has a tab button for each of its tabs, in one group, each showing its tab's panel.
			ProfileMenu profile = assets.Asset<ProfileMenu>();
			Type[] profilePanels = { typeof(ProfileMenuTabStats), typeof(ProfileMenuTabPvP), typeof(ProfileMenuTabUnderworld) };
			GWToggleGroup profileTabGroup = Child(profile.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < profilePanels.Length; i++)
			{
				GWTabToggle tab = Child(profile.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = profileTabGroup;
				ProfileMenuTab panel = (ProfileMenuTab)Child(profile.gameObject, ((ProfileMenu.ProfileTabs)i) + "Panel").AddComponent(profilePanels[i]);
				panel.TabType = (ProfileMenu.ProfileTabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 1);
				profile.TabButtons.Add(tab);
			}
			// The honour menu has a button and an icon for each honour a player gives, in HonorType's order, the pad
			// walking the buttons left and right from the first.
			ProfileHonorMenu honor = assets.Asset<ProfileHonorMenu>();
			honor.HonorBtns = new GWButton[3];
			honor.HonorIcons = new UITexture[honor.HonorBtns.Length];
			for (int i = 0; i < honor.HonorBtns.Length; i++)
			{
				honor.HonorBtns[i] = Child(honor.gameObject, "HonorButton" + i).AddComponent<GWButton>();
				assets.FillLinks(honor.HonorBtns[i], 2);
				honor.HonorIcons[i] = Child(honor.HonorBtns[i].gameObject, "Icon").AddComponent<UITexture>();
				honor.HonorBtns[i].LinkDown = honor.ViewProfileBtn;
				if (i > 0)
				{
					honor.HonorBtns[i].LinkLeft = honor.HonorBtns[i - 1];
					honor.HonorBtns[i - 1].LinkRight = honor.HonorBtns[i];
				}
			}
			honor.InitialSelectedElement = honor.HonorBtns[0];
			// Below them, its view profile button opens the player's profile.
			honor.ViewProfileBtn.LinkUp = honor.HonorBtns[0];
			EventDelegate.Set(honor.ViewProfileBtn.OnClick, honor.ViewPlayerProfile);
			// The skills tab has a card for each of attack, magic, life and armour.
			HeroMenuTabPanelSkills heroSkills = heroMenu.GetComponentInChildren<HeroMenuTabPanelSkills>(true);
			heroSkills.SkillLabels = (HeroMenuTabPanelSkills.SkillBreakdownLabels[])assets.Entries(typeof(HeroMenuTabPanelSkills.SkillBreakdownLabels), "Skill", heroSkills.gameObject, 4, 1);


			// The settings menu: a tab button for each of its tabs, in the order of its TabType, in one
			// toggle group; each button shows its tab's panel.
			SettingsMenu settings = assets.Asset<SettingsMenu>();
			GWToggleGroup settingsTabs = Child(settings.gameObject, "Tabs").AddComponent<GWToggleGroup>();
			Type[] settingsPanels = { typeof(SettingsMenuGeneralTab), typeof(SettingsMenuGraphicsTab), typeof(SettingsMenuLinksTab), typeof(SettingsMenuAccountTab), typeof(SettingsMenuAlertTab), typeof(SettingsMenuLanguageTab) };
			for (int i = 0; i < settingsPanels.Length; i++)
			{
				GWTabToggle tab = Child(settingsTabs.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = settingsTabs;
				SettingsMenuTab panel = (SettingsMenuTab)Child(settings.gameObject, settingsPanels[i].Name).AddComponent(settingsPanels[i]);
				panel.TabType = (SettingsMenu.TabType)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 2);
				settings.TabButtons.Add(tab);
			}

			// The general tab's retreat button (shown in a battle) asks, then gives the battle up.
			SettingsMenuGeneralTab general = (SettingsMenuGeneralTab)settings.TabButtons[(int)SettingsMenu.TabType.General].ActivatedPanel;
			EventDelegate.Set(general.RetreatButton.OnClick, general.RetreatFromBattle);
			general.AllButtons = new[] { new SettingsMenuTab.MenuElementArray { ElementArray = new GWMenuElement[] { general.RetreatButton } } };
			// An alert type's row has a toggle button made from a prefab that reflects the row's flag.
			assets.Asset<SettingsAlertSelector>().AlertButtonPrefab = assets.Asset<GWReflectorToggle>();
			// The alert rows are listed in the alert tab's own scrolling list.
			GWScrollingList alerts = ((SettingsMenuAlertTab)settings.TabButtons[(int)SettingsMenu.TabType.Alert].ActivatedPanel).ScrollingList;
			alerts.EntryParent = Child(alerts.gameObject, "Entries");
			// The account tab's buttons, one a row: register an e-mail, link an account, show the
			// password, and the platform's sign-in and achievements (shown on Android).
			SettingsMenuAccountTab account = (SettingsMenuAccountTab)settings.TabButtons[(int)SettingsMenu.TabType.Account].ActivatedPanel;
			GWButton AccountButton(string name, EventDelegate.Callback onClick)
			{
				GWButton button = Child(account.gameObject, name).AddComponent<GWButton>();
				assets.FillLinks(button, 3);
				EventDelegate.Set(button.OnClick, onClick);
				return button;
			}
			GWButton[] accountButtons =
			{
				AccountButton("RegisterButton", account.OnAccountRegisterButton),
				AccountButton("LinkButton", account.OnAccountLinkButton),
				account.ShowPasswordButton, account.SignInOutButton, account.AchievementButton,
			};
			EventDelegate.Set(account.ShowPasswordButton.OnClick, account.OnShowPasswordButton);
			EventDelegate.Set(account.SignInOutButton.OnClick, account.OnSignInOutButton);
			EventDelegate.Set(account.AchievementButton.OnClick, account.OnShowAchievementsButton);
			foreach (GWButton button in new[] { account.SignInOutButton, account.AchievementButton })
				button.gameObject.AddComponent<DisplayObjectPerPlatform>().DisplayOnPlatforms = new[] { GoWApplication.Platforms.Android };
			account.AllButtons = accountButtons.Select(b => new SettingsMenuTab.MenuElementArray { ElementArray = new GWMenuElement[] { b } }).ToArray();
			// The language tab has a button for each language, in the order of the languages, one a row.
			SettingsMenuLanguageTab language = (SettingsMenuLanguageTab)settings.TabButtons[(int)SettingsMenu.TabType.Language].ActivatedPanel;
			EventDelegate.Callback[] languages = { language.OnChangeLanguageUS, language.OnChangeLanguageFR, language.OnChangeLanguageIT, language.OnChangeLanguageDE, language.OnChangeLanguageES, language.OnChangeLanguageRU, language.OnChangeLanguageZH, language.OnChangeLanguageJP, language.OnChangeLanguageKR };
			for (int i = 0; i < languages.Length; i++)
			{
				language.LanguageButtons[i] = Child(language.gameObject, "Language" + i).AddComponent<GWButton>();
				assets.FillLinks(language.LanguageButtons[i], 3);
				EventDelegate.Set(language.LanguageButtons[i].OnClick, languages[i]);
			}
			language.AllButtons = language.LanguageButtons.Select(b => new SettingsMenuTab.MenuElementArray { ElementArray = new GWMenuElement[] { b } }).ToArray();
			// The settings' links tab lists its credits button first, which opens the credits.
			SettingsMenuLinksTab linksTab = (SettingsMenuLinksTab)assets.Asset<SettingsMenu>().TabButtons[(int)SettingsMenu.TabType.Links].ActivatedPanel;
			EventDelegate.Set(linksTab.CreditsButton.OnClick, linksTab.ShowCredits);
			linksTab.AllButtons = new[] { new SettingsMenuTab.MenuElementArray { ElementArray = new GWMenuElement[] { linksTab.CreditsButton } } };
			// The credits copy their title and body labels, which they hide once the entries are made, into their entry group.
			CreditsMenu credits = assets.Asset<CreditsMenu>();
			credits.EntryTitlePrefab = Child(credits.EntryGroup.gameObject, "EntryTitle").AddComponent<UILabel>();
			credits.EntryBodyPrefab = Child(credits.EntryGroup.gameObject, "EntryBody").AddComponent<UILabel>();

			// The graphics tab's options, one a row, then its aspect ratio button (the safe frame) and Apply.
			SettingsMenuGraphicsTab graphics = (SettingsMenuGraphicsTab)settings.TabButtons[(int)SettingsMenu.TabType.Graphics].ActivatedPanel;
			GWButton aspectRatio = Child(graphics.gameObject, "AspectRatioButton").AddComponent<GWButton>();
			assets.FillLinks(aspectRatio, 3);
			EventDelegate.Set(aspectRatio.OnClick, graphics.OnAspectRatioButton);
			EventDelegate.Set(graphics.ApplyButton.OnClick, graphics.ApplyChanges);
			graphics.AllButtons = new GWMenuElement[] { graphics.ScreenResolutionOptions, graphics.QualitySettingsOptions, graphics.AnimationSpeedOptions, graphics.BlurQualityOptions, graphics.FullscreenOption, graphics.PowerSavingOption, graphics.WaterQualityOption, graphics.FestiveGemOption, aspectRatio, graphics.ApplyButton }
				.Select(b => new SettingsMenuTab.MenuElementArray { ElementArray = new[] { b } }).ToArray();
			// Its toggles are each on or off of their own, in no group (the placeholder group was shared with every
			// menu's copy, so turning one on turned off the toggles of settings menus already closed).
			foreach (GWToggle toggle in new[] { graphics.FullscreenOption, graphics.PowerSavingOption, graphics.WaterQualityOption, graphics.FestiveGemOption })
				toggle.ToggleGroup = null;

			// The account menus' e-mail and password fields are text inputs whose labels show the text;
			// the first field is selected first and each leads down to the next, the last to Submit.
			void Form(GWMenu menu, GWButton submit, EventDelegate.Callback onSubmit, params GWInputField[] fields)
			{
				EventDelegate.Set(submit.OnClick, onSubmit);
				menu.InitialSelectedElement = fields[0];
				GWMenuElement[] order = fields.Concat(new GWMenuElement[] { submit }).ToArray();
				for (int i = 0; i < order.Length; i++)
				{
					if (i < fields.Length)
						fields[i].InputField.label = Child(fields[i].InputField.gameObject, "Label").AddComponent<UILabel>();
					order[i].LinkDown = i + 1 < order.Length ? order[i + 1] : null;
					order[i].LinkUp = i > 0 ? order[i - 1] : null;
				}
			}
			RegisterDeviceMenu register = assets.Asset<RegisterDeviceMenu>();
			Form(register, register.SubmitButton, register.OnSubmit, register.EmailInput, register.ValidateEmailInput);
			LinkAccountMenu link = assets.Asset<LinkAccountMenu>();
			Form(link, link.SubmitButton, link.OnSubmit, link.EmailInput, link.PasswordInput);
			// The link menu's recovery group holds the button to the recovery menu, right of Submit.
			GWButton recover = Child(link.RecoverGroup, "RecoverButton").AddComponent<GWButton>();
			assets.FillLinks(recover, 3);
			EventDelegate.Set(recover.OnClick, link.ShowAccountRecovery);
			link.SubmitButton.LinkRight = recover;
			recover.LinkLeft = link.SubmitButton;
			RecoverAccountMenu recovery = assets.Asset<RecoverAccountMenu>();
			Form(recovery, recovery.SubmitButton, recovery.OnSubmit, recovery.EmailInput);
			// The copy menu's fields: the other account's name code and password, the server's master password and
			// the version, then Submit; the environment stays Production, the one the menu sets on entering.
			CopyAccountMenu copy = assets.Asset<CopyAccountMenu>();
			Form(copy, copy.SubmitButton, copy.OnSubmit, copy.NameCodeInput, copy.PasswordInput, copy.MasterPasswordInput, copy.VersionInput);
			// The show-password menu's two fields only show their text, in their labels.
			ShowPasswordMenu showPassword = assets.Asset<ShowPasswordMenu>();
			foreach (GWInputField field in new[] { showPassword.EmailDisplay, showPassword.PasswordDisplay })
				field.InputField.label = Child(field.InputField.gameObject, "Label").AddComponent<UILabel>();
			// The debug alerts menu's message and delay, then Submit, right of which its users' and tags' choices
			// open, then its close button; the web alerts menu's opt-in (Submit) and e-mail (Send) buttons.
			DebugAlertsMenu debugAlerts = assets.Asset<DebugAlertsMenu>();
			Form(debugAlerts, debugAlerts.SubmitButton, debugAlerts.OnSubmit, debugAlerts.MessageInput, debugAlerts.DelayInput);
			EventDelegate.Set(debugAlerts.UsersButton.OnClick, debugAlerts.OpenUsersDropDownOptions);
			EventDelegate.Set(debugAlerts.TagsButton.OnClick, debugAlerts.OpenTagsDropDownOptions);
			debugAlerts.SubmitButton.LinkRight = debugAlerts.UsersButton;
			debugAlerts.UsersButton.LinkLeft = debugAlerts.SubmitButton;
			debugAlerts.UsersButton.LinkRight = debugAlerts.TagsButton;
			debugAlerts.TagsButton.LinkLeft = debugAlerts.UsersButton;
			GWButton closeAlerts = Child(debugAlerts.gameObject, "CloseButton").AddComponent<GWButton>();
			assets.FillLinks(closeAlerts, 2);
			EventDelegate.Set(closeAlerts.OnClick, debugAlerts.CloseMenu);
			debugAlerts.TagsButton.LinkRight = closeAlerts;
			closeAlerts.LinkLeft = debugAlerts.TagsButton;
			AlertsWebMenu webAlerts = assets.Asset<AlertsWebMenu>();
			EventDelegate.Set(webAlerts.SubmitButton.OnClick, webAlerts.OnSubmit);
			EventDelegate.Set(webAlerts.SendButton.OnClick, webAlerts.OnSendEmail);
			webAlerts.InitialSelectedElement = webAlerts.SubmitButton;
			// The overwrite menu shows the two saves, each in its labels; Submit keeps the device's save, and
			// the button right of it the linked account's own.
			OverwriteAccountMenu overwrite = assets.Asset<OverwriteAccountMenu>();
			OverwriteAccountMenu.HeroBreakdown Breakdown(string name)
			{
				GameObject side = Child(overwrite.gameObject, name);
				UILabel Label(string label) => Child(side, label).AddComponent<UILabel>();
				return new OverwriteAccountMenu.HeroBreakdown { Name = Label("Name"), Level = Label("Level"), KingdomsOwned = Label("KingdomsOwned"), TroopsOwned = Label("TroopsOwned"), CurrentProgress = Label("CurrentProgress") };
			}
			overwrite.ThisHeroBreakdown = Breakdown("ThisHero");
			overwrite.OtherHeroBreakdown = Breakdown("OtherHero");
			GWButton keepOther = Child(overwrite.gameObject, "OtherAccountButton").AddComponent<GWButton>();
			assets.FillLinks(keepOther, 3);
			EventDelegate.Set(overwrite.SubmitButton.OnClick, overwrite.OnSubmitThisAccount);
			EventDelegate.Set(keepOther.OnClick, overwrite.OnSubmitOtherAccount);
			overwrite.InitialSelectedElement = overwrite.SubmitButton;
			overwrite.SubmitButton.LinkRight = keepOther;
			keepOther.LinkLeft = overwrite.SubmitButton;
			// The events menu has a tab for the news and one for the events, each showing its panel, and a
			// content item prefab for each, in the order of BaseCommunityData.MenuType.
			EventsMenu events = assets.Asset<EventsMenu>();
			for (int i = 0; i < (int)EventsMenu.TabTypes.Count; i++)
			{
				GWTabToggle tab = Child(events.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				EventsMenuPanel panel = Child(events.gameObject, "Panel" + i).AddComponent<EventsMenuPanel>();
				panel.TabType = (EventsMenu.TabTypes)i;
				panel.CollectionMenuParent = events;
				tab.ActivatedPanel = panel;
				events.TabButtons.Add(tab);
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 2);
			}
			events.ItemPrefabs = new BaseCommunityItemElement[] { assets.Asset<NewsItemElement>(), assets.Asset<EventItemElement>() };

			// A live event tab's list scrolls its view with a scroll bar, as the scene's other lists do.
			T List<T>(Component tab) where T : GWScrollingList
			{
				T list = Child(tab.gameObject, "List").AddComponent<T>();
				list.ScrollView = Child(list.gameObject, "ScrollView").AddComponent<UIScrollView>();
				list.ScrollView.verticalScrollBar = Child(list.ScrollView.gameObject, "ScrollBar").AddComponent<UIProgressBar>();
				return list;
			}
			// The store and the leaderboards, by the event's type: every event but the pet rescue (whose fights need no
			// energy, so that nothing sends the player to a store) has the store (the raid boss its own); the guild
			// hub's events (raid boss, invasion, Tower of Doom) the guild's leaderboard (the tower its own); every event
			// the overall leaderboard, whose rows are the tower's guilds or the other events' players. Each lists its
			// steps or rows in its own list; a row opens its player's (or guild's) profile.
			LiveEventsMenuTab[] LiveEventStoreAndLeaderboards(GameObject go, LiveEventsData.EventType type, LiveEventsMenuTab[] tabs)
			{
				Array.Resize(ref tabs, Math.Max(tabs.Length, (int)LiveEventsMenu.LiveEventTabs.Info));
				T Tab<T>(LiveEventsMenu.LiveEventTabs place, Type variant) where T : LiveEventsMenuTab
				{
					T tab = (T)Child(go, place + "Tab").AddComponent(variant);
					tabs[(int)place] = tab;
					return tab;
				}
				// A leaderboard's rows stand one below the other: up and down walk them.
				GWScrollingList Rows(Component tab)
				{
					GWButtonScrollingList rows = List<GWButtonScrollingList>(tab);
					rows.LayoutType = GWButtonScrollingList.ListLayoutType.Vertical;
					return rows;
				}
				bool tower = type == LiveEventsData.EventType.TowerOfDoom;
				if (type != LiveEventsData.EventType.PetRescue)
				{
					LiveEventsStepGachaTab store = Tab<LiveEventsStepGachaTab>(LiveEventsMenu.LiveEventTabs.StepGacha, type == LiveEventsData.EventType.RaidBoss ? typeof(RaidBossStepGachaTab) : typeof(LiveEventsStepGachaTab));
					store.ScrollList = List<GWButtonScrollingList>(store);
				}
				if (tower || type == LiveEventsData.EventType.RaidBoss || type == LiveEventsData.EventType.Invasion)
				{
					LiveEventsGuildLeaderboardTab guild = Tab<LiveEventsGuildLeaderboardTab>(LiveEventsMenu.LiveEventTabs.GuildLeaderboard, tower ? typeof(TowerOfDoomGuildLeaderboardTab) : typeof(LiveEventsGuildLeaderboardTab));
					guild.ScrollList = Rows(guild);
				}
				LiveEventsOverallLeaderboardTab overall = Tab<LiveEventsOverallLeaderboardTab>(LiveEventsMenu.LiveEventTabs.OverallLeaderboard, typeof(LiveEventsOverallLeaderboardTab));
				overall.ScrollList = Rows(overall);
				overall.EntryPrefab = tower ? assets.Asset<TowerOfDoomGuildLeaderboardEntry>() : assets.Asset<LiveEventsLeaderboardEntry>();
				EventDelegate.Set(overall.EntryPrefab.OnClick, overall.EntryPrefab.OpenProfileMenu);
				LiveEventsGuildRosterEntry member = assets.Asset<LiveEventsGuildRosterEntry>();
				EventDelegate.Set(member.OnClick, member.OpenProfileMenu);
				// A member's row links no roster of its own in the prefab.
				if (member.ParentRoster != null)
					UnityEngine.Object.DestroyImmediate(member.ParentRoster.gameObject);
				member.ParentRoster = null;
				return tabs;
			}
			// A live events menu of its type: live_event_get_info fetches its event before it opens. Its tabs (made on
			// its object) are its overview, its fights and its rewards, then the store and the leaderboards of its
			// type (LiveEventStoreAndLeaderboards), each at its LiveEventTabs place and shown by its tab button, in one group.
			LiveEventsMenu LiveEventMenu(string name, LiveEventsData.EventType type, Func<GameObject, LiveEventsMenuTab[]> makeTabs)
			{
				GameObject go = Child(assets.Holder, name);
				go.AddComponent<UIPanel>();
				LiveEventsMenu menu = go.AddComponent<LiveEventsMenu>();
				menu.MenuType = type;
				menu.RequiredEveryLoaders = new List<string> { nameof(GWLiveEventGetInfoLoader) };
				menu.HandleLoadersManually = true;
				menu.TabButtons = new List<GWTabToggle>();
				LiveEventsMenuTab[] tabs = LiveEventStoreAndLeaderboards(go, type, makeTabs(go));
				// Its rewards tab lays a display for each reward stage out in its holder, the entries of its own list.
				LiveEventsRewardsTab rewards = (LiveEventsRewardsTab)tabs[(int)LiveEventsMenu.LiveEventTabs.Rewards];
				rewards.ScrollList = List<GWButtonScrollingList>(rewards);
				rewards.ItemHolder = Child(rewards.ScrollList.ScrollView.gameObject, "ItemHolder").AddComponent<GWSizer>();
				rewards.ScrollList.EntryParent = rewards.ItemHolder.gameObject;
				rewards.ScrollList.ItemSizer = rewards.ItemHolder;
				GWToggleGroup tabGroup = Child(go, "TabGroup").AddComponent<GWToggleGroup>();
				for (int i = 0; i < tabs.Length; i++)
				{
					// A place its type has no tab for stays empty (the bumpers pass it by).
					menu.TabButtons.Add(null);
					if (tabs[i] == null)
						continue;
					tabs[i].TabType = (LiveEventsMenu.LiveEventTabs)i;
					tabs[i].gameObject.SetActive(false);
					GWTabToggle tab = Child(go, "Tab" + i).AddComponent<GWTabToggle>();
					tab.ToggleGroup = tabGroup;
					tab.ActivatedPanel = tabs[i];
					menu.TabButtons[i] = tab;
				}
				foreach (Component c in go.GetComponentsInChildren<Component>(true))
					assets.FillLinks(c, c.gameObject == go ? 1 : 2);
				// Its rewards tab's collect button, selected first, collects them.
				rewards.InitialSelection = rewards.CollectButton;
				EventDelegate.Set(rewards.CollectButton.OnClick, rewards.CollectButtonPressed);
				return menu;
			}
			// A fights tab of its type (made on the menu's object) with a stage button of its type for each of the
			// event's stages.
			LiveEventsFightTab FightTab<TTab, TStage>(GameObject go, int stages) where TTab : LiveEventsFightTab where TStage : LiveEventsFightStage
			{
				LiveEventsFightTab fights = Child(go, "FightTab").AddComponent<TTab>();
				fights.FightStageDisplays = new LiveEventsFightStage[stages];
				for (int i = 0; i < stages; i++)
					fights.FightStageDisplays[i] = Child(fights.gameObject, "Stage" + i).AddComponent<TStage>();
				return fights;
			}
			// The bounty's menu: its fights tab has a stage button for each of the event's stages, which starts the
			// stage's battle.
			LiveEventsMenu bounty = LiveEventMenu("BountyMenu", LiveEventsData.EventType.Bounty, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<BountyOverviewTab>(), FightTab<BountyFightTab, BountyEventFightStage>(go, 3), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });
			foreach (BountyEventFightStage stage in bounty.GetComponentsInChildren<BountyEventFightStage>(true))
				EventDelegate.Set(stage.OnClick, stage.LaunchBountyFight);
			menus.BountyMenuPrefab = bounty;
			// The pet rescue's menu (the minigames' pet rescue card opens it): its overview shows the pet, its fights
			// the rescue's battles, the last one the pet's.
			menus.PetRescuePrefab = LiveEventMenu("PetRescueMenu", LiveEventsData.EventType.PetRescue, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<PetRescueOverviewTab>(), FightTab<LiveEventsFightTab, PetRescueFightStage>(go, 3), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });
			// The class event's menu (the minigames' class event card opens it): its overview's quest button opens the
			// class's quest, its fights start their battles, and its info tab's customise button opens the class's
			// upgrade menu.
			LiveEventsMenu classEvent = LiveEventMenu("ClassEventMenu", LiveEventsData.EventType.Class, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<ClassEventOverviewTab>(), FightTab<ClassEventFightTab, ClassEventFightStage>(go, 3), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>(), null, null, null, Child(go, "InfoTab").AddComponent<ClassEventClassInfoTab>() });
			foreach (ClassEventFightStage stage in classEvent.GetComponentsInChildren<ClassEventFightStage>(true))
				EventDelegate.Set(stage.OnClick, stage.LaunchClassFight);
			// Its battles stand in a row: left and right pick one.
			ClassEventFightStage[] classFights = classEvent.GetComponentsInChildren<ClassEventFightStage>(true);
			for (int i = 1; i < classFights.Length; i++)
			{
				classFights[i].LinkLeft = classFights[i - 1];
				classFights[i - 1].LinkRight = classFights[i];
			}
			ClassEventOverviewTab classOverview = classEvent.GetComponentInChildren<ClassEventOverviewTab>(true);
			EventDelegate.Set(classOverview.QuestButton.OnClick, classOverview.ShowQuestMenuIfPossible);
			ClassEventClassInfoTab classInfo = classEvent.GetComponentInChildren<ClassEventClassInfoTab>(true);
			classInfo.InitialSelection = classInfo.CustomizeButton;
			EventDelegate.Set(classInfo.CustomizeButton.OnClick, classInfo.LaunchClassUpgradeMenu);
			menus.ClassEventPrefab = classEvent;
			// The Tower of Doom's menu (the guild hub's button opens it): its overview shows the floor, its fights the
			// floor's map of rooms (the tower's help on the first visit).
			menus.TowerOfDoomPrefab = LiveEventMenu("TowerOfDoomMenu", LiveEventsData.EventType.TowerOfDoom, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<TowerOfDoomOverviewTab>(), Child(go, "FightTab").AddComponent<TowerOfDoomFightTab>(), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });
			// The delve event's menu (the minigames' delve event card opens it): its fights tab holds the event's delve
			// map, whose rooms open their room card.
			menus.DelveEventPrefab = LiveEventMenu("DelveEventMenu", LiveEventsData.EventType.Delve, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<DelveEventOverviewTab>(), Child(go, "FightTab").AddComponent<DelveFightTab>(), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });
			// The guild's raid boss and invasion (the guild hub's buttons open them): their fights tabs have a stage
			// button for each of the event's stages, which starts the stage's battle.
			menus.RaidPrefab = LiveEventMenu("RaidMenu", LiveEventsData.EventType.RaidBoss, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<RaidBossOverviewTab>(), FightTab<RaidBossFightTab, RaidBossFightStage>(go, 2), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });
			menus.InvasionPrefab = LiveEventMenu("InvasionMenu", LiveEventsData.EventType.Invasion, go => new LiveEventsMenuTab[] { Child(go, "OverviewTab").AddComponent<InvasionOverviewTab>(), FightTab<InvasionFightTab, LiveEventsFightStage>(go, 2), Child(go, "RewardsTab").AddComponent<LiveEventsRewardsTab>() });

			// The minigames menu makes its cards from the minigame card prefab, whose price button is its
			// button (the pad's confirm clicks it).
			MinigameChoiceMenu minigames = assets.Asset<MinigameChoiceMenu>();
			MinigameChoiceButton minigameCard = assets.Asset<MinigameChoiceButton>();
			minigameCard.ButtonCurrency = minigameCard.Button;
			minigames.SubButton.ButtonCurrency = minigames.SubButton.Button;
			minigames.ButtonTypePrefabs = new BaseChoiceButton[] { minigameCard, assets.Asset<ChallengesChoiceButton>() };

			// The dungeon's cards are made from the opponent card's prefab, each with a slot for each of its rewards.
			DungeonOpponentCard dungeonCard = assets.Asset<DungeonOpponentCard>();
			assets.Asset<DungeonMenu>().OpponentPrefab = dungeonCard.gameObject;
			dungeonCard.RewardGroup = (GameObject[])assets.Entries(typeof(GameObject), "RewardGroup", dungeonCard.gameObject, 3, 1);
			dungeonCard.RewardImage = (UITexture[])assets.Entries(typeof(UITexture), "RewardImage", dungeonCard.gameObject, 3, 1);
			dungeonCard.RewardValue = (UILabel[])assets.Entries(typeof(UILabel), "RewardValue", dungeonCard.gameObject, 3, 1);
			// The dungeon's offer has a tab for its paid offer and one for its gem offer (in its tab types' order), in one
			// group, each showing its panel with a slot for each reward; a panel's buy button, selected first, buys it.
			DungeonOffer dungeonOffer = assets.Asset<DungeonOffer>();
			dungeonOffer.TabButtons = new List<GWTabToggle> { dungeonOffer.PaidTabButton, dungeonOffer.GemTabButton };
			dungeonOffer.PaidTabButton.ToggleGroup = dungeonOffer.GemTabButton.ToggleGroup = Child(dungeonOffer.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			foreach (DungeonOffer.TabType type in new[] { DungeonOffer.TabType.Paid, DungeonOffer.TabType.Gems })
			{
				DungeonOfferTab panel = Child(dungeonOffer.gameObject, type + "Tab").AddComponent<DungeonOfferTab>();
				panel.TabType = type;
				panel.OfferType = type == DungeonOffer.TabType.Paid ? DungeonOffer.OFFER_PAID : DungeonOffer.OFFER_GEMS;
				panel.RewardGroup = (GameObject[])assets.Entries(typeof(GameObject), "RewardGroup", panel.gameObject, 3, 2);
				panel.RewardImage = (UITexture[])assets.Entries(typeof(UITexture), "RewardImage", panel.gameObject, 3, 2);
				panel.RewardValue = (UILabel[])assets.Entries(typeof(UILabel), "RewardValue", panel.gameObject, 3, 2);
				assets.FillLinks(panel, 2);
				panel.InitialSelection = panel.BuyButton;
				EventDelegate.Set(panel.BuyButton.OnClick, type == DungeonOffer.TabType.Paid ? dungeonOffer.PurchasePaidOffer : dungeonOffer.AcceptOffer);
				panel.gameObject.SetActive(false);
				dungeonOffer.TabButtons[(int)type].ActivatedPanel = panel;
			}
			dungeonOffer.PaidGroup = dungeonOffer.TabButtons[0].ActivatedPanel;
			dungeonOffer.GemGroup = dungeonOffer.TabButtons[1].ActivatedPanel;

			// The plain choice menu (the guild's) makes its cards from the plain choice card.
			assets.Asset<BaseChoiceMenu>().ButtonTypePrefabs[(int)ChoiceButtonInfo.ChoiceButtonType.Base] = assets.Asset<BaseChoiceButton>();

			// Creating a guild: the name field (whose label the menu reads the name from), selected first, leads
			// down to the create button.
			CreateGuildMenu createGuild = assets.Asset<CreateGuildMenu>();
			createGuild.InputField.InputField.label = createGuild.GuildNameLabel;
			createGuild.InitialSelectedElement = createGuild.InputField;
			createGuild.InputField.LinkDown = createGuild.CreateButton;
			createGuild.CreateButton.LinkUp = createGuild.InputField;
			EventDelegate.Set(createGuild.CreateButton.OnClick, createGuild.OnClickCreate);
			// Joining a guild: the join menu lists the guilds found (search_guilds) with entries made from its entry
			// prefab; an entry opens the guild's profile, whose join button, selected first, joins it (join_guild).
			GuildJoinMenu guildJoin = assets.Asset<GuildJoinMenu>();
			guildJoin.GuildJoinEntryScrollList.EntryPrefab = guildJoin.GuildJoinEntryPrefab;
			EventDelegate.Set(guildJoin.GuildJoinEntryPrefab.OnClick, guildJoin.GuildJoinEntryPrefab.JoinGuild);
			// Its x opens the refine menu: top down its minimum level's drop-down (selected first), the style slider, the name
			// field (a text input whose label shows the name) and the search button, which searches again with them.
			RefineGuildSearchMenu refine = guildJoin.RefineGuildSearchMenuPrefab;
			refine.NameField.InputField.label = Child(refine.NameField.InputField.gameObject, "Label").AddComponent<UILabel>();
			GWButton search = Child(refine.gameObject, "SearchButton").AddComponent<GWButton>();
			assets.FillLinks(search, 2);
			EventDelegate.Set(search.OnClick, refine.OnClickSearch);
			EventDelegate.Set(refine.MinimumLevelRequirementDropDown.OnClick, refine.OnLevelRequirementsButtonPressed);
			refine.InitialSelectedElement = refine.MinimumLevelRequirementDropDown;
			Rows(new[] { refine.MinimumLevelRequirementDropDown }, new[] { refine.GuildStyleSlider }, new[] { refine.NameField }, new[] { search });
			GuildProfileMenu guildProfile = assets.Asset<GuildProfileMenu>();
			guildProfile.InitialSelectedElement = guildProfile.JoinButton;
			EventDelegate.Set(guildProfile.JoinButton.OnClick, guildProfile.JoinGuild);
			// The guild's hub: its guild button, selected first, opens the guild menu; the admin button (or the
			// leave button, by rank) is beside it, and guild wars beside that.
			GuildPopup guildHub = assets.Asset<GuildPopup>();
			guildHub.InitialSelectedElement = guildHub.GuildBtn.ButtonComponent;
			EventDelegate.Set(guildHub.GuildBtn.ButtonComponent.OnClick, guildHub.OpenGuildMenu);
			EventDelegate.Set(guildHub.AdminBtn.ButtonComponent.OnClick, guildHub.OnGuildAdmin);
			EventDelegate.Set(guildHub.GuildWarsBtn.ButtonComponent.OnClick, guildHub.OpenGuildWarsMenu);
			EventDelegate.Set(guildHub.TowerOfDoomBtn.ButtonComponent.OnClick, guildHub.OpenTowerOfDoomMenu);
			// The raid boss's and the invasion's buttons sit in a column above the Tower of Doom's (the guild button
			// leads sideways to the last running one).
			EventDelegate.Set(guildHub.RaidBossBtn.ButtonComponent.OnClick, guildHub.OpenRaidBossMenu);
			EventDelegate.Set(guildHub.InvasionBtn.ButtonComponent.OnClick, guildHub.OpenInvasionMenu);
			guildHub.RaidBossBtn.ButtonComponent.LinkDown = guildHub.InvasionBtn.ButtonComponent;
			guildHub.InvasionBtn.ButtonComponent.LinkUp = guildHub.RaidBossBtn.ButtonComponent;
			guildHub.InvasionBtn.ButtonComponent.LinkDown = guildHub.TowerOfDoomBtn.ButtonComponent;
			guildHub.TowerOfDoomBtn.ButtonComponent.LinkUp = guildHub.InvasionBtn.ButtonComponent;
			guildHub.GuildBtn.ButtonComponent.LinkDown = guildHub.AdminBtn.ButtonComponent;
			guildHub.AdminBtn.ButtonComponent.LinkUp = guildHub.GuildBtn.ButtonComponent;
			// The guild menu loads the player's guild (get_user_guild) each time it opens.
			GuildMenu guildMenu = assets.Asset<GuildMenu>();
			guildMenu.RequiredEveryLoaders = new List<string> { nameof(GWUserGuildLoader) };
			// It has a tab for each of its tabs, in the order of GuildTabs, in one group, each showing its panel.
			Type[] guildPanels = { typeof(GuildMenuTabStatues), typeof(GuildMenuTabTasks), typeof(GuildMenuTabSeals), typeof(GuildMenuTabRoster), typeof(GuildMenuTabShop), typeof(GuildMenuTabLeague) };
			GWToggleGroup guildTabGroup = Child(guildMenu.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < guildPanels.Length; i++)
			{
				GWTabToggle tab = Child(guildMenu.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = guildTabGroup;
				GWTabPanel panel = (GWTabPanel)Child(guildMenu.gameObject, ((GuildMenu.GuildTabs)i) + "Panel").AddComponent(guildPanels[i]);
				if (panel is GuildMenuTab guildTab)
				{
					guildTab.TabType = (GuildMenu.GuildTabs)i;
					guildTab.GuildMenu = guildMenu;
				}
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 1);
				guildMenu.TabButtons.Add(tab);
			}
			// The shop tab's list scrolls in a clipping panel of its own.
			guildMenu.GetComponentInChildren<GuildMenuTabShop>(true).ScrollingList.ScrollView.gameObject.AddComponent<UIPanel>();
			// The seals tab: a row of the seal chest's tiers, and its button to use an orb of clans, selected first,
			// with the claim button to its right.
			GuildMenuTabSeals sealsTab = guildMenu.GetComponentInChildren<GuildMenuTabSeals>(true);
			sealsTab.SealChestIcons = (UISprite[])assets.Entries(typeof(UISprite), "SealChestIcon", sealsTab.gameObject, 3, 2);
			sealsTab.SealChestUpgradeText = (UILabel[])assets.Entries(typeof(UILabel), "SealChestUpgradeText", sealsTab.gameObject, 3, 2);
			GWButton useOrb = Child(sealsTab.gameObject, "UseOrbButton").AddComponent<GWButton>();
			assets.FillLinks(useOrb, 2);
			EventDelegate.Set(useOrb.OnClick, sealsTab.OpenUseOrbMenu);
			EventDelegate.Set(sealsTab.BtnClaimAll.OnClick, sealsTab.ClaimSeals);
			sealsTab.InitialSelection = useOrb;
			useOrb.LinkRight = sealsTab.BtnClaimAll;
			sealsTab.BtnClaimAll.LinkLeft = useOrb;
			// The roster lists its members top down; a member's entry opens the member's options: promote,
			// selected first, then demote and kick to its right.
			GuildMenuTabRoster roster = guildMenu.GetComponentInChildren<GuildMenuTabRoster>(true);
			roster.RosterListParent.LayoutType = GWButtonScrollingList.ListLayoutType.Vertical;
			EventDelegate.Set(roster.GuildRosterEntryPrefab.OnClick, roster.GuildRosterEntryPrefab.PushOptionsMenu);
			// An entry's roster is the one that lists it, set when it is listed: the prefab links none.
			UnityEngine.Object.DestroyImmediate(roster.GuildRosterEntryPrefab.ParentRoster.gameObject);
			roster.GuildRosterEntryPrefab.ParentRoster = null;
			ProfileHonorGuildMenu memberOptions = roster.GuildRosterEntryPrefab.ProfileRosterOptions;
			memberOptions.InitialSelectedElement = memberOptions.Promote;
			memberOptions.Promote.LinkRight = memberOptions.Demote;
			memberOptions.Demote.LinkLeft = memberOptions.Promote;
			memberOptions.Demote.LinkRight = memberOptions.Kick;
			memberOptions.Kick.LinkLeft = memberOptions.Demote;
			EventDelegate.Set(memberOptions.Promote.OnClick, memberOptions.PromoteUser);
			EventDelegate.Set(memberOptions.Demote.OnClick, memberOptions.DemoteUser);
			EventDelegate.Set(memberOptions.Kick.OnClick, memberOptions.KickUser);
			// The statues tab: a statue of each colour side by side, the first selected, each showing its overview.
			// The tasks tab: a task card of each colour side by side (with its two rewards), each opening the
			// contribute menu, whose gold steps, the first selected, lead down to its contribute button.
			GuildMenuTabStatues statuesTab = guildMenu.GetComponentInChildren<GuildMenuTabStatues>(true);
			statuesTab.GuildStatues = (GuildStatue[])assets.Entries(typeof(GuildStatue), "GuildStatue", statuesTab.gameObject, GuildData.STATUE_COUNT, 2);
			GuildMenuTabTasks tasksTab = guildMenu.GetComponentInChildren<GuildMenuTabTasks>(true);
			tasksTab.TaskDisplays = (GuildTaskDisplayStatue[])assets.Entries(typeof(GuildTaskDisplayStatue), "TaskDisplay", tasksTab.TaskDisplayParent, GuildData.STATUE_COUNT, 2);
			for (int i = 0; i < GuildData.STATUE_COUNT; i++)
			{
				statuesTab.GuildStatues[i].GuardianColor = (GemColor)i;
				EventDelegate.Set(statuesTab.GuildStatues[i].OnClick, statuesTab.ShowStatueInfo);
				tasksTab.TaskDisplays[i].StatueColor = (GemColor)i;
				tasksTab.TaskDisplays[i].TaskRewards = (GuildRewardItem[])assets.Entries(typeof(GuildRewardItem), "TaskReward", tasksTab.TaskDisplays[i].gameObject, GuildTaskDisplayStatue.NUM_REWARDS, 2);
				if (i == 0)
					continue;
				statuesTab.GuildStatues[i].LinkLeft = statuesTab.GuildStatues[i - 1];
				statuesTab.GuildStatues[i - 1].LinkRight = statuesTab.GuildStatues[i];
				tasksTab.TaskDisplays[i].LinkLeft = tasksTab.TaskDisplays[i - 1];
				tasksTab.TaskDisplays[i - 1].LinkRight = tasksTab.TaskDisplays[i];
			}
			statuesTab.InitialSelection = statuesTab.GuildStatues[0];
			// Below the statues, the activity button opens the guild's activity log, loaded each time it opens
			// (get_guild_activity); a guild's row on the league tab opens that guild's profile (get_guild_profile).
			EventDelegate.Set(statuesTab.GuildActivityButton.OnClick, statuesTab.LaunchGuildActivityLogMenu);
			foreach (GuildStatue guildStatue in statuesTab.GuildStatues)
				guildStatue.LinkDown = statuesTab.GuildActivityButton;
			assets.Asset<GuildActivityLog>().RequiredEveryLoaders = new List<string> { nameof(GWGetGuildActivityLoader) };
			GuildMenuTabLeague leagueTab = guildMenu.GetComponentInChildren<GuildMenuTabLeague>(true);
			EventDelegate.Set(leagueTab.EntryPrefab.OnClick, leagueTab.EntryPrefab.LaunchGuildProfileMenu);
			GuildTasksContribute contribute = guildMenu.ContributeMenuPrefab;
			// (Its task rows' reward icon sits too deep in the prefab for its icon type to be filled.)
			contribute.taskPrefab.TaskReward.RewardIcon.IconTypeEnum = new RewardTypeEnumClass();
			EventDelegate.Callback[] goldSteps = { contribute.AddFirstOption, contribute.AddSecondOption, contribute.AddThirdOption, contribute.AddFourthOption, contribute.AddFifthOption, contribute.AddFull };
			GWButton[] goldStepButtons = (GWButton[])assets.Entries(typeof(GWButton), "GoldStepButton", contribute.gameObject, goldSteps.Length, 2);
			for (int i = 0; i < goldSteps.Length; i++)
			{
				EventDelegate.Set(goldStepButtons[i].OnClick, goldSteps[i]);
				goldStepButtons[i].LinkDown = contribute.ContributeButton;
				if (i > 0)
				{
					goldStepButtons[i].LinkLeft = goldStepButtons[i - 1];
					goldStepButtons[i - 1].LinkRight = goldStepButtons[i];
				}
			}
			contribute.ContributeButton.LinkUp = goldStepButtons[0];
			EventDelegate.Set(contribute.ContributeButton.OnClick, contribute.Contribute);
			contribute.InitialSelectedElement = goldStepButtons[0];
			// The admin menu has a tab for each of its tabs, in the order of its tab types, in one group, each showing
			// its panel. On the manage tab the announcement's button, selected first, edits the announcement.
			GuildAdminMenu guildAdmin = guildHub.GuildAdminMenu;
			Type[] guildAdminPanels = { typeof(GuildAdminManageTab), typeof(GuildAdminRecruitTab), typeof(GuildAdminRankTab), typeof(GuildAdminShieldTab), typeof(GuildAdminBackdropTab), typeof(GuildAdminGoalsTab) };
			GWToggleGroup guildAdminTabGroup = Child(guildAdmin.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < guildAdminPanels.Length; i++)
			{
				GWTabToggle tab = Child(guildAdmin.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = guildAdminTabGroup;
				GuildAdminMenuTab panel = (GuildAdminMenuTab)Child(guildAdmin.gameObject, ((GuildAdminMenu.GuildAdminTabs)i) + "Panel").AddComponent(guildAdminPanels[i]);
				panel.TabType = (GuildAdminMenu.GuildAdminTabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 1);
				guildAdmin.TabButtons.Add(tab);
			}
			// The rank tab's display of a rank has the button of its title for each gender, male then female, which the
			// tab saves as the guild's rank titles.
			GuildRankDisplay rankDisplay = guildAdmin.GetComponentInChildren<GuildAdminRankTab>(true).GuildRankDisplayPrefab;
			rankDisplay.RankNameButtons = (GWButton[])assets.Entries(typeof(GWButton), "RankNameButton", rankDisplay.gameObject, 2, 1);
			// The goals tab's display of a colour's task goal has a toggle for each priority.
			GuildTaskGoalDisplay goalDisplay = guildAdmin.GetComponentInChildren<GuildAdminGoalsTab>(true).GuildTaskGoalDisplayPrefab;
			for (int i = 0; i < 3; i++)
			{
				GWToggle priority = Child(goalDisplay.gameObject, "PriorityToggle" + i).AddComponent<GWToggle>();
				priority.ToggleGroup = goalDisplay;
				assets.FillLinks(priority, 2);
				goalDisplay.Toggles.Add(priority);
			}
			GuildAdminManageTab manageTab = guildAdmin.GetComponentInChildren<GuildAdminManageTab>(true);
			manageTab.InitialSelection = manageTab.AnnouncementButton;
			EventDelegate.Set(manageTab.AnnouncementButton.OnClick, manageTab.OnAnnouncementButtonPressed);
			// Below it the weekly requirements' buttons, then leave and disband, top down.
			GWButton[] manageButtons = { manageTab.AnnouncementButton, manageTab.GoldRequirementButton, manageTab.SealRequirementButton, manageTab.TrophyRequirementButton, manageTab.LeaveButton, manageTab.DisbandButton };
			EventDelegate.Callback[] manageActions = { manageTab.OnAnnouncementButtonPressed, manageTab.OnGoldRequirementPressed, manageTab.OnSealRequirementPressed, manageTab.OnTrophyRequirementPressed, manageTab.OnLeaveButtonPressed, manageTab.OnDisbandButtonPressed };
			for (int i = 1; i < manageButtons.Length; i++)
			{
				EventDelegate.Set(manageButtons[i].OnClick, manageActions[i]);
				manageButtons[i].LinkUp = manageButtons[i - 1];
				manageButtons[i - 1].LinkDown = manageButtons[i];
			}
			// On the recruit tab the invite-only toggle, selected first, has the invite button below it, which opens the
			// invite menu: its name field (whose label the menu reads the name from), selected first, leads down to its
			// invite button, which opens the named player's profile. The profile's recruit button, selected first, invites
			// the player (the guild invite that its prefab carries asks, then sends guild_invite).
			GuildAdminRecruitTab recruitTab = guildAdmin.GetComponentInChildren<GuildAdminRecruitTab>(true);
			recruitTab.InitialSelection = recruitTab.InviteOnlyToggle;
			recruitTab.InviteOnlyToggle.LinkDown = recruitTab.InviteButton;
			recruitTab.InviteButton.LinkUp = recruitTab.InviteOnlyToggle;
			EventDelegate.Set(recruitTab.InviteButton.OnClick, recruitTab.OnInviteButtonPressed);
			GuildInviteMenu guildInvite = assets.Asset<GuildInviteMenu>();
			recruitTab.InviteMenuPrefab = guildInvite;
			GWInputField inviteField = Child(guildInvite.gameObject, "InviteCodeField").AddComponent<GWInputField>();
			inviteField.InputField = guildInvite.InviteCodeInput;
			inviteField.InputField.label = guildInvite.InviteCodeLabel;
			assets.FillLinks(inviteField, 2);
			GWButton inviteButton = Child(guildInvite.gameObject, "InviteButton").AddComponent<GWButton>();
			assets.FillLinks(inviteButton, 2);
			EventDelegate.Set(inviteButton.OnClick, guildInvite.OnClickInvite);
			guildInvite.InitialSelectedElement = inviteField;
			inviteField.LinkDown = inviteButton;
			inviteButton.LinkUp = inviteField;
			profile.GuildInvitePrefab = assets.Asset<GWGuildInvite>().gameObject;
			profile.InitialSelectedElement = profile.RecruitButton;
			EventDelegate.Set(profile.RecruitButton.OnClick, profile.OnRecruitButtonPressed);
			// Above it, the block button blocks the player (block_user), asked in its dialog.
			EventDelegate.Set(profile.BlockButton.OnClick, profile.OnBlockButtonPressed);
			profile.RecruitButton.LinkUp = profile.BlockButton;
			// The roster's north button shows the guild's ranks (a label each, the player's own highlighted).
			roster.GuildPermissionsMenuPrefab.GuildRankLabels = (UILabel[])assets.Entries(typeof(UILabel), "GuildRankLabel", roster.GuildPermissionsMenuPrefab.gameObject, 5, 2);
			// The roster's x opens its sort menu: on its close button, selected first, which sorts the roster and closes it; below
			// it a row of toggles for each column (in the order of SortOrders), its row of weekly and total (shown for the columns
			// that have them) and its row of ascending and descending, each row in a group of its own.
			GuildRosterSortMenu rosterSort = roster.FilterMenuPrefab;
			GWButton sortClose = Child(rosterSort.gameObject, "CloseButton").AddComponent<GWButton>();
			assets.FillLinks(sortClose, 2);
			EventDelegate.Set(sortClose.OnClick, rosterSort.ApplyFilterAndClose);
			rosterSort.InitialSelectedElement = sortClose;
			string[][] sortToggles = { new[] { nameof(rosterSort.ToggleAlphabetical), nameof(rosterSort.ToggleRank), nameof(rosterSort.ToggleLevel), nameof(rosterSort.ToggleGold), nameof(rosterSort.ToggleSeals), nameof(rosterSort.ToggleTrophies) },
				new[] { nameof(rosterSort.ToggleWeekly), nameof(rosterSort.ToggleTotal) }, new[] { nameof(rosterSort.ToggleAscending), nameof(rosterSort.ToggleDescending) } };
			GWToggle[][] sortRows = sortToggles.Select((row, r) => (GWToggle[])assets.Entries(typeof(GWToggle), "SortToggle" + r + "_", r == 1 ? rosterSort.TimeframeSorts : rosterSort.gameObject, row.Length, 2)).ToArray();
			(rosterSort.ToggleOnFilters, rosterSort.ToggleOnTimeframes, rosterSort.ToggleOnDirections) = (sortRows[0], sortRows[1], sortRows[2]);
			for (int r = 0; r < sortRows.Length; r++)
			{
				OneOf(rosterSort.gameObject, sortRows[r]);
				for (int i = 0; i < sortRows[r].Length; i++)
					OnToggled(sortRows[r][i], rosterSort, sortToggles[r][i]);
			}
			Rows(new[] { sortClose }, sortRows[0], sortRows[1], sortRows[2]);
			// Guild wars: the hub's guild wars button sits below its admin button. The menu has a tab for each of its
			// tabs in the order of its tab types, in one group, each showing its panel.
			guildHub.AdminBtn.ButtonComponent.LinkDown = guildHub.GuildWarsBtn.ButtonComponent;
			guildHub.GuildWarsBtn.ButtonComponent.LinkUp = guildHub.AdminBtn.ButtonComponent;
			GuildWarsMenu guildWars = assets.Asset<GuildWarsMenu>();
			Type[] guildWarsPanels = { typeof(GuildWarsMenuTabSchedule), typeof(GuildWarsMenuTabDefense), typeof(GuildWarsMenuTabSentinels), typeof(GuildWarsMenuTabAttack), typeof(GuildWarsMenuTabResults), typeof(GuildWarsMenuTabRanking) };
			GWToggleGroup guildWarsTabGroup = Child(guildWars.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < guildWarsPanels.Length; i++)
			{
				GWTabToggle tab = Child(guildWars.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = guildWarsTabGroup;
				GuildWarsMenuTab panel = (GuildWarsMenuTab)Child(guildWars.gameObject, ((GuildWarsMenu.TabTypes)i) + "Panel").AddComponent(guildWarsPanels[i]);
				panel.TabType = (GuildWarsMenu.TabTypes)i;
				panel.GuildWarsMenu = guildWars;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 1);
				guildWars.TabButtons.Add(tab);
			}
			// The attack tab's battle opens the team screen.
			guildWars.GetComponentInChildren<GuildWarsMenuTabAttack>(true).PuzzleIntroPrefab = assets.Asset<PuzzleIntroMenu>();
			// A day's entry on the schedule tab opens the profile of the guild it is against that day.
			GuildWarsScheduleEntry scheduleEntry = guildWars.GetComponentInChildren<GuildWarsMenuTabSchedule>(true).ScheduleEntryPrefab;
			EventDelegate.Set(scheduleEntry.OnClick, scheduleEntry.LaunchGuildProfile);
			// The ranking tab lists the guilds (in its list's parent, hidden with no ranking; it resets the clipping of its
			// scroll view's panel and scrolls it by its scroll bar) with entries made from the ranking entry prefab, as its
			// top guilds menu does, each bracket under a divider with its two labels (the bracket and its ranks); a guild's
			// entry opens its profile. Its last week's winners button, selected first, opens that menu; below it the last
			// week's results button lists the guild's members' results, and below that its rewards button the rewards of its rank.
			GuildWarsMenuTabRanking rankingTab = guildWars.GetComponentInChildren<GuildWarsMenuTabRanking>(true);
			rankingTab.GuildEntries.transform.SetParent(rankingTab.GuildListParent.transform, false);
			rankingTab.GuildEntries.ScrollView.gameObject.AddComponent<UIPanel>();
			rankingTab.GuildEntries.ScrollView.verticalScrollBar = Child(rankingTab.GuildEntries.ScrollView.gameObject, "ScrollBar").AddComponent<UIProgressBar>();
			rankingTab.GuildEntries.EntryPrefab = rankingTab.TopGuildsMenuPrefab.GuildEntries.EntryPrefab = assets.Asset<GuildWarsRankingEntry>();
			rankingTab.ListDividerPrefab.DividerLabels = (UILabel[])assets.Entries(typeof(UILabel), "DividerLabel", rankingTab.ListDividerPrefab.gameObject, 2, 2);
			rankingTab.InitialSelection = rankingTab.LastWeekWinnersButton;
			EventDelegate.Set(rankingTab.LastWeekWinnersButton.OnClick, rankingTab.ShowLastWeekWinners);
			EventDelegate.Set(rankingTab.LastWeekGuildResultsButton.OnClick, rankingTab.ShowYourResultsLastWeek);
			EventDelegate.Set(rankingTab.LastWeekGuildRewardsButton.OnClick, rankingTab.ShowYourRewardsLastWeek);
			rankingTab.LastWeekWinnersButton.LinkDown = rankingTab.LastWeekGuildResultsButton;
			rankingTab.LastWeekGuildResultsButton.LinkUp = rankingTab.LastWeekWinnersButton;
			rankingTab.LastWeekGuildResultsButton.LinkDown = rankingTab.LastWeekGuildRewardsButton;
			rankingTab.LastWeekGuildRewardsButton.LinkUp = rankingTab.LastWeekGuildResultsButton;
			GuildWarsRankingEntry rankingEntry = assets.Asset<GuildWarsRankingEntry>();
			EventDelegate.Set(rankingEntry.OnClick, rankingEntry.OpenGuildProfile);
			// Its x opens the rewards menu: a banner for each of the economy's rank bands, made from the banner prefab, with
			// an icon (sized by its widget) for each of the band's rewards, and the colours of the banners' four tiers.
			RewardsBanner rewardsBanner = assets.Asset<RewardsBanner>();
			assets.Asset<RewardBannersMenu>().BannersList.EntryPrefab = rewardsBanner;
			rewardsBanner.RewardIconPrefab = assets.Asset<RewardsIcon>().gameObject;
			rewardsBanner.RewardIconPrefab.AddComponent<UIWidget>();
			rewardsBanner.BannerRankColors = new Color[4];
			// The register menu: its two how-to-play steps and their arrows, and its register button, selected first.
			GuildWarsRegisterMenu guildWarsRegister = assets.Asset<GuildWarsRegisterMenu>();
			guildWarsRegister.HowToPlayStepArrows = (UISprite[])assets.Entries(typeof(UISprite), "HowToPlayStepArrow", guildWarsRegister.gameObject, 2, 1);
			guildWarsRegister.HowToPlayStepObjects = (GuildWarsRegisterMenu.HowToPlaySteps[])assets.Entries(typeof(GuildWarsRegisterMenu.HowToPlaySteps), "HowToPlayStep", guildWarsRegister.gameObject, 2, 1);
			GWButton guildWarsRegisterButton = guildWarsRegister.RegisterButton.AddComponent<GWButton>();
			assets.FillLinks(guildWarsRegisterButton, 2);
			EventDelegate.Set(guildWarsRegisterButton.OnClick, guildWarsRegister.RegisterForGuildWars);
			guildWarsRegister.InitialSelectedElement = guildWarsRegisterButton;
			// A sentinel's button opens its upgrade menu, whose upgrade button, selected first, buys the levels picked.
			GuildWarsSentinelDisplay sentinel = assets.Asset<GuildWarsSentinelDisplay>();
			EventDelegate.Set(sentinel.Button.OnClick, sentinel.OpenUpgradeSentinelMenu);
			GuildWarsUpgradeSentinelsMenu sentinelUpgrade = assets.Asset<GuildWarsUpgradeSentinelsMenu>();
			sentinelUpgrade.InitialSelectedElement = sentinelUpgrade.UpgradeButton;
			EventDelegate.Set(sentinelUpgrade.UpgradeButton.OnClick, sentinelUpgrade.TryUpgradeSentinel);

			// PvP: the menu loads its data (get_pvp_data) each time it opens; a tab for each of its tabs in the
			// order of its tab types, the ranked and casual opponents' with their cards made from the card prefab.
			PvPv2Menu pvp = assets.Asset<PvPv2Menu>();
			pvp.RequiredEveryLoaders = new List<string> { nameof(GWGetPvPDataLoader) };
			pvp.HandleLoadersManually = true;
			// A card's battle opens the team screen, and rewards for defences show in the rewards menu.
			pvp.PuzzleIntroPrefab = assets.Asset<PuzzleIntroMenu>();
			pvp.RewardCollectionMenuPrefab = assets.Asset<CollectRewardsMenu>();
			Type[] pvpPanels = { typeof(GWPvPOpponentTabPanel), typeof(GWPvPOpponentTabPanel), typeof(GWPvPStatsTabPanel), typeof(GWPvPBattleLogTabPanel), typeof(GWPvPDefenderTabPanel), typeof(GWPvPRankingTabPanel) };
			GWToggleGroup pvpTabGroup = Child(pvp.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < pvpPanels.Length; i++)
			{
				GWTabToggle tab = Child(pvp.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = pvpTabGroup;
				GWPvPTabPanel panel = (GWPvPTabPanel)Child(pvp.gameObject, "TabPanel" + i).AddComponent(pvpPanels[i]);
				panel.TabType = (PvPv2Menu.PvPTabs)i;
				assets.FillLinks(panel, 1);
				assets.FillLinks(tab, 2);
				if (panel is GWPvPOpponentTabPanel opponents)
				{
					opponents.IsRanked = panel.TabType == PvPv2Menu.PvPTabs.Ranked;
					opponents.OpponentButtonPrefab = assets.Asset<GWPvPCardButton>().gameObject;
				}
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				pvp.TabButtons.Add(tab);
			}
			// The leaders tab's rows are listed top down in a button list, each row the height of its background apart.
			GWPvPRankingTabPanel leaders = (GWPvPRankingTabPanel)pvp.TabButtons[(int)PvPv2Menu.PvPTabs.Leaders].ActivatedPanel;
			UnityEngine.Object.DestroyImmediate(leaders.LeaderboardScrollingList.gameObject);
			GWButtonScrollingList leaderRows = Child(leaders.gameObject, "LeaderboardScrollingList").AddComponent<GWButtonScrollingList>();
			leaderRows.LayoutType = GWButtonScrollingList.ListLayoutType.Vertical;
			assets.FillLinks(leaderRows, 2);
			leaders.LeaderboardScrollingList = leaderRows;
			leaders.LeaderboardButtonPrefab.Background.height = 100;
			// After a PvP battle the rank menu animates the rank's change; its close button, selected first,
			// closes it, and its honour button beside it honours the opponent.
			PvPRankMenu pvpRank = assets.Asset<PvPRankMenu>();
			// Its animator, on its object, plays the opening on the open trigger, whose clip's events count the PvP score up
			// to the new one (over a second) and show the new rank's heading.
			pvpRank.AnimationVariables = new PvPRankMenu.PvPAnimationVariables { MenuAnimator = pvpRank.gameObject.AddComponent<Animator>() };
			pvpRank.AnimationVariables.MenuAnimator.TriggerEvents["Open"] = new[] { "AnimatePvPScore", "SetNewRankHeading" };
			pvpRank.AnimationVariables.MenuAnimator.EventParameters["AnimatePvPScore"] = 1f;
			pvpRank.InitialSelectedElement = pvpRank.CloseBtn;
			pvpRank.CloseBtn.LinkRight = pvpRank.HonorBtn;
			pvpRank.HonorBtn.LinkLeft = pvpRank.CloseBtn;
			EventDelegate.Set(pvpRank.CloseBtn.OnClick, pvpRank.CloseButtonPressed);

			// The map's row of buttons, which the pad walks left and right in the map's buttons mode;
			// each calls the map's handler, and the first is selected first.
			var mapButtons = new List<(string Name, EventDelegate.Callback OnClick)>
			{
				("ShopButton", worldMap.OnShopSelected),
				("ChestButton", worldMap.OnChestsSelected),
				("OffersButton", worldMap.OnOffersSelected),
				("CalendarsButton", worldMap.OnCalendarSelected),
				("EventsButton", worldMap.OnEventsSelected),
				("MinigameButton", worldMap.OnMinigameSelected),
				("TroopsButton", worldMap.OnTroopsSelected),
				("HeroButton", worldMap.OnHeroSelected),
				("GuildButton", worldMap.OnGuildChoiceSelected),
				("MailButton", worldMap.OnMailSelected),
				("ChatButton", worldMap.OnChatSelected),
				("BonusesButton", worldMap.OnBonusesSelected),
				("LocationChangeButton", worldMap.OnLocationChangeSelected),
				("PvPButton", worldMap.OnPvPSelected),
			};
			worldMap.ActionButtons = mapButtons.Select(b =>
			{
				GWButton button = Child(worldMap.gameObject, b.Name).AddComponent<GWButton>();
				assets.FillLinks(button, 2);
				EventDelegate.Set(button.OnClick, b.OnClick);
				return button;
			}).ToArray();
			for (int i = 1; i < worldMap.ActionButtons.Length; i++)
			{
				worldMap.ActionButtons[i].LinkLeft = worldMap.ActionButtons[i - 1];
				worldMap.ActionButtons[i - 1].LinkRight = worldMap.ActionButtons[i];
			}
			worldMap.InitialSelectedElement = worldMap.ActionButtons[0];
			UnityEngine.Object.DestroyImmediate(worldMap.CalendarsButton.gameObject);
			worldMap.CalendarsButton = worldMap.ActionButtons.First(b => b.name == "CalendarsButton");
			// The underworld's tutorial points at the location button's background.
			worldMap.TutorialRefs.MapChangeButtonBackground = Child(worldMap.ActionButtons.First(b => b.name == "LocationChangeButton").gameObject, "Background").AddComponent<UISprite>();
			// The map's other tutorial steps point at its buttons (their backgrounds), the task panel's button and the
			// UI mode's callout.
			GWButton MapButton(string name) => worldMap.ActionButtons.First(b => b.name == name);
			UISprite Background(string button) => Child(MapButton(button).gameObject, "Background").AddComponent<UISprite>();
			WorldMap.TutorialReferences refs = worldMap.TutorialRefs;
			(refs.ShopButtonBackground, refs.ChestButtonBackground, refs.PvPButtonBackground) = (Background("ShopButton"), Background("ChestButton"), Background("PvPButton"));
			(refs.GuildButtonBackground, refs.TroopsButtonBackground, refs.HeroClassButtonBackground) = (Background("GuildButton"), Background("TroopsButton"), Background("HeroButton"));
			(refs.AllMinigamesButton, refs.EventButtonBackground, refs.MailButtonBackground) = (Background("MinigameButton"), Background("EventsButton"), Background("MailButton"));
			(refs.ChestButton, refs.TroopsButton, refs.MailButton) = (MapButton("ChestButton"), MapButton("TroopsButton"), MapButton("MailButton"));
			refs.DailyTasksButtonBackground = Child(worldMap.TaskMenu.gameObject, "Background").AddComponent<UISprite>();
			refs.UIModeCallout = Child(worldMap.gameObject, "UIModeCallout");
			// A running flash offer's button stands above the offers button, and opens its offer.
			worldMap.FlashOfferModifier.NewButtonMapping = new[] { new ButtonControllerModifier.ControllerButtonMapper(MapButton("OffersButton"), GameController.Buttons.DPadDown) };
			EventDelegate.Set(worldMap.FlashOfferButtonPrefab.OnClick, worldMap.FlashOfferButtonPrefab.OnButtonOpenOffer);

			// Chests: a chest button opens its chest's menu, whose open buttons open chests.
			KeysMenu keys = assets.Asset<KeysMenu>();
			foreach (ChestButton chest in new[] { keys.ChestButtonLarge, keys.ChestButtonSmall })
				EventDelegate.Set(chest.OnClick, chest.LaunchChestMenu);
			OpenChestButton openChest = assets.Asset<ChestsMenu>().OpenChestButtonPrefab;
			EventDelegate.Set(openChest.OnClick, openChest.TryOpenChests);
			// The chest's panel holds six troop cards (the chests' display tables name holders 0 to 5),
			// two subtitles, and three reward descriptions, icons and pictures; the chaos portal's is the same.
			foreach (ChestsMenu chestsMenu in new[] { assets.Asset<ChestsMenu>(), assets.Asset<ChaosPortalMenu>() })
			{
				ChestTypePanel chestPanel = chestsMenu.ChestPanel;
				// Its reward cards load their pictures through the menu.
				chestPanel.ParentMenu = chestsMenu;
				T[] Row<T>(string name, int count) where T : Component
				{
					return Enumerable.Range(0, count).Select(i => Child(chestPanel.gameObject, name + i).AddComponent<T>()).ToArray();
				}
				chestPanel.RewardCardHolders = Enumerable.Range(0, 6).Select(i => Child(chestPanel.gameObject, "RewardCardHolder" + i)).ToArray();
				chestPanel.SubtitleLabels = Row<UILabel>("Subtitle", 2);
				chestPanel.RewardDescriptions = Row<UILabel>("RewardDescription", 3);
				chestPanel.RewardIcons = Row<UISprite>("RewardIcon", 3);
				chestPanel.RewardTextures = Row<UITexture>("RewardTexture", 3);
				// Its chest opens with an animator, whose clip's last event ends each reveal.
				ChestTypePanel.OpenChestAnimationVariables chestAnimation = chestPanel.ChestAnimationVariables;
				chestAnimation.ChestOpeningAnimator = Child(chestPanel.gameObject, "ChestOpening").AddComponent<Animator>();
				chestAnimation.ParticleEffectParent = chestAnimation.ChestOpeningAnimator.transform;
				chestPanel.ChestAnimationVariables = chestAnimation;
			}
			// The daily login reward's first button opens the login calendar.
			LoginCalendarDailyRewardMenu loginReward = assets.Asset<LoginCalendarDailyRewardMenu>();
			GWButton calendarButton = Child(loginReward.gameObject, "CalendarButton").AddComponent<GWButton>();
			assets.FillLinks(calendarButton, 2);
			EventDelegate.Set(calendarButton.OnClick, loginReward.ShowLoginCalendar);
			loginReward.InitialSelectedElement = calendarButton;
			// The login calendar has a tab for its first calendar; further calendars copy it.
			LoginCalendarMenu calendar = assets.Asset<LoginCalendarMenu>();
			GWTabToggle calendarTab = Child(calendar.TabButtonController.gameObject, "Tab0").AddComponent<GWTabToggle>();
			assets.FillLinks(calendarTab, 2);
			calendar.TabButtonController.Toggles.Add(calendarTab);
			calendar.TabButtonController.ToggleNames.Add(string.Empty);
			calendar.TabButtons.Add(calendarTab);

			// The shop has a tab for each of the shop's tabs, in one group, each showing its items; an item opens
			// its purchase popup.
			ShopMenu shop = assets.Asset<ShopMenu>();
			// The engine keeps no array of a class it does not serialise: the shop's items stay unloaded
			// until get_store_data (the map asks for them while there are none).
			gameState.ShopDataMgr.ShopDatas = null;
			GWToggleGroup shopTabGroup = Child(shop.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < (int)GWShopData.Tabs.Count; i++)
			{
				GWTabToggle tab = Child(shop.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = shopTabGroup;
				ShopBaseTabMenu panel = Child(shop.gameObject, "TabPanel" + i).AddComponent<ShopBaseTabMenu>();
				assets.FillLinks(tab, 1);
				assets.FillLinks(panel, 1);
				panel.TabType = (GWShopData.Tabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				shop.TabButtons.Add(tab);
			}
			ShopListEntry shopItem = assets.Asset<ShopListEntry>();
			EventDelegate.Set(shopItem.OnClick, shopItem.LaunchPurchaseDialog);
			shop.ShopListEntryPrefabs = new[] { shopItem };
			// The offers menu has a tab for each of its tab types, in one group, in their order: the bundles, the
			// growth packs, the paths to glory and to power, and the monthly deal.
			OffersMenu offers = assets.Asset<OffersMenu>();
			Type[] offerPanels = { typeof(OffersMenuBundleTab), typeof(OffersMenuSubscriptionTab), typeof(OffersMenuSubscriptionTab), typeof(OffersMenuSubscriptionTab), typeof(OffersMenuMonthlyTab) };
			GWToggleGroup offersTabGroup = Child(offers.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < offerPanels.Length; i++)
			{
				GWTabToggle tab = Child(offers.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = offersTabGroup;
				OffersMenuBaseTab panel = (OffersMenuBaseTab)Child(offers.gameObject, "TabPanel" + i).AddComponent(offerPanels[i]);
				assets.FillLinks(tab, 1);
				assets.FillLinks(panel, 1);
				panel.TabType = (OffersMenu.TabTypes)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				offers.TabButtons.Add(tab);
			}
			// An offer's bundle shows its featured reward's backdrop from the prefab of its reward type; a troop's is the one
			// that an offer of another kind falls back to, with a default troop.
			ShopListIcon troopBackdrop = Child(assets.Holder, "TroopBundleOfferDisplay").AddComponent<ShopListIcon>();
			assets.FillLinks(troopBackdrop, 1);
			troopBackdrop.Type = GWShopData.RewardTypes.Troop;
			assets.Asset<OfferBundleDisplay>().BundleOfferDisplayPrefabs = new[] { troopBackdrop };
			// The challenges' list makes a button from the prefab of its info's type (a plain choice, a
			// challenge with its five difficulty stars).
			ChallengesChoiceButton challengeButton = assets.Asset<ChallengesChoiceButton>();
			challengeButton.DifficultyStars = (UISprite[])assets.Entries(typeof(UISprite), "DifficultyStar", challengeButton.DifficultyStarsHolder, 5, 2);
			assets.Asset<ChallengesChoiceMenu>().ButtonTypePrefabs = new[] { assets.Asset<BaseChoiceButton>(), challengeButton };

			// The mail menu has a tab for the inbox and one for the collected mail (a press shows its list); a
			// mail's row opens the mail, whose claim button, selected first, accepts it. A guild invite's mail has its
			// Yes and No buttons instead (No, on the right, selected first): Yes accepts the mail and joins the guild,
			// No accepts the mail alone.
			MailMenu mailMenu = assets.Asset<MailMenu>();
			for (int i = 0; i < 2; i++)
			{
				GWTabToggle tab = Child(mailMenu.TabButtonParent.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.gameObject.AddComponent<UIEventTrigger>();
				assets.FillLinks(tab, 2);
				mailMenu.TabButtonParent.Toggles.Add(tab);
			}
			MailItemElement mailItem = assets.Asset<MailItemElement>();
			mailMenu.MailItemPrefab = mailItem.gameObject;
			EventDelegate.Set(mailItem.OnClick, mailItem.OpenMailItem);
			EventDelegate.Set(mailMenu.MailOpenPrefab.ClaimButton.OnClick, mailMenu.MailOpenPrefab.AcceptMail);
			MailOpenMenu mailOpen = mailMenu.MailOpenPrefab;
			EventDelegate.Set(mailOpen.YesButton.OnClick, mailOpen.AcceptGuildInvite);
			EventDelegate.Set(mailOpen.NoButton.OnClick, mailOpen.AcceptMail);
			mailOpen.YesButton.LinkRight = mailOpen.NoButton;
			mailOpen.NoButton.LinkLeft = mailOpen.YesButton;

			// The chat overlay holds its lite chat, which shows the chat log of the channel picked.
			ChatMenu chatMenu = assets.Asset<ChatMenu>();
			chatMenu.LiteChat.transform.SetParent(chatMenu.transform, false);
			ChatScrollingList chatLog = chatMenu.LiteChat.ChatWindow.ChatLogWindow;
			chatLog.EntryParent = Child(chatLog.gameObject, "Entries");
			// Its log scrolls in a clipping panel of its own.
			chatLog.ScrollView.gameObject.AddComponent<UIPanel>();
			// The lite chat's menu (y) holds the button to the detailed chat, selected first; that has a tab for
			// each of its kinds (settings, emoji packs, portraits, titles), each with its panel and its list's entries and area.
			GWButton detailsButton = Child(chatMenu.LiteChat.HamburgerMenuGroup, "DetailedChatButton").AddComponent<GWButton>();
			assets.FillLinks(detailsButton, 3);
			detailsButton.OnClick.Add(new EventDelegate(chatMenu, nameof(chatMenu.LaunchDetailedChatMenu)));
			chatMenu.LiteChat.InitialHamburgerSelectedElement = detailsButton;
			DetailedChatMenu detailedChat = chatMenu.DetailedChatMenuPrefab;
			Type[] detailedChatPanels = { typeof(DetailedChatMenuTabPanelSettings), typeof(DetailedChatMenuTabPanelEmojiPacks), typeof(DetailedChatMenuTabPanelPortrait), typeof(DetailedChatMenuTabPanelTitles) };
			GWToggleGroup detailedChatTabGroup = Child(detailedChat.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < detailedChatPanels.Length; i++)
			{
				GWTabToggle tab = Child(detailedChat.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = detailedChatTabGroup;
				DetailedChatMenuTabPanel panel = (DetailedChatMenuTabPanel)Child(detailedChat.gameObject, detailedChatPanels[i].Name).AddComponent(detailedChatPanels[i]);
				panel.TabType = (DetailedChatMenu.TabType)i;
				assets.FillLinks(tab, 2);
				assets.FillLinks(panel, 2);
				foreach (GWScrollingList list in panel.GetComponentsInChildren<GWScrollingList>(true))
				{
					list.EntryParent = Child(list.gameObject, "Entries");
					// The list's area, which the tiles are laid out a row at a time in.
					list.gameObject.AddComponent<UIWidget>().width = 600;
				}
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				detailedChat.TabButtons.Add(tab);
			}
			// The settings' change channel button, selected first, has the blocked players below it (each unblocks its player).
			DetailedChatMenuTabPanelSettings chatSettings = detailedChat.GetComponentInChildren<DetailedChatMenuTabPanelSettings>(true);
			chatSettings.InitialSelection = chatSettings.ChangeChannelBtn;

			// The survey's five answer buttons, one below the other, the first selected, each showing its
			// answer; then its skip button. A pip lights for each question answered.
			SurveyMenu survey = assets.Asset<SurveyMenu>();
			survey.Answers = (UILabel[])assets.Entries(typeof(UILabel), "Answer", survey.gameObject, 5, 1);
			survey.Pips = (UISprite[])assets.Entries(typeof(UISprite), "Pip", survey.gameObject, 2, 1);
			EventDelegate.Callback[] answer = { survey.Answer1, survey.Answer2, survey.Answer3, survey.Answer4, survey.Answer5, survey.OnSkipPressed };
			GWButton[] surveyButtons = answer.Select((onClick, i) =>
			{
				GWButton button = Child(i < survey.Answers.Length ? survey.Answers[i].gameObject : survey.gameObject, i < survey.Answers.Length ? "Button" : "SkipButton").AddComponent<GWButton>();
				assets.FillLinks(button, 2);
				EventDelegate.Set(button.OnClick, onClick);
				return button;
			}).ToArray();
			for (int i = 1; i < surveyButtons.Length; i++)
			{
				surveyButtons[i].LinkUp = surveyButtons[i - 1];
				surveyButtons[i - 1].LinkDown = surveyButtons[i];
			}
			survey.InitialSelectedElement = surveyButtons[0];

			// A button leads to another menu only where its prefab names one.
			foreach (GWButton button in Parts<GWButton>())
				button.NavMenu = null;
			// The PvP menu's defenders tab: below its revenge rewards button, a button to the menu that sends the
			// defence team chosen in its team list (its defend button, right of the list).
			GWPvPDefenderTabPanel pvpDefenders = (GWPvPDefenderTabPanel)pvp.TabButtons[(int)PvPv2Menu.PvPTabs.Defenders].ActivatedPanel;
			GWButton setDefenders = Child(pvpDefenders.gameObject, "SetDefendersButton").AddComponent<GWButton>();
			assets.FillLinks(setDefenders, 2);
			setDefenders.NavMenu = assets.Asset<SetDefendersMenu>();
			setDefenders.LinkUp = pvpDefenders.RevengeRewardsButton;
			pvpDefenders.RevengeRewardsButton.LinkDown = setDefenders;

			// A button highlight is drawn on its button's sprite, with runes made from a sprite prefab.
			foreach (ButtonHighlight highlight in Parts<ButtonHighlight>())
			{
				if (highlight.GetComponent<UISprite>() == null)
					highlight.gameObject.AddComponent<UISprite>();
				highlight.RunePrefab = assets.Asset<UISprite>().gameObject;
			}

			// The world map and its kingdoms. A tutorial shows over whatever is shown, so the map
			// stays up (and pans) under it.
			assets.Asset<TutorialMenu>().IgnoreShowMapState = true;
			// The map's layer is the one its manager moves; the manager and the kingdoms' manager share
			// the kingdoms' layer and the cursor on it.
			worldMap.MapManager.MapLayer = worldMap.MapLayer;
			worldMap.MapManager.KingdomsLayer = worldMap.KingdomManager.KingdomsLayer;
			worldMap.MapManager.SelectedHighlight = worldMap.KingdomManager.SelectedHighlight;
			// The kingdom popup's other buttons: explore, challenges, and the kingdom's own menu.
			EventDelegate.Set(kingdomPopup.ExploreBtn.ButtonComponent.OnClick, kingdomPopup.ShowExploreMenu);
			EventDelegate.Set(kingdomPopup.ChallengesBtn.ButtonComponent.OnClick, kingdomPopup.ShowChallengesMenu);
			KingdomMenu kingdomMenu = assets.Asset<KingdomMenu>();
			kingdomPopup.KingdomBtn.ButtonComponent.NavMenu = kingdomMenu;
			kingdomPopup.QuestsBtn.ButtonComponent.LinkDown = kingdomPopup.ExploreBtn.ButtonComponent;
			kingdomPopup.ExploreBtn.ButtonComponent.LinkUp = kingdomPopup.QuestsBtn.ButtonComponent;
			kingdomPopup.ExploreBtn.ButtonComponent.LinkDown = kingdomPopup.ChallengesBtn.ButtonComponent;
			kingdomPopup.ChallengesBtn.ButtonComponent.LinkUp = kingdomPopup.ExploreBtn.ButtonComponent;
			kingdomPopup.ChallengesBtn.ButtonComponent.LinkDown = kingdomPopup.KingdomBtn.ButtonComponent;
			kingdomPopup.KingdomBtn.ButtonComponent.LinkUp = kingdomPopup.ChallengesBtn.ButtonComponent;
			// The kingdom menu: a tab for each of its tabs (level, income, tribute, power, lore), in one group, the
			// power tab's panel among them; three breakdown labels and mana icons; its buttons.
			GWToggleGroup kingdomTabGroup = Child(kingdomMenu.gameObject, "TabGroup").AddComponent<GWToggleGroup>();
			for (int i = 0; i < (int)KingdomMenu.KingdomTabs.Count; i++)
			{
				GWTabToggle tab = Child(kingdomMenu.gameObject, "Tab" + i).AddComponent<GWTabToggle>();
				tab.ToggleGroup = kingdomTabGroup;
				assets.FillLinks(tab, 2);
				KingdomMenuTabPanel panel = i == (int)KingdomMenu.KingdomTabs.Power ? kingdomMenu.PowerTabPanel : Child(kingdomMenu.gameObject, "TabPanel" + i).AddComponent<KingdomMenuTabPanel>();
				panel.TabType = (KingdomMenu.KingdomTabs)i;
				panel.gameObject.SetActive(false);
				tab.ActivatedPanel = panel;
				kingdomMenu.TabButtons.Add(tab);
			}
			// Each tab's parts (the level, income, tribute and lore elements) sit in its panel, which the tab shows or hides.
			object[] kingdomTabParts = { kingdomMenu.Level, kingdomMenu.Income, kingdomMenu.Tribute, null, kingdomMenu.Lore };
			for (int i = 0; i < kingdomTabParts.Length; i++)
			{
				foreach (System.Reflection.FieldInfo field in kingdomTabParts[i]?.GetType().GetFields() ?? new System.Reflection.FieldInfo[0])
				{
					object value = field.GetValue(kingdomTabParts[i]);
					Transform t = value is GameObject go ? go.transform : value is Component c ? c.transform : null;
					if (t != null && t.parent == kingdomMenu.transform)
						t.SetParent(kingdomMenu.TabButtons[i].ActivatedPanel.transform, false);
				}
			}
			GameObject incomePanel = kingdomMenu.TabButtons[(int)KingdomMenu.KingdomTabs.Income].ActivatedPanel.gameObject;
			GameObject lorePanel = kingdomMenu.TabButtons[(int)KingdomMenu.KingdomTabs.Lore].ActivatedPanel.gameObject;
			for (int i = 0; i < 3; i++)
			{
				kingdomMenu.Income.OverallBreakdownLabels[i] = Child(incomePanel, "OverallBreakdown" + i).AddComponent<UILabel>();
				kingdomMenu.Income.ThisKingdomBreakdownLabels[i] = Child(incomePanel, "ThisKingdomBreakdown" + i).AddComponent<UILabel>();
				kingdomMenu.Lore.ManaColorIcons[i] = Child(lorePanel, "ManaColorIcon" + i).AddComponent<UITexture>();
				kingdomMenu.Lore.ManaColorBackgrounds[i] = Child(lorePanel, "ManaColorBackground" + i).AddComponent<UITexture>();
			}
			EventDelegate.Set(kingdomMenu.Level.LevelUpButton.OnClick, kingdomMenu.TryToLevelUpKingdom);
			EventDelegate.Set(kingdomMenu.Income.SetHomeButton.OnClick, kingdomMenu.TryToSetAsHome);
			EventDelegate.Set(kingdomMenu.Tribute.SetHomeButton.OnClick, kingdomMenu.TryToSetAsHome);
			EventDelegate.Set(kingdomMenu.PowerTabPanel.ViewBonusesButton.OnClick, kingdomMenu.PowerTabPanel.ShowKingdomBonuses);
			kingdomMenu.TabButtons[(int)KingdomMenu.KingdomTabs.Level].ActivatedPanel.InitialSelection = kingdomMenu.Level.LevelUpButton;
			kingdomMenu.TabButtons[(int)KingdomMenu.KingdomTabs.Income].ActivatedPanel.InitialSelection = kingdomMenu.Income.SetHomeButton;
			kingdomMenu.TabButtons[(int)KingdomMenu.KingdomTabs.Tribute].ActivatedPanel.InitialSelection = kingdomMenu.Tribute.SetHomeButton;
			kingdomMenu.PowerTabPanel.InitialSelection = kingdomMenu.PowerTabPanel.ViewBonusesButton;
			// An unlocked kingdom's conquest screen buys it with its purchase button.
			ConquestMenu conquest = assets.Asset<ConquestMenu>();
			EventDelegate.Set(conquest.PurchaseButton.OnClick, conquest.StartUnlock);
			// The kingdom's reveal goes on with its continue button (the first press skips its animations).
			KingdomRevealMenu kingdomReveal = assets.Asset<KingdomRevealMenu>();
			EventDelegate.Set(kingdomReveal.continueButton.OnClick, kingdomReveal.OnContinuePressed);
			// The tribute screen goes on with its continue button (the first press skips its count-up).
			TributeMenu tribute = assets.Asset<TributeMenu>();
			tribute.InitialSelectedElement = tribute.ContinueButton;
			EventDelegate.Set(tribute.ContinueButton.OnClick, tribute.CloseMenu);
			// Its honours step highlights the three honours received, each its icon.
			tribute.HonorReceivedGroupObjects = new[] { tribute.HelpfulHonorsIcon.gameObject, tribute.FunHonorsIcon.gameObject, tribute.HighFiveHonorsIcon.gameObject };

			// Photo mode's displays are structs, which the engine stores by value and the placeholders leave blank: each part
			// of a display is a child of its own. Its stats panel, and three each of its trait, hero talent and affix rows.
			PhotoModeMenu photoMode = assets.Asset<PhotoModeMenu>();
			T PhotoDisplay<T>(string name) where T : struct
			{
				object display = new T();
				GameObject go = Child(photoMode.gameObject, name);
				foreach (FieldInfo field in typeof(T).GetFields())
					field.SetValue(display, field.FieldType == typeof(GameObject) ? Child(go, field.Name) : Child(go, field.Name).AddComponent(field.FieldType));
				return (T)display;
			}
			photoMode.StatsDisplay = PhotoDisplay<PhotoModeMenu.StatHolderDisplay>("StatsDisplay");
			photoMode.MiniTraitDescriptions = Enumerable.Range(0, 3).Select(i => PhotoDisplay<PhotoModeMenu.TraitHolderDisplay>("MiniTrait" + i)).ToArray();
			photoMode.HeroTalentDescriptions = Enumerable.Range(0, 3).Select(i => PhotoDisplay<PhotoModeMenu.HeroTalentHolderDisplay>("HeroTalent" + i)).ToArray();
			photoMode.AffixHolders = Enumerable.Range(0, 3).Select(i => PhotoDisplay<PhotoModeMenu.AffixHolderDisplay>("Affix" + i)).ToArray();
			// Its pickers are in its debug area, hidden with it when the menu opens on an item.
			foreach (GWMenuElement picker in new GWMenuElement[] { photoMode.AvailableModesOption, photoMode.AvailableTroopsOption, photoMode.AvailableWeaponsOption, photoMode.AvailablePetsOption, photoMode.AvailableClassesOption, photoMode.AvailableBackgroundsOption, photoMode.MatchBackground })
				picker.transform.SetParent(photoMode.DebugArea.transform, false);

			// The help menus page through their panels, one shown at a time: the guild's has one for each of its
			// menu's tabs and one for a player in no guild, the others three.
			foreach (HelpMenu help in new HelpMenu[] { menus.PvPHelpMenu, menus.GuildHelpMenu, menus.DelveHelpMenu, menus.TowerOfDoomHelpMenu })
			{
				for (int i = 0; i < (help is GuildHelpMenu ? 6 : 3); i++)
					help.Panels.Add(Child(help.gameObject, "Panel" + i).AddComponent<HelpPanel>());
			}

			foreach (GameObject root in roots)
				root.SetActive(true);
		}

		/// <summary>A mastery card's click, made on the menu: the card under the cursor is chosen.</summary>
		private static void ChooseSelectedCard(MasteryChoiceMenu menu)
		{
			menu.ChooseCard((MasteryCard)menu.SelectedElement);
		}

		/// <summary>An orb button's click, made on the button: its tab asks to use its orb.</summary>
		private static void UseButtonsOrb(UpgradeMenuOrbButton button)
		{
			button.GetComponentInParent<UpgradeMenuTabPanelOrbs>().UseOrb(button.OrbType);
		}
	}
}

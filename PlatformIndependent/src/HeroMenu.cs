/*
 * A tabbed hero screen that snapshots the player's avatar and difficulty when pushed and keeps its
 * header showing the user's name as user data changes. On close it compares the live values with
 * that snapshot. If either differs, it sends the matching events, updates an achievement and
 * trophy for an appearance change, and saves behind a loading screen before popping itself. The
 * SavingAndPopping flag, set by CloseMenu and cleared at the end of SaveAndPop, swallows
 * controller input and repeated close requests while that sequence runs.
 */
using System.Collections;
using UnityEngine;

public class HeroMenu : GWTabPanelMenu
{
	/// <summary>
	/// Values 0 to 5 map straight onto tab indices through the ActiveTabIndex and InitialTabIndex
	/// casts; Count only marks the end and is not a tab.
	/// </summary>
	public enum HeroTabs
	{
		Skills = 0,
		Masteries = 1,
		ArmorBonus = 2,
		Appearance = 3,
		Inventory = 4,
		Bonuses = 5,
		Count = 6
	}

	public class InitData : GWMenuData
	{
		public HeroTabs OpenToTab;

		public InitData(HeroTabs openTab)
		{
			OpenToTab = openTab;
		}
	}

	public GWButton CloseButton;

	public GameObject HeroTabButton;

	public UILabel Header;

	public HeroTabs ActiveTab;

	public HeroTabs InitialTab;

	private bool SavingAndPopping;

	/// <summary>
	/// Set in OnPush and compared against the live avatar in SaveAndPop to decide whether the
	/// appearance changed.
	/// </summary>
	public AvatarData AvatarDataOnPush { get; private set; }

	public int DifficultyOnPush { get; private set; }

	public override int ActiveTabIndex
	{
		get
		{
			return (int)ActiveTab;
		}
		set
		{
			ActiveTab = (HeroTabs)value;
		}
	}

	public override int InitialTabIndex
	{
		get
		{
			return (int)InitialTab;
		}
		set
		{
			InitialTab = (HeroTabs)value;
		}
	}

	private void Start()
	{
		// Removed again in OnDestroy, where the null check covers teardown after the game state is
		// already gone.
		GWGameState.Inst.OnUserDataChanged += OnRefresh;
	}

	private void OnDestroy()
	{
		if (GWGameState.Inst != null)
		{
			GWGameState.Inst.OnUserDataChanged -= OnRefresh;
		}
	}

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// Any other menu data type, or null, leaves InitialTab as it was.
		InitData initData = menuData as InitData;
		if (initData != null)
		{
			InitialTab = initData.OpenToTab;
		}
	}

	public override void OnPush()
	{
		base.OnPush();
		GWUserData userData = GWGameState.Inst.UserData;
		// Built as a separate AvatarData from the live one, so later edits to the user's avatar
		// show up as differences in SaveAndPop.
		AvatarDataOnPush = new AvatarData(userData.AvatarData);
		DifficultyOnPush = userData.Difficulty;
		base.OnPush();
		Header.TextId(GWGameState.Inst.UserData.Name);
	}

	public override void OnPop()
	{
		base.OnPop();
		GWShopDataMgr.CloseStore(true);
	}

	private void OnRefresh()
	{
		Header.TextId(GWGameState.Inst.UserData.Name);
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (InputBlocked)
		{
			return true;
		}
		if (SavingAndPopping)
		{
			return true;
		}
		if (controllerEvent.IsPressedEvent)
		{
			if (controllerEvent.IsBackButton)
			{
				CloseMenu();
				return true;
			}
			// Left-stick click opens help and North opens the profile; unlike Back, both still
			// pass the event on to the base handler.
			if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
			{
				ShowHelp();
			}
			else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.North)
			{
				ShowProfile();
			}
		}
		return base.OnControllerEvent(controllerEvent);
	}

	public override void CloseMenu()
	{
		if (!SavingAndPopping)
		{
			SavingAndPopping = true;
			// Run on the game state object rather than this menu, so the coroutine's lifetime is
			// not tied to this menu's GameObject while it pops.
			GWGameState.Inst.StartCoroutine(SaveAndPop());
		}
	}

	private IEnumerator SaveAndPop()
	{
		SavingAndPopping = true;
		SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
		GWUserData userData = GWGameState.Inst.UserData;
		bool bodyChanged = !userData.AvatarData.IsSame(AvatarDataOnPush);
		if (bodyChanged || DifficultyOnPush != GWGameState.Inst.UserData.Difficulty)
		{
			if (bodyChanged)
			{
				Port.GoWUtilities.SendChangeAppearanceEvent();
				PlatformIndependent.AchievementManager.UpdateAchievementStatic(16, 1);
				GWTrophyMgr.Inst.AwardTrophyChecked("Fashionista", true);
			}
			if (DifficultyOnPush != GWGameState.Inst.UserData.Difficulty)
			{
				Port.GoWUtilities.SendEvent("changeDifficulty", new Port.GenericObject("difficulty", GWGameState.Inst.UserData.Difficulty));
			}
			// The save request runs only when appearance or difficulty changed; otherwise the menu
			// just pops.
			yield return DoWithLoadingScreen(GWSaveHeroLoader.DoRequest);
		}
		// Pops only if another menu lies beneath, so the stack never empties.
		if (MenuSystem.MenuStack.Count > 1)
		{
			MenuSystem.PopActiveMenu();
		}
		SavingAndPopping = false;
	}

	public void ShowHelp()
	{
		GWMenuSuperSystem.Inst.LaunchWebViewMenu(GoWApplication.GetExternalLink("hero"));
	}

	public void ShowProfile()
	{
		GWMenuSuperSystem.Inst.LaunchHeroProfileMenu(GWGameState.Inst.UserData.Id);
	}
}

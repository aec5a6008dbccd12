/*
 * Adds rename and customize buttons beneath the armour list. Init and RefreshData keep the rename
 * button showing either a free message or a gem cost. Rename info is fetched from the loader
 * behind a loading screen when it is stale, failed or out of step with the cached static values.
 * GettingRenameHeroInfo swallows input and stops overlapping fetches. Controller handling
 * remembers the last bottom button used, so moving down from the list returns to it and moving up
 * returns to the list entry just left.
 */
using System.Collections;

public class HeroMenuTabPanelAppearance : HeroMenuTabPanelArmour
{
	public GWButton[] BelowArmourListButtons;

	public GWButtonCurrency ChangeNameButton;

	public CustomizeHeroMenu CustomizeHeroMenuPrefab;

	public UILabel ChangeNameFreeMsg;

	private GWMenuElement LastBottomButtonSelected;

	private bool GettingRenameHeroInfo;

	/// <summary>
	/// -1 means not yet fetched, which makes Init request the info.
	/// </summary>
	private static int _RenameHeroGemCost = -1;

	/// <summary>
	/// Static, so the cached rename info is shared by every instance of this panel.
	/// </summary>
	public static bool FreeRenameHero { get; private set; }

	public static int RenameHeroGemCost
	{
		get
		{
			return _RenameHeroGemCost;
		}
		private set
		{
			_RenameHeroGemCost = value;
		}
	}

	public override void Init(GWMenuElement parent)
	{
		LastBottomButtonSelected = InitialSelection;
		base.Init(parent);
		SetButtonsLinkUp(InitialSelection);
		ChangeNameFreeMsg.enabled = false;
		if (GWUserRenameGetInfoLoader.RequiresRefresh || RenameHeroGemCost <= 0 || FreeRenameHero != GWUserRenameGetInfoLoader.Inst.Free)
		{
			ParentTabPanelMenu.StartCoroutine(GetRenameHeroInfo());
		}
		else
		{
			UpdateRenameHeroCosts();
		}
	}

	public override void OnEnter()
	{
		base.OnEnter();
		RefreshData();
	}

	protected override void RefreshData()
	{
		base.RefreshData();
		UpdateRenameHeroCosts();
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (GettingRenameHeroInfo)
		{
			return true;
		}
		// Moving down from a list entry stores that entry as every bottom button's up-link, then
		// jumps to the bottom button used last.
		if (controllerEvent.Button == GameController.Buttons.DPadDown && Menu.SelectedElement is HeroMenuArmourDisplayItem)
		{
			SetButtonsLinkUp(Menu.SelectedElement);
			Menu.SelectedElement = LastBottomButtonSelected;
			return true;
		}
		if (controllerEvent.Button == GameController.Buttons.DPadUp && !(Menu.SelectedElement is HeroMenuArmourDisplayItem))
		{
			LastBottomButtonSelected = Menu.SelectedElement;
		}
		return base.OnControllerEvent(controllerEvent);
	}

	private void SetButtonsLinkUp(GWMenuElement newLinkUp)
	{
		for (int i = 0; i < BelowArmourListButtons.Length; i++)
		{
			BelowArmourListButtons[i].LinkUp = newLinkUp;
		}
	}

	public void OnChangeNameBtn()
	{
		// A free rename skips the gem check; otherwise the cached gem cost must be covered.
		if (FreeRenameHero || GWGameState.Inst.UserData.Gems >= RenameHeroGemCost)
		{
			InitialCharacterCreationMenu.NameCharacter(GWGameState.Inst.UserData.Name, null, isRename: true);
		}
		else
		{
			MessageDialog.ShowMessage("[NOT_ENOUGH_CRYSTALS]", "[NOT_ENOUGH_GEMS]", "[NO]", "[YES]", delegate(int results)
			{
				// Result 1 is the second button, "[YES]", which opens the gem store.
				if (results == 1)
				{
					GWMenuSuperSystem.Inst.LaunchStore(GWShopData.Tabs.Gems);
				}
			});
		}
	}

	public void OnChangeAppearanceBtn()
	{
		GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(CustomizeHeroMenuPrefab, null, cutToMenu: false, replaceCurrent: false);
	}

	private IEnumerator GetRenameHeroInfo(bool retry = false)
	{
		if (GettingRenameHeroInfo)
		{
			yield break;
		}
		GettingRenameHeroInfo = true;
		yield return GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWUserRenameGetInfoLoader.Inst.DoRequest());
		GettingRenameHeroInfo = false;
		UpdateRenameHeroCosts(retry);
	}

	private void UpdateRenameHeroCosts(bool retry = false)
	{
		if (GettingRenameHeroInfo)
		{
			return;
		}
		// A stale or failed fetch is retried once. If it is still stale or failed, the values fall
		// back to a paid rename at the economy model's gem cost.
		if (GWUserRenameGetInfoLoader.RequiresRefresh || GWUserRenameGetInfoLoader.Inst.GetFailed())
		{
			if (retry)
			{
				GWUserRenameGetInfoLoader.Inst.Free = false;
				GWUserRenameGetInfoLoader.Inst.GemCost = GWGameState.Inst.EconomyModel.UserRenameGemCost;
			}
			else
			{
				ParentTabPanelMenu.StartCoroutine(GetRenameHeroInfo(retry: true));
				return;
			}
		}
		FreeRenameHero = GWUserRenameGetInfoLoader.Inst.Free;
		RenameHeroGemCost = GWUserRenameGetInfoLoader.Inst.GemCost;
		if (FreeRenameHero)
		{
			ChangeNameButton.ClearCostObjects();
			ChangeNameFreeMsg.enabled = true;
		}
		else
		{
			ChangeNameButton.SetCurrency(new GWButtonCurrency.RewardCost(RewardType.Gems, RenameHeroGemCost), true);
			ChangeNameFreeMsg.enabled = false;
		}
	}
}

/*
 * Base popup for pet upgrade screens: it takes pet progress and the parent upgrade menu from
 * PopupUpgradeData, closing itself if either the data or its progress is missing. While pushed it
 * re-reads progress from the parent menu on every user data change. LaunchConnectingMenu shows a
 * connecting menu, watches the given action and optionally plays a particle effect, then pops the
 * menu once both busy flags clear.
 */
using UnityEngine;
using System.Collections;

public class PetUpgradeMenuPopup : GWMenu
{
	public const string BACKGROUND_FILE_BASE = "AlchemyLab";

	protected PetDataProgress PetProgress;
	protected PetUpgradeMenu MainUpgradeMenu;
	protected bool IsBusy;

	public bool ConnectingMenuActionBusy { get; protected set; }

	public bool ConnectingMenuEffectPlaying { get; protected set; }

	public ParticleEffect ActionEffect;

	public Transform ActionEffectParent;

	public UIWidget ActionRenderTarget;
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		PopupUpgradeData upgradeData = menuData as PopupUpgradeData;
		
		// A wrong data type also yields null from the cast, so it closes the menu the same way.
		if (upgradeData == null || upgradeData.PetDataProgress == null)
		{
			this.CloseMenu();
			return;
		}
		
		this.PetProgress = upgradeData.PetDataProgress;
		this.MainUpgradeMenu = upgradeData.MainUpgradeMenu;
	}
	
	// Initialization
	public override void OnPush()
	{
		GWGameState.Inst.OnUserDataChanged += this.RefreshData;
		RefreshData();
	}
	
	public override void OnPop()
	{
		// Must mirror the subscription in OnPush, or game state would keep refreshing a popped
		// menu.
		GWGameState.Inst.OnUserDataChanged -= this.RefreshData;
	}

	protected virtual void RefreshData()
	{
		// Replaces the progress passed at initialisation; OnPush calls this at once.
		this.PetProgress = this.MainUpgradeMenu.CurrentPetDataProgress;
	}
	
	public Coroutine LaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect)
	{
		return this.StartCoroutine(this.LaunchConnectingMenuAsync(action, text, playConnectionMenuEffect));
	}
	
	protected IEnumerator LaunchConnectingMenuAsync(Coroutine action, string text, bool playConnectionMenuEffect)
	{
		GWMenuSuperSystem.Inst.LaunchConnectingMenu(text, false);

		if (playConnectionMenuEffect)
		{
			this.StartCoroutine(this.PlayConnectionMenuEffect());
		}

		this.StartCoroutine(this.MonitorConnectionMenuAction(action));
		
		// StartCoroutine runs each coroutine to its first yield, so both flags are already set
		// before this check.
		while (this.ConnectingMenuActionBusy || this.ConnectingMenuEffectPlaying)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}

		GWMenuSuperSystem.Inst.PopConnectingMenu();
	}

	protected IEnumerator MonitorConnectionMenuAction(Coroutine action)
	{
		this.ConnectingMenuActionBusy = true;
		// Yielding a Coroutine resumes only after it finishes.
		yield return action;
		this.ConnectingMenuActionBusy = false;
	}

	protected virtual IEnumerator PlayConnectionMenuEffect()
	{
		this.ConnectingMenuEffectPlaying = true;

		if (this.ActionEffect != null)
		{
			ParticleEffect.Create(this.ActionEffect, this.ActionEffectParent, this.ActionRenderTarget, this.ActionRenderTarget.depth);
			// Without an effect the flag clears immediately, so only the action is waited on.
			yield return new WaitForSeconds(this.ActionEffect.LifeTime);
		}

		this.ConnectingMenuEffectPlaying = false;
	}

	public class PopupUpgradeData : GWMenuData
	{
		public PetDataProgress PetDataProgress;
		public PetUpgradeMenu MainUpgradeMenu;

		public PopupUpgradeData(PetDataProgress petDataProgress, PetUpgradeMenu mainUpgradeMenu)
		{
			this.PetDataProgress = petDataProgress;
			this.MainUpgradeMenu = mainUpgradeMenu;
		}
	}
}

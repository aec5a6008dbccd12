/*
 * Shows a popup over the upgrade menu for a single troop and runs server actions behind a
 * connecting overlay. Setup runs in order: InitialiseMenuData stores the troop and parent menu,
 * then OnPush subscribes to user data changes, refreshes, and queues the tutorial hook.
 * LaunchConnectingMenu shows the overlay, optionally plays a particle effect, and waits on two
 * busy flags before popping the overlay. The flags are set by the two helper coroutines and read
 * by the waiting loop.
 */
using System.Collections;
using Port;
using UnityEngine;

public class UpgradeMenuPopup : GWMenu
{
	public class InitData : GWMenuData
	{
		public GWTroopDataProgress TroopProgress;
		public UpgradeMenu MainUpgradeMenu;
		public TutorialMenu.TutorialStep RunTutorial = TutorialMenu.TutorialStep.Unset;
		
		public InitData(GWTroopDataProgress troopProgress, UpgradeMenu mainUpgradeMenu, TutorialMenu.TutorialStep runTutorial = TutorialMenu.TutorialStep.Unset)
		{
			TroopProgress = troopProgress;
			MainUpgradeMenu = mainUpgradeMenu;
			RunTutorial = runTutorial;
		}
	}
	
	protected GWTroopDataProgress Troop;
	protected UpgradeMenu MainUpgradeMenu;
	protected bool IsBusy;
	protected TutorialMenu.TutorialStep RunTutorial;
	
	protected GWUserData UserData { get { return GWGameState.Inst.UserData; } }
	
	public const string BACKGROUND_FILE_BASE = "AlchemyLab";
	
	public ParticleEffect ActionEffect;
	public Transform ActionEffectParent;
	public UIWidget ActionRenderTarget;
	
	public bool ConnectingMenuActionBusy { get; protected set; }
	public bool ConnectingMenuEffectPlaying { get; protected set; }
	
	
	public override void InitialiseMenuData(GWMenuData menuData)
	{
		// With missing data or no troop, the popup pops itself and leaves its fields unset.
		InitData data = menuData as InitData;
		if (data == null || data.TroopProgress == null)
		{
			Debug.LogError("No troop progress!");
			MenuSystem.PopActiveMenu(true);
			return;
		}
		Troop = data.TroopProgress;
		MainUpgradeMenu = data.MainUpgradeMenu;
		RunTutorial = data.RunTutorial;
	}	
	
	
	public override void OnPush()
	{
		// This subscription is paired with the removal in OnPop, so the handler does not outlive
		// the popup.
		GWGameState.Inst.OnUserDataChanged += RefreshData;
		RefreshData();
		// Hosted on the game state object, not on this menu, so the wait loop runs independently
		// of this component.
		GWGameState.Inst.StartCoroutine(WaitAndRunTutorialAsync());
	}	
	
	/// <summary>
	/// Called when this instance pop.
	/// </summary>
	public override void OnPop()
	{
		GWGameState.Inst.OnUserDataChanged -= RefreshData;
	}	
	
	
	protected virtual void RefreshData()
	{
		// Reads the troop back from the main menu, so the popup follows whatever troop the main
		// menu now holds.
		Troop = MainUpgradeMenu.Troop;
	}
	
	
	protected TroopCard CreateTroopCard(GameObject parent)
	{
		GameObject newCardObj = TroopCardMgr.InitTroopCardGameObject(TroopCard.CardStyles.LargeTroop, parent.transform, null, false);
		newCardObj.transform.localPosition = Vector3.zero;
		newCardObj.transform.localScale = Vector3.one;
		TroopCard card = newCardObj.GetComponent<TroopCard>();
		card.DisableProfileUpdates();
		// Depth comes from the main menu so the card draws at the layer the upgrade screen
		// expects.
		MainUpgradeMenu.SetTroopCardUIDepth(card);
		return card;
	}	
	
	
	/// <summary>
	/// The returned coroutine can be yielded on, and completes only after the overlay has been
	/// popped.
	/// </summary>
	public Coroutine LaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect)
	{
		return StartCoroutine(OnLaunchConnectingMenu(action, text, playConnectionMenuEffect));
	}
	
	protected IEnumerator OnLaunchConnectingMenu(Coroutine action, string text, bool playConnectionMenuEffect)
	{
		GWMenuSuperSystem.Inst.LaunchConnectingMenu(text, false);
		if (playConnectionMenuEffect)
		{
			// StartCoroutine runs each helper synchronously up to its first yield, so both flags
			// are already true when the while loop first checks them.
			StartCoroutine(PlayConnectionMenuEffect());
		}
		StartCoroutine(MonitorConnectionMenuAction(action));
		// The overlay stays up until both the action and the effect have finished, whichever ends
		// last.
		while (ConnectingMenuActionBusy || ConnectingMenuEffectPlaying)
		{
			yield return HelperFunctions.waitForEndOfFrame;
		}
		GWMenuSuperSystem.Inst.PopConnectingMenu();
	}
	
	protected IEnumerator MonitorConnectionMenuAction(Coroutine action)
	{
		ConnectingMenuActionBusy = true;
		yield return action;
		ConnectingMenuActionBusy = false;
	}
	
	protected virtual IEnumerator PlayConnectionMenuEffect()
	{
		// With no effect assigned, the flag drops straight back to false and adds no delay.
		ConnectingMenuEffectPlaying = true;
		if (ActionEffect != null)
		{
			ParticleEffect.Create(ActionEffect, ActionEffectParent, ActionRenderTarget, ActionRenderTarget.depth);
			yield return new WaitForSeconds(ActionEffect.LifeTime);
		}
		ConnectingMenuEffectPlaying = false;
	}
	
	
	private IEnumerator WaitAndRunTutorialAsync()
	{
		while (MenuSystem.Transitioning)
		{
			yield return null;
		}
		StartTutorial();
	}	
	
	/// <summary>
	/// Empty hook, called once menu transitions finish, for subclasses to start their tutorial
	/// step.
	/// </summary>
	protected virtual void StartTutorial()
	{
		
	}
}

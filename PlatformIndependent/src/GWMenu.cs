/*
 * A menu screen component whose Init initialises every child element beneath it, including
 * inactive ones, and picks the starting selection. It then routes controller input: confirm goes
 * to the selected child, back pops the menu from its system's stack, and the D-pad moves the
 * selection along each element's link fields. On entering, a menu in the primary system sets the
 * kingdom backdrop and background avatar visibility from its push type and map flags, then
 * forwards OnEnter to its active children. It also rescales itself for screens narrower than its
 * base aspect ratio and offers shake, sound and loading-screen helpers.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class GWMenu : GWMenuElement {
	/// <summary>
	/// If left unset, Init fills this with the first GWMenuChild it finds among the children. The
	/// four Get*Element navigators also return it when nothing is selected.
	/// </summary>
	public GWMenuChild InitialSelectedElement;
	public bool HandleLoadersManually;
	public List<string> RequiredOnceLoaders;
	public List<string> RequiredEveryLoaders;

	public GWMenu LoadingMenu;
	public bool EnableBackdropAvatar;
	/// <summary>
	/// Change this only through SelectedElement, so that the Selected flags on the old and new
	/// elements stay in step.
	/// </summary>
	private GWMenuElement _selectedElement;

	public GWMenuTransition PopTransition;
	public GWMenuTransition PushTransition;
	public GWMenu.ePushType PushType;
	public bool DestroyOnPush;
	public bool ShowWorldMap;
	public bool IgnoreShowMapState;
	public bool HideKingdomBackdrop;
	
	private UIPanel _menuPanel;
	
	[HideInInspector]
	public List<EventDelegate> OnBack;

	[HideInInspector]
	public List<EventDelegate> OnNorthButton;

	/// <summary>
	/// OnEnter reads this: Replace menus set the backdrop from their own flags, while PopOver menus
	/// can borrow the flags of the nearest Replace menu below them.
	/// </summary>
	public enum ePushType {
		Replace,
		PopOver,
		/// <summary>
		/// Covers the whole screen: the menu system hides the menus beneath it.
		/// </summary>
		FullScreen
	}

	public enum ShakeAmount
	{
		Tiny,
		Small,
		Moderate,
		Large,
		Huge
	}

	public GWMenuSystem MenuSystem { get; private set; }
	public virtual GWMenuElement SelectedElement {
		get { return _selectedElement; }
		// Assigning the current element again does nothing. Otherwise the old element is
		// deselected, the new one is marked Selected, and a GWButton also runs its OnSelected
		// delegates in order. Null clears the selection.
		set {
			if (value != _selectedElement) {
				if (_selectedElement != null) {
					_selectedElement.Selected = false;
				}
				_selectedElement = value;
				if (_selectedElement != null) {
					_selectedElement.Selected = true;
					GWButton bttn = _selectedElement as GWButton;
					if (bttn != null) {
						for (int i = 0; i < bttn.OnSelected.Count; i++) {
							bttn.OnSelected[i].Execute();
						}
					}
				}
			}
		}
	}

	public UIPanel Panel {
		get {
			// The lookup is cached, but while the GameObject has no UIPanel the cache stays null
			// and GetComponent runs again on every access.
			if (_menuPanel == null) {
				_menuPanel = GetComponent<UIPanel>();
			}
			return _menuPanel;
		}
	}

	public virtual bool InputBlocked {
		get {
			// Input is blocked while any loading screen is in use or while this menu's system is
			// mid-transition. A menu with no MenuSystem is blocked only by loading screens.
			return GWMenuSuperSystem.Inst.LoadingScreenUsageCounter > 0 ||
			       (MenuSystem != null && MenuSystem.Transitioning);
		}
	}

	public override void Init(GWMenuElement parent) {
		base.Init(parent);
		
		if(Panel != null && Panel.parent == null) {
			Panel.ParentHasChanged();
		}
		
		// MenuSystem stays null when the parent is not a GWMenuSystem. CloseMenu and InputBlocked
		// both check for that case.
		MenuSystem = parent as GWMenuSystem;
		// Passing true includes inactive children, so hidden elements are initialised too. The
		// menu itself shows up in the result and is skipped.
		GWMenuElement[] elements = gameObject.GetComponentsInChildren<GWMenuElement>(true);
		for (int i = 0; i < elements.Length; i++) {
			if (elements[i] != this) {
				elements[i].Init(this);

				GWMenuChild child = elements[i] as GWMenuChild;
				if (InitialSelectedElement == null && child != null) {
					InitialSelectedElement = child;
				}
			}
		}
		// Going through the property, not the field, marks the element Selected and runs button
		// OnSelected callbacks.
		SelectedElement = InitialSelectedElement;
	}

	public virtual void InitialiseMenuData(GWMenuData menuData) {}

	public virtual void OnPush() {}

	public virtual void OnPop() {}
	
	/// <summary>
	/// Only windows narrower than the 1.777 width-to-height ratio are scaled up. The scale is
	/// capped so that the content width never exceeds the window width. Windows at or above the
	/// ratio reset the scale to 1.
	/// </summary>
	public virtual void ScaleToAspectRatio(GWAspectRatioScaler aspectRatioScaler) {
	
		Vector2 winSize = Panel.GetWindowSize();

		float widthToHeight = winSize.x / winSize.y;
		
		const float minAspect = 1.777f;
		
		if(widthToHeight < minAspect) {
		
			float scale = minAspect / widthToHeight;
			
			float desiredWidth = 1622f;
			
			if (aspectRatioScaler.ContentWidth != 0) {
				desiredWidth = aspectRatioScaler.ContentWidth;
			}
			
			
			// Worked example: a 1600x1200 window has a ratio of 1.333, giving scale 1.333. Then
			// 1622 * 1.333 ≈ 2162, which is above 1600, so the scale becomes 1600 / 1622 ≈ 0.986.
			float nScaledWidth = desiredWidth * scale;
			if (nScaledWidth > winSize.x) {
				scale = winSize.x / desiredWidth;
			}
			
			transform.localScale = new Vector3(scale, scale, scale);
		}
		else {
			transform.localScale = new Vector3(1f, 1f, 1f);
		}
	}

	public override void OnEnter() {
		base.OnEnter();
		// The backdrop is touched only when a KingdomBackdrop exists, this menu is active, and it
		// belongs to the primary menu system.
		if (KingdomBackdrop.Inst != null && gameObject.activeSelf && MenuSystem == GWMenuSuperSystem.Inst.PrimaryMenuSystem) {
			if (PushType == ePushType.Replace) {
				if (KingdomBackdrop.Inst.BackgroundAvatar != null) {
					KingdomBackdrop.Inst.BackgroundAvatar.gameObject.SetActive(EnableBackdropAvatar);
					if (EnableBackdropAvatar) {
						KingdomBackdrop.Inst.ScaleAvatarToAspectRatio();
					}
				}
				if (!IgnoreShowMapState) {
					KingdomBackdrop.Inst.gameObject.SetActive(!HideKingdomBackdrop && !ShowWorldMap);
				}
			} else if (PushType == ePushType.PopOver) {

				//some menus need to show the map state of the last replacing menu.
				if (IgnoreShowMapState) {

					List<GWMenu> prevMenus = GWMenuSuperSystem.Inst.PrimaryMenuSystem.MenuStack;
					// The loop starts below the last stack entry and walks down to the nearest
					// Replace menu that does not ignore map state. For a stack [A Replace, B
					// PopOver, top], B is skipped and A's flags apply. If no such menu is found,
					// the backdrop is left as it is.
					for (int i = prevMenus.Count - 2; i >= 0; i--) {
						GWMenu lastReplace = prevMenus[i];
						if (lastReplace != null && !lastReplace.IgnoreShowMapState && lastReplace.PushType == ePushType.Replace) {
							KingdomBackdrop.Inst.gameObject.SetActive(!lastReplace.HideKingdomBackdrop && !lastReplace.ShowWorldMap);
							break;
						}
					}
				} else {
					KingdomBackdrop.Inst.gameObject.SetActive(!HideKingdomBackdrop && !ShowWorldMap);
				}
			}
		}

		// Unlike Init, this omits the includeInactive flag, so only active children receive
		// OnEnter.
		GWMenuElement[] elements = gameObject.GetComponentsInChildren<GWMenuElement>();
		for (int i = 0; i < elements.Length; i++) {
			if (elements[i] != this) {
				elements[i].OnEnter();
			}
		}
	}

	public virtual void CloseMenu() {
		// Closing is a no-op without a menu system, or on a primary system holding one menu or
		// none, which keeps the root menu open. A menu that is not on top is also left alone.
		if (MenuSystem == null || (MenuSystem.MenuSystemType == GWMenuSystem.MenuSystemTypes.Primary && MenuSystem.MenuStack.Count <= 1))
			return;

		if (MenuSystem.GetTopMenu() == this) {
            SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
			MenuSystem.PopActiveMenu(true);
		}
	}

	public virtual IEnumerator HandleManualLoaders(List<GWLoader> loaders) {
		yield break;
	}
	
	/// <summary>
	/// One event can reach several handlers if it matches more than one category. Returning true
	/// always marks the event as handled.
	/// </summary>
	public override bool OnControllerEvent(ControllerEvent controllerEvent) {
		if (controllerEvent.IsConfirmButton) {
			OnConfirmButtonEvent(controllerEvent);
		}
		if (controllerEvent.IsBackButton) {
			OnBackButtonEvent(controllerEvent);
		}
		if (controllerEvent.IsDPadButton) {
			OnDPadButtonEvent(controllerEvent);
		}
		return true;
	}

	public virtual void OnConfirmButtonEvent(ControllerEvent controllerEvent) {
		if (SelectedElement != null && SelectedElement is GWMenuChild) {
			(SelectedElement as GWMenuChild).OnControllerEvent(controllerEvent);
		}
	}

	public virtual void OnBackButtonEvent(ControllerEvent controllerEvent = null) {
		// Unlike CloseMenu, this guard applies to every system type and refuses to pop the last
		// menu. It uses MenuSystem without a null check.
		if(MenuSystem.MenuStack.Count <= 1) {
			return;
		}
		
		// A null event pops at once. A controller event pops only on its press, not its release.
		if (controllerEvent == null || controllerEvent.IsPressedEvent) {
            SoundManager.Inst.PlayByPath(MenuSystem.ButtonDownSound);
			MenuSystem.PopActiveMenu(true);
		}
	}

	public virtual void OnDPadButtonEvent(ControllerEvent controllerEvent) {
		// The selected child gets the first chance at the event. If it returns true, navigation is
		// skipped; the base GWMenuChild always returns false.
		if (SelectedElement != null && SelectedElement is GWMenuChild && (SelectedElement as GWMenuChild).OnControllerEvent(controllerEvent)) {
			return;
		}
		GWMenuElement nextElement = null;
		switch (controllerEvent.Button) {
			case GameController.Buttons.DPadLeft:
				nextElement = GetLeftElement(SelectedElement);
				break;
			case GameController.Buttons.DPadRight:
				nextElement = GetRightElement(SelectedElement);
				break;
			case GameController.Buttons.DPadUp:
				nextElement = GetUpElement(SelectedElement);
				break;
			case GameController.Buttons.DPadDown:
				nextElement = GetDownElement(SelectedElement);
				break;
		}
		// A missing or inactive link gives null, so the selection stays put and no navigation
		// sound plays.
		if (nextElement != null) {
	
			SoundManager.Inst.PlayByPath(MenuSystem.NavSound);
			SelectedElement = nextElement;
		}
	}
	
	public Coroutine PushMenu(GWMenu navMenu) {
		return MenuSystem.PushMenu(navMenu, null, false, false, null);
	}
	
	public Coroutine DoWithLoadingScreen(GWMenuSuperSystem.SimpleAsyncDelegate del) {
		// The delegate is invoked right here, and the coroutine it returns is handed to the
		// loading-screen wrapper.
		return GWMenuSuperSystem.Inst.DoWithLoadingScreen(del());
	}
	
	public Coroutine DoWithLoadingScreen(Coroutine cr) {
		return GWMenuSuperSystem.Inst.DoWithLoadingScreen(cr);
	}

	/// <summary>
	/// Sums the localPositions from the child up to, but not including, the menu, ignoring any
	/// rotation and scale in between. A child at (10,0,0) under a panel at (5,5,0) gives (15,5,0).
	/// A child outside this menu reaches the root and yields zero.
	/// </summary>
	public Vector3 GetPositionOfChildRelativeToMenu(GameObject child) {
		Vector3 positionInMenu = child.transform.localPosition;
		Transform parent = child.transform;
		while (parent.parent != null && parent.parent != transform) {
			positionInMenu += parent.parent.transform.localPosition;
			parent = parent.parent;
		}

		if (parent.parent == null) {
			return Vector3.zero;
		}
		return positionInMenu;
	}

	/// <summary>
	/// Each level pairs a controller vibration with a shake coroutine that uses a larger distance
	/// and more repeats as the level rises. fDelay postpones both.
	/// </summary>
	public void ScreenShake(ShakeAmount shakeAmount, float fDelay = 0.0f)
	{
		switch (shakeAmount)
		{
			case ShakeAmount.Tiny:
				GWMaster.VibrateController(GWMaster.VibrationMagnitude.Tiny, 0.2f, fDelay);
				StartCoroutine(OnScreenShake(1.0f, 4, fDelay));
				break;
			case ShakeAmount.Small:
				GWMaster.VibrateController(GWMaster.VibrationMagnitude.Small, 0.3f, fDelay);
				StartCoroutine(OnScreenShake(2.0f, 6, fDelay));
				break;
			case ShakeAmount.Moderate:
				GWMaster.VibrateController(GWMaster.VibrationMagnitude.Moderate, 0.4f, fDelay);
				StartCoroutine(OnScreenShake(3.0f, 8, fDelay));
				break;
			case ShakeAmount.Large:
				GWMaster.VibrateController(GWMaster.VibrationMagnitude.Large, 0.4f, fDelay);
				StartCoroutine(OnScreenShake(4.0f, 8, fDelay));
				break;
			case ShakeAmount.Huge:
				GWMaster.VibrateController(GWMaster.VibrationMagnitude.Huge, 0.5f, fDelay);
				StartCoroutine(OnScreenShake(5.0f, 10, fDelay));
				break;
		}
	}

	private IEnumerator OnScreenShake(float fDistance, int nTimes, float fDelay)
	{
		if (fDelay > 0)
		{
			yield return new WaitForSeconds(fDelay);
		}

		// The distance is doubled, and each step jumps to a random point on a circle whose radius
		// shrinks linearly. For Moderate (3, 8 repeats) the radii run 6, 5.25, and so on down to
		// 0.75. Each step takes 0.05s, about 0.4s in all after the delay.
		fDistance *= 2;

		for (int i = 0; i < nTimes; i++)
		{
			float distance = (nTimes - i) / (float)nTimes * fDistance;
			float angle = Random.value * 2 * Mathf.PI;
			float x = distance * Mathf.Sin(angle);
			float y = distance * Mathf.Cos(angle);

			iTween.MoveTo(gameObject, iTween.Hash(
				"islocal", true,
				"position", new Vector3(x, y),
				"time", 0.025f, 
				"easetype", iTween.EaseType.linear));

			yield return new WaitForSeconds(0.025f);

			// Every step returns to local (0,0,0), so the menu ends at its local origin whatever
			// position it started from.
			iTween.MoveTo(gameObject, iTween.Hash(
				"islocal", true,
				"position", new Vector3(0, 0),
				"time", 0.025f, 
				"easetype", iTween.EaseType.linear));

			yield return new WaitForSeconds(0.025f);
		}
	}

	public void LaunchChatMenu() {
		// Chat opens only when neither the settings menu nor the chat menu is disabled, user data
		// is loaded, and the tutorial is complete.
		if ((!GWMenuSystem.DisableSettingsMenu) && (!GWMenuSystem.DisableChatMenu) && GWGameState.Inst.UserData != null && GWGameState.Inst.UserData.IsTutorialComplete()) {
			GWMenuSuperSystem.Inst.LaunchChatMenu();
		}
	}
	
	/// <summary>
	/// With no current selection, this returns InitialSelectedElement. A link that is missing or
	/// inactive in the hierarchy gives null, which OnDPadButtonEvent treats as "don't move".
	/// </summary>
	public GWMenuElement GetUpElement(GWMenuElement from) {
		if (from == null) {
			return InitialSelectedElement;
		}
		if (from.LinkUp == null || !from.LinkUp.gameObject.activeInHierarchy) {
			return null;
		}
		return from.LinkUp;
	}

	/// <summary>
	/// Same rules as GetUpElement, following LinkDown.
	/// </summary>
	public GWMenuElement GetDownElement(GWMenuElement from) {
		if (from == null) {
			return InitialSelectedElement;
		}
		if (from.LinkDown == null || !from.LinkDown.gameObject.activeInHierarchy) {
			return null;
		}
		return from.LinkDown;
	}

	/// <summary>
	/// Same rules as GetUpElement, following LinkRight.
	/// </summary>
	public GWMenuElement GetRightElement(GWMenuElement from) {
		if (from == null) {
			return InitialSelectedElement;
		}
		if (from.LinkRight == null || !from.LinkRight.gameObject.activeInHierarchy) {
			return null;
		}
		return from.LinkRight;
	}

	/// <summary>
	/// Same rules as GetUpElement, following LinkLeft.
	/// </summary>
	public GWMenuElement GetLeftElement(GWMenuElement from) {
		if (from == null) {
			return InitialSelectedElement;
		}
		if (from.LinkLeft == null || !from.LinkLeft.gameObject.activeInHierarchy) {
			return null;
		}
		return from.LinkLeft;
	}

	public virtual void PlaySound(string soundPath) {
		// Callers pass a path relative to "Sounds/".
		SoundManager.Inst.PlayByPath("Sounds/" + soundPath);
	} 

}

/*
 * A drop-down menu that lists every valid flash offer as a stack of FlashOfferButtons under
 * HolderObject, placed at the position the caller passed. Buttons are created starting from the
 * offer that opened the menu, wrapping round, and are chained for controller navigation. When
 * pushed, the menu slides them out along one axis; closing slides them back before the base close
 * unless CloseImmediately is set. When an offer's countdown ends, the links are rebuilt and the
 * menu closes if no valid button is left.
 */
#region Using Statements
using System.Collections;
using UnityEngine;
#endregion

public class PopupOfferDropDownMenu : GWMenu
{
	public class InitData : GWMenuData
	{
		public Vector3 MenuLocalPosition;
		public GWOfferData FirstOfferData;

		public InitData(Vector3 menuPosition, GWOfferData offerData)
		{
			MenuLocalPosition = menuPosition;
			FirstOfferData = offerData;
		}
	}

	public FlashOfferButton FlashOfferButtonPrefab;
	public UIWidget HolderObject;
	public float Padding;
	public bool Horizontal;
	public bool InvertDirection;
	bool Transitioning;
	/// <summary>
	/// When true, CloseMenu skips the slide-back animation and closes at once.
	/// </summary>
	bool CloseImmediately;

	public FlashOfferButton[] FlashOfferButtons { get;set; }

	public override void InitialiseMenuData(GWMenuData menuData)
	{
		var initData = menuData as InitData;
		if (initData == null)
		{
			return;
		}

		HolderObject.transform.localPosition = initData.MenuLocalPosition;

		var offers = GWGameState.Inst.UserData.GetValidFlashOffers();
		if (offers.Count <= 0)
		{
			return;
		}

		FlashOfferButtons = new FlashOfferButton[offers.Count];
		var startingIndex = 0;
		// If the first offer is not found, startingIndex stays 0 and the list starts at its own
		// first offer.
		if (initData.FirstOfferData != null)
		{
			for (int i = 0; i < offers.Count; ++i)
			{
				if (offers[i] == initData.FirstOfferData)
				{
					startingIndex = i;
					break;
				}
			}
		}

		for (int i = 0; i < offers.Count; ++i)
		{
			// Wraps round the list: with 4 offers and startingIndex 2, i = 0..3 gives offers 2, 3,
			// 0, 1.
			var offerIndex = (startingIndex + i) % offers.Count;

			string name = null;

			var offerButton = HolderObject.gameObject.InstantiateChild<FlashOfferButton>(FlashOfferButtonPrefab, name);
			var depthIncrement = offerButton.GetWidgetDepthDifference() + 1;
			offerButton.Init(this);
			offerButton.gameObject.SetActive(true);
			// Clicking any button closes the menu at once. The drop-down flag is false here, so
			// the button opens the offer popup itself.
			offerButton.InitData(offers[offerIndex], () =>
				{
					CloseImmediately = true;
					CloseMenu();
				}
				, false, (button)=> {
				if(button.Selected)
				{
					SelectedElement = button.GetValidControllerTarget();
				}
				RemapControllerLinks(true);
				});
			// Only the starting button is visible before the slide-in fades the others up.
			offerButton.Background.alpha = offerIndex == startingIndex ? 1.0f : 0f;
			// Earlier buttons are raised more so they draw on top: with 3 offers and a depth
			// increment of 10, buttons 0, 1 and 2 are raised by 20, 10 and 0.
			offerButton.SetDepth((depthIncrement * (offers.Count - 1 - i)));

			FlashOfferButtons[i] = offerButton;
		}

		RemapControllerLinks();

		InitialSelectedElement = FlashOfferButtons[0];
		SelectedElement = InitialSelectedElement;
	}

	protected void RemapControllerLinks(bool closeIfNone = false)
	{
		if (FlashOfferButtons == null || FlashOfferButtons.Length <= 0)
		{
			return;
		}

		var linkDirection = Horizontal ? GameController.Buttons.DPadLeft : GameController.Buttons.DPadDown;
		if (InvertDirection)
		{
			linkDirection = HelperFunctions.GetOppositeControllerDirection(linkDirection);
		}

		GWMenuElement previousButton = null;
		GWMenuElement firstButton = null;
		for (int i = 0; i < FlashOfferButtons.Length; ++i)
		{
			// Expired or hidden buttons are left out of the chain.
			if (!FlashOfferButtons[i].IsOfferValid() || !FlashOfferButtons[i].gameObject.activeInHierarchy)
			{
				continue;
			}

			if (firstButton == null)
			{
				firstButton = FlashOfferButtons[i];
			}

			HelperFunctions.LinkControllerButtons(FlashOfferButtons[i], previousButton, linkDirection);
			previousButton = FlashOfferButtons[i];
		}

		// Links the last valid button back to the first so navigation wraps round.
		HelperFunctions.LinkControllerButtons(firstButton, previousButton, linkDirection);

		if (closeIfNone && firstButton == null)
		{
			CloseImmediately = true;
			CloseMenu();
		}
	}

	public override void OnPush()
	{
		base.OnPush();

		if (FlashOfferButtons == null || FlashOfferButtons.Length <= 0)
		{
			// Close because there are no offers
			CloseImmediately = true;
			CloseMenu();
			return;
		}

		StartCoroutine(SlideMenu(true));
	}

	public override void CloseMenu()
	{
		if (CloseImmediately)
		{
			base.CloseMenu();
			return;
		}

		if (Transitioning == false)
		{
			StartCoroutine(SlideMenu(false, true));
		}
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		if (controllerEvent.IsBackButton)
		{
			CloseMenu();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	IEnumerator SlideMenu(bool slideIn, bool closeOnFinish = false, float duration = 0.25f, float intervalDelay = 0.1f)
	{
		if (Transitioning)
		{
			yield break;
		}

		Transitioning = true;

		// The first button's background size plus Padding sets the spacing used for every button.
		var referenceBackground = FlashOfferButtons[0].Background;
		var width = Horizontal ? referenceBackground.width + Padding : 0f;
		var height = Horizontal ? 0f : referenceBackground.height + Padding;
		var targetAlpha = slideIn ? 1.0f : 0.0f;
		var direction = InvertDirection ? 1f : -1f;
		width *= direction;
		height *= direction;

		Coroutine waitCoroutine = null;
		for (int i = 0; i < FlashOfferButtons.Length; ++i)
		{
			var tweenDelay = intervalDelay * i;
			// Button i slides i steps along the axis. With a width of 100, Padding 10 and
			// InvertDirection false, button 2 goes to x = -220. Sliding back returns every button
			// to the origin.
			var targetPosition = slideIn ? new Vector3(width * i, height * i) : Vector3.zero;
			HelperFunctions.FadeWidget(FlashOfferButtons[i].Background, FlashOfferButtons[i].Background.alpha, targetAlpha, duration * 0.75f, tweenDelay);
			waitCoroutine = HelperFunctions.MoveToTransform(FlashOfferButtons[i].transform, targetPosition, duration, tweenDelay, iTween.EaseType.easeOutCubic);
		}

		// Waits only on the last button's move, which has the longest delay, before closing.
		yield return waitCoroutine;

		if (closeOnFinish)
		{
			base.CloseMenu();
		}

		Transitioning = false;
	}
}

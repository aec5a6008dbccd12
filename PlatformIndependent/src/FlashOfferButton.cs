/*
 * A button that advertises one flash offer. InitData stores the callbacks and starts a load on the
 * game-state object; the load picks a reward icon and, when the featured troop has a kingdom, a
 * kingdom background. The button is marked initialized only after every load coroutine finishes,
 * and only then can OnEnable start the countdown label; OnDisable stops the countdown. When the
 * countdown ends, the button fades out, reports to its finish callback and hides itself. Pressing
 * it either opens the drop-down of all offers or launches the offer popup, with an expired message
 * once the offer is no longer valid.
 */
#region Using Statements
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
#endregion

public class FlashOfferButton : GWButton
{
	protected UnityEngine.Coroutine TimerCoroutine;
	/// <summary>
	/// Keeps OnEnable from starting a second countdown; DisableTimerCoroutine clears it.
	/// </summary>
	protected bool TimerIsRunning;

	public PopupOfferDropDownMenu PopupOfferDropDownPrefab;

	public UITexture ResourceIcon;
	public UILabel TimeRemaining;
	public UITexture KingdomBackground;

	protected System.Action OnClickCallback;
	protected System.Action<FlashOfferButton> OnFinishCallback;
	public GWOfferData OfferData { get; protected set; }
	public bool IsInitialized { get; protected set; }
	public bool ShouldOpenDropDownMenu { get; set; }

	/// <summary>
	/// The callbacks and drop-down flag are replaced on every call, even when the same offer is
	/// already loaded and the method returns null without reloading.
	/// </summary>
	public Coroutine InitData(GWOfferData offerData, System.Action onClickCallback = null, bool openDropDown = false, System.Action<FlashOfferButton> onFinishCallback = null)
	{
		ShouldOpenDropDownMenu = openDropDown;

		OnClickCallback = onClickCallback;
		OnFinishCallback = onFinishCallback;

		if (offerData == OfferData && IsInitialized)
		{
			return null;
		}

		OfferData = offerData;

		// The load runs on the game-state object, not on this button, so deactivating the button
		// does not stop it.
		return GWGameState.Inst.StartCoroutine(InitDataAsync());
	}

	protected IEnumerator InitDataAsync()
	{
		// Cleared first so OnEnable cannot start a countdown while the icons are still loading.
		IsInitialized = false;

		if (OfferData == null)
		{
			gameObject.SetActive(false);
			yield break;
		}

		var shopData = OfferData.OfferShopData;
		if (shopData == null || shopData.IsValid == false)
		{
			gameObject.SetActive(false);
			yield break;
		}

		List<Coroutine> runningCoroutines = new List<Coroutine>();

		Label.TextId(OfferData.GetHeadingTag());
		TimeRemaining.text = string.Empty;
		GWShopData.RewardTypes focusType = ShopListEntry.GetFocusRewardType(shopData);

		// Generate our icon
		var id = 0;

		// Troop-upgrade offers always use a troop icon. Other offers use the shop's focus reward
		// type, which becomes Bundle when the offer has bundle data.
		switch (OfferData.Type)
		{
			case GWOfferData.OfferType.TroopUpgrade1:
			case GWOfferData.OfferType.TroopUpgrade2:
				focusType = GWShopData.RewardTypes.Troop;
				break;
			default:
				focusType = ShopListEntry.GetFocusRewardType(shopData);
				if (OfferData.BundleData != null)
				{
					focusType = GWShopData.RewardTypes.Bundle;
				}
				break;
		}

		// If the rewards are a bundle, iterate through them to find a preferred object to use for the reward icon
		if (focusType == GWShopData.RewardTypes.Bundle && shopData.BundleData != null)
		{
			// Only the first non-null bundle entry is used. Its type becomes the icon type, and
			// its reward data becomes the icon id unless it is a weapon, troop, live-event troop
			// or pet, in which case id stays 0.
			for (var bundleIndex = 0; bundleIndex < shopData.BundleData.Length; ++bundleIndex)
			{
				if (shopData.BundleData[bundleIndex] != null)
				{
					focusType = shopData.BundleData[bundleIndex].GetRewardType();
					switch (focusType)
					{
						case GWShopData.RewardTypes.Weapon:
						case GWShopData.RewardTypes.Troop:
						case GWShopData.RewardTypes.LiveEventTroop:
						case GWShopData.RewardTypes.Pet:
							break;
						default:
							id = shopData.BundleData[bundleIndex].RewardData;
							break;
					}
					break;
				}
			}
		}

		ResourceIcon.ClearAnchors();
		var convertedType = RewardTypeConverters.ConvertRewardTypesToRewardType(focusType, id);
		runningCoroutines.Add(IconTextureHelper.SetTextureFromType(convertedType.RewardType, convertedType.Id, ResourceIcon));

		var troopData = GWTroopDataMgr.Inst.GetTroopData(OfferData.TroopId);
		var backgroundSet = false;
		if (troopData != null)
		{
			var kingdomData = troopData.GetKingdom();
			if (kingdomData != null)
			{
				var fileBase = kingdomData.FileBase;
				runningCoroutines.Add(KingdomBackground.SetTextureAndOffset(HelperFunctions.GetBackgroundTextureFilePath(fileBase), fileBase));
				backgroundSet = true;
			}
		}

		// Hidden whenever no kingdom texture was requested for this offer.
		KingdomBackground.gameObject.SetActive(backgroundSet);

		// Wait for everything to be loaded
		for (int i = 0; i < runningCoroutines.Count; ++i)
		{
			yield return runningCoroutines[i];
		}

		IsInitialized = true;

		// This kicks off the time remaining coroutine
		DisableTimerCoroutine();
		// The countdown from any earlier offer was stopped just above. OnEnable is called by hand
		// here because Unity does not call it again for an object that is already enabled.
		if (isActiveAndEnabled)
		{
			OnEnable();
		}
	}

	void OnEnable()
	{
		if (IsInitialized && !TimerIsRunning && OfferData != null)
		{
			// OnOfferFinished is passed as the callback for when the countdown ends.
			TimerCoroutine = StartCoroutine(HelperFunctions.SetTimerLabel(TimeRemaining, OfferData.EndDateTime, "{0}:{1}:{2}", OnOfferFinished));
			TimerIsRunning = true;
		}
	}

	protected override void OnDisable()
	{
		DisableTimerCoroutine();
		base.OnDisable();
	}

	public void DisableTimerCoroutine()
	{
		if (TimerCoroutine != null)
		{
			StopCoroutine(TimerCoroutine);
			TimerCoroutine = null;
		}
		TimerIsRunning = false;
	}

	public override bool OnControllerEvent(ControllerEvent controllerEvent)
	{
		// Confirm on a controller acts like a click; all other events go to the base button.
		if (controllerEvent.IsConfirmButton)
		{
			OnButtonOpenOffer();
			return true;
		}

		return base.OnControllerEvent(controllerEvent);
	}

	public void OnButtonOpenOffer()
	{
		if (OnClickCallback != null)
		{
			OnClickCallback();
		}

		if (ShouldOpenDropDownMenu)
		{
			// The button's world position is converted into the menu system's local space so the
			// drop-down opens at this button.
			var localPosition = Menu.MenuSystem.transform.InverseTransformPoint(transform.position);
			GWMenuSuperSystem.Inst.PrimaryMenuSystem.PushMenu(PopupOfferDropDownPrefab, null, false, false, new PopupOfferDropDownMenu.InitData(localPosition, OfferData));
		}
		else
		{
			if (IsOfferValid())
			{
				GWMenuSuperSystem.Inst.LaunchPopupOfferMenu(OfferData.OfferShopData);
			}
			else
			{
				MessageDialog.ShowMessage("[OFFER_EXPIRED]", "[THIS_OFFER_HAS_EXPIRED]", "[OK]");
			}
		}
	}

	public bool IsOfferValid()
	{
		return OfferData != null && OfferData.IsValid();
	}

	protected void OnOfferFinished()
	{
		// Fades the background to zero over 0.25 seconds, then calls the finish callback before
		// hiding the object.
		HelperFunctions.FadeWidget(Background, Background.alpha, 0f, 0.25f, -1.0f, null, ()=>
			{
				if (OnFinishCallback != null)
				{
					OnFinishCallback(this);
				}

				gameObject.SetActive(false);
			}
		);
	}

	// Functionality related to helping with drop down menu

	protected UIWidget[] _ButtonWidgets;
	protected UIWidget[] ButtonWidgets
	{
		get
		{
			// Children are collected once on first use and cached, so widgets added later are not
			// included.
			if (_ButtonWidgets == null)
			{
				_ButtonWidgets = GetComponentsInChildren<UIWidget>();
			}

			return _ButtonWidgets;
		}
	}

	public int GetWidgetDepthDifference()
	{
		var buttonWidgets = ButtonWidgets;
		return HelperFunctions.GetDepthDifferenceFromWidgets(ref buttonWidgets);
	}

	/// <summary>
	/// Shifts the depth of every cached child widget by depthDif; the drop-down uses this to stack
	/// its buttons.
	/// </summary>
	public void SetDepth(int depthDif)
	{
		var buttonWidgets = ButtonWidgets;
		if (buttonWidgets == null)
		{
			return;
		}

		for (int i = 0; i < buttonWidgets.Length; ++i)
		{
			buttonWidgets[i].depth += depthDif;
		}
	}

	/// <summary>
	/// Returns the first active neighbour in the order left, down, right, and otherwise falls back
	/// to LinkUp without checking it.
	/// </summary>
	public GWMenuElement GetValidControllerTarget()
	{
		if (LinkLeft != null && LinkLeft.gameObject.activeInHierarchy)
		{
			return LinkLeft;
		}

		if (LinkDown != null && LinkDown.gameObject.activeInHierarchy)
		{
			return LinkDown;
		}

		if (LinkRight != null && LinkRight.gameObject.activeInHierarchy)
		{
			return LinkRight;
		}

		return LinkUp;
	}
}

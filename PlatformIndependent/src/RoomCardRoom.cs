/*
 * Displays one room as a card, with its names, rarity, level, owned quantity, a row of reward
 * items and an icon when the room can be upgraded or ascended. RefreshData runs the base refresh
 * and then rebuilds the rewards and the upgrade icon from CurrentRoomData and
 * CurrentRoomDataProgress. Reward display items are kept in RewardDisplays and reused on later
 * refreshes. When ParentDragNotifier is set, drag and scroll input is passed on to it.
 */
using System.Collections.Generic;

using UnityEngine;
using Dalnorex;

public class RoomCardRoom : RoomCard
{

	public UILabel CustomRoomName;
	public UILabel RoomName;
	public UILabel TypeLabel;
	public UILabel LevelLabel;
	public UISprite UnownedOverlay;
	public GameObject QuantityHolder;
    
    public UISprite UpgradeIcon;

    protected QuantityContainer quantityContainer;

	public GWSizer RewardDisplaySizer;
	protected List<RewardDisplayItem> RewardDisplays;
	public RewardDisplayItem RewardDisplayPrefab;

	[HideInInspector]
	public GameObject ParentDragNotifier;

	[HideInInspector]
	public bool ShowSelectedGroup;

    public override void RefreshData()
	{
		// Returns before the base refresh when there is no room data, so nothing below runs
		// against a null room.
		if(CurrentRoomData == null) { return; }

        base.RefreshData();

		SetRewards();

        if (UpgradeIcon != null)
        {
            bool upgradeOrAscendIconActive = false;

            bool canAscend = this.CurrentRoomDataProgress.CanAscend();
            bool canUpgrade = this.CurrentRoomDataProgress.CanLevel();

            if (canUpgrade || canAscend)
            {
                // The sprite name is built from the two flags: upgrade alone gives "can_upgrade",
                // ascend alone gives "can_ascend", and both give "can_upgrade_ascend".
                string upgradeOrAscendIconSpriteName = "can";

                if (canUpgrade)
                {
                    upgradeOrAscendIconSpriteName += "_upgrade";
                }
                if (canAscend)
                {
                    upgradeOrAscendIconSpriteName += "_ascend";
                }

                this.UpgradeIcon.spriteName = upgradeOrAscendIconSpriteName;

                upgradeOrAscendIconActive = true;
            }
            this.UpgradeIcon.gameObject.SetActive(upgradeOrAscendIconActive);
        }
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);
		// The card starts with the selection group off, no unowned overlay and the quantity hidden
		// until ShowQuantityAmount reveals it.
		ShowSelectedGroup = false;
		SetUnownedOverlayActive(false);
		if(QuantityHolder != null)
		{
			QuantityHolder.SetActive(false);
		}
	}

	protected override Coroutine SetCardTexture()
	{
		string roomCardFileBase = CurrentRoomData.FileBase;
		string texfilepath      = HelperFunctions.GetRoomCardTextureFilePath(roomCardFileBase);
		return CardImage.SetTextureName(texfilepath, roomCardFileBase);
	}

	protected override void SetText()
	{
		RoomName.TextId(CurrentRoomData.Name);
		CustomRoomName.TextId(CurrentRoomDataProgress.CustomName);
		TypeLabel.TextId(CurrentRoomData.RoomRarityName);
		LevelLabel.TextId("[LEVEL_NUMBER]", HelperFunctions.LocalizeInt(CurrentRoomDataProgress.Level));

		ShowQuantityAmount(CurrentRoomDataProgress.Amount);
		RefreshSelectedGroup();
	}

	protected void SetRewards()
	{
		SimpleReward[] treasureRewards = CurrentRoomData.Treasure;
		if(treasureRewards == null) { return; }
		// Extra room rewards come first, then the room's treasure. With no treasure array, the
		// method returns and leaves the existing displays as they are.
		List<SimpleReward> allRewards = new List<SimpleReward>();
		if(this.ExtraRoomRewards != null && this.ExtraRoomRewards.Length > 0)
		{
			allRewards.AddRange(this.ExtraRoomRewards);
		}
		allRewards.AddRange(treasureRewards);

		if(RewardDisplays == null)
		{
			RewardDisplays = new List<RewardDisplayItem>(allRewards.Count);
		}

		GameObject root = null;
		int i;
		// Display items are reused by index, and the while loop creates only the missing ones; for
		// example, 3 pooled items showing 5 rewards gives 2 new items.
		for(i=0; i<allRewards.Count; ++i)
		{
			while(RewardDisplays.Count <= i)
			{
				if (root == null)
				{
					root = RewardDisplaySizer.gameObject;
				}
				RewardDisplayItem disp = root.InstantiateChild(RewardDisplayPrefab);
				disp.transform.localPosition = Vector3.zero;
				disp.transform.localRotation = Quaternion.identity;
				disp.transform.localScale    = Vector3.one;
				disp.Disabled                = true;
				if (disp.GetComponent<BoxCollider>() != null)
					disp.GetComponent<BoxCollider>().enabled = false;
				RewardDisplays.Add(disp);
			}

			RewardDisplays[i].Init(allRewards[i]);
		}

		// Pooled items past the reward count are hidden, not destroyed, so a later refresh can
		// reuse them.
		for(; i<RewardDisplays.Count; ++i)
		{
			RewardDisplays[i].gameObject.SetActive(false);
		}

		// The sizer is forced to lay out again only when this call created new items.
		if (root != null)
			RewardDisplaySizer.ForceRefresh();
		RewardDisplaySizer.gameObject.SetActive(false);
		RewardDisplaySizer.gameObject.SetActive(true);
	}

	public override void UpdateProgress(RoomDataProgress newProgress)
	{
		base.UpdateProgress(newProgress);

		RewardDisplaySizer.ForceRefresh();
	}

	public void ShowQuantityAmount(int amount)
	{
		if(QuantityHolder == null || ShowQuantity == false) { return; }
		QuantityHolder.SetActive(true);

		// The quantity container is created once, on first use. Its widgets then join the depth
		// table, either through GetWidgetDepths when there is no table yet or by adding each
		// quantity widget with its current depth.
		if (this.quantityContainer == null)
		{
			this.quantityContainer = TroopCardMgr.InitialiseQuantityContainer(this.QuantityHolder);

			if (this.WidgetDepths == null)
			{
				this.GetWidgetDepths();
			}
			else
			{
				var allQuantityComponents = this.QuantityHolder.GetComponentsInChildren<UIWidget>(true);
				foreach (UIWidget widget in allQuantityComponents)
				{
					this.WidgetDepths.Add(widget, widget.depth);
				}
			}
		}

		this.quantityContainer.UpdateQuantity(amount);
		// An amount of 0 or less marks the card as unowned; for example, 0 shows the overlay and
		// greys the borders.
		SetUnownedOverlayActive((amount <= 0));
	}

	public void RefreshSelectedGroup()
	{
	}
	public void SetUnownedOverlayActive(bool active)
	{
		UnownedOverlay.gameObject.SetActive(active);
		// Passing true turns each border grey, while passing false leaves each border's current
		// color unchanged.
		for(int i=0; i<CardBorders.Length; ++i)
		{
			CardBorders[i].color = active ? Color.grey : CardBorders[i].color;
		}
	}

	protected override void OnDrag(Vector2 delta) 
	{
		// Hands the current touch's drag over to ParentDragNotifier and tells it a drag has
		// started; the base drag handling is not called.
		if (ParentDragNotifier != null)
		{
			UICamera.currentTouch.dragged = ParentDragNotifier;
			ParentDragNotifier.BroadcastMessage("OnDragStart");
		}
	}

	protected override void OnScroll(float delta)
	{
		base.OnScroll(delta);
		if (ParentDragNotifier != null)
		{
			ParentDragNotifier.SendMessage("OnScroll", delta);
		}
	}

}

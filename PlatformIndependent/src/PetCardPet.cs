/*
 * Full pet card showing the portrait, names, kingdom, type, level, an optional quantity badge, an
 * equipped marker and an upgrade indicator. RefreshData adds the upgrade icon on top of the base
 * borders and text. SetText fills the labels and then updates quantity and equipped state. Drags
 * and scrolls over the card are passed to ParentDragNotifier so a containing view can move.
 */
using UnityEngine;
using Dalnorex;

public class PetCardPet : PetCard
{
	public UILabel CustomPetName;
	public UILabel PetName;
	public UILabel KingdomName;
	public UILabel TypeLabel;
	public UILabel LevelLabel;

	public UISprite UnownedOverlay;
	public GameObject QuantityHolder;
	public GameObject EquippedGroup;
	public GameObject LevelGroup;
	public UISprite UpgradeIcon;

	protected QuantityContainer quantityContainer;

	[HideInInspector]
	public GameObject ParentDragNotifier;

	[HideInInspector]
	public bool ShowSelectedGroup;

	public override void RefreshData()
	{
		if (CurrentPetData == null)
		{
			return;
		}
		
		base.RefreshData();

		if (UpgradeIcon != null) 
		{
			bool showUpgradeIndicator = false;
			bool canStarUp = CurrentPetDataProgress.CanAscend();
			bool canLevelUp = CurrentPetDataProgress.CanLevel();

			if ( canLevelUp || canStarUp )
			{
				// Sprite name by case: both checks give "can_upgrade_ascend", level only gives
				// "can_upgrade", and ascend only gives "can_ascend"; the icon is hidden when
				// neither applies.
				string spriteName = "can";
				if ( canLevelUp )
				{
					spriteName += "_upgrade";
				}
				if ( canStarUp )
				{
					spriteName += "_ascend";
				}

				UpgradeIcon.spriteName = spriteName;
				showUpgradeIndicator = true;
			}
			UpgradeIcon.gameObject.SetActive( showUpgradeIndicator );

		}
	}

	public override void Init(GWMenuElement parent)
	{
		base.Init(parent);

		// Each use starts with the equipped marker, unowned overlay and quantity hidden; clearing
		// the overlay also shows LevelGroup.
		ShowSelectedGroup = false;
		EquippedGroup.SetActive(false);
		SetUnownedOverlayActive(false);
		if (QuantityHolder != null)
		{
			QuantityHolder.SetActive(false);
		}
	}

	protected override Coroutine SetCardTexture()
	{
		string fileBase = CurrentPetData.FileBase;
		string cardFileName = HelperFunctions.GetPetCardTextureFilePath( fileBase );
		return CardImage.SetTextureName( cardFileName, fileBase );
	}

	protected override void SetText()
	{
		PetName.TextId(CurrentPetData.LocalizedName);
		CustomPetName.TextId(CurrentPetDataProgress.CustomName);
		// A pet with no kingdom data gets an empty kingdom label.
		string kingdomName = this.KingdomData != null ? this.KingdomData.Name : string.Empty;
		KingdomName.TextId(kingdomName);
		TypeLabel.TextId( CurrentPetData.GetPetTypeString() );
		LevelLabel.text = HelperFunctions.LocalizeInt(CurrentPetDataProgress.Level);
		ShowQuantityAmount(CurrentPetDataProgress.Amount);

		RefreshSelectedGroup();
	}

	public void ShowQuantityAmount(int amount)
	{
		// Does nothing unless the card was initialised with showQuantity and has a QuantityHolder.
		if (QuantityHolder == null || !ShowQuantity)
			return;

		QuantityHolder.SetActive(true);
		// The container is created once per card. If the depth map exists, the container's widgets
		// are added so SetUIDepth moves them with the card; otherwise GetWidgetDepths builds the
		// map and picks them up as children.
		if (quantityContainer == null)
		{
			quantityContainer = TroopCardMgr.InitialiseQuantityContainer(QuantityHolder);
			if (WidgetDepths == null)
			{
				GetWidgetDepths();
			}
			else
			{
				UIWidget[] widgets = QuantityHolder.GetComponentsInChildren<UIWidget>(true);
				foreach (var w in widgets)
				{
					WidgetDepths.Add(w, w.depth);
				}
			}
		}
		quantityContainer.UpdateQuantity(amount);

		// An amount of zero or less marks the pet as unowned.
		SetUnownedOverlayActive(amount <= 0);
	}
	
	public void RefreshSelectedGroup()
	{
		// Shown only when the caller set ShowSelectedGroup and the linked user has this pet
		// equipped.
		EquippedGroup.SetActive( ShowSelectedGroup && LinkedUserData.EquippedPetId == CurrentPetDataProgress.PetId );
	}

	public void SetUnownedOverlayActive(bool active)
	{
		UnownedOverlay.gameObject.SetActive(active);
		for (int i = 0; i < CardBorders.Length; ++i)
		{
			// Active greys every border. Inactive leaves the colours unchanged; rarity colours
			// come from SetCardBorders, which RefreshData runs before SetText reaches here.
			CardBorders[i].color = active ? Color.grey : CardBorders[i].color;
		}
		LevelGroup.SetActive( !active );
	}

	protected override void OnDrag(Vector2 delta)
	{
		if (ParentDragNotifier != null)
		{
			// Hands the current touch's drag target to the parent so the drag moves the container
			// rather than this card.
			UICamera.currentTouch.dragged = ParentDragNotifier;
			ParentDragNotifier.BroadcastMessage("OnDragStart");
		}
	}

	protected override void OnScroll(float delta)
	{
		base.OnScroll(delta);

		if (ParentDragNotifier != null)
		{
			// Scroll deltas are forwarded to the parent after the base handling.
			ParentDragNotifier.SendMessage("OnScroll", delta);
		}
	}
}

/*
 * Shows one armour skin in a list: InitialiseArmour fills the title, bonus labels, a preview (a
 * flat texture or a live avatar wearing the skin) and a kingdom background. SetCost then shows the
 * shop price for skins the player lacks. The owning HeroMenuTabPanelArmour passes itself and the
 * entry's index, so OnArmourSelected can equip an owned skin on the user data and ask the panel to
 * move the selection mark. An unowned skin with shop data opens a purchase popup instead.
 * SetHiddenFromLinks splices the entry out of, or back into, the left/right navigation chain.
 */
using UnityEngine;

public class HeroMenuArmourDisplayItem : GWButtonCurrency
{
	public UITexture DisplayBackground;

	public UILabel GoldValue;

	public UILabel SoulValue;

	public UILabel XPValue;

	public UILabel Title;

	public UITexture ArmourTexture;

	public GameObject AvatarAnchor;

	public Avatar AvatarPrefab;

	public UIPanel[] ClippingPanels;

	public GameObject SelectedDisplayItem;

	/// <summary>
	/// ArmourTextureName is the folder in the texture path and ArmourPartNameInAtlas the atlas
	/// entry looked up when that texture loads.
	/// </summary>
	public string ArmourPartNameInAtlas = "HeadGear";

	public string ArmourTextureName = "HeadGear";

	/// <summary>
	/// When set, selecting writes Skin_Costume instead of Skin_Body; the armour panel reads this
	/// flag from the prefab to decide which equipped id to mark.
	/// </summary>
	public bool SetCostume;

	public bool ShowAvatarHelm;

	public float AvatarScale = 1.1f;

	private GWShopData ArmourItemShopData;

	private AvatarSkin ArmourAvatarSkin;

	private int ArmourIndex;

	private HeroMenuTabPanelArmour ParentArmourPanel;

	private Avatar AvatarObject;

	private AvatarData ArmourAvatarData;

	private const string NO_BONUS_STRING = "-";

	public void InitialiseArmour(AvatarSkin armour, bool isSelected, int armourIndex, HeroMenuTabPanelArmour parentArmourPanel)
	{
		ArmourAvatarSkin = armour;
		// With no skin or no parent panel, the entry keeps whatever it showed before.
		if (ArmourAvatarSkin == null || parentArmourPanel == null)
		{
			Debug.LogWarning("No armour skin!");
			return;
		}
		ParentArmourPanel = parentArmourPanel;
		ArmourIndex = armourIndex;
		Title.TextId(ArmourAvatarSkin.Name);
		if (GoldValue != null)
		{
			// A zero bonus shows "-"; a Bonus_Gold of 15 shows "+15%" with the number localized.
			GoldValue.TextId((ArmourAvatarSkin.Bonus_Gold == 0) ? "-" : $"+{HelperFunctions.LocalizeInt(ArmourAvatarSkin.Bonus_Gold)}%");
		}
		if (SoulValue != null)
		{
			SoulValue.TextId((ArmourAvatarSkin.Bonus_Souls == 0) ? "-" : $"+{HelperFunctions.LocalizeInt(ArmourAvatarSkin.Bonus_Souls)}%");
		}
		if (XPValue != null)
		{
			XPValue.TextId((ArmourAvatarSkin.Bonus_XP == 0) ? "-" : $"+{HelperFunctions.LocalizeInt(ArmourAvatarSkin.Bonus_XP)}%");
		}
		if (ArmourTexture != null)
		{
			// Path built from asset quality, the folder name and the gender-specific id derived
			// from the skin's FileBase.
			string textureName = $"Graphics/{GWAssetManager.ASSETS_QUALITY}/Avatar/{ArmourTextureName}/{Avatar.GetGenderArmorId((Avatar.Genders)GWGameState.Inst.UserData.Gender, ArmourAvatarSkin.FileBase)}.png";
			ArmourTexture.SetTextureName(textureName, ArmourPartNameInAtlas, onTextureLoaded: delegate
			{
				if (GWTextureManager.Inst.GetTextureAndAtlasEntries(textureName, ArmourPartNameInAtlas, out GWTextureManager.Entry _, out GWTextureAtlas.Entry textureEntry))
				{
					if (textureEntry != null)
					{
						// Ratios above 1 size from width, others from height; for example a 200 by
						// 100 entry gives 2 and BasedOnWidth.
						float aspectRatio = textureEntry.ScaledWidth / textureEntry.ScaledHeight;
						ArmourTexture.aspectRatio = aspectRatio;
						ArmourTexture.keepAspectRatio = ((!(aspectRatio > 1f)) ? UIWidget.AspectRatioSource.BasedOnHeight : UIWidget.AspectRatioSource.BasedOnWidth);
						ArmourTexture.SetDimensions(ArmourTexture.width, ArmourTexture.height);
					}
				}
			});
		}
		else if (AvatarAnchor != null && AvatarPrefab != null)
		{
			// The avatar is created once and reused on later calls. Its data is refreshed from the
			// user's avatar each time, so the preview differs only in armour, plus helmet when
			// ShowAvatarHelm is set.
			if (AvatarObject == null)
			{
				GameObject avatarGameObject = NGUITools.AddChild(AvatarAnchor, AvatarPrefab.gameObject);
				AvatarObject = avatarGameObject.GetComponent<Avatar>();
				AvatarObject.InitialScale = AvatarScale;
			}
			if (ArmourAvatarData == null)
			{
				ArmourAvatarData = new AvatarData(GWGameState.Inst.UserData.AvatarData);
			}
			else
			{
				ArmourAvatarData.CopyFromData(GWGameState.Inst.UserData.AvatarData);
			}
			ArmourAvatarData.CostumeArmor = ArmourAvatarSkin.Id;
			if (ShowAvatarHelm)
			{
				ArmourAvatarData.CostumeHelmet = ArmourAvatarSkin.Id;
			}
			AvatarObject.Init(ArmourAvatarData);
		}
		if (DisplayBackground != null)
		{
			KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(ArmourAvatarSkin.KingdomId);
			if (kingdomData != null)
			{
				HelperFunctions.SetTextureAndOffset(DisplayBackground, HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase), kingdomData.FileBase, 0.5f, 0.5f, fixPixelSize: false, HelperFunctions.ImageRatio.Automatic);
			}
		}
		// The label is set first so SetArmourSelected can then hide it on the equipped entry.
		Label.TextId("[SELECT]");
		SetArmourSelected(isSelected);
	}

	public void SetCost(GWShopData armourShopData)
	{
		ArmourItemShopData = armourShopData;
		// Gems is the default for any cost type not listed. Cash uses a real-money price string
		// and skips the currency setup below.
		RewardType type = RewardType.Gems;
		bool isCashCost = false;
		switch (armourShopData.GetCostType())
		{
		case GWShopData.CostTypes.Cash:
			SetRealMoneyCost(armourShopData.GetCostString());
			isCashCost = true;
			break;
		case GWShopData.CostTypes.Gems:
			type = RewardType.Gems;
			break;
		case GWShopData.CostTypes.Glory:
			type = RewardType.Glory;
			break;
		}
		if (!isCashCost)
		{
			SetCurrency(new RewardCost(type, armourShopData.GetCost()), false);
			if (Label != null)
			{
				Label.text = string.Empty;
			}
			SetCurrencyDisplayItemUIDepths(Highlight.depth);
			SetGrowDirection(GWSizer.GrowDirections.RightToLeft, false);
		}
	}

	public void SetArmourSelected(bool selected)
	{
		// The equipped entry shows its selected marker and hides its background, label and price.
		SelectedDisplayItem.SetActive(selected);
		if (Background != null)
		{
			Background.enabled = !selected;
		}
		if (Label != null)
		{
			Label.enabled = !selected;
		}
		CurrencyParent.gameObject.SetActive(!selected);
	}

	public void SetHiddenFromLinks(bool hidden)
	{
		// Hiding points the neighbours at each other so navigation skips this entry. Unhiding
		// points them back at it, using this entry's own links, which hiding leaves unchanged.
		if (hidden)
		{
			if (LinkLeft != null)
			{
				LinkLeft.LinkRight = LinkRight;
			}
			if (LinkRight != null)
			{
				LinkRight.LinkLeft = LinkLeft;
			}
		}
		else
		{
			if (LinkLeft != null)
			{
				LinkLeft.LinkRight = this;
			}
			if (LinkRight != null)
			{
				LinkRight.LinkLeft = this;
			}
		}
	}

	public void OnArmourSelected()
	{
		if (ArmourAvatarSkin == null)
		{
			return;
		}
		// Owned skins are equipped at once; unowned ones go to the purchase popup when shop data
		// was given through SetCost.
		if (ArmourAvatarSkin.Owned)
		{
			if (SetCostume)
			{
				GWGameState.Inst.UserData.Skin_Costume = ArmourAvatarSkin.Id;
			}
			else
			{
				GWGameState.Inst.UserData.Skin_Body = ArmourAvatarSkin.Id;
			}
			ParentArmourPanel.SetNewArmour(ArmourIndex);
		}
		else if (ArmourItemShopData != null)
		{
			GWMenuSuperSystem.Inst.LaunchPurchasePopup(ArmourItemShopData, "ARMOR");
		}
		else
		{
			Debug.LogError("What to do here");
		}
	}

	public void SetClippingPanelDepth(int startingDepth)
	{
		if (ClippingPanels == null)
		{
			return;
		}
		for (int i = 0; i < ClippingPanels.Length; i++)
		{
			if (!(ClippingPanels[i] == null))
			{
				// Each panel's depth is raised by startingDepth plus its position; with
				// startingDepth 10, a panel at depth 2 in slot 0 becomes 12, and one in slot 1
				// becomes 13.
				ClippingPanels[i].depth += startingDepth + i;
			}
		}
	}
}

/*
 * Shows a kingdom banner in the troop collection as a draggable button. It adds a locked overlay
 * that also disables the button when the user does not own the kingdom. SetBannerData sets the
 * localized names, the lock state and the sorted mana bonus slots, with the same ordering as the
 * plain banner item. The banner and background textures are set separately by RefreshTextures,
 * which reads the BannerId stored by SetBannerData. That method must therefore run first, and the
 * load happens only while a texture is missing. OnEnable rechecks ownership whenever the object
 * becomes active.
 */
using System.Collections.Generic;
using UnityEngine;

public class TroopCollectionBannerDisplayItem : GWButtonDraggable
{
	#region Mana Bonus Data Struct
	/// <summary>
	/// Holds one non-zero bonus: the sprite name ("Brown" shown as "Orange"), one sign character
	/// per point of bonus, with "+" only for positive values, and the victory or defeat colour.
	/// </summary>
	private class ManaBonusData
	{
		public string SpriteName;
		public string ManaBonusValue = string.Empty;
		public Color ManaBonusValueColor = Color.white;
		public int ManaBonus;

		public ManaBonusData(string spriteName, int manaBonus)
		{
			SpriteName = (spriteName == "Brown") ? "Orange" : spriteName;
			ManaBonus = manaBonus;

			string signString = (manaBonus > 0)
				? "+" : "-";

			ManaBonusValueColor = (manaBonus > 0)
				? HelperFunctions.COLOR_VICTORY : HelperFunctions.COLOR_DEFEAT;

			ManaBonusValue = string.Empty;
			for (int i = 0; i < Mathf.Abs(manaBonus); i++)
			{
				ManaBonusValue += signString;
			}
		}

		/// <summary>
		/// Reversed comparison, so sorting is descending: +2, then +1, then -1.
		/// </summary>
		public static int CompareTo(ManaBonusData a, ManaBonusData b)
		{
			return b.ManaBonus.CompareTo(a.ManaBonus);
		}
	}
	#endregion

	public int BannerId { get; private set; }

	public UISprite[] ManaSprites;
	public UILabel[] ManaValues;
	public UILabel BannerName;
	public UILabel BannerKingdom;
	public UITexture BannerTexture;
	public UITexture DisplayBackground;
	public GameObject SelectedSprite;
	public GWSizer ManaParentSizer;
	public GameObject LockedOverlay;

	/// <summary>
	/// Rebuilt on each access from the current graphics quality path.
	/// </summary>
	private static string BANNERS_FILE_PATH
	{
		get
		{
			return string.Format("{0}Banners/Banners.png", GWAssetManager.ASSET_GRAPHICS_QUALITY_PATH);
		}
	}

	private void OnEnable()
	{
		// Ownership is rechecked only for ids of 3000 or more, and only when user data exists.
		// Otherwise the overlay keeps its existing state, and Disabled still follows it.
		if (BannerId >= 3000 &&	GWGameState.Inst.UserData != null)
		{
			LockedOverlay.SetActive(!GWGameState.Inst.UserData.IsKingdomsOwned(BannerId));
		}

		Disabled = LockedOverlay.activeSelf;
	}

	public void SetBannerData(int bannerKingdomId)
	{
		KingdomData bannerKingdom = KingdomDataMgr.Inst.GetKingdomData(bannerKingdomId);
		if (bannerKingdom == null)
		{
			Debug.LogWarning("Failed to find kingdom from id: " + bannerKingdomId);
			return;
		}

		SetBannerData(bannerKingdom);
	}

	public void SetBannerData(KingdomData bannerKingdom)
	{
		BannerId = bannerKingdom.Id;
		BannerName.TextId(bannerKingdom.LocalizedBannerName);

		BannerKingdom.TextId(bannerKingdom.LocalizedName);

		// Reads UserData without a null check, so user data must already be loaded. The button is
		// disabled exactly when the locked overlay is shown.
		LockedOverlay.SetActive(!GWGameState.Inst.UserData.IsKingdomsOwned(BannerId));
		Disabled = LockedOverlay.activeSelf;

		// If the bonuses are missing, this returns with the name and lock state set but the mana
		// slots untouched.
		int[] manaBonuses = Hero.GetKingdomManaBonuses(BannerId);
		if (manaBonuses == null)
		{
			Debug.LogError("No Mana bonuses for kingdom: " + BannerId);
			return;
		}

		List<ManaBonusData> manaBonusList = new List<ManaBonusData>();
		for (int i = 0; i < manaBonuses.Length; i++)
		{
			if (manaBonuses[i] == 0)
			{
				continue;
			}

			// We're using a reflection trick here to convert, for example, GemColor.Green -> "Green".
			manaBonusList.Add(new ManaBonusData(((GemColor)i).ToString(), manaBonuses[i]));
		}

		manaBonusList.Sort(ManaBonusData.CompareTo);

		// Fills slots largest bonus first. Any sprite slot beyond the bonus count is deactivated,
		// and any extra bonuses are not shown.
		for (int i = 0; i < ManaSprites.Length; i++)
		{
			if (i >= manaBonusList.Count)
			{
				ManaSprites[i].gameObject.SetActive(false);
			}
			else
			{
				if (!ManaSprites[i].gameObject.activeSelf)
				{
					ManaSprites[i].gameObject.SetActive(true);
				}

				ManaValues[i].text = manaBonusList[i].ManaBonusValue;
				ManaValues[i].color = manaBonusList[i].ManaBonusValueColor;

				ManaSprites[i].spriteName = manaBonusList[i].SpriteName;
			}
		}
	}

	public void SetBannerSelected(bool selected)
	{
		SelectedSprite.SetActive(selected);

		// Both inherited widgets are null-checked and shown only when not selected. No highlight
		// is touched here.
		if (Background != null)
		{
			Background.enabled = (!selected);
		}

		if (Label != null)
		{
			Label.enabled = (!selected);
		}
	}

	public void RefreshTextures()
	{
		if (GWGameState.Inst.UserData == null) return;
		KingdomData kingdomData = KingdomDataMgr.Inst.GetKingdomData(BannerId);

		// Stops without user data or for an unknown kingdom. It also stops for an unreleased
		// kingdom unless the global flag allows unreleased content. The && binds tighter than the
		// ||.
		if (kingdomData == null || !kingdomData.IsReleased && !GWGameState.ShowUnreleasedTroopsAndKingdoms)
		{
			return;
		}

		// Each texture is loaded only while empty, so repeat calls do not reload it.
		if (BannerTexture.mainTexture == null)
		{
			BannerTexture.SetTextureName(BANNERS_FILE_PATH, kingdomData.FileBase);
		}

		if (DisplayBackground.mainTexture == null)
		{
			DisplayBackground.SetTextureAndOffset(
				HelperFunctions.GetBackgroundTextureFilePath(kingdomData.FileBase),
				kingdomData.FileBase);
		}
	}
}

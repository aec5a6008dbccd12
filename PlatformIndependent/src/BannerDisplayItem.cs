/*
 * Shows a kingdom banner's name, kingdom name, banner texture and mana bonuses on a draggable
 * button, and marks it as selected when needed. SetBannerData looks up the kingdom by id or takes
 * it directly. It turns each non-zero bonus into a colour sprite and a row of plus or minus signs,
 * sorts them, and fills the sprite slots in order. SetBannerSelected swaps the inherited
 * background, label and highlight for a selected sprite.
 */
using System.Collections.Generic;
using UnityEngine;

public class BannerDisplayItem : GWButtonDraggable
{
	#region Mana Bonus Data Struct
	/// <summary>
	/// One non-zero mana bonus, ready for display: the sprite name, a string of sign characters
	/// whose length is the bonus size, and a colour.
	/// </summary>
	private class ManaBonusData
	{
		public string SpriteName;
		public string ManaBonusValue = string.Empty;
		public Color ManaBonusValueColor = Color.white;
		public int ManaBonus;

		public ManaBonusData(string spriteName, int manaBonus)
		{
			// The name "Brown" is replaced by "Orange" for the sprite; every other name is kept
			// unchanged.
			SpriteName = (spriteName == "Brown") ? "Orange" : spriteName;
			ManaBonus = manaBonus;

			// Only a positive bonus gets "+" and the victory colour; anything else gets "-" and
			// the defeat colour. Zero never reaches here because the caller skips it.
			string signString = (manaBonus > 0)
				? "+" : "-";

			ManaBonusValueColor = (manaBonus > 0)
				? HelperFunctions.COLOR_VICTORY : HelperFunctions.COLOR_DEFEAT;

			ManaBonusValue = string.Empty;
			// The magnitude sets how many signs are repeated, so a bonus of -2 gives "--" and a
			// bonus of 3 gives "+++".
			for (int i = 0; i < Mathf.Abs(manaBonus); i++)
			{
				ManaBonusValue += signString;
			}
		}

		/// <summary>
		/// Compares b against a, so sorting puts the bonuses in descending order: +3 comes before
		/// +1, and +1 comes before -2.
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
	public UISprite DisplayBackground;
	public GameObject SelectedSprite;
	public GWSizer ManaParentSizer;
	public UISprite ConsoleOuterHighlight;

	/// <summary>
	/// If the id is unknown, this logs a warning and leaves the display as it was.
	/// </summary>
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
		// The text id is built from the id, so kingdom 3001 gives "[3001_BANNERNAME]".
		BannerName.TextId(string.Format("[{0}_BANNERNAME]", BannerId));

		string texturePath = string.Format("Graphics/{0}/Banners/Banners.png", GWAssetManager.ASSETS_QUALITY);
		BannerTexture.SetTextureName(texturePath, bannerKingdom.FileBase);

		BannerKingdom.TextId(bannerKingdom.Name);

		// Without bonus data, this stops after the name and texture are set, so the mana slots
		// keep their previous contents.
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
			manaBonusList.Add(
				new ManaBonusData(((GemColor)i).ToString(), manaBonuses[i]));
		}

		// After sorting, the largest bonuses fill the first slots. Bonuses beyond
		// ManaSprites.Length are not shown.
		manaBonusList.Sort(ManaBonusData.CompareTo);

		// ManaValues is indexed in parallel with ManaSprites. Slots past the bonus count are
		// hidden by deactivating only the sprite's object.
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

		// While selected, the inherited background, label and highlight are disabled. The
		// highlight's alpha is still reset to 1.
		Background.enabled = Label.enabled = Highlight.enabled = (!selected);
		if (selected)
		{
			Highlight.alpha = 1.0f;
		}

		DisplayBackground.spriteName = (selected) ? "group_inner_pos" : "group_inner";
	}
}

/*
 * Shows a single bonus icon. A news item type or an event type string is mapped to an IconType,
 * and the matching image is loaded into IconTexture by an IconTextureHelper coroutine started on
 * GWGameState.Inst. Both of those overloads finish in the IconType overload, where IconType.Count
 * means no known bonus and hides the object. Patch has an icon type but loads no image.
 */
using UnityEngine;

public class NewsEventsBonusDisplay : MonoBehaviour
{
	public StarBladeColored StarBlades;
	public UISprite Icon;
	public UITexture IconTexture;

	protected readonly Color[][] BladeColors = new Color[][]
	{
		new Color[] { RUNE_BLUE, RUNE_CYAN, Color.white },
		new Color[] { Color.white, RUNE_ORANGE },
		new Color[] { RUNE_ORANGE, Color.yellow },
		new Color[] { RUNE_ORANGE, GEM_BROWN },
		new Color[] { Color.white, RUNE_PURPLE },
		new Color[] { GEM_BROWN },
		new Color[] { RUNE_BLUE, RUNE_GREEN, RUNE_PURPLE, RUNE_CYAN, RUNE_ORANGE },
		new Color[] { RUNE_CYAN, RUNE_BLUE },
		new Color[] { RUNE_PURPLE, Color.white },
		new Color[] { RUNE_CYAN, RUNE_GREEN, RUNE_PURPLE, RUNE_ORANGE },
	};

	/// <summary>
	/// Starts at Count, so a fresh display given an unmapped type ends hidden.
	/// </summary>
	protected IconType iconType = IconType.Count;

	/// <summary>
	/// Initialize the bonus display
	/// </summary>
	/// <param name="newsType">A type of bonus</param>

	public void Init(NewsItemElement.NewsItemType newsType)
	{
		// Unlisted news types leave iconType unchanged: Count on a new instance, which hides the
		// display, or the earlier type on a reused one.
		switch (newsType)
		{
		case NewsItemElement.NewsItemType.GloryEvent:
			iconType = IconType.Glory;
			break;
		case NewsItemElement.NewsItemType.GoldEvent:
			iconType = IconType.Gold;
			break;
		case NewsItemElement.NewsItemType.PatchEvent:
			iconType = IconType.Patch;
			break;
		case NewsItemElement.NewsItemType.RuneEvent:
			iconType = IconType.Rune;
			break;
		case NewsItemElement.NewsItemType.SaleEvent:
			iconType = IconType.Gems;
			break;
		case NewsItemElement.NewsItemType.SoulsEvent:
			iconType = IconType.Souls;
			break;
		case NewsItemElement.NewsItemType.XPEvent:
			iconType = IconType.XP;
			break;
		}
		Init(iconType);
	}

	/// <summary>
	/// Initialize the bonus display
	/// </summary>
	/// <param name="eventType">An event type string</param>

	public void Init(string eventType)
	{
		// Matching is exact and case-sensitive; any other string leaves iconType as it was, as in
		// the news overload.
		switch (eventType)
		{
		case "gold":
			// Each case loads its image here, and the Init(IconType) call at the end also loads
			// the image for the chosen type.
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(IconTexture));
			iconType = IconType.Gold;
			break;
		case "souls":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(IconTexture));
			iconType = IconType.Souls;
			break;
		case "maps":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTreasureMapImage(IconTexture));
			iconType = IconType.Maps;
			break;
		case "xp":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetXPImage(IconTexture));
			iconType = IconType.XP;
			break;
		case "glory":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGloryImage(IconTexture));
			iconType = IconType.Glory;
			break;
		case "keys":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GoldKeys));
			iconType = IconType.Keys;
			break;
		case "runes":
			// Rune bonuses use the group-of-traitstones image option.
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetRuneImage(IconTexture, 0, new IconTextureOptions() {Traits_UseImageOfAGroupOfTraitstones = true }));
			iconType = IconType.Rune;
			break;
		case "weeklyBonus":
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetWeeklyBonusImage(IconTexture));
			iconType = IconType.WeeklyBonus;
			break;
		}
		Init(iconType);
	}

	/// <summary>
	/// Initialize the bonus display
	/// </summary>
	/// <param name="type">The icon type of the bonus</param>

	public void Init(IconType type)
	{
		iconType = type;
		// Count hides the object and loads nothing; the other types load an image but never call
		// SetActive(true), so an object hidden by an earlier call stays hidden.
		if (iconType == IconType.Count)
		{
			gameObject.SetActive(false);
			return;
		}
		switch (type)
		{
		case IconType.Gems:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGemsImage(IconTexture));
			break;
		case IconType.Glory:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGloryImage(IconTexture));
			break;
		case IconType.Gold:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(IconTexture));
			break;
		case IconType.Keys:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetKeysImage(IconTexture, RewardKeyType.GoldKeys));
			break;
		case IconType.Maps:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetTreasureMapImage(IconTexture));
			break;
		// Patch keeps the display active but sets no image, leaving whatever IconTexture already
		// shows.
		case IconType.Patch:
			break;
		case IconType.Rune:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetRuneImage(IconTexture, 0, new IconTextureOptions() {Traits_UseImageOfAGroupOfTraitstones = true }));
			break;
		case IconType.Souls:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(IconTexture));
			break;
		case IconType.XP:
			GWGameState.Inst.StartCoroutine(IconTextureHelper.SetXPImage(IconTexture));
			break;
        case IconType.WeeklyBonus:
            GWGameState.Inst.StartCoroutine(IconTextureHelper.SetWeeklyBonusImage(IconTexture));
            break;
		}
	}

    /// <summary>
    /// Fully opaque colour constants that BladeColors is built from.
    /// </summary>
    static readonly Color32 RUNE_GREEN = new Color32(0x98, 0xD8, 0x5B, 0xff); //rgba(152, 216, 91, 1)
    static readonly Color32 RUNE_BLUE = new Color32(0x42, 0x92, 0xF7, 0xff); //rgba(66, 146, 247, 1)
    static readonly Color32 RUNE_PURPLE = new Color32(0x79, 0x2F, 0xAB, 0xff); //rgba(121, 47, 171, 1)
    static readonly Color32 RUNE_ORANGE = new Color32(0xF7, 0xA2, 0x41, 0xff); //rgba(247, 162, 65, 1)
    static readonly Color32 RUNE_CYAN = new Color32(0x70, 0xEC, 0xFF, 0xff); //rgba(112, 236, 255, 1)
    static readonly Color32 GEM_BROWN = new Color32(0x7B, 0x59, 0x52, 0xff); //rgba(123, 89, 82, 1)

	/// <summary>
	/// Count is the last member and serves as the no-bonus value, both as the initial iconType and
	/// as the hide signal in Init(IconType).
	/// </summary>
	public enum IconType
	{
		Gems,
		Glory,
		Gold,
		Keys,
		Maps,
		Patch,
		Rune,
		Souls,
		XP,
        WeeklyBonus,
		Count

	}
}

using UnityEngine;

/// <summary>
/// Shows a PvP tier badge built from several NGUI widgets. SetTier draws the player or opponent
/// version using the tier label; SetSprite draws a list-row version that hides the frame and old
/// label and writes to TierLabelNew. SetDepth moves the widgets together in draw order, and
/// DebugChangeSprite hides everything but a coloured debug sprite.
/// </summary>
public class PvPTierIcon : MonoBehaviour
{
    public UILabel TierLabel;
    public UISprite BackingSprite;
    public UISprite CharacterSprite;
    public UIWidget IconWidget;
    public UISprite FrameSprite;
    public UISprite DebugSprite;

    public UILabel TierLabelNew;


    private const string CHARACTER_TIER_SPRITE_NAME_FORMATTED = "rank_{0}";

    public float Height
    {
        get
        {
            return this.IconWidget.height;
        }
    }
    public float Width
    {
        get
        {
            return this.IconWidget.width;
        }
    }

    public void SetTier(int tierLevel, bool isOpponent = false)
    {
        TierLabel.text = tierLevel.ToString();
        BackingSprite.spriteName = isOpponent ? "pvp_icon_opponent_back" : "pvp_icon_player_back";
        // The tier number fills the format, e.g. tier 3 gives "rank_3".
        CharacterSprite.spriteName = string.Format(CHARACTER_TIER_SPRITE_NAME_FORMATTED, tierLevel);
    }

    public void SetSprite(int tierLevel, bool rewardsClaimed)
    {
        // The backing shows whether rewards for the tier were claimed; tier 4 gives character
        // sprite "listtop_rank4".
        this.BackingSprite.spriteName = rewardsClaimed ? "listtop_on" : "listtop_off";
        this.CharacterSprite.spriteName = string.Format("listtop_rank{0}", tierLevel);

        FrameSprite.gameObject.SetActive(false);

        this.TierLabel.gameObject.SetActive(false);
        this.TierLabelNew.text = tierLevel.ToString();
        this.TierLabelNew.gameObject.SetActive(true);
    }

    /// <summary>
    /// Shifts each listed widget by the same amount so TierLabel lands on baseDepthLevel and their
    /// relative order is kept, e.g. a label depth of 12 with base 5 moves every one of them down by
    /// 7.
    /// </summary>
    public void SetDepth(int baseDepthLevel)
    {
        int differenceInDepth = TierLabel.depth - baseDepthLevel;

        TierLabel.depth -= differenceInDepth;
        BackingSprite.depth -= differenceInDepth;
        CharacterSprite.depth -= differenceInDepth;
        IconWidget.depth -= differenceInDepth;
        FrameSprite.depth -= differenceInDepth;
        DebugSprite.depth -= differenceInDepth;
    }

    /// <summary>
    /// The claimed flag picks one of two fixed colours for the debug sprite.
    /// </summary>
    public void DebugChangeSprite(bool claimed)
    {
        TierLabel.gameObject.SetActive(false);
        CharacterSprite.gameObject.SetActive(false);
        FrameSprite.gameObject.SetActive(false);
        BackingSprite.gameObject.SetActive(false);

        DebugSprite.gameObject.SetActive(true);
        if (claimed)
        {
            DebugSprite.color = new Color(0.00f, 0.376f, 0.666f);
        }
        else
        {
            DebugSprite.color = new Color(0.0431f, 0.1215f, 0.18f);
        }
    }
}

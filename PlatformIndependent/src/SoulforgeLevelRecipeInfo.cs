/*
 * Fills one row of the soulforge level list: the level number, the joined recipe descriptions and
 * a background with a minimum height. Rows above the player's current level are drawn with the
 * negative tile and the inactive colour. The sizer bounds are recalculated last, so the list picks
 * up any height change.
 */
using UnityEngine;

public class SoulforgeLevelRecipeInfo : GWButtonDraggable
{
    public UILabel LevelNumberLabel;
    public UILabel LevelTextLabel;
    public UISprite BackgroundSprite;
    public UISprite LeftTileSprite;
    public Color ActiveTextColor;
    public Color InactiveTextColor;
    public int MinimumWidgetHeight = 170;

    public void PopulateInfo(SoulforgeLevelData leveldata, int index)
    {
        if (LevelNumberLabel)
        {
            // The index is zero-based, so the row at index 0 shows "1".
            LevelNumberLabel.text = (index + 1).ToString();
        }

        if (leveldata.sRecipeDescriptionArray != null && LevelTextLabel != null)
        {
            for (int i = 0; i < leveldata.sRecipeDescriptionArray.Length; i++)
            {
                string valString = leveldata.sRecipeDescriptionArray[i];
                // Appends to the existing text, so the label must start empty. Descriptions are
                // joined with newlines, with none after the last one.
                LevelTextLabel.text += LocalizationMgr.Inst.GetEntry(valString);

                if (i != leveldata.sRecipeDescriptionArray.Length - 1)
                {
                    LevelTextLabel.text += "\n";
                }
            }
        }

        if (BackgroundSprite)
        {
            BackgroundSprite.ResetAndUpdateAnchors();
            // When the text is short, the background is detached from its bottom anchor and fixed
            // at MinimumWidgetHeight. The label is then centred in it: with a height of 170 and a
            // label 60 tall, the label's y becomes the background's y minus 55.
            if (BackgroundSprite.localSize.y < MinimumWidgetHeight)
            {
                BackgroundSprite.bottomAnchor.Set(null, 0, 0);
                BackgroundSprite.ResetAndUpdateAnchors();
                BackgroundSprite.height = MinimumWidgetHeight;

                if (LevelTextLabel)
                {
                    LevelTextLabel.transform.localPosition = new Vector3(LevelTextLabel.transform.localPosition.x, BackgroundSprite.transform.localPosition.y - (BackgroundSprite.height - LevelTextLabel.height) / 2, LevelTextLabel.transform.localPosition.z);
                }
            }
        }

        if (LevelTextLabel)
        {
            LevelTextLabel.color = ActiveTextColor;
        }

        //--=== Set Current Place ===--
        if (index > GWGameState.Inst.UserData.SoulforgeLevel && LeftTileSprite)
        {
            // The raw index is compared with SoulforgeLevel, while the label shows index + 1.
            if (LeftTileSprite)
            {
                LeftTileSprite.spriteName = "group_inner_neg";
            }
            if (LevelTextLabel)
            {
                LevelTextLabel.color = InactiveTextColor;
            }
        }

        GWSizerBox sizerBox = GetComponent<GWSizerBox>();
        if (sizerBox)
        {
            // Runs after the height and text changes so the sizer measures the final layout.
            sizerBox.CalculateBoundsOfAllChildObjects();
        }
    }

    public void HandleSelection()
    {
        SelectOnHover(true);
    }
}

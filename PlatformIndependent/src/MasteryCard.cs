/*
 * Shows one gem colour's mastery on a card: its localized name, the player's current mastery
 * value, a cropped kingdom backdrop, and a tinted mana circle with the colour's icon. SetColor
 * stores the colour and drives every other step, so it must run before the card is shown. Textures
 * load asynchronously; tinting, fitting and UV cropping happen in the load callbacks, and the
 * backdrop coroutine runs on GWGameState.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Loc = LocalizationMgr;

public class MasteryCard : GWButton
{
    public UILabel NameLabel;
    public UILabel CurrentMasteryLabel;

    public UITexture ManaIcon;
    public UITexture ManaBack;
    public UITexture KingdomBackground;

    GemColor Color;


    public void SetColor(GemColor color)
    {
        Color = color;

        // The colour's integer value picks the localization key, e.g. a value of 3 gives
        // "[MASTERY_3]".
        string itemName = ((int)color).ToString();

        UILabelExtensionEx.TextId(NameLabel, "[MASTERY_" + itemName + "]");
        string currentMasteryString = LocalizationMgr.GetText("[CURRENT_MASTERY]") + ": " + GWGameState.Inst.UserData.GetGemMastery(color);
        CurrentMasteryLabel.text = currentMasteryString;
        this.SetBackground();

        this.SetManaIcon();
    }
    public GemColor GetColor()
    {
        return this.Color;
    }
    public void PlayFade()
    {
        HelperFunctions.FadeWidget(this.KingdomBackground, this.KingdomBackground.alpha, 0.0f, 0.3f);
    }
    public void PlaySelected()
    {
    }
    public void PlayPulse()
    {
    }

    private void SetManaIcon()
    {
        int ColorValue = (int)this.Color;

        // The tint is applied in the load callback, after the circle texture has loaded; colours
        // not listed keep their current tint.
        ManaBack.SetTextureName(string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY), "spell_mastery_circle_big", false, true, onTextureLoaded:
        () =>
        {
            switch (this.Color)
            {
                case GemColor.Blue:
                    this.ManaBack.color = new Color(0.07f, 0.05f, 0.48f, 1f);
                    break;
                case GemColor.Green:
                    this.ManaBack.color = new Color(0.05f, 0.46f, 0.22f, 1f);
                    break;
                case GemColor.Red:
                    this.ManaBack.color = new Color(0.48f, 0.05f, 0.08f, 1f);
                    break;
                case GemColor.Yellow:
                    this.ManaBack.color = new Color(0.68f, 0.64f, 0.15f, 1f);
                    break;
                case GemColor.Purple:
                    this.ManaBack.color = new Color(0.42f, 0.05f, 0.46f, 1f);
                    break;
                case GemColor.Brown:
                    this.ManaBack.color = new Color(0.42f, 0.24f, 0.11f, 1f);
                    break;
            }
        } );

        string masteryTextureName = string.Format("Graphics/{0}/MasteryCards.png", GWAssetManager.ASSETS_QUALITY);
        // The literal "0" prefix means a colour value of 3 gives "icon_sm_03".
        string iconNameInAtlas = "icon_sm_0" + ColorValue;

        ManaIcon.SetTextureName(masteryTextureName, iconNameInAtlas, false, true, onTextureLoaded:
        () =>
        {
            ManaIcon.FitInWidget(masteryTextureName, iconNameInAtlas, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true);
        } );
    }

    /// <summary>
    /// Colours without a case keep the "K00" default, so they give "HeroBackdrop_K00"; Blue gives
    /// "HeroBackdrop_K29".
    /// </summary>
    public static string GetMasteryChoiceBackground(GemColor Color)
    {
        string BackgroundValue = "K00";

        switch (Color)
        {
            case GemColor.Blue:
                BackgroundValue = "K29";
                break;
            case GemColor.Green:
                BackgroundValue = "K06";
                break;
            case GemColor.Red:
                BackgroundValue = "K21";
                break;
            case GemColor.Yellow:
                BackgroundValue = "K23";
                break;
            case GemColor.Purple:
                BackgroundValue = "K30";
                break;
            case GemColor.Brown:
                BackgroundValue = "K10";
                break;
        }

        string masteryChoiceBackground = "HeroBackdrop_" + BackgroundValue;

        return masteryChoiceBackground;
    }

    public virtual Coroutine SetBackground()
    {
        // Every listed colour sets the same 0.2 offset; any other colour keeps 0.
        float OffsetScale = 0f;

        switch (Color)
        {
            case GemColor.Blue:
                OffsetScale = 0.2f;
                break;
            case GemColor.Green:
                OffsetScale = 0.2f;
                break;
            case GemColor.Red:
                OffsetScale = 0.2f;
                break;
            case GemColor.Yellow:
                OffsetScale = 0.2f;
                break;
            case GemColor.Purple:
                OffsetScale = 0.2f;
                break;
            case GemColor.Brown:
                OffsetScale = 0.2f;
                break;
        }

        string BackgroundValue = MasteryCard.GetMasteryChoiceBackground(Color);
        string KingdomFilePath = HelperFunctions.GetTroopCardTextureFilePath(BackgroundValue);

        return GWGameState.Inst.StartCoroutine(this.SetBackgroundAsync(KingdomFilePath, BackgroundValue, OffsetScale, false));
    }

    /// <summary>
    /// Crops the loaded atlas entry to fill the widget's height at the widget's aspect ratio, then
    /// shifts it horizontally by the offset share of the leftover width.
    /// </summary>
    protected virtual IEnumerator SetBackgroundAsync(string fileName, string fileBase, float xOffsetPercent, bool showDownloadNotification)
    {
        yield return KingdomBackground.SetTextureName(fileName, fileBase, false, false, onTextureLoaded:
        () =>
        {
            GWTextureManager.Entry backgroundTextureEntry;
            GWTextureAtlas.Entry backgroundAtlasEntry;

            if (!GWTextureManager.Inst.GetTextureAndAtlasEntries(fileName, fileBase, out backgroundTextureEntry, out backgroundAtlasEntry))
            {
                return;
            }

            if (backgroundAtlasEntry != null)
            {
                Rect uvRect = new Rect();

                // Find the normalized value of the uv.
                float textureWidth = this.KingdomBackground.mainTexture.width;
                float textureHeight = this.KingdomBackground.mainTexture.height;

                float atlasWidth = backgroundAtlasEntry.Width;
                float atlasHeight = backgroundAtlasEntry.Height;

                // To fill up the screen, we want to line up the fit based on height, using the widget's aspect ratio to figure out the correct width.
                float widgetScreenRatio = (float)this.KingdomBackground.width / (float)this.KingdomBackground.height;

                // Example: a 2048x2048 texture with a 1024x512 entry in a square widget gives
                // width 512 * 1 / 2048 = 0.25.
                uvRect.width = atlasHeight * widgetScreenRatio / textureWidth;

                // Set the x according to an extra offset percentage as well.
                float remainingImageSpacePercentage = atlasWidth / textureWidth - uvRect.width;
                // uvRect.x starts at 0, so this is the offset times the leftover: with the example
                // above the leftover is 1024/2048 - 0.25 = 0.25, and 0.2 * 0.25 gives x = 0.05.
                uvRect.x = Mathf.Clamp(uvRect.x + xOffsetPercent * remainingImageSpacePercentage, 0.0f, uvRect.x + remainingImageSpacePercentage);

                // Normalize the height, we're basically lining up against the height.
                uvRect.height = atlasHeight / textureHeight;
                // With the example's height of 512/2048 = 0.25, y becomes 0.75, which anchors the
                // crop to the top of the texture.
                uvRect.y = 1f - uvRect.height;

                this.KingdomBackground.uvRect = uvRect;
            }
        } );
    }
}

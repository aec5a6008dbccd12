/*
 * Drives one selectable pet-food tile: InitData records the food type, points-per-item and bonus
 * flag, then InitAsync lays out the icon, background, bonus tint and particles and waits for both
 * textures to load. After that, UpdateQuantity and IncrementQuantity keep the count, the score
 * label and the disabled state in step. ChangeToInteractable reorders widget depths to grey the
 * tile out. Awake must run before ChangeToInteractable, because it captures the outline depth that
 * is restored when the tile becomes usable again.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PetUpgradeLevelPetfoodButton : GWButton
{
    #region Inspector Variables
    public UISprite Outline;
    public UITexture PetFoodBackground;
    public UITexture PetFoodIcon;
    public UISprite BonusIcon;

    public UILabel Quantity;
    public UILabel Score;
    public ParticleEffect BonusFoodParticleEffect;
    #endregion

    #region Member Variables
    /// <summary>
    /// Points earned per unit chosen; the default of -1 hides the score label and drops the "+"
    /// prefix.
    /// </summary>
    protected int scorePerQuantity;

    /// <summary>
    /// Depth the outline had in the prefab, restored by ChangeToInteractable when the tile becomes
    /// usable again.
    /// </summary>
    protected int initialOutlineDepth;
    #endregion

    #region Properties
    public PetData.FoodType Type { get; protected set; }
    public int CurrentQuantity { get; protected set; }
    public bool ShowingBonus { get; protected set; }

    #endregion

    #region Event Functions
    private void Awake()
    {
        initialOutlineDepth = Outline.depth;
    }
    #endregion

    #region Public and Protected Functions
    public void ChangeToInteractable(bool makeButtonUsable)
    {
        // When unusable, the outline is lifted one step above the background so it covers the
        // tile. The disabled icon then sits one step above the outline, and when usable it sits
        // one step below, hidden behind it.
        Outline.depth = makeButtonUsable ? initialOutlineDepth : PetFoodBackground.depth + 1;
        if (DisabledIcon != null)
        {
            DisabledIcon.depth = Outline.depth + (makeButtonUsable ? -1 : 1);
        }

        // A usable tile still stays disabled while its quantity is zero, so callers cannot
        // re-enable an empty tile.
        Disabled = !makeButtonUsable || CurrentQuantity <= 0;
    }

    public Coroutine InitData(PetData.FoodType foodType, int scorePerQty = -1, bool showBonus = false)
    {
        Type = foodType;
        scorePerQuantity = scorePerQty;
        ShowingBonus = showBonus;

        // The coroutine runs on the game-state object, so deactivating this button does not stop
        // it; the returned Coroutine lets callers wait for the textures.
        return GWGameState.Inst.StartCoroutine(InitAsync());
    }

    protected IEnumerator InitAsync()
    {
        // The Count value is treated as a "no food" entry: icons and bonus visuals are hidden and
        // no textures are loaded.
        bool isCount = Type == PetData.FoodType.Count;
        PetFoodBackground.gameObject.SetActive(!isCount);
        PetFoodIcon.gameObject.SetActive(!isCount);

        // Resets the count to zero, which also disables the tile and refreshes both labels.
        UpdateQuantity(0);

        bool shouldShowBonusIcon = ShowingBonus && !isCount;
        BonusIcon.gameObject.SetActive(shouldShowBonusIcon);
        BonusFoodParticleEffect.gameObject.SetActive(shouldShowBonusIcon);

        if (isCount)
        {
            yield break;
        }
        
        if (ShowingBonus)
        {
            // Tint the bonus icon so it's the same color as the food icon
            float s0, v0, s1, h1, v1;
            // Keeps the bonus icon's own saturation and brightness and takes only the hue from the
            // food's gem colour, so its shading stays the same and only its colour changes.
            Color.RGBToHSV(BonusIcon.color, out h1, out s0, out v0);
            // The food type is cast straight to GemColor, so the two enums must line up value for
            // value.
            Color color = HelperFunctions.GemColorToColor((GemColor)Type, false);
            Color.RGBToHSV(color, out h1, out s1, out v1);
            BonusIcon.color = Color.HSVToRGB(h1, s0, v0);

            if (BonusFoodParticleEffect.ParticleSystems != null)
            {
                //set the color of the particle effect
                Color c = color;
                c.a = 0.35f;

                for (int i = 0; i < BonusFoodParticleEffect.ParticleSystems.Length; i++)
                {
                    var main = BonusFoodParticleEffect.ParticleSystems[i].main;
                    main.startColor = c;
                }
            }
        }

        List<Coroutine> runningCoroutines = new List<Coroutine>();

        runningCoroutines.Add(GWGameState.Inst.StartCoroutine(IconTextureHelper.SetPetFoodImage(PetFoodIcon, (int)Type)));

        // Both loads are started before any of them is awaited, so they run side by side.
        var backgroundLink = PetData.GetBackgroundColorName(Type);
        PetFoodBackground.ClearAnchors();
        runningCoroutines.Add(
            HelperFunctions.SetTextureAndOffset(
                PetFoodBackground,
                backgroundLink.FileName,
                backgroundLink.FileBase,
                0.5f,
                0.5f,
                false));

        // Generic food keeps its icon but shows no coloured background, even though the texture is
        // still requested.
        PetFoodBackground.gameObject.SetActive(Type != PetData.FoodType.Generic);
        for (int i = 0; i < runningCoroutines.Count; i++)
        {
            yield return runningCoroutines[i];
        }
    }

    public void IncrementQuantity(int dir)
    {
        UpdateQuantity(CurrentQuantity + dir);
    }

    public void UpdateQuantity(int quantity)
    {
        // Negative input is clamped, so IncrementQuantity(-1) at zero stays at zero and the tile
        // stays disabled.
        CurrentQuantity = Mathf.Max(quantity, 0);
        Disabled = CurrentQuantity <= 0;
        Score.gameObject.SetActive(scorePerQuantity > 0);
        // Example: 3 units at 10 points each gives "+30" and "x3"; at scorePerQuantity 0 the label
        // is hidden but would read "+0".
        Score.text = string.Format("{0}{1}",
                (scorePerQuantity >= 0 ? "+" : string.Empty),
                HelperFunctions.LocalizeInt(CurrentQuantity * scorePerQuantity));

        Quantity.text = string.Format("x{0}", HelperFunctions.LocalizeInt(CurrentQuantity));
    }

    #endregion
}

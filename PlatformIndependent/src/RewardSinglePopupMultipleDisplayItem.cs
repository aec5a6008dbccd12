/*
 * Shows one reward on several textures at once: the DisplayIcons array plus the inherited
 * IconTexture. Setting the icon starts a coroutine on the game state. That coroutine loads the
 * named shop icon into every texture when the atlas has it, otherwise the reward type's icon into
 * each, then waits for all loads. Particle effects are placed on each texture as well.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RewardSinglePopupMultipleDisplayItem : RewardSinglePopupDisplayItem
{
    public UITexture[] DisplayIcons;
    /// <summary>
    /// Built lazily on first access and then reused, so later changes to DisplayIcons or
    /// IconTexture are not picked up.
    /// </summary>
    UITexture[] _AllDisplayIcons;

    public UITexture[] AllDisplayIcons
    {
        get
        {
            // IconTexture is appended after the DisplayIcons entries, and only when it is set.
            if (_AllDisplayIcons == null)
            {
                List<UITexture> tempList = new List<UITexture>(DisplayIcons);

                if (IconTexture != null)
                {
                    tempList.Add(IconTexture);
                }

                _AllDisplayIcons = tempList.ToArray();
            }

            return _AllDisplayIcons;
        }
    }

    protected override Coroutine SetIcon(RewardTypeConverters.RewardTypeContainer rewardContainer)
    {
        // Started on GWGameState.Inst, so the returned Coroutine belongs to that object rather
        // than this one.
        return GWGameState.Inst.StartCoroutine(SetMultipleIconsAsync(rewardContainer));
    }

    protected IEnumerator SetMultipleIconsAsync(RewardTypeConverters.RewardTypeContainer rewardContainer)
    {
        UITexture[] displayTextures = AllDisplayIcons;
        List<Coroutine> runningCoroutines = new List<Coroutine>(displayTextures.Length);

        if (!string.IsNullOrEmpty(imageIconString))
        {
            string shopIconTextureAtlas = HelperFunctions.GetShopIconTextureFilePath();
            GWTextureManager.Entry shopIconEntry;
            GWTextureAtlas.Entry shopIconAtlasEntry;
            bool foundShopIcon = GWTextureManager.Inst.GetTextureAndAtlasEntries(shopIconTextureAtlas, imageIconString, out shopIconEntry, out shopIconAtlasEntry);
            if (foundShopIcon)
            {
                for (int i = 0; i < displayTextures.Length; i++)
                {
                    UITexture currentTexture = displayTextures[i];
                    currentTexture.gameObject.SetActive(true);
                    // Each lambda captures its own currentTexture, declared inside the loop, so
                    // every callback fits the right texture.
                    runningCoroutines.Add(currentTexture.SetTextureName(shopIconTextureAtlas, imageIconString, false, true, new Rect(), () =>
                    {
                        currentTexture.FitInWidget(shopIconTextureAtlas, imageIconString, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Center, true);
                    }));
                }
            }
        }

        // The fallback runs when no icon name was given or the atlas lacks it; with zero textures
        // both loops do nothing.
        if (runningCoroutines.Count <= 0)
        {
            for (int i = 0; i < displayTextures.Length; i++)
            {
                UITexture currentTexture = displayTextures[i];
                currentTexture.gameObject.SetActive(true);
                runningCoroutines.Add(IconTextureHelper.SetTextureFromType(rewardContainer.RewardType, rewardContainer.Id, currentTexture));
            }
        }

        // Waits for the loads in order, so the coroutine finishes only after all of them have.
        for (int i = 0; i < runningCoroutines.Count; ++i)
        {
            yield return runningCoroutines[i];
        }
    }

    /// <summary>
    /// A particle effect is placed on every display texture, and nothing happens without a
    /// ParticlePrefab.
    /// </summary>
    protected override void InitParticleEffect()
    {
        if (ParticlePrefab == null)
        {
            return;
        }

        UITexture[] allIcons = AllDisplayIcons;
        for (int i = 0; i < allIcons.Length; ++i)
        {
            InitParticleEffectOnWidget(allIcons[i], ParticlePrefab);
        }
    }
}

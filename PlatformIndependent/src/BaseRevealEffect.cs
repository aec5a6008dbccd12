/*
 * Drives an animator-based reveal. InitAsync loads a center texture and one texture per filled
 * effect slot, and IsInitialized becomes true only after every started load finishes. SetData then
 * prepares the name label, can restart the animation, and schedules the Spawn trigger. It also
 * stores the completion callback that AnimationComplete fires. Loading runs as a coroutine on the
 * shared game-state object.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BaseRevealEffect : MonoBehaviour
{
    private Action OnAnimationComplete;

    public bool IsInitialized { get; protected set; }

    public UnityEngine.Animator AnimatorController;

    public UITexture CenterTexture;

    public UITexture[] EffectTextures;

    public UILabel RevealedName;
    public UISprite RevealedNameParent;

    public Coroutine Init(AssetBundleLink centerTexture, AssetBundleLink[] effectItems)
    {
        return GWGameState.Inst.StartCoroutine(InitAsync(centerTexture, effectItems));
    }

    protected virtual System.Collections.IEnumerator InitAsync(AssetBundleLink centerTexture, AssetBundleLink[] effectItems)
    {
        IsInitialized = false;
        if (effectItems == null || effectItems.Length <= 0)
        {
            effectItems = new AssetBundleLink[1];
        }

        List<Coroutine> runningCorouties = new List<Coroutine>();

        if (CenterTexture != null)
        {
            runningCorouties.Add(CenterTexture.SetTextureName(centerTexture.FileName, centerTexture.FileBase, alterTextureSize: true));
        }

        if (EffectTextures != null)
        {
            for (int i = 0; i < EffectTextures.Length; ++i)
            {
                // Slots past the end of effectItems, and slots whose link lacks a file name or
                // base, are hidden instead of loaded.
                if (i >= effectItems.Length || string.IsNullOrEmpty(effectItems[i].FileBase) || string.IsNullOrEmpty(effectItems[i].FileName))
                {
                    EffectTextures[i].gameObject.SetActive(false);
                }
                else
                {
                    AssetBundleLink set = effectItems[i];
                    runningCorouties.Add(EffectTextures[i].SetTextureName(set.FileName, set.FileBase, alterTextureSize: true));
                }
            }
        }

        // Every load was started above before any wait, so the loads run together; waiting on each
        // in turn ends once the slowest has finished.
        for (int i = 0; i < runningCorouties.Count; ++i)
        {
            yield return runningCorouties[i];
        }

        IsInitialized = true;
    }

    public void SetData(Action onComplete, bool restartAnimation = false, string displayText = "", float playEffectInSeconds = -1f)
    {
        if (RevealedNameParent != null)
        {
            RevealedNameParent.alpha = 0;
        }

        if (RevealedName != null)
        {
            RevealedName.TextId(displayText);
        }

        if (restartAnimation)
        {
            // Clearing any pending Skip and Spawn triggers keeps a trigger left over from an
            // earlier run from firing right after Restart.
            AnimatorController.ResetTrigger("Skip");
            AnimatorController.ResetTrigger("Spawn");

            AnimatorController.SetTrigger("Restart");
        }

        // A positive delay schedules Spawn for later, zero plays it at once, and the default of -1
        // (any negative value) leaves it unplayed.
        if (playEffectInSeconds > 0f)
        {
            HelperFunctions.DoActionAfterDelay(PlayRevealEffect, playEffectInSeconds);
        }
        else if (playEffectInSeconds == 0f)
        {
            PlayRevealEffect();
        }

        // Only the latest callback is kept; AnimationComplete fires whichever one was set last.
        OnAnimationComplete = onComplete;
    }

    public void AnimationComplete()
    {
        if (OnAnimationComplete != null)
        {
            OnAnimationComplete();
        }
    }

    public void PlayRevealEffect()
    {
        AnimatorController.SetTrigger("Spawn");
    }

    public void SkipToEnd()
    {
        AnimatorController.SetTrigger("Skip");
    }

    public void PlaySound(string soundEffect)
    {
        SoundManager.Inst.PlayByPath("Sounds/FX/" + soundEffect);

    }
}

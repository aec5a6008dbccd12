/*
 * Drives an Animator-based reveal of a chaos orb. SetData shows the chaos orb texture, fills the
 * effect textures, hides the revealed name, optionally restarts the animator, and schedules the
 * Spawn trigger. RevealOrb swaps in the revealed orb's texture and fades its name in.
 * AnimationComplete runs the callback stored by SetData, and PlaySound plays a clip from the FX
 * folder.
 */
using System;
using UnityEngine;

public class RevealChaosOrbEffect : MonoBehaviour
{
    public Animator AnimatorController;
    public UITexture OrbTexture;
    public UITexture[] OrbEffectTextures;
    public UILabel RevealedOrbName;
    public UISprite RevealedOrbNameParent;

    private Action OnAnimationComplete;
    private OrbType RevealedOrbType;

    public void SetData(bool isMajorChaosOrb, OrbType revealingOrbType, Action onComplete, bool restartAnimation, float playEffectInSeconds = -1)
    {
        IconTextureHelper.SetTextureFromType(RewardType.Orb, isMajorChaosOrb ? (int)OrbType.ChaosMajor : (int)OrbType.ChaosMinor, OrbTexture);
        RevealedOrbType = revealingOrbType;

        // The effect textures step through orb types two apart, starting at Major or Minor:
        // texture 0 gets the base type and texture 1 the type two values later.
        OrbType effectOrbType = isMajorChaosOrb ? OrbType.Major : OrbType.Minor;
        for (int i = 0; i < OrbEffectTextures.Length; i++)
        {
            IconTextureHelper.SetTextureFromType(RewardType.Orb, (int)effectOrbType, OrbEffectTextures[i]);
            effectOrbType += 2;
        }
        RevealedOrbNameParent.alpha = 0f;
        RevealedOrbName.TextId(revealingOrbType.GetLocalizedName());

        if (restartAnimation)
        {
            // Clearing pending Skip and Spawn triggers keeps a stale trigger from firing right
            // after the restart.
            AnimatorController.ResetTrigger("Skip");
            AnimatorController.ResetTrigger("Spawn");
            AnimatorController.SetTrigger("Restart");
        }

        // A positive value delays the Spawn trigger and 0 fires it at once; the default -1 never
        // fires it, so the caller must call PlayRevealEffect.
        if (playEffectInSeconds > 0f)
        {
            HelperFunctions.DoActionAfterDelay(PlayRevealEffect, playEffectInSeconds);
        }
        else if (playEffectInSeconds == 0f)
        {
            PlayRevealEffect();
        }

        OnAnimationComplete = onComplete;
    }

    public void RevealOrb()
    {
        IconTextureHelper.SetTextureFromType(RewardType.Orb, (int)RevealedOrbType, OrbTexture);
        HelperFunctions.FadeWidget(RevealedOrbNameParent, 0f, 1f, 0.5f);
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

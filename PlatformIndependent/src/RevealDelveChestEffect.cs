/*
 * Drives an Animator-based delve chest reveal. SetData shows the chest texture for the chest level
 * and fills each reward slot from the simple rewards, or from the unlock data when there are no
 * simple rewards. It hides the name widget and schedules the Spawn trigger, then stores the
 * callback. RevealOrb later fades the name widget in, and AnimationComplete runs that callback.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class RevealDelveChestEffect : MonoBehaviour
{
    public Animator AnimatorController;
    public UITexture ChestTexture;
    public UITexture[] RewardTextures;
    public UILabel RevealedOrbName;
    public UISprite RevealedOrbNameParent;

    private Action OnAnimationComplete;
    private List<UnlockData> UnlockData;
    // Rewards that should only be shown once in a chest opening event
    private List<RewardType> uniqueRewardTypes = new List<RewardType> { RewardType.Ingots };

    public void SetData(int chestLevel, List<UnlockData> data, List<SimpleReward> simpleRewards, Action onComplete, float playEffectInSeconds = -1)
    {
        IconTextureHelper.SetTextureFromType(RewardType.DelveChestUpgrade, chestLevel, ChestTexture);
        UnlockData = data;
        if (simpleRewards != null && simpleRewards.Count > 0)
        {
            List<SimpleReward> rewardsShown = new List<SimpleReward>();
            // Generate the number of textures that we have; fill textures with actual rewards 
            // and only go up to the number of rewards that we were given, potentially repeating 
            // those rewards in place
            for (int i = 0; i < RewardTextures.Length; i++)
            {
                // Slots cycle through the rewards: 5 slots with 2 rewards use indices 0, 1, 0, 1,
                // 0.
                int dataIndex = i % simpleRewards.Count;
                RewardType rewardType = simpleRewards[dataIndex].AsRewardTypeContainer.RewardType;
                // A matching reward counts when it has the same Type and Data. For example, Ingots
                // with Amount 1 fill slot 0, but at slot 2 one match is already shown, 1 >= 1, so
                // that slot is hidden.
                if (rewardsShown.CountMatches(x => x.Type == simpleRewards[dataIndex].Type && x.Data == simpleRewards[dataIndex].Data) >= simpleRewards[dataIndex].Amount && uniqueRewardTypes.Contains(rewardType))
                {
                    RewardTextures[i].gameObject.SetActive(false);
                }
                else
                {
                    rewardsShown.Add(simpleRewards[dataIndex]);
                    IconTextureHelper.SetTextureFromType(rewardType, simpleRewards[dataIndex].AsRewardTypeContainer.Id, RewardTextures[i]);
                }
            }
        }
        else
        {
            List<UnlockData> unlocksShown = new List<UnlockData>();
            for (int i = 0; i < RewardTextures.Length; i++)
            {
                // This path needs at least one unlock entry whenever there are reward slots,
                // because an empty list makes i % Count throw.
                int dataIndex = i % UnlockData.Count;
                RewardType rewardType = RewardTypeConverters.ConvertListTypeToRewardType(UnlocksListEntry.ResolveListType(UnlockData[dataIndex]));
                // Applies the same rule as the simple-reward path, with a match meaning the same
                // ListType and Id.
                if (unlocksShown.CountMatches(x => x.ListType == UnlockData[dataIndex].ListType && x.Id == UnlockData[dataIndex].Id) >= UnlockData[dataIndex].Amount && uniqueRewardTypes.Contains(rewardType))
                {
                    RewardTextures[i].gameObject.SetActive(false);
                }
                else
                {
                    unlocksShown.Add(UnlockData[dataIndex]);
                    IconTextureHelper.SetTextureFromType(rewardType, UnlockData[dataIndex].Id, RewardTextures[i]);
                }
            }
        }

        RevealedOrbNameParent.alpha = 0f;

        // A positive value delays the Spawn trigger and 0 fires it at once; the default -1 leaves
        // it to a later PlayRevealEffect call.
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

    /// <summary>
    /// Only fades in the name widget; the chest and reward textures set in SetData are left as they
    /// are.
    /// </summary>
    public void RevealOrb()
    {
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

using UnityEngine;

/// <summary>
/// A player's chat portrait with its flair frame and level.
/// </summary>
public class ChatPortrait : MonoBehaviour
{
    public UITexture PortraitTexture;
    public UITexture FlairTexture;
    public UILabel LevelLabel;

    public void SetData(GWUserData userData)
    {
        if (userData == null)
        {
            return;
        }

        SetData(userData.Level, userData.PortraitId, userData.FlairId);
    }

    /// <summary>
    /// A flair id below 0 means no flair, and hides the frame.
    /// </summary>
    public void SetData(int level, int portraitId, int flairId)
    {
        if (LevelLabel != null)
        {
            LevelLabel.text = HelperFunctions.LocalizeInt(level);
        }

        if (PortraitTexture != null)
        {
            IconTextureHelper.SetTextureFromType(RewardType.ChatPortrait, portraitId, PortraitTexture);
        }

        if (FlairTexture != null)
        {
            bool hasFlair = flairId >= 0;
            FlairTexture.gameObject.SetActive(hasFlair);
            if (hasFlair)
            {
                IconTextureHelper.SetTextureFromType(RewardType.ChatFlair, flairId, FlairTexture);
            }
        }
    }
}

/*
 * Shows one reward entry: a label, a claimed tick, an optional controller hint icon and, for
 * texture-based rewards, a texture. Awake caches the widget size that layout code reads through
 * Height and Width. Each Init or InitTexture call resets every shown part, so one icon can be
 * re-initialised in either mode.
 */
using System;
using UnityEngine;

public class RewardsIcon : MonoBehaviour
{
    public UISprite rewardClaimedTick;
    public UITexture rewardIconTexture;
    public UILabel rewardLabel;

    public GameObject ControllerMoreInformationIcon;

    public float Height { get; private set; }
    public float Width { get; private set; }

    public Action OnClickAction;

    public ScrollParent ScrollParentComponent;

    private const string REWARDS_SPRITE_NAME_FORMAT = "rwd_{0}_new";

    private bool TextureEnabled
    {
        get { return rewardIconTexture.enabled; }
        set { rewardIconTexture.enabled = value; }
    }

    /// <summary>
    /// Runs when an active prefab is instantiated, so Height and Width are ready before callers
    /// position the icon.
    /// </summary>
    public void Awake()
    {
        UIWidget widget = GetComponent<UIWidget>();
        Height = widget.height;
        Width = widget.width;
    }

    /// <summary>
    /// The sprite-mode variants turn the texture off so that a texture from an earlier InitTexture
    /// is not left showing.
    /// </summary>
    public void Init(int rewardAmount, string reward, bool claimed, bool moreInformationAvailable = false)
    {
        TextureEnabled = false;
        rewardLabel.text = "x" + rewardAmount.LocalizeInt();
        rewardClaimedTick.enabled = claimed;
        ControllerMoreInformationIcon.SetActive(moreInformationAvailable);
    }

    public void Init(string rewardName, string rewardIconSpriteName, bool claimed, 
        bool moreInformationAvailable = false)
    {
        TextureEnabled = false;
        rewardLabel.text = rewardName;
        rewardClaimedTick.enabled = claimed;
        ControllerMoreInformationIcon.SetActive(moreInformationAvailable);
    }

    public void InitTexture(string rewardName, string textureFilePath, bool claimed, 
        bool moreInformationAvailable = false)
    {
        InitTexture(rewardName, textureFilePath, null, claimed, moreInformationAvailable);
    }

    /// <summary>
    /// nameInAtlas selects an entry within the texture file; the shorter overload passes null.
    /// </summary>
    public void InitTexture(string rewardName, string textureFilePath, string nameInAtlas, bool claimed, 
        bool moreInformationAvailable = false)
    {
        TextureEnabled = true;
        rewardLabel.text = rewardName;

        rewardIconTexture.SetTextureName(textureFilePath, nameInAtlas);

        rewardClaimedTick.enabled = claimed;
        ControllerMoreInformationIcon.SetActive(moreInformationAvailable);
    }
        
    public void InitTexture(RewardIconData data, bool claimed, bool moreInformationAvailable = false)
    {
        TextureEnabled = true;
        rewardLabel.text = "x" + data.amount.LocalizeInt();

        IconTextureHelper.SetTextureFromType(data.type, data.id, rewardIconTexture);

        rewardClaimedTick.enabled = claimed;
        ControllerMoreInformationIcon.SetActive(moreInformationAvailable);
    }

    public void OnClick()
    {
        // NGUI uses touch IDs -2 and -3 for the right and middle mouse buttons, so only other
        // presses run OnClickAction.
        if (UICamera.currentTouchID == -2 || UICamera.currentTouchID == -3)
        {
            return;
        }

        if (OnClickAction != null)
        {
            OnClickAction();
        }
    }
}

/*
 * Displays a single reward in a purchase popup. Init hides the item when there is no bundle;
 * otherwise it stores the icon name, runs the base init, then sets help text from the bundle's
 * reward type. The icon override loads the named shop icon when the shop icon atlas contains it
 * and falls back to the base icon otherwise.
 */
using UnityEngine;

public class RewardSinglePopupDisplayItem : RewardDisplayItem
{
    public UILabel HelpText;

    protected string imageIconString;

    public void Init(GWShopBundle focusBundle, string imageIcon, bool isSubscription)
    {
        if (focusBundle == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Set first, so SetIcon can read it whenever it runs during or after the base Init.
        imageIconString = imageIcon;
        Init(focusBundle);
        SetHelpText(focusBundle.GetRewardType(), isSubscription);
    }

    protected virtual void SetHelpText(GWShopData.RewardTypes rewardType, bool isSubscription)
    {
        // Non-subscription keys embed the upper-cased type; a Gems reward gives
        // "[CONFIRM_PURCHASE_GEMS_DESCRIPTION]".
        string locKeyFormat = "[CONFIRM_PURCHASE_{0}_DESCRIPTION]";

        if (isSubscription)
        {
            locKeyFormat = "[CONFIRM_PURCHASE_SUBSCRIPTION_DESCRIPTION]";
            // For subscriptions, Gems uses the generic key, TreasureMaps a MAPS key, and other
            // types embed their name. None of these keys has a {0}, so the final Format leaves
            // them unchanged.
            switch (rewardType)
            {
                case GWShopData.RewardTypes.Gems:
                    locKeyFormat = "[CONFIRM_PURCHASE_SUBSCRIPTION_DESCRIPTION]";
                    break;

                case GWShopData.RewardTypes.TreasureMaps:
                    locKeyFormat = "[CONFIRM_PURCHASE_SUBSCRIPTION_MAPS_DESCRIPTION]";
                    break;

                default:
                    locKeyFormat = string.Format("[CONFIRM_PURCHASE_SUBSCRIPTION_{0}_DESCRIPTION]", rewardType.ToString().ToUpperInvariant());
                    break;
            }
        }

        HelpText.TextId(string.Format(locKeyFormat, rewardType.ToString().ToUpperInvariant()));
    }

    protected override Coroutine SetIcon(RewardTypeConverters.RewardTypeContainer rewardContainer)
    {
        if (!string.IsNullOrEmpty(imageIconString))
        {
            string shopIconTextureAtlas = HelperFunctions.GetShopIconTextureFilePath();
            GWTextureManager.Entry shopIconEntry;
            GWTextureAtlas.Entry shopIconAtlasEntry;
            // Checks that the atlas holds the icon before loading, so an unknown name falls
            // through to the base icon.
            bool foundShopIcon = GWTextureManager.Inst.GetTextureAndAtlasEntries(shopIconTextureAtlas, imageIconString, out shopIconEntry, out shopIconAtlasEntry);
            if (foundShopIcon)
            {
                // The callback fits the loaded icon, anchored to the bottom of the widget.
                return IconTexture.SetTextureName(shopIconTextureAtlas, imageIconString, false, true, new Rect(), () =>
                {
                    IconTexture.FitInWidget(shopIconTextureAtlas, imageIconString, GWTextureManager_UITextureExtensions.HorizontalAnchor.Center, GWTextureManager_UITextureExtensions.VerticalAnchor.Bottom, true);
                });
            }
        }

        return base.SetIcon(rewardContainer);
    }
}

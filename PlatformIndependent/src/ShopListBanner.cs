/*
 * Shows a coloured tag on a shop entry for one of several banner kinds (purchase limit, expiry,
 * sale, VIP bonus, best value), filling its label and, for sale and VIP, an icon from the shop
 * data passed to Init. Countdown text is driven by coroutines started on GWGameState.Inst rather
 * than on the banner. The handle of the countdown is kept so that re-initialising or destroying
 * the banner stops it first. The static helpers format the remaining time and pick the tint for
 * each kind.
 */
using UnityEngine;
using System;
using System.Collections;

public class ShopListBanner : MonoBehaviour
{
    /// <summary>
    /// Count is not a real banner and gets no colour or text; ShopListEntry uses it to size its
    /// banner dictionary.
    /// </summary>
    public enum BannerTypes
    {
        Limit,
        Sale,
        Expires,
        VIP,
        BestValue,
        Count,
    }

    public UISprite Banner;
    public UITexture Icon;
    public UILabel Label;

    public BannerTypes BannerType { get; protected set; }

    /// <summary>
    /// Handle of the running countdown coroutine, which runs on GWGameState.Inst, so it must be
    /// stopped explicitly; null when none is running.
    /// </summary>
    protected Coroutine countdownCoroutine;

    /// <summary>
    /// Safe to call repeatedly on the same banner: any earlier countdown is stopped before a new
    /// one starts, and the icon is shown only for Sale and VIP.
    /// </summary>
    public void Init (BannerTypes type, GWShopData shopData)
    {
        if (shopData == null)
        {
            gameObject.SetActive(false);
            return;
        }

        // Without this, a re-used banner would have two countdowns writing to the same Label.
        StopCycleCoroutine ();

        Banner.color = BannerColor (type);

        bool enableIcon = false;
        switch (type)
        {
            case BannerTypes.Expires:
                // Coroutines on GWGameState keep running while this banner is hidden, which is why
                // the handle is stored and stopped later.
                countdownCoroutine = GWGameState.Inst.StartCoroutine (HelperFunctions.SetExpiresInLabel (Label, shopData.EndTime));
                break;
            case BannerTypes.Limit:
                // Example: Limit 5 with 2 already bought shows 3.
                int numRemaining = shopData.Limit - shopData.GetPurchasedQuantity ();
                Label.TextId (string.Format ("{0}: {1}",
                        LocalizationMgr.Inst.GetEntry ((shopData.Tab == GWShopData.Tabs.Guild || shopData.CostType != GWShopData.CostTypes.Normal) ? "[LIMIT_PER_WEEK]" : "[LIMIT]"),
                        numRemaining));
                break;
            case BannerTypes.Sale:
                enableIcon = true;

                GWShopData.RewardTypes rewardType = shopData.GetRewardType ();
                string locID = string.Empty;
                if (rewardType == GWShopData.RewardTypes.Gems)
                {
                    locID = "[BONUS_GEMS_AMOUNT]";
                    GWGameState.Inst.StartCoroutine (IconTextureHelper.SetGemsImage (Icon));
                }
                else if (rewardType == GWShopData.RewardTypes.Gold)
                {
                    locID = "[BONUS_GOLD_AMOUNT]";
                    GWGameState.Inst.StartCoroutine(IconTextureHelper.SetGoldImage(Icon));
                }
                else if (rewardType == GWShopData.RewardTypes.Souls)
                {
                    locID = "[BONUS_SOULS_AMOUNT]";
                    GWGameState.Inst.StartCoroutine(IconTextureHelper.SetSoulsImage(Icon));
                }
                // Reward types other than gems, gold or souls have no bonus text, so the label
                // only counts down; otherwise it alternates between the bonus text and the
                // countdown.
                if (string.IsNullOrEmpty (locID))
                {
                    countdownCoroutine = GWGameState.Inst.StartCoroutine (HelperFunctions.SetSaleEndsInLabel (Label, shopData.SaleEndTime));
                }
                else
                {
                    string saleText = LocalizationMgr.GetText (locID, shopData.BonusSaleAmount);
                    countdownCoroutine = GWGameState.Inst.StartCoroutine (SetSaleEndsInAndSaleInfoLabel (Label, saleText, shopData.SaleEndTime));
                }
                break;
            case BannerTypes.VIP:
                Label.TextId ("[BONUS_GEMS_AMOUNT]", shopData.BonusVIPAmount);
                GWGameState.Inst.StartCoroutine(IconTextureHelper.SetVIPImage(Icon));
                enableIcon = true;
                break;
            case BannerTypes.BestValue:
                Label.TextId("[BEST_VALUE]");
                break;
        }

        Icon.gameObject.SetActive(enableIcon);
    }

    void OnDestroy ()
    {
        StopCycleCoroutine ();
    }

    void StopCycleCoroutine()
    {
        if (countdownCoroutine != null)
        {
            if (GWGameState.Inst != null)
            {
                GWGameState.Inst.StopCoroutine(countdownCoroutine);
            }
            countdownCoroutine = null;
        }
    }

    /// <summary>
    /// Loops forever while the label exists: fades in the sale text, holds it saleSwapTime seconds,
    /// fades to the countdown, keeps it for about saleSwapTime seconds, then fades out and repeats.
    /// It stops only when the sale has ended, leaving the ended text on screen.
    /// </summary>
    public static IEnumerator SetSaleEndsInAndSaleInfoLabel (UILabel label, string NonSaleText, DateTime expireDate, float saleSwapTime = 3f, float fadeTime = 0.25f)
    {
        float durationTime = saleSwapTime;
        float nextUpdateTime = 0f;
        WaitForSeconds swapTimeDuration = new WaitForSeconds (saleSwapTime);
        while (label != null)
        {
            label.TextId(NonSaleText);
            yield return HelperFunctions.FadeWidget (label, label.alpha, 1f, fadeTime);
            yield return swapTimeDuration;
            yield return HelperFunctions.FadeWidget (label, label.alpha, 0f, fadeTime);

            TimeSpan expires = expireDate - GWGameState.Inst.ServerTime;
            label.TextId (GetExpireTimeString(expires));
            nextUpdateTime = 0f;
            yield return HelperFunctions.FadeWidget (label, label.alpha, 1f, fadeTime);

            durationTime = saleSwapTime;
            while (durationTime >= 0f)
            {
        	    if (nextUpdateTime <= 0f)
        	    {
                    expires = expireDate - GWGameState.Inst.ServerTime;
                    label.TextId (GetExpireTimeString(expires));

                    // With a minute or more left, the text is written once per cycle
                    // (float.MaxValue blocks further refreshes); under a minute it refreshes every
                    // half second, e.g. 40 s left counts down in seconds.
                    if (expires.TotalMinutes >= 1)
                    {
                        nextUpdateTime = float.MaxValue;
                    }
                    else if (expires.TotalSeconds > 0)
                    {
                        nextUpdateTime = 0.5f;
                    }
                    else
                    {
                        label.TextId("[EVENT_HAS_ENDED]");
                        yield break;
                    }
                }

                yield return null;

                durationTime -= Time.deltaTime;
                nextUpdateTime -= Time.deltaTime;
            }
            yield return HelperFunctions.FadeWidget (label, label.alpha, 0f, fadeTime);
        }
    }

    /// <summary>
    /// Picks the largest non-zero unit only: 1 day 5 hours gives the days text with 1, and 45
    /// minutes 10 seconds gives the minutes text with 45. Zero or negative spans fall through to
    /// the ended text.
    /// </summary>
    protected static string GetExpireTimeString (TimeSpan expires)
    {
        if (expires.Days > 0)
        {
            return LocalizationMgr.GetText ("[SALE_ENDS_IN_DAYS]", expires.Days);
        }
        if (expires.Hours > 0)
        {
            return LocalizationMgr.GetText ("[SALE_ENDS_IN_HOURS]", expires.Hours);
        }
        if (expires.Minutes > 0)
        {
            return LocalizationMgr.GetText ("[SALE_ENDS_IN_MINUTES]", expires.Minutes);
        }
        if (expires.Seconds > 0)
        {
            return LocalizationMgr.GetText ("[SALE_ENDS_IN_SECONDS]", expires.Seconds);
        }
        return LocalizationMgr.GetText ("[EVENT_HAS_ENDED]");
    }

    public static Color BannerColor (BannerTypes type)
    {
        switch (type)
        {
            case BannerTypes.Expires:
                return new Color32 (160, 22, 185, 255);
            case BannerTypes.Limit:
                return new Color32 (206, 28, 24, 255);
            case BannerTypes.Sale:
                return new Color32 (95, 53, 196, 255);
            case BannerTypes.VIP:
                return new Color32 (196, 155, 53, 255);
            case BannerTypes.BestValue:
                return new Color32 (16, 85, 202, 255);
        }
        // Count and any unlisted value get black.
        return Color.black;
    }
}

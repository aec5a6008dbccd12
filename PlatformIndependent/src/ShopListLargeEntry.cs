using UnityEngine;
using System;

/// <summary>
/// Large shop entry that adds a special status line and instantiates a matching ShopListIcon.
/// </summary>
public class ShopListLargeEntry : ShopListEntry
{
    public UILabel  SpecialText     = null;
    public UIWidget IconHolder      = null;
    public ShopListIcon[] shopIconTypes = null;

    /// <summary>
    /// Time Remaining check to see if it was called during OnClick.
    /// </summary>
    protected bool timeRemainingSet = false;
    protected bool iconSet = false;

    /// <summary>
    /// Sets the extra data for a longer menu item.
    /// </summary>
    public override void SetExtraData()
    {
        base.SetExtraData();

        // Subscription takes priority over limited time, which takes priority over a purchase
        // limit.
        if (ShopData.IsSubscription)
            SetSubscriptionText();
        else if (ShopData.IsLimitedTime)
            SetExpiresText();
        else if (ShopData.Limit > 0)
            SetLimitText();
        else
        {
            SpecialText.color = HelperFunctions.GemColorToColor(GemColor.Red, true);
            SpecialText.TextId("[UNLIMITED_PER_PLAYER]");
        }
    }

    /// <summary>
    /// Sets the sub text.
    /// </summary>
    protected override void SetSubText()
    {
        if (ShopData.IsSubscription)
        {
            // The subscription enum name, upper-cased, builds the localisation key, e.g. a value
            // named Gold gives [SUBSCRIPTION_GOLD_DESCRIPTION].
            string subStringName = ShopData.SubString.ToString().ToUpperInvariant();
            SubTitle.TextId(string.Format("[SUBSCRIPTION_{0}_DESCRIPTION]", subStringName));
        }
        else 
        {
            if (string.IsNullOrEmpty(ShopData.FlavorTextLocId))
            {
                base.SetSubText();
            }
            else
            {
			    SubTitle.TextId(ShopData.FlavorTextLocId);
            }
        }
    }


    /// <summary>
    /// Called when the button transitions from inactive to active.
    /// </summary>
    public override void OnEnable()
    {
        base.OnEnable();

        // The countdown starts only for limited-time entries and only while active, since a
        // coroutine cannot start on an inactive object.
        if (timeRemainingSet && gameObject.activeInHierarchy && ShopData != null)
        {
            //  Start this in the OnEnable.  Gets around the "StartCoroutine sometimes getting lost on Deactivation of the container.
            StartCoroutine(HelperFunctions.SetTimeRemainingInLabel(SpecialText, ShopData.EndTime));
        }
    }

    #region Special Texts
    /// <summary>
    /// Sets the subscription time remaining text.
    /// </summary>
    protected void SetSubscriptionText()
    {
        SpecialText.color = HelperFunctions.GemColorToColor(GemColor.Blue, true);
        string subStringName = ShopData.SubString.ToString().ToUpperInvariant();
        SpecialText.TextId(string.Format("[{0}_PER_DAY]", subStringName), new object[] { HelperFunctions.LocalizeInt(ShopData.Reward) });
    }

    protected void SetExpiresText()
    {
        SpecialText.color = HelperFunctions.GemColorToColor(GemColor.Yellow, true);
        timeRemainingSet = true;
        // Calls OnEnable directly to start the countdown now when the entry is already active.
        OnEnable();

        AddRemoveBanner(ShopListBanner.BannerTypes.Expires, false);

    }

    /// <summary>
    /// Sets the limited time text.
    /// </summary>
    protected void SetLimitText()
    {
        SpecialText.color = HelperFunctions.GemColorToColor(GemColor.Red, true);
        int leftPurchase = ShopData.Limit - ShopData.GetPurchasedQuantity();
        // When the player has used up the limit or gone over, the full limit is shown instead of
        // zero or a negative count; e.g. limit 3, bought 3 shows 3.
        leftPurchase = leftPurchase <= 0 ? ShopData.Limit : leftPurchase;

        if (ShopData.CostType == (int)GWShopData.CostTypes.Cash)
            SpecialText.TextId("[LIMIT_PER_PLAYER]", leftPurchase);
        else
            SpecialText.TextId(string.Format("{0}: {1}", LocalizationMgr.GetTextNonParams("[LIMIT_PER_WEEK]", null), leftPurchase));

        AddRemoveBanner(ShopListBanner.BannerTypes.Limit, false);
    }
    #endregion

    //pulled out the logic from SetIcon so that it can be overriden to display the icon in the banner rather than in the icon holder
    protected override void SetDynamicImageElements(GWShopData.RewardTypes extraDataType)
    {
        base.SetDynamicImageElements(extraDataType);

        if (shopIconTypes == null)
            return;

        // Guards against adding a second icon child when this runs again.
        if (iconSet)
            return;

        ShopListIcon shopListIcon = null;
        for (int i = 0; i < shopIconTypes.Length; i++)
        {
            // The first prefab whose Type matches the reward type is used; no match leaves the
            // holder empty.
            if (shopIconTypes[i].Type != extraDataType)
                continue;

            shopListIcon = shopIconTypes[i];
            break;
        }

        if (shopListIcon == null)
            return;

        ShopListIcon sLitem = IconHolder.gameObject.InstantiateChild<ShopListIcon>(shopListIcon, null);
        sLitem.Init(ShopData, false);
        iconSet = true;
    }
}

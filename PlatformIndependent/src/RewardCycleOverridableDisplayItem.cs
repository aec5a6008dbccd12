using UnityEngine;

public class RewardCycleOverridableDisplayItem : RewardCycleDisplayItem
{
    public UILabel SingleQuantityLabel;

    protected string titleText;
    /// <summary>
    /// Set only by the array overload when it receives more than one bundle; once true it stays
    /// true for later inits.
    /// </summary>
    protected bool showSingleQuantity = false;

    /// <summary>
    /// Initializes this reward cycle with the provided simple reward.
    /// </summary>
    public override Coroutine Init(SimpleReward resource)
    {
        // The label is only hidden here, never re-shown, so an item reused after a multi-reward
        // init keeps its current state.
        if (!showSingleQuantity)
        {
            SingleQuantityLabel.gameObject.SetActive(false);
        }

        return base.Init(resource);
    }

    /// <summary>
    /// Initializes this reward cycle with the provided reward.
    /// </summary>
    public override Coroutine Init(GWShopBundle reward)
    {
        if (!showSingleQuantity)
        {
            SingleQuantityLabel.gameObject.SetActive(false);
        }

        return base.Init(reward);
    }

    /// <summary>
    /// Initializes this reward cycle with the provided rewards.
    /// </summary>
    public override Coroutine Init(GWShopBundle[] rewards)
    {
        // A null or single-element array leaves the per-item quantity hidden, since the title
        // already carries the amount.
        if (rewards != null && rewards.Length > 1)
        {
            showSingleQuantity = true;
        }

        return base.Init(rewards);
    }

    /// <summary>
    /// Initializes this reward cycle with the provided rewards and title.
    /// </summary>
    public Coroutine Init(GWShopBundle[] rewards, string title)
    {
        // Stored before Init so SetTitleText, reached through the base init, sees the custom
        // title.
        titleText = title;
        return Init(rewards);
    }

    protected override void SetTitleText(RewardDisplayItem.RewardTypeHolder rewardDisplay)
    {
        // A null or empty title falls back to the reward's own type text.
        if (string.IsNullOrEmpty(titleText))
        {
            base.SetTitleText(rewardDisplay);
        }
        else
        {
            this.Title.TextId(titleText);
        }
        // Written on every title refresh, even while the label is hidden, so it is current if
        // shown later.
        SingleQuantityLabel.TextId(string.Format("x{0}", rewardDisplay.Quantity));
    }
}

/*
 * A draggable list button for one offer that shows its title, discount tag and an optional expiry
 * countdown. Init records the index and parent scroll view, then runs the label setup on
 * GWGameState's instance. The setup finishes in its first step and sets HasLoaded.
 */
using System;
using System.Collections;
using UnityEngine;

public class OfferListItem : GWButtonDraggable
{
    public UILabel Title;
    public UILabel Discount;
    public UILabel ExpiresLabel;
    public UISprite ExpiresBackground;

    public int ButtonIndex { get; private set; }

    public bool HasLoaded { get; set; }

    public Coroutine Init(int index, string title, string discount, OfferItem.OfferType type, DateTime expireTime, UIDragScrollView parentScrollView)
    {
        this.ParentDragScrollView = parentScrollView;
        this.ButtonIndex = index;

        return GWGameState.Inst.StartCoroutine(InitCoroutine(title, discount, type, expireTime));
    }

    private IEnumerator InitCoroutine(string title, string discount, OfferItem.OfferType type, DateTime expireTime)
    {
        this.HasLoaded = false;

        // Set Title
        this.Title.TextId(title);

        // Set Tag
        Discount.TextId(discount);

        // Expire time
        bool showExpireTime = !expireTime.Equals(default(DateTime));
        // The default DateTime means no expiry: the background stays hidden and no countdown is
        // started.
        this.ExpiresBackground.gameObject.SetActive(showExpireTime);

        if (showExpireTime)
        {
            StartCoroutine(HelperFunctions.SetExpiresInLabel(this.ExpiresLabel, expireTime));
        }

        this.HasLoaded = true;
        yield break;
    }
}

/*
 * A news-style dialog that sets the title, body text, an optional background texture, an optional
 * live countdown and the first button's label from LayoutData. Init shows either the single
 * Message label or the TopMessage/BottomMessage pair. When a countdown key and a real ExpireDate
 * are given, a coroutine rewrites the countdown label every second from the stored Layout.
 */
using System.Collections;
using UnityEngine;

public class MessageDialogNews : MessageDialog
{
    public UILabel TopMessage;
    public UILabel Countdown;
    public UILabel BottomMessage;
    public UISprite BackgroundFill;

    public LayoutData Layout { get; protected set; }
    public bool HasCountdown { get; protected set; }
    public string CountdownLocBase { get; protected set; }

    protected override void Init(string title, string message, string button0Text, string button1Text, Delegate resultsDelegate, LayoutData layoutData, InputDelegate inputResultsDelegate)
    {
        base.Init(title, message, button0Text, button1Text, resultsDelegate, layoutData, inputResultsDelegate);

        if (layoutData != null)
        {
            Layout = layoutData;

            SetBackgroundTexture(layoutData.Texture);

            //News dialog will have a "Title" label, and at least one of a "Message" label, or "TopMessage" and "BottomMessage" label

            //Title
            Title.TextId(GetColoredString(layoutData.Title, "[FFFFFF]"));

            // An empty Message selects the two-label layout and hides Message. Otherwise only
            // Message is shown.
            if (string.IsNullOrEmpty(layoutData.Message))
            {
                TopMessage.TextId(GetColoredString(layoutData.TopMessage, "[FFFFFF]"));
                BottomMessage.TextId(GetColoredString(layoutData.BottomMessage, "[FFFFFF]"));
                TopMessage.gameObject.SetActive(true);
                BottomMessage.gameObject.SetActive(true);
                Message.gameObject.SetActive(false);
            }
            else
            {
                Message.TextId(GetColoredString(layoutData.Message, "[FFFFFF]"));
                TopMessage.gameObject.SetActive(false);
                BottomMessage.gameObject.SetActive(false);
                Message.gameObject.SetActive(true);
            }

            //Countdown
            if (string.IsNullOrEmpty(layoutData.Countdown) || layoutData.ExpireDate == System.DateTime.MinValue)
            {
                // The countdown is off when the key is empty or ExpireDate is DateTime.MinValue.
                HasCountdown = false;
                Countdown.gameObject.SetActive(false);
            }
            else
            {
                // Stores the localized countdown entry. The update loop itself formats the fixed
                // "[EVENT_ENDS_IN]" key.
                CountdownLocBase = LocalizationMgr.Inst.GetEntry(layoutData.Countdown);

                HasCountdown = true;
                Countdown.gameObject.SetActive(true);
                StartCoroutine(UpdateCountdown());
            }

            // Button 0
            if (!string.IsNullOrEmpty(layoutData.Button0))
            {
                // Button0 keeps the label from base.Init unless the layout names its own.
                Button0.Label.TextId(layoutData.Button0);
            }
        }
    }

    private void SetBackgroundTexture(Texture texture)
    {
        // A null or zero-width texture leaves the default background alone. Otherwise the sprite
        // is hidden and the texture widget is sized to the texture's pixel size.
        if (texture != null && texture.width > 0)
        {
            if (BackgroundSprite != null)
            {
                BackgroundSprite.gameObject.SetActive(false);
            }
            BackgroundTexture.gameObject.SetActive(true);
            BackgroundTexture.mainTexture = texture;
            BackgroundTexture.width = texture.width;
            BackgroundTexture.height = texture.height;
        }
    }

    private IEnumerator UpdateCountdown()
    {
        while (true)
        {
            // Reads Layout on every pass. The loop never exits by itself, so it runs until Unity
            // stops the coroutine with its object.
            System.DateTime endTime = Layout.ExpireDate;
            System.DateTime curTime = System.DateTime.Now;
            // time difference
            System.TimeSpan difTime = endTime - curTime;
            // Seconds are dropped: 2 days, 3 h, 15 min and 40 s left shows 2, 3, 15. DateTime.Now
            // is local time. After expiry the TimeSpan is negative, so the parts are negative too.
            Countdown.TextId("[EVENT_ENDS_IN]", new object[] {difTime.Days, difTime.Hours, difTime.Minutes});
            yield return new WaitForSeconds(1);
        }
    }

}

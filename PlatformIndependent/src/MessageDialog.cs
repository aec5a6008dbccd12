/*
 * Provides modal message dialogs through static entry points. These build an InitData and push one
 * of several prefabs, chosen by LayoutData.DialogType, onto the error or popup menu system by
 * default. The pushed instance stores the data in InitialiseMenuData, and OnPush passes it to
 * Init. Init fills the labels, lays out zero, one or two buttons, applies the optional layout
 * extras, disables chat and starts the opening animation, which enables input only at its end. The
 * confirm and cancel buttons, the back button, DismissDialog and the timed-message timeout all
 * close the dialog through CallResultsDelegateAfterPopping. It removes the dialog before reporting
 * 1, 0 or -1 to the caller's delegate. The static ShowingDialog flag and the saved chat-disabled
 * value are set in Init and restored in OnPop.
 */
using System.Collections;
using System;
using System.Collections.Generic;
using UnityEngine;

public class MessageDialog : GWMenu
{
    /// <summary>
    /// Optional content and styling for a dialog. Passing null gives the generic prefab with the
    /// plain layout.
    /// </summary>
    public class LayoutData
    {
        /// <summary>
        /// ShowMessageDialog maps Generic, News, Callout and CenteredCallout to their own prefabs.
        /// Input, and any other value, gets the input prefab.
        /// </summary>
        public enum DialogTypes
        {
            Generic,
            News,
            Input,
            Callout,
            CenteredCallout
        }

        public delegate void HelpButtonDelegate();

        public DialogTypes DialogType = DialogTypes.Generic;

        public string Button0;
        public Color32 MessageColor = new Color32(255, 255, 255, 255);
        public string Subtitle;
        public Color32 SubTitleColor = new Color32(255, 255, 255, 255);
        public string SubMessage;
        public Texture Texture;

        public string Title;
        public string Message;
        public string Countdown;
        public DateTime ExpireDate;

        public string TopMessage;
        public string BottomMessage;

        public UIInput.Validation InputValidationType = UIInput.Validation.None;
        public int InputFieldLength = 600;
        public int InputFieldCharacterLimit = 255;
        public string DefaultInputText = string.Empty;

        /// <summary>
        /// These are nullable, and null means no background or callout image is loaded.
        /// </summary>
        public AssetBundleLink? BackgroundLink;
        public AssetBundleLink? CalloutLink;
        public GWTextureManager_UITextureExtensions.HorizontalAnchor CalloutHorizontalAnchor;
        public GWTextureManager_UITextureExtensions.VerticalAnchor CalloutVerticalAnchor;
        public NGUIText.Alignment TextAlignment = NGUIText.Alignment.Center;
        /// <summary>
        /// A value of 1 leaves the callout's scale untouched. Any other value becomes a uniform x
        /// and y scale.
        /// </summary>
        public float CalloutScaleModifier = 1;

        public List<GWButtonCurrency.RewardCost> CurrencyCost;
        public List<DropDownOptionsMenu.Option> DropDownOptions;
        public HelpButtonDelegate DropDownHelpButtonDelegate;
        public HelpButtonDelegate HelpDelegate;

        public LayoutData()
        { }

        /// <summary>
        /// Builds a Callout layout. If the kingdom id is not found, an empty filebase is used for
        /// the background path.
        /// </summary>
        public LayoutData(int backgroundKingdomId, string characterFilebase, string characterFilePath)
        {
            KingdomData kd = KingdomDataMgr.Inst.GetKingdomData(backgroundKingdomId);
            string filebase = kd != null ? kd.FileBase : string.Empty;

            CalloutLink = new AssetBundleLink(characterFilePath, characterFilebase);
            BackgroundLink = new AssetBundleLink(HelperFunctions.GetBackgroundTextureFilePath(filebase), filebase);
            DialogType = DialogTypes.Callout;
        }
    }

    /// <summary>
    /// Carries the arguments of ShowMessageDialog through PushMenu to the new dialog instance.
    /// </summary>
    public class InitData: GWMenuData
    {
        public string Title;
        public string Message;
        public string Button0Text;
        public string Button1Text;
        public Delegate ResultsDelegate;
        public LayoutData LayoutData;
        public InputDelegate InputResultsDelegate;

        public InitData(string title, string message, string button0Text, string button1Text, Delegate resultsDelegate, LayoutData layoutData, InputDelegate inputResultsDelegate)
        {
            Title = title;
            Message = message;
            Button0Text = button0Text;
            Button1Text = button1Text;
            ResultsDelegate = resultsDelegate;
            LayoutData = layoutData;
            InputResultsDelegate = inputResultsDelegate;
        }
    }

    public UISprite BackgroundSprite;
    public UITexture BackgroundTexture;
    public UITexture ForegroundImageTexture;
    public UILabel Title;
    public UILabel Subtitle;
    public UILabel Message;
    public UILabel CustomMessage;
    public UISprite Divider;

    /// <summary>
    /// Colour tags put in front of the localized title and message unless the text already starts
    /// with "[".
    /// </summary>
    public string TitleLabelColourString = "[F6E5C7]";
    public string MessageLabelColourString = "[FFFFFF]";

    public GWButton Button0;
    public GWButtonCurrency Button1;
    public GWButton HelpButton;
    public UIWidget contentHolder;
    public UIWidget ScreenWidget;

    /// <summary>
    /// With two buttons, they sit at minus and plus this value. For example, 150 puts them at x
    /// -150 and x 150.
    /// </summary>
    public float ButtonsXPos;

    /// <summary>
    /// False until AnimateMenuOpen finishes, so InputBlocked holds for the whole opening animation.
    /// </summary>
    protected bool AllowInput;

    /// <summary>
    /// The chat-disabled state saved in Init and put back in OnPop.
    /// </summary>
    protected bool previousChatBlockedValue;

    public float fadeDelay;
    public float fadeSpeed;

    protected Delegate ResultsDelegate;
    protected InputDelegate InputResultsDelegate;

    private InitData MenuInitData;
    protected LayoutData.HelpButtonDelegate HelpDelegate;

    protected string fullMessage;

    /// <summary>
    /// Static, so this one flag is shared by every dialog instance.
    /// </summary>
    private static bool _showingDialog = false;
    public static bool ShowingDialog
    {
        get { return _showingDialog; }
        protected set { _showingDialog = value; }
    }

    public override bool InputBlocked
    {
        get
        {
            // When Button0 is hidden (no button 0 text), the dialog reports input as blocked, and
            // OnControllerEvent then ignores even the back button.
            return !Button0.gameObject.activeSelf || !AllowInput;
        }
    }	

    public delegate void Delegate(int results);
    public delegate void InputDelegate(int results, string input);

    /// <summary>
    /// The result a button gives, by its place: 0 for button 0 (left) and 1 for button 1 (right).
    /// The dialogs name them after their labels, so each has several names.
    /// </summary>
    public enum Results
    {
        VALUE_1 = 0,
        DECLINE = 0,
        Success = 0,

        VALUE_2 = 1,
        Button02 = 1,
        CONFIRM = 1,
        OK = 1,
        Yes = 1,
        Cancel = 1,
    }

    /// <summary>
    /// The confirm (right-hand) button's result.
    /// </summary>
    public const int OK_RESULT = (int)Results.OK;

    /// <summary>
    /// Runs on GWGameState rather than on the caller. Yielding the returned Coroutine waits until
    /// the push has finished.
    /// </summary>
    public static Coroutine ShowMessage(string title, string message, string button0Text = "[OK]", string button1Text = null, Delegate resultsDelegate = null, LayoutData layoutData = null, InputDelegate inputResultsDelegate = null, GWMenuSystem menuSystem = null)
    {
        return GWGameState.Inst.StartCoroutine(ShowMessageDialog(title, message, button0Text, button1Text, resultsDelegate, false, layoutData, inputResultsDelegate, menuSystem));
    }

    /// <summary>
    /// ShowMessage for a callback that takes the result as an enum, such as Results.
    /// </summary>
    public static Coroutine ShowMessage<TResults>(string title, string message, string button0Text, string button1Text, System.Action<TResults> resultsDelegate) where TResults : System.Enum
    {
        // Converts the int through Enum.ToObject, which does not check that the value is defined.
        // A dismissal's -1 therefore reaches the callback as an enum value with no named member.
        return ShowMessage(title, message, button0Text, button1Text, delegate(int results) { resultsDelegate((TResults)System.Enum.ToObject(typeof(TResults), results)); });
    }

    public static Coroutine ShowError(string title, string message, string button0Text = "[OK]", string button1Text = null, Delegate resultsDelegate = null, LayoutData layoutData = null, InputDelegate inputResultsDelegate = null, GWMenuSystem menuSystem = null)
    {
        // Same as ShowMessage, except that with no menuSystem given the dialog goes to
        // ErrorMenuSystem.
        return GWGameState.Inst.StartCoroutine(ShowMessageDialog(title, message, button0Text, button1Text, resultsDelegate, true, layoutData, inputResultsDelegate, menuSystem));
    }

    protected static IEnumerator ShowMessageDialog(string title, string message, string button0Text, string button1Text, Delegate resultsDelegate, bool isError, LayoutData layoutData, InputDelegate inputResultsDelegate, GWMenuSystem menuSystem)
    {
        if (menuSystem == null)
        {
            // Errors go to the error menu system and everything else to the popup system, unless
            // the caller names one.
            menuSystem = isError ? GWMenuSuperSystem.Inst.ErrorMenuSystem : GWMenuSuperSystem.Inst.PopupMenuSystem;
        }

        InitData menuInit = new InitData(title, message, button0Text, button1Text, resultsDelegate, layoutData, inputResultsDelegate);

        // A null layout gets the generic prefab, the same as DialogTypes.Generic.
        if (layoutData != null)
        {
            if (layoutData.DialogType == LayoutData.DialogTypes.Generic)
            {
                yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageDialogPrefab, null, false, false, menuInit);
            }
            else if (layoutData.DialogType == LayoutData.DialogTypes.News)
            {
                yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageNewsPrefab, null, false, false, menuInit);
            }
            else if (layoutData.DialogType == LayoutData.DialogTypes.Callout)
            {
                yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageCalloutPrefab, null, false, false, menuInit);
            }
            else if (layoutData.DialogType == LayoutData.DialogTypes.CenteredCallout)
            {
                yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageCenteredCalloutPrefab, null, false, false, menuInit);
            }
            else
            {
                yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageInputPrefab, null, false, false, menuInit);
            }
        }
        else
        {
            yield return menuSystem.PushMenu(GWMenuSuperSystem.Inst.MessageDialogPrefab, null, false, false, menuInit);
        }
    }

    // Shows a message that will close after a specified amount of time has passed
    public static Coroutine ShowTimedMessage(string title, string message, float maxDisplayTime = 15.0f, string button0Text = "[OK]", string button1Text = null, Delegate resultsDelegate = null, LayoutData layoutData = null, bool isError = false, InputDelegate inputResultsDelegate = null, GWMenuSystem menuSystem = null)
    {
        return GWGameState.Inst.StartCoroutine(ShowTimedMessageDialog(title, message, maxDisplayTime, button0Text, button1Text, resultsDelegate, isError, layoutData, inputResultsDelegate, menuSystem));
    }

    protected static IEnumerator ShowTimedMessageDialog(string title, string message, float maxDisplayTime, string button0Text, string button1Text, Delegate resultsDelegate, bool isError, LayoutData layoutData, InputDelegate inputResultsDelegate, GWMenuSystem menuSystem)
    {
        // Captured by the delegate below. Once the dialog reports any result, the countdown loop
        // stops.
        bool userResponded = false;

        if (menuSystem == null)
        {
            menuSystem = isError ? GWMenuSuperSystem.Inst.ErrorMenuSystem : GWMenuSuperSystem.Inst.PopupMenuSystem;
        }

        // Combined with the caller's delegate, so both run. If resultsDelegate was null, the
        // combination is just this handler.
        resultsDelegate += delegate
        {
            userResponded = true;
        };

        yield return GWGameState.Inst.StartCoroutine(ShowMessageDialog(title, message, button0Text, button1Text, resultsDelegate, isError, layoutData, inputResultsDelegate, menuSystem));

        // The countdown assumes the new dialog is now on top of this menu system. If the top menu
        // is not a MessageDialog, there is no countdown and no timeout.
        MessageDialog messageDialog = menuSystem.GetTopMenu() as MessageDialog;

        if (messageDialog == null)
        {
            yield break;
        }

        // The deadline is measured in server time. For example, a maxDisplayTime of 15 gives a
        // deadline 15 seconds after ServerTime at this moment.
        DateTime finishTime = new DateTime(GWGameState.Inst.ServerTime.Ticks);
        finishTime = finishTime.AddSeconds(maxDisplayTime);
        while (!userResponded)
        {
            TimeSpan timeDifference = finishTime - GWGameState.Inst.ServerTime;
            // The loop stops when the dialog object is gone, it has no Message label, or the
            // deadline has passed.
            if (messageDialog == null || messageDialog.Message == null || timeDifference.TotalSeconds <= 0)
            {
                break;
            }

            string timeString;
            // Remaining times of an hour or more use the abbreviated format, and shorter times use
            // the short format.
            if (timeDifference.TotalHours >= 1)
            {
                timeString = HelperFunctions.TimeSpanToAbbreviatedTimePeriodString(timeDifference);
            }
            else
            {
                timeString = HelperFunctions.TimeSpanToShortTimePeriodString(timeDifference);
            }

            // The title and message are passed again as text ids, with the remaining time as a
            // format argument, so their entries can show the countdown.
            messageDialog.Title.TextId(title, new object[] { timeString });
            messageDialog.Message.TextId(message, new object[] { timeString });
            yield return HelperFunctions.WaitOneSecond;
        }

        // Waits to the end of the frame before checking whether the user has answered.
        yield return HelperFunctions.waitForEndOfFrame;

        // On a timeout the dialog closes and reports -1. That call also runs the handler above
        // that sets userResponded.
        if (!userResponded && messageDialog != null)
        {
            yield return GWGameState.Inst.StartCoroutine(messageDialog.CallResultsDelegateAfterPopping(-1));
        }
    }

    public static void DismissDialog()
    {
        // A dialog on the error menu system takes priority over one on the popup system. Only the
        // top menu of each is checked.
        MessageDialog dialog = GWMenuSuperSystem.Inst.ErrorMenuSystem.GetTopMenu() as MessageDialog;
        if (dialog == null)
        {
            dialog = GWMenuSuperSystem.Inst.PopupMenuSystem.GetTopMenu() as MessageDialog;
        }

        if (dialog != null)
        {
            GWMaster.Inst.StartCoroutine(dialog.CallResultsDelegateAfterPopping(-1));
        }
    }

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        // Anything other than an InitData is stored as null, and OnPush then skips Init.
        MenuInitData = menuData as InitData;
    }

    protected virtual void Init(string title, string message, string button0Text, string button1Text, Delegate resultsDelegate, LayoutData layoutData, InputDelegate inputResultsDelegate)
    {
        // Chat is deactivated only when it is active and this dialog is not itself in the chat
        // menu system.
        if (ChatMenu.IsChatActive && GWMenuSuperSystem.Inst.ChatMenu != null && MenuSystem != GWMenuSuperSystem.Inst.ChatMenuSystem)
        {
            GWMenuSuperSystem.Inst.ChatMenu.OnDeactivated();
        }

        if (layoutData == null)
        {
            Debug.LogWarning("Layout Data is null for MessageDialog, this may break things!");
        }

        // The previous value is saved before chat is forced off, and OnPop restores it.
        previousChatBlockedValue = GWMenuSystem.DisableChatMenu;
        GWMenuSystem.DisableChatMenu = true;

        // A string longer than 1000 characters is cut to its first 1000 plus "...". For example,
        // 1200 characters become 1003.
        if (message.Length >= 1000)
        {
            message = message.Substring(0, 1000) + "...";
        }

        //Localize TextIds
        Title.TextId(GetColoredString(title, this.TitleLabelColourString));
        Message.TextId(GetColoredString(message, this.MessageLabelColourString));
        Button0.Label.TextId(button0Text);
        ResultsDelegate = resultsDelegate;
        InputResultsDelegate = inputResultsDelegate;

        if (layoutData != null)
        {
            HelpDelegate = layoutData.HelpDelegate;
            if (HelpDelegate != null && HelpButton != null)
            {
                HelpButton.gameObject.SetActive(true);
            }

            Title.alignment = layoutData.TextAlignment;
            Message.alignment = layoutData.TextAlignment;
            Message.color = layoutData.MessageColor;
        }

        // With no button 0 text, both buttons are hidden. With no button 1 text, Button0 moves to
        // the centre unless the layout is left-aligned. Otherwise the two buttons are spread to
        // either side by ButtonsXPos.
        if (string.IsNullOrEmpty(button0Text))
        {
            Button0.gameObject.SetActive(false);
            Button1.gameObject.SetActive(false);
        }
        else if (string.IsNullOrEmpty(button1Text))
        {
            Button1.gameObject.SetActive(false);

            if (layoutData == null || layoutData.TextAlignment != NGUIText.Alignment.Left)
            {
                Button0.transform.localPosition = Vector3.zero;
            }
        }
        else
        {
            Button0.transform.localPosition = new Vector3(-ButtonsXPos, 0);
            Button1.transform.localPosition = new Vector3(ButtonsXPos, 0);
            Button1.Label.TextId(button1Text);
        }

        if (layoutData != null)
        {
            if (Subtitle != null)
            {
                // Callout types show the subtitle only when it is non-empty, and then they hide
                // the divider. Other types always pass the subtitle to the label.
                if (layoutData.DialogType == LayoutData.DialogTypes.Callout || layoutData.DialogType == LayoutData.DialogTypes.CenteredCallout)
                {
                    if (!string.IsNullOrEmpty(layoutData.Subtitle))
                    {
                        Subtitle.TextId(layoutData.Subtitle);
                        Subtitle.color = layoutData.SubTitleColor;
                        Subtitle.gameObject.SetActive(true);
                        if (Divider != null)
                        {
                            Divider.gameObject.SetActive(false);
                        }
                    }
                }
                else
                {
                    Subtitle.TextId(layoutData.Subtitle);
                }
                Subtitle.alignment = layoutData.TextAlignment;
            }

            // A currency cost replaces Button1's text label with the currency display.
            if (layoutData.CurrencyCost != null)
            {
                this.Button1.SetCurrencies(layoutData.CurrencyCost.ToArray());
                this.Button1.Label.gameObject.SetActive(false);
            }

            bool subtextUsed = false;
            if (CustomMessage != null && !string.IsNullOrEmpty(layoutData.SubMessage))
            {
                CustomMessage.TextId(GetColoredString(layoutData.SubMessage, "[FFFFFF]"));
                CustomMessage.gameObject.SetActive(true);
                CustomMessage.alignment = layoutData.TextAlignment;
                subtextUsed = true;
            }

            // With no sub-message shown, the message label grows to height 200 and moves to y 68
            // to take up the space.
            if (!subtextUsed)
            {
                this.Message.height = 200;
                this.Message.transform.localPosition = new Vector3(this.Message.transform.localPosition.x, 68, this.Message.transform.localPosition.z);
            }

            // Overrides the button 0 label text. Whether the button shows is still decided by
            // button0Text above.
            if (!string.IsNullOrEmpty(layoutData.Button0))
            {
                Button0.Label.TextId(layoutData.Button0);
            }

            if (ForegroundImageTexture != null && layoutData.CalloutLink != null)
            {
                // The callout is fitted to its widget only after its texture has loaded.
                this.ForegroundImageTexture.SetTextureName(layoutData.CalloutLink.Value.FileName, layoutData.CalloutLink.Value.FileBase, false, true, default(Rect), () =>
                {
                    ForegroundImageTexture.FitInWidget(layoutData.CalloutLink.Value.FileName, layoutData.CalloutLink.Value.FileBase, layoutData.CalloutHorizontalAnchor, layoutData.CalloutVerticalAnchor);
                }, false);
            }

            if (ForegroundImageTexture != null && layoutData.CalloutScaleModifier != 1)
            {
                ForegroundImageTexture.transform.localScale = new Vector2(layoutData.CalloutScaleModifier, layoutData.CalloutScaleModifier);
            }
        }
        else if (Subtitle != null)
        {
            Subtitle.text = string.Empty;
        }

        // ShowingDialog is set straight away. Input stays off until the animation finishes.
        StartCoroutine(AnimateMenuOpen(layoutData));

        ShowingDialog = true;
    }

    protected virtual IEnumerator AnimateMenuOpen(LayoutData layoutData)
    {
        // The content is hidden and both textures are set transparent. The background sprite then
        // grows from zero height over 0.5 seconds.
        contentHolder.gameObject.SetActive(false);

        if (this.BackgroundTexture != null)
        {
            BackgroundTexture.alpha = 0.0f;
        }

        if (this.ForegroundImageTexture != null)
        {
            ForegroundImageTexture.alpha = 0.0f;
        }

        iTween.ScaleFrom(BackgroundSprite.gameObject, new Vector3(1f, 0f, 0f), 0.5f);

        yield return new WaitForSeconds(fadeDelay);

        // The background fades in only once its texture has loaded and been cut to ScreenWidget.
        // The content fade does not wait for it.
        if (this.BackgroundTexture != null && layoutData.BackgroundLink != null)
        {
            GWTextureManager.Inst.LoadTexture(layoutData.BackgroundLink.Value.FileName, null, null, false, false, default(Rect), () =>
            {
                HelperFunctions.SetTextureCutout(new UITexture[1] { BackgroundTexture }, ScreenWidget, layoutData.BackgroundLink.Value.FileName, layoutData.BackgroundLink.Value.FileBase);
                BackgroundTexture.FadeWidget(0.0f, 1.0f, fadeSpeed);
            }, true);
        }
        if (this.ForegroundImageTexture != null)
        {
            ForegroundImageTexture.FadeWidget(0.0f, 1.0f, fadeSpeed);
        }

        contentHolder.gameObject.SetActive(true);
        // The content is shown, its fade is awaited and a tenth of a second passes before input is
        // allowed.
        yield return contentHolder.FadeWidget(0.0f, 1.0f, fadeSpeed);
        yield return HelperFunctions.WaitTenthSecond;

        AllowInput = true;
    }

    protected string GetColoredString(string locId, string textColor = "[000000]")
    {
        // Looks up the localized entry and puts the colour tag in front unless the entry already
        // begins with "[". For example, "Hello" with "[FFFFFF]" becomes "[FFFFFF]Hello".
        string entry = LocalizationMgr.Inst.GetEntry(locId);
        if (!entry.StartsWith("["))
        {
            entry = textColor + entry;
        }
        return entry;
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // While input is blocked, every event is reported as handled and ignored.
        if (InputBlocked)
        {
            return true;
        }

        if (controllerEvent.IsBackButton)
        {
            // The back button closes the dialog with -1, the same as a timeout or DismissDialog.
            GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(-1));
        }
        else if (controllerEvent.IsPressedEvent && controllerEvent.Button == GameController.Buttons.LeftStickClick)
        {
            CallHelpDelegate();
        }
        else
        {
            // Only events other than back and the left-stick help press reach the base handler.
            return base.OnControllerEvent(controllerEvent);
        }

        return true;
    }

    public override void OnPush()
    {
        // Init runs only if InitialiseMenuData stored an InitData first.
        if (MenuInitData != null)
        {
            Init(MenuInitData.Title, MenuInitData.Message, MenuInitData.Button0Text, MenuInitData.Button1Text, MenuInitData.ResultsDelegate, MenuInitData.LayoutData, MenuInitData.InputResultsDelegate);
        }
    }

    public override void OnPop()
    {
        base.OnPop();

        // Restores chat to the state saved in Init and clears ShowingDialog.
        GWMenuSystem.DisableChatMenu = previousChatBlockedValue;
        previousChatBlockedValue = false;
        ShowingDialog = false;
    }

    protected virtual IEnumerator CallResultsDelegateAfterPopping(int result)
    {
        // The dialog is popped if it is on top, and otherwise removed from wherever it sits. The
        // delegate runs only after the dialog is gone, so anything the delegate pushes lands on
        // the remaining stack.
        if (MenuSystem.GetTopMenu() == this)
        {
            yield return MenuSystem.PopActiveMenu(true);
        }
        else
        {
            yield return MenuSystem.RemoveMenu(this);
        }

        if (ResultsDelegate != null)
        {
            ResultsDelegate(result);
        }
    }

    public void OnButtonConfirm()
    {
        // Confirm reports 1 and cancel reports 0, which match the two values in Results.
        GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(1));
    }

    public void OnButtonCancel()
    {
        GWMaster.Inst.StartCoroutine(CallResultsDelegateAfterPopping(0));
    }

    /// <summary>
    /// Only does something when the layout supplied a HelpDelegate.
    /// </summary>
    public void CallHelpDelegate()
    {
        if (HelpDelegate != null)
        {
            HelpDelegate();
        }
    }
}

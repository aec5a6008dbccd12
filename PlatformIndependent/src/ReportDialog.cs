/*
 * Shows a modal for reporting another player. ShowReportPlayerDialog packs the title, player name,
 * name code, options and callback into InitData and pushes the dialog. InitialiseMenuData then
 * builds one button per option. Picking an option cross-fades the options group out and a
 * confirmation group in. Confirming removes the dialog and sends a "report_user" action, while the
 * back button returns to the options or closes the dialog. The results delegate gets -1 when the
 * dialog closes without reporting, 0 when the report request fails and 1 when it succeeds.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ReportDialog : GWMenu
{
    // Const.
    public int MaxOptions = 4;

    // Editor fields.
    public UILabel Title;
    public UILabel Subtitle;
    public GWButton OptionPrefab;
    public GWSizer OptionSizer;

    // Misc.
    public UISprite BackgroundSprite;
    public UIWidget contentHolder;
    public float fadeDelay;
    public float fadeSpeed;
    public UIWidget ReportOptionsGroup;
    public UIWidget ReportConfirmationGroup;
    public GWMenuElement ReportConfirmationGroupInitialSelectedElement;
    public UILabel ReportConfirmationLabel;

    // Properties
    public override bool InputBlocked { get { return base.InputBlocked || !AllowInput; } }

    // State.
    private static bool _showingDialog = false;
    /// <summary>
    /// An existing entry at an index is reused for that option; otherwise a new button is
    /// instantiated under OptionSizer.
    /// </summary>
    protected System.Collections.Generic.List<GWButton> ReportOptions = new System.Collections.Generic.List<GWButton>();  // Buttons that are part of the options scroller
    protected MessageDialog.Delegate ResultsDelegate = null;
    /// <summary>
    /// InputBlocked includes !AllowInput, so controller events are swallowed until the open
    /// animation ends and for the whole of each cross-fade.
    /// </summary>
    protected bool AllowInput = false;
    protected bool DisplayingReportConfirmation = false;
    private string ReportedPlayerName = "";
    private string ReportedPlayerNameCode = "";
    private ReportOption[] ReportOptionsData;
    /// <summary>
    /// Selection saved when the confirmation opens and restored when it is cancelled.
    /// </summary>
    private GWMenuElement ReportGroupSelectedElement;

    /// <summary>
    /// Holds the chosen option's index in ReportOptionsData, not its Type, and is sent as
    /// ReportCategoryId.
    /// </summary>
    private int ReportCategoryTypeId;

    /// <summary>
    /// The backing field is static, so the flag is shared by every ReportDialog. It is set at the
    /// end of a successful InitialiseMenuData and cleared after either exit path removes the menu.
    /// </summary>
    public static bool ShowingDialog {
        get { return _showingDialog; }
        protected set { _showingDialog = value; }
    }

    public class InitData : GWMenuData
    {
        public string Title;
        public string Message;
        public string PlayerName;
        public string PlayerNameCode;
        public ReportOption[] ReportOptions;
        public MessageDialog.Delegate ResultsDelegate;
        public InitData(string title, string message, string name, string nameCode, ReportOption[] reportOptions, MessageDialog.Delegate resultsDelegate) {
            Title = title;
            Message = message;
            PlayerName = name;
            PlayerNameCode = nameCode;
            ReportOptions = reportOptions;
            ResultsDelegate = resultsDelegate;
        }
    }

    public class ReportOption
    {
        public int Type;   // 0, 1, 2, ...
        public string SpriteName;
        public ReportOption(int type, string spriteName) {
            Type = type;
            SpriteName = spriteName;
        }
    }

    // Friend Report Sub-Type Data
    public struct OptionData
    {
        public string Label;
        public string SpriteName;

        /// <summary>
        /// The label is a localisation id built from the option's Type, such as
        /// "[REPORT_OPTION_03]" for type 3.
        /// </summary>
        public OptionData (ReportOption reportOption) {
            Label = ReportTypeToString(reportOption.Type);
            SpriteName = reportOption.SpriteName;
        }
    }

    #region EntryPoints
    /// <summary>
    /// With no menu system given, the dialog goes on the popup menu system. With no options given,
    /// it uses the game's feature options. Only the title is localised here, with the player name
    /// as its argument; the subtitle is passed on as a text id.
    /// </summary>
    public static Coroutine ShowReportPlayerDialog(string playerName, string reportedPlayerNameCode, ReportOption[] reportOptions = null, GWMenuSystem menuSystem = null, MessageDialog.Delegate resultsDelegate = null)
    {
        if (menuSystem == null) {
            menuSystem = GWMenuSuperSystem.Inst.PopupMenuSystem; // Stay on top.
        }

        if (reportOptions == null) {
            reportOptions = GWGameState.Inst.Features.ReportOptions;
        }

        ReportDialog.InitData initData = new ReportDialog.InitData(LocalizationMgr.GetText("[REPORT_PLAYER_TITLE]", playerName), "[REPORT_PLAYER_SUBTITLE]", playerName, reportedPlayerNameCode, reportOptions, resultsDelegate);
        return menuSystem.PushMenu(GWMenuSuperSystem.Inst.ReportDialogMenuPrefab, null, false, false, initData);
    }
    #endregion

    public override void InitialiseMenuData(GWMenuData menuData)
    {
        ReportDialog.InitData initData = menuData as ReportDialog.InitData;
        // Missing data, an empty option list or an empty name code leaves nothing to report, so
        // the dialog closes at once. The delegate is stored first so that CloseMenu can still hand
        // -1 to the caller.
        if (initData == null || initData.ReportOptions == null || initData.ReportOptions.Length == 0 || string.IsNullOrEmpty(initData.PlayerNameCode)) {
            if (initData != null) {
                ResultsDelegate = initData.ResultsDelegate;
            }
            CloseMenu();
            return;
        }

        // Start on the options group, with the confirmation group fully transparent.
        ReportOptionsGroup.alpha = 1f;
        ReportConfirmationGroup.alpha = 0f;
        ReportOptionsData = initData.ReportOptions;
        
        Title.TextId(initData.Title);
        Subtitle.TextId(initData.Message);
        ReportedPlayerName = initData.PlayerName;
        ReportedPlayerNameCode = initData.PlayerNameCode;
        ResultsDelegate = initData.ResultsDelegate;

        // Options.
        OptionData[] reportOptionsData = new OptionData[ReportOptionsData.Length];
        for (int i = 0; i < reportOptionsData.Length; ++i) {
            reportOptionsData[i] = new OptionData(ReportOptionsData[i]);
        }

        // MaxOptions caps the number of buttons. Options past it still get OptionData but no
        // button.
        int numOptions = Mathf.Min(ReportOptionsData.Length, MaxOptions);

        GWButton previousbuttonController = null;
        // Each button links to the previous one with DPadLeft. The call after the loop links the
        // last button back to the first with DPadRight, closing the chain into a ring.
        for (int i = 0; i < numOptions; ++i) {
            GWButton button = ReportOptions.Count > i && ReportOptions[i] != null ? ReportOptions[i] : OptionSizer.gameObject.InstantiateChild<GWButton>(OptionPrefab);
            button.Init(this);
            button.Label.TextId(reportOptionsData[i].Label);
            button.Icon.spriteName = reportOptionsData[i].SpriteName;

            // Passes the loop index, which the click handler later uses to index
            // ReportOptionsData.
            SetOptionDelegate(ref button, i);

            if (previousbuttonController) {
                HelperFunctions.LinkControllerButtons(button, previousbuttonController, GameController.Buttons.DPadLeft);
            }
            ReportOptions.Add(button);
            previousbuttonController = button;
        }
        //last option needs to link back to first option
        HelperFunctions.LinkControllerButtons(previousbuttonController, ReportOptions[0], GameController.Buttons.DPadRight);

        // The sizer refresh is deferred to the end of the frame, after the new buttons have been
        // added.
        HelperFunctions.DoActionAtEndOfFrame(OptionSizer.ForceRefresh);
        InitialSelectedElement = ReportOptions[0];
        SelectedElement = InitialSelectedElement;
        ShowingDialog = true;
    }

    public override void OnPush()
    {
        StartCoroutine(AnimateMenuOpen());
    }

    public override void CloseMenu()
    {
        // Leaving without a report hands -1 to the delegate once the menu has been removed.
        CallResultsDelegateAfterPopping(-1);
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        if (InputBlocked) {
            return true;
        }
        
        if (controllerEvent.IsBackButton) {

            // Back from the confirmation returns to the options; back from the options closes the
            // dialog.
            if (DisplayingReportConfirmation)
                CancelReportPlayer();
            else
                CloseMenu();
            return true;
        }
        
        return base.OnControllerEvent(controllerEvent);
    }

    #region Report Controls
    private void SetOptionDelegate(ref GWButton btn, int optionResult)
    {
        // The closure captures the optionResult parameter of this call, so each button keeps its
        // own index.
        EventDelegate.Set(btn.OnClick, delegate () {
            DisplayReportConfirmation(optionResult);
        });
    }

    private void DisplayReportConfirmation(int optionResult)
    {
        DisplayingReportConfirmation = true;
        ReportCategoryTypeId = optionResult;
        ReportGroupSelectedElement = SelectedElement;

        // The confirmation text names the player and shows the chosen option's localised label,
        // coloured with COLOR_DEFEAT.
        ReportConfirmationLabel.TextId("[REPORT_CONFIRMATION]", ReportedPlayerName, HelperFunctions.ColourString(HelperFunctions.COLOR_DEFEAT, LocalizationMgr.GetText(ReportTypeToString(ReportOptionsData[optionResult].Type)), false));
        SwapDisplays(ReportOptionsGroup, ReportConfirmationGroup, ReportConfirmationGroupInitialSelectedElement);
    }
    #endregion

    #region Display Swapping
    private Coroutine SwapDisplays(UIWidget fadeOutGroup, UIWidget fadeInGroup, GWMenuElement selectedElementOnComplete, float duration = 0.15f)
    {
        return GWGameState.Inst.StartCoroutine(SwapDisplaysAsync(fadeOutGroup, fadeInGroup, selectedElementOnComplete, duration));
    }

    /// <summary>
    /// The new selection is applied between the fade-out and the fade-in. Input comes back only
    /// when the fade-in ends, about 0.3 seconds later with the default 0.15 per fade.
    /// </summary>
    private IEnumerator SwapDisplaysAsync(UIWidget fadeOutGroup, UIWidget fadeInGroup, GWMenuElement selectedElementOnComplete, float duration = 0.15f)
    {
        AllowInput = false;

        yield return HelperFunctions.FadeWidget(fadeOutGroup, fadeOutGroup.alpha, 0f, duration);
    
        SelectedElement = selectedElementOnComplete;
        yield return HelperFunctions.FadeWidget(fadeInGroup, fadeInGroup.alpha, 1f, duration);

        AllowInput = true;
    }
    #endregion

    #region Button Events
    public void DoReportPlayer() {
        ReportPlayerConfirm(1);
    }

    public void CancelReportPlayer() {
        ReportPlayerConfirm(0);
    }

    /// <summary>
    /// Any value other than 1 counts as a cancel: it leaves the confirmation, fades back to the
    /// options and restores the saved selection.
    /// </summary>
    private void ReportPlayerConfirm(int result) {
        //result == 1 for report
        if (result == 1) {         
            // The report coroutine runs on GWGameState.Inst under a loading screen, because the
            // coroutine removes this menu before it sends the request.
            GWMenuSuperSystem.Inst.DoWithLoadingScreen(GWGameState.Inst.StartCoroutine(ReportPlayer()));
        } else {
            DisplayingReportConfirmation = false;
            SwapDisplays(ReportConfirmationGroup, ReportOptionsGroup, ReportGroupSelectedElement);
        }
    }

    private IEnumerator ReportPlayer() {
        // The menu is popped when it is on top and removed from the stack otherwise, the same way
        // CallResultsDelegateAfterPoppingAsync does it.
        if (MenuSystem.GetTopMenu() == this) {
            yield return MenuSystem.PopActiveMenu();
        }
        else {
            yield return MenuSystem.RemoveMenu(this);
        }

        var reportArgs = new Dictionary<string, object>();
        reportArgs.Add("ReportedPlayerNameCode", ReportedPlayerNameCode);
        reportArgs.Add("ReportCategoryId", ReportCategoryTypeId);

        var simpleLoader = GWSimpleLoader.Inst;

        // The handler is attached only while this action loads and is detached afterwards, so it
        // does not see errors from other loader actions.
        simpleLoader.OnError += CheckForReportError;
        yield return GWSimpleLoader.LoadAction("report_user", reportArgs);
        simpleLoader.OnError -= CheckForReportError;

        ShowingDialog = false;

        if (ResultsDelegate != null) {
            // GetFailed picks the result: 0 if the request failed, 1 otherwise.
            int resultCode = simpleLoader.GetFailed() ? 0 : 1;
            ResultsDelegate(resultCode);
        }
    }
    #endregion

    #region Error Checking
    /// <summary>
    /// Returns true only for the already-reported error, after showing its own error dialog. Any
    /// other error returns false and is left to the loader.
    /// </summary>
    private bool CheckForReportError(string error)
    {

        if (error.Contains("[USER_ALREADY_REPORTED]")) {
            string titleId = "[ERROR]";
            string messageId = "[USER_ALREADY_REPORTED]";

            GWMenuSystem menuSystem = MenuSystem;

            MessageDialog.ShowError(titleId, messageId, "[OK]", null, null, null, null, menuSystem);

            // Stop the GWSimpleLoader from displaying the response status.
            return true;
        }
        return false;
    }
    #endregion


    #region Cleanup
    protected Coroutine CallResultsDelegateAfterPopping(int result)
    {
        // Hosted on GWGameState.Inst rather than on this menu, because the coroutine removes this
        // menu before it calls the delegate.
        return GWGameState.Inst.StartCoroutine(CallResultsDelegateAfterPoppingAsync(result));
    }

    protected virtual IEnumerator CallResultsDelegateAfterPoppingAsync(int result)
    {
        if (MenuSystem.GetTopMenu() == this) {
            yield return MenuSystem.PopActiveMenu();
        }
        else {
            yield return MenuSystem.RemoveMenu(this);
        }

        // Cleared before the delegate runs, so a callback that checks ShowingDialog sees no dialog
        // open.
        ShowingDialog = false;

        if (ResultsDelegate != null) {
            ResultsDelegate(result);
        }
    }
    #endregion

    #region Animations
    protected virtual IEnumerator AnimateMenuOpen()
    {
        // Content is hidden and the background collapsed to zero height and depth. The background
        // is then scaled back up with an ease-out sine while the coroutine waits fadeDelay.
        contentHolder.gameObject.SetActive(false);
        BackgroundSprite.transform.localScale = new Vector3(1.0f, 0.0f, 0.0f);
        HelperFunctions.ScaleTransform(BackgroundSprite.transform, 1.0f, fadeDelay, -1.0f, iTween.EaseType.easeOutSine, null, null, null);

        yield return new WaitForSeconds(fadeDelay);

        contentHolder.gameObject.SetActive(true);
        // The content fades in over fadeSpeed, and input is enabled only after a further tenth of
        // a second.
        yield return HelperFunctions.FadeWidget(contentHolder, 0.0f, 1.0f, fadeSpeed);

        yield return HelperFunctions.WaitTenthSecond;        
        AllowInput = true;
    }
    #endregion

    public static string ReportTypeToString(int type)
    {
        // D2 pads to at least two digits: 7 gives "[REPORT_OPTION_07]", 12 gives
        // "[REPORT_OPTION_12]" and 123 gives "[REPORT_OPTION_123]".
        return "[REPORT_OPTION_" + type.ToString("D2") + "]";
    }
}

/*
 * Shows download progress as a percentage, an MB count and a fill bar, read each frame from either
 * a Port.URLLoader or a UnityWebRequestAsyncOperation handed in through InitData.
 * InitialiseMenuData copies the source and sizes. OnPush resets the bar and sets Initialized, and
 * only after that does Update, through UpdateLoaderProgress, feed values into
 * UpdateLoaderProgressManual. When the source reports completion the menu sets CanClose and may
 * fade itself out through RemoveMenu. While it shows a notification over a loading menu it hides
 * that menu's hint or loading text, and OnPop can turn that text back on.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.Networking;

public class DownloadingNotificationMenu : GWMenu
{
    public UILabel DownloadProgressLabel;
    public UILabel DownloadSizeLabel;
    public GameObject NotificationParent;
    public UISprite DownloadBar;
    public UISprite Spinner;
    public UISprite SpinnerLoader;
    public GameObject StandaloneParts;
    /// <summary>
    /// When both sources are set, UpdateLoaderProgress reads this loader and ignores
    /// ActiveAssetBundleRequest.
    /// </summary>
    public Port.URLLoader DownloadingLoader;
    public UnityWebRequestAsyncOperation ActiveAssetBundleRequest;

    /// <summary>
    /// Stays false until OnPush, so neither progress method writes to the labels or bar before the
    /// menu is pushed.
    /// </summary>
    private bool Initialized = false;
    private bool ShowNotification = false;
    /// <summary>
    /// Size in bytes of this one download; when it is zero the MB label stays empty in both
    /// progress branches.
    /// </summary>
    private long DownloadByteSize;

    /// <summary>
    /// Set by RemoveMenu so the fade and removal are scheduled once; OnPush clears both flags.
    /// </summary>
    public bool Closing = false;
	public bool CanClose = false;

    /// <summary>
    /// Bytes per megabyte (1024 * 1024), used to turn byte counts into the MB label.
    /// </summary>
    public const float BYTES_TO_MB = 1048576f;

    public override void InitialiseMenuData(GWMenuData menuData)
    {
		InitData initData = menuData as InitData;
		if (initData != null)
		{
			DownloadingLoader = initData.DownloadingLoader;
            ActiveAssetBundleRequest = initData.ActiveAssetBundleRequest;
            // Disabling the component stops Unity calling Update, so a manually controlled menu
            // changes only when the caller invokes UpdateLoaderProgressManual.
            enabled = !initData.ManuallyControlled;
            DownloadByteSize = initData.DownloadByteSize;
            ShowNotification = initData.ShowNotification;
        }
	}

    public override void OnPush()
    {
        CanClose = false;
		Closing = false;
        base.OnPush();
        DownloadBar.fillAmount = 0f;
        Initialized = true;
        // The notification part is shown only when InitData asked for it.
        NotificationParent.gameObject.SetActive(ShowNotification);
        UpdateStandaloneParts();
    }

    public override void OnPop()
    {
        base.OnPop();
        GWMenuSuperSystem guiMan = GWMenuSuperSystem.Inst;
        LoadingInitialMenu loadingInitialMenu = guiMan.LoadingMenuSystem.FindMenuByType(typeof(LoadingInitialMenu)) as LoadingInitialMenu;
        LoadingPopup loadingMenu = guiMan.PrimaryMenuSystem.FindMenuByType(typeof(LoadingPopup)) as LoadingPopup;
        // This lookup runs after base.OnPop. The hint and loading text are restored only when no
        // DownloadingNotificationMenu that shows a notification is found in the popup system.
        DownloadingNotificationMenu notificationMenu = guiMan.PopupMenuSystem.FindMenuByType(typeof(DownloadingNotificationMenu)) as DownloadingNotificationMenu;
        //If we succesfully closed the notification menu, we don't want to disable the hint label in the loading scene
        if (notificationMenu == null || !notificationMenu.ShowNotification)
        {
            if (loadingInitialMenu != null)
                loadingInitialMenu.HintLabel.gameObject.SetActive(true);
            if (loadingMenu != null)
                loadingMenu.LoadingText.gameObject.SetActive(true);
        }
    }

    public override bool OnControllerEvent(ControllerEvent controllerEvent)
    {
        // Returns false so controller input is never consumed and passes on.
        return false;
    }

    public void Update()
    {
        UpdateLoaderProgress();
    }

    /// <summary>
    /// Polls the active source once per frame, turns its progress into a 0..1 value across the
    /// whole batch tracked by GWAssetManager when it has a total, and closes or signals completion
    /// when the source finishes.
    /// </summary>
    private void UpdateLoaderProgress()
    {
        if (Initialized)
        {
            bool downloadDone = true;
            // Uses this download's size unless the asset manager has a positive batch total, which
            // takes over for the MB figures.
            double totalDownloadSize = DownloadByteSize;
            if (GWAssetManager.Inst != null && GWAssetManager.Inst.TotalDownloadSize > 0)
            {
                totalDownloadSize = GWAssetManager.Inst.TotalDownloadSize;
            }
            // When the batch has not progressed yet, the bar is zeroed so
            // UpdateLoaderProgressManual snaps to the new value rather than easing.
            if (GWAssetManager.Inst.CumulativeDownloadProgress == 0)
            {
                this.DownloadBar.fillAmount = 0.0f;
            }
            bool triggerCumulativeDownloadCompletion = false;
            if (DownloadingLoader != null)
            {
                string localizedDownloadString = string.Empty;
                float progress = DownloadingLoader.Progress;
                if (GWAssetManager.Inst.TotalDownloadSize > 0)
                {
                    // Adds this download's bytes to those already counted for the batch. Example
                    // with 2 MB here, loader progress 0.5, 4 MB cumulative and 8 MB total: (0.5 *
                    // 2097152 + 4194304) / 8388608 = 0.625.
                    progress = ((progress * DownloadByteSize) + (float)GWAssetManager.Inst.CumulativeDownloadProgress) / (float)GWAssetManager.Inst.TotalDownloadSize;
                }
                if (DownloadByteSize > 0)
                {
                    // Continuing the example: 0.625 * 8388608 / 1048576 = 5, so the label reads
                    // 5MB/8MB.
                    float downloadedMb = progress * (float)totalDownloadSize / BYTES_TO_MB;
                    float totalMb = (float)totalDownloadSize / BYTES_TO_MB;

                    // Clamps the figure so the label never exceeds the total, and records that the
                    // whole batch has arrived.
                    if (downloadedMb >= totalMb)
                    {
                        triggerCumulativeDownloadCompletion = true;
                        downloadedMb = totalMb;
                    }

                    localizedDownloadString = string.Format("{0}MB/{1}MB", HelperFunctions.LocalizeFloat(downloadedMb), HelperFunctions.LocalizeFloat(totalMb));
                }
                UpdateLoaderProgressManual(progress, localizedDownloadString);
                // Completion follows the loader's own progress, not the combined batch value
                // computed above.
                if (DownloadingLoader.Progress >= 1)
                {
                    downloadDone = true;
                }
                else
                {
                    downloadDone = false;
                }
            }
            else if (ActiveAssetBundleRequest != null)
            {
                string localizedDownloadString = string.Empty;
                float progress = ActiveAssetBundleRequest.progress;
                if (GWAssetManager.Inst.TotalDownloadSize > 0)
                {
                    progress = ((progress * DownloadByteSize) + (float)GWAssetManager.Inst.CumulativeDownloadProgress) / (float)GWAssetManager.Inst.TotalDownloadSize;
                }
                // Unlike the loader branch, the MB figures and the completion flag here are
                // computed even when DownloadByteSize is zero; only the label text depends on it.
                float downloadedMb = progress * (float)totalDownloadSize / BYTES_TO_MB;
                float totalMb = (float)totalDownloadSize / BYTES_TO_MB;
                
                if (downloadedMb >= totalMb)
                {
                    triggerCumulativeDownloadCompletion = true;
                    downloadedMb = totalMb;
                }

                if (DownloadByteSize > 0)
                {
                    localizedDownloadString = string.Format("{0}MB/{1}MB", HelperFunctions.LocalizeFloat(downloadedMb), HelperFunctions.LocalizeFloat(totalMb));
                }
                UpdateLoaderProgressManual(progress, localizedDownloadString);
                // A request that reports isDone also counts as finished, even if its progress is
                // below 1.
                if (ActiveAssetBundleRequest.progress >= 1 || ActiveAssetBundleRequest.isDone)
                {
                    downloadDone = true;
                }
                else
                {
                    downloadDone = false;
                }
            }
            // With neither source set, downloadDone keeps its initial true, so the menu counts as
            // finished on its first update.
            if (downloadDone)
            {
                CanClose = true;
                // Closes straight away when no notification is shown, or when the asset manager is
                // tracking no batch at all.
                if (!ShowNotification || (GWAssetManager.Inst.CumulativeDownloadProgress == 0 && GWAssetManager.Inst.TotalDownloadSize == 0))
                {
                    RemoveMenu();
                }                
                if (triggerCumulativeDownloadCompletion && GWAssetManager.Inst.TotalDownloadSize > 0)
                {
                    // Snaps the cumulative count to the total so the batch reads as complete
                    // before the asset manager checks whether loading menus may close.
                    GWAssetManager.Inst.CumulativeDownloadProgress = GWAssetManager.Inst.TotalDownloadSize;
                    GWAssetManager.Inst.CheckLoadingMenusForClosing();
                }
            }
        }
    }

    /// <summary>
    /// Fades the panel out over 0.2 s and removes it from the popup system when the fade finishes;
    /// the delayed call issues the same removal 0.3 s later.
    /// </summary>
    public void RemoveMenu()
    {
        if (!Closing)
        {
            Closing = true;
            GWMenu notificationMenu = this;
            HelperFunctions.FadePanel(Panel, Panel.alpha, 0, 0.2f, finished: () =>
            {
                GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(notificationMenu);
            });

            HelperFunctions.DoActionAfterDelay(() =>
            {
                GWMenuSuperSystem.Inst.PopupMenuSystem.RemoveMenu(notificationMenu);
            }, 0.3f);
        }
    }

    public void UpdateLoaderProgressManual(float progress, string localizedDownloadString = "")
    {
        if (Initialized)
        {
            DownloadSizeLabel.text = localizedDownloadString;
            // Rounds up, so 0.625 shows as 63% and any progress above zero shows at least 1%.
            DownloadProgressLabel.text = string.Format("{0}%", HelperFunctions.LocalizeInt(Mathf.CeilToInt(progress * 100)));
            float fillAmount = 0;
            // From an empty bar the fill jumps to the value. Otherwise iTween.FloatUpdate eases it
            // toward the value, and the spinner loader mirrors the bar.
            if (DownloadBar.fillAmount == 0)
            {
                fillAmount = progress;
            }
            else
            {
                fillAmount = iTween.FloatUpdate(DownloadBar.fillAmount, progress, 2f);
            }
            DownloadBar.fillAmount = fillAmount;
            SpinnerLoader.fillAmount = fillAmount;
        }
    }

    /// <summary>
    /// Shows StandaloneParts only when no loading menu is open and not exiting. When a notification
    /// is shown, it also hides the text of each such loading menu so the two do not overlap.
    /// </summary>
    public void UpdateStandaloneParts()
    {
        GWMenuSuperSystem guiMan = GWMenuSuperSystem.Inst;
        LoadingInitialMenu loadingInitialMenu = guiMan.LoadingMenuSystem.FindMenuByType(typeof(LoadingInitialMenu)) as LoadingInitialMenu;
        LoadingPopup loadingMenu = guiMan.PrimaryMenuSystem.FindMenuByType(typeof(LoadingPopup)) as LoadingPopup;
        bool standAlone = true;
        if (null != loadingInitialMenu && !loadingInitialMenu.Exiting)
        {
            standAlone = false;
            if (ShowNotification)
            {
                loadingInitialMenu.HintLabel.gameObject.SetActive(false);
            }
            
        }
        if (null != loadingMenu && !loadingMenu.Exiting)
        {
            standAlone = false;
            if (ShowNotification)
            {
                loadingMenu.LoadingText.gameObject.SetActive(false);
            }
        }
        StandaloneParts.SetActive(standAlone);
    }

    /// <summary>
    /// Carries either a loader or an asset bundle request, depending on which constructor was used.
    /// </summary>
    public class InitData : GWMenuData
    {
        public Port.URLLoader DownloadingLoader;
        public UnityWebRequestAsyncOperation ActiveAssetBundleRequest;
        public bool ManuallyControlled;
        public long DownloadByteSize;
        public bool ShowNotification;

        public InitData(Port.URLLoader downloadingLoader, bool manuallyControlled = false, long downloadByteSize = 0, bool showNotification = false)
        {
            DownloadingLoader = downloadingLoader;
            ManuallyControlled = manuallyControlled;
            DownloadByteSize = downloadByteSize;
            ShowNotification = showNotification;
        }

        public InitData(UnityWebRequestAsyncOperation assetBundleRequest, bool manuallyControlled = false, long downloadByteSize = 0, bool showNotification = false)
        {
            ActiveAssetBundleRequest = assetBundleRequest;
            ManuallyControlled = manuallyControlled;
            DownloadByteSize = downloadByteSize;
            ShowNotification = showNotification;
        }

        /// <summary>
        /// A manually controlled menu with no source; progress then comes only from
        /// UpdateLoaderProgressManual.
        /// </summary>
        public InitData()
        {
            DownloadingLoader = null;
            ManuallyControlled = true;
        }
    }
}

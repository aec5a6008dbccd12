/*
 * Runs file downloads one at a time as coroutines, retrying after stalls or errors and reporting
 * to the caller's callbacks. DownloadRequestAsync takes a ticket from NumJobs and waits until
 * CurrentJobId reaches it. It then sets static flags and callbacks that OnComplete and OnError
 * share, and those two methods are reached through listeners on the current loader. An error shows
 * a retry dialog whose button increments retries and sets RetryImmediately, which restarts the
 * attempt. Once retries reach the limit, OnError receives NO_MORE_RETRIES_ERROR_CODE and the
 * ticket counter advances.
 */
using UnityEngine;
using System.Collections;

public class DownloadRequestManager
{
    /// <summary>
    /// When true, a complete event that carries a non-empty "error" string is treated as a failure.
    /// </summary>
    private static bool ForceRetries = true;
    /// <summary>
    /// Recomputed on each attempt from whether the URL contains the data server assets URL. OnError
    /// calls OverwriteAssetsURLs only when it is set.
    /// </summary>
    private static bool IsOurServerAsset = true;
	
	public static bool DownloadJobComplete { get; private set; }
	private static bool RetryImmediately = false;
	private static bool DisplayingErrorMessage = false;

	/// <summary>
	/// NumJobs is the next ticket to hand out and CurrentJobId is the ticket allowed to run. A job
	/// that never reaches the end of DownloadRequestAsync keeps every later job waiting.
	/// </summary>
	private static int NumJobs = 0;
	private static int CurrentJobId = 0;

	private static int retries = 0;

	private static int CurrentJobFailedMessageErrorCode = 0;

	private static Port.Event.EventCallback OnDownloadCompleteCallback;
	private static Port.Event.EventCallback OnDownloadErrorCallback;

	private static Port.URLLoader CurrentLoader;

	/// <summary>
	/// Passed to OnError as "errorCode" to report exhausted retries without showing another dialog.
	/// </summary>
	public const int NO_MORE_RETRIES_ERROR_CODE = 999;

	public static Coroutine DownloadRequest(string fileURL, Port.Event.EventCallback onComplete, int failedErrorCode, Port.Event.EventCallback onError = null, bool showDownloadProgress = true, long downloadByteSize = 0, string contentType="application/json", int numRetryAttempts = 10, bool sendLoadTimes = false)
	{
		// Callers can yield on the returned coroutine to wait for the whole download, including
		// queueing and retries.
		return GWMaster.Inst.StartCoroutine(DownloadRequestAsync(fileURL, onComplete, failedErrorCode, onError, showDownloadProgress, downloadByteSize, contentType, numRetryAttempts, sendLoadTimes));
	}

	private static IEnumerator DownloadRequestAsync(string fileURL, Port.Event.EventCallback onComplete, int failedErrorCode, Port.Event.EventCallback onError, bool showDownloadProgress, long downloadByteSize, string contentType, int numRetryAttempts, bool sendLoadTimes)
	{
		Debug.Log("Downloading: " + fileURL);

		// Force the code to wait its turn based on job id
		int jobId = NumJobs;
		NumJobs++;
		while (jobId != CurrentJobId)
		{
			yield return null;
		}

		DownloadJobComplete = false;
		retries = 0;
		CurrentJobFailedMessageErrorCode = failedErrorCode;

		float timer = 0;
		float previousProgress = 0;
		float currentProgress = previousProgress;
		float timeStart = Time.realtimeSinceStartup;

		// Saved once so that after each attempt the loop can tell whether the config URL has
		// changed.
		string serverAssetsURL = GoWServerConfig.DATA_SERVER_ASSETS_URL;
	
		// Removes the server URL and any query string to get the name used in load events; for
		// example "a/b.json?v=2" becomes "a/b.json".
		string assetName = string.IsNullOrEmpty(serverAssetsURL) ? fileURL : fileURL.Replace(serverAssetsURL, string.Empty);
		if (assetName.Contains("?"))
		{
			assetName = assetName.Remove(assetName.LastIndexOf("?"));
		}

		do
		{
			if (sendLoadTimes)
			{
				Port.GoWUtilities.SendServerLoadEvent("loadStart_" + assetName, 0f, false);
			}

			RetryImmediately = false;
			DisplayingErrorMessage = false;

			timer = 0;
			// The callbacks are static fields shared with OnComplete and OnError, so they are
			// reassigned on each attempt.
			OnDownloadCompleteCallback = onComplete;
			OnDownloadErrorCallback = onError;

			IsOurServerAsset = fileURL.Contains(GoWServerConfig.DATA_SERVER_ASSETS_URL);
			Port.URLLoader fileDownloadLoader = CreateDownloadRequest(fileURL, contentType);
			if (showDownloadProgress)
			{
                GWMenuSuperSystem.Inst.LaunchDownloadingNotificationMenu (fileDownloadLoader, false, downloadByteSize);
			}
		
			// The timer counts only time during which Progress has not changed, so a slow download
			// that keeps moving never times out. The loop also ends on completion, a retry request
			// or a shown error.
			while (!DownloadJobComplete && timer < URLRequestManager.DURATION_BEFORE_TIMEOUT && !RetryImmediately && !DisplayingErrorMessage)
			{
				currentProgress = fileDownloadLoader.Progress;

				if (previousProgress == currentProgress)
					timer += Time.deltaTime;
				else
					timer = 0.0f;

				previousProgress = fileDownloadLoader.Progress;

				yield return null;
			}


			if (!DisplayingErrorMessage)
			{
				// A stall without completion is reported as a timeout through the same path as a
				// loader error.
				if (!DownloadJobComplete)
				{
					Port.ErrorEvent evt = new Port.ErrorEvent();
					evt.Set("error", "The server has timed out");
					OnError(evt);
				}
			}

			// Waits while the retry dialog is shown; the dialog callback clears the flag and
			// increments retries.
			while (DisplayingErrorMessage)
			{
				yield return null;
			}

			// check to see if we should change our server url
			if(IsOurServerAsset && serverAssetsURL != GoWServerConfig.DATA_SERVER_ASSETS_URL)
			{
				if (Port.GoWUtilities.IsTrackingServerLoad())
				{
					Port.GoWUtilities.SendServerLoadEvent ("changeServer", Time.realtimeSinceStartup - timeStart, false);
				}

				fileURL = fileURL.Replace(serverAssetsURL, GoWServerConfig.DATA_SERVER_ASSETS_URL);
				serverAssetsURL = GoWServerConfig.DATA_SERVER_ASSETS_URL;
			}

		}
		while (!DownloadJobComplete && numRetryAttempts > retries);

		// Upon reaching max number of allowed retries report the error
		if (numRetryAttempts <= retries)
		{
		    Port.Event evtComplete = new Port.Event();
            // With this code OnError clears the dialog flag, shows nothing and only forwards the
            // event to the error callback.
            evtComplete.Set("errorCode", NO_MORE_RETRIES_ERROR_CODE);
			OnError(evtComplete);
		}
		else if (sendLoadTimes)
		{
			Port.GoWUtilities.SendServerLoadEvent("loadComplete_" + assetName, Time.realtimeSinceStartup - timeStart, false);
		}

		// Increment the job id so that queued up downloads will start
		CurrentJobId++;

		yield break;
	}

	private static Port.URLLoader CreateDownloadRequest(string fileURL, string contentType)
	{
		Port.URLRequest request = new Port.URLRequest(fileURL);
		request.contentType = contentType;
		request.method = "GET";

		Port.URLLoader urlLoader = new Port.URLLoader();
		// Events are acted on only for the newest loader; listeners from an earlier attempt
		// compare their loader with CurrentLoader and do nothing.
		CurrentLoader = urlLoader;
		urlLoader.load(request);

		urlLoader.addEventListener(Port.Event.COMPLETE, delegate (Port.Event e) { if (urlLoader == CurrentLoader) OnComplete(e); });
		urlLoader.addEventListener(Port.IOErrorEvent.IO_ERROR, delegate (Port.Event e) { if (urlLoader == CurrentLoader) OnError(e); });
		urlLoader.addEventListener(Port.SecurityErrorEvent.SECURITY_ERROR, delegate (Port.Event e) { if (urlLoader == CurrentLoader) OnError(e); });
		return urlLoader;
	}

	private static void OnComplete(Port.Event evt)
	{
		if (ForceRetries)
		{
			if (!string.IsNullOrEmpty(evt.GetString("error", string.Empty)))
			{
				OnError(evt);
				return;
			}
		}

		try
		{
			// An exception from the caller's completion handler counts as a failure of this job.
			// The alert pads the failed error code to four digits (12 becomes "0012") and offers a
			// retry.
			OnDownloadCompleteCallback.Invoke(evt);
		}
		catch (System.Exception)
		{
			DisplayingErrorMessage = true;
			string errorMessage = LocalizationMgr.GetText("[ALERT_1_DESCRIPTION]") + "\n" +
				LocalizationMgr.GetText("[CONTACT_SUPPORT]") + "\n" +
				LocalizationMgr.GetText("[ERROR_CODE]") + ": " + CurrentJobFailedMessageErrorCode.ToString("0000");
            MessageDialog.ShowError ("[ALERT_1]", errorMessage, "[RETRY]", null, delegate (int results) 
            {
                retries++;
                DisplayingErrorMessage = false;
                RetryImmediately = true;
            });
			return;
		}

		// Set only after the callback returns normally, which ends both the wait loop and the
		// retry loop.
		DownloadJobComplete = true;
	}

	private static void OnError(Port.Event evt)
	{
		// Only one dialog is shown at a time; an error that arrives while one is open is dropped,
		// including its error callback.
		if (DisplayingErrorMessage)
			return;

		DisplayingErrorMessage = true;

		if (IsOurServerAsset)
		{
			// Afterwards the async loop compares the config assets URL with its saved copy and
			// switches the file URL if they differ.
			GoWApplication.OverwriteAssetsURLs(true);
		}
		if (evt.GetInt("errorCode", 0) == NO_MORE_RETRIES_ERROR_CODE)
		{
			DisplayingErrorMessage = false;
		}
		else
		{
            MessageDialog.ShowError ("[ERROR]", "[CONNECTION_TIMEOUT]", "[RETRY]", null, delegate (int results) 
            {
                retries++;
                DisplayingErrorMessage = false;
                RetryImmediately = true;
            });
		}

		// The caller's error callback runs for each error that gets past the guard, including the
		// final exhausted-retries event.
		if(OnDownloadErrorCallback != null)
		{
			OnDownloadErrorCallback.Invoke(evt);
		}
	}
}

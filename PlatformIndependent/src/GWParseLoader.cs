/*
 * Calls one named server function, turns its JSON reply into a TLoadResultData and decides what to
 * do from the reply's "error" field. LoadAsync loops: it fetches the reply, reads the error by
 * reflection, classifies it and may show a dialog, and it repeats while the status is Retry. The
 * fetch reads a local DataFile when GetLoadDataFile says so; otherwise it calls the server. The
 * server path is two coroutines that share fields: LoadFromParse sends the request and polls
 * _LoadedFromParse, which the completion coroutine sets after deserializing. On Complete, an
 * optional ServerTime field updates the game clock, and then the subclass's OnLoadFinished runs.
 */
#region Usings
using System;
using System.Collections;
using System.Collections.Generic;
using Port;
#endregion // Usings

public abstract class GWParseLoader<TLoadResultData> : GWLoader where TLoadResultData : class, new()
{
	/// <summary>
	/// Incomplete is only the starting value. The LoadAsync loop runs again on Incomplete or Retry
	/// and stops on Complete, DiscardResults or Banned.
	/// </summary>
	protected enum ResultStatus {
		Incomplete,
		Complete,
		DiscardResults,
		Retry,
		Banned,
	}
	protected ResultStatus LastLoadResult;
	/// <summary>
	/// Throttle window for ParseJSONException. A new report goes out only when the time since
	/// lastSentErrorTimeInMilliseconds exceeds this, or when no error code is stored yet.
	/// </summary>
	protected const int TIME_BETWEEN_ERROR_REPORTS = 10 * 60 * 1000;	//10 minutes
	protected long lastSentErrorTimeInMilliseconds = -1;

	/// <summary>
	/// Handshake flag. LoadFromParse clears it and the completion coroutine sets it as its last
	/// step, and the polling loop waits on it.
	/// </summary>
	protected bool _LoadedFromParse;
	/// <summary>
	/// Keeps the first attempt's clientCallTime so that a retry resends the same value.
	/// </summary>
	protected long _LastLoadCallTime;

	/// <summary>
	/// The deserialize job's error callback posts work here, and OnLoadFromParseCompletedAsync
	/// drains it frame by frame, so ParseJSONException runs inside that coroutine.
	/// </summary>
	private Queue<Action> MainThreadActionQueue = new Queue<Action>();

	public TLoadResultData LoadResult { get; protected set; }

	public string LastResultWWWError { get; protected set; }
	public string LastResultWWWErrorCode { get; protected set; }
	public string LastResultWWWText { get; protected set; }
	public string LastResultWWWBannedReason { get; protected set; }

	/// <summary>
	/// ShowErrorAsync sets this and a dismissal callback clears it; WaitForErrorDismissal yields
	/// until it is false.
	/// </summary>
	protected bool ShowingError = false;

	public delegate bool OnErrorDelegate(string errorValue);
	/// <summary>
	/// If the handler returns true, no dialog is shown and the status is forced to DiscardResults,
	/// so the request is not retried.
	/// </summary>
	public OnErrorDelegate OnError { get; set; }

	/// <summary>
	/// True for every status other than Complete, including DiscardResults and Banned.
	/// </summary>
	public bool GetFailed()
	{
		return (LastLoadResult != ResultStatus.Complete);
	}

	/// <summary>
	/// Loads the data, retrying and showing errors as needed, then hands the result to OnLoadFinished.
	/// </summary>
	protected override IEnumerator LoadAsync()
	{
		// Nothing is fetched until GoWConfig.Ready is set; the coroutine checks once per frame.
		while (!GoWConfig.Ready) {
			yield return null;
		}

		LastLoadResult = ResultStatus.Incomplete;

		bool loadDataFile = GetLoadDataFile();
		while (LastLoadResult == ResultStatus.Retry || LastLoadResult == ResultStatus.Incomplete) {
			if (loadDataFile) {
				yield return StartCoroutine(LoadFromDebugAsync());
			} else {
				// On a retry, true makes LoadFromParse resend the first attempt's clientCallTime.
				yield return StartCoroutine(LoadFromParse(LastLoadResult == ResultStatus.Retry));
			}

			// When LoadResult is null, GetErrorString also replaces it with a new object carrying
			// a fallback error, so the steps below always see a result.
			string errorString = GetErrorString(LoadResult);

			LastLoadResult = GetResultStatusFromError(errorString);

			// Example: "<recoverable_error>Out of stock" gives DiscardResults, so a dialog is
			// shown and the loop ends. An untagged error gives Retry, so after the dialog is
			// dismissed the request is sent again.
			if (LastLoadResult == ResultStatus.Banned || LastLoadResult == ResultStatus.Retry
			    || LastLoadResult == ResultStatus.DiscardResults) {
				bool showError = true;
				if (OnError != null && OnError(errorString)) {
					showError = false;
					LastLoadResult = ResultStatus.DiscardResults;
				}

				if (showError) {
					yield return StartCoroutine(ShowErrorAsync(errorString));

					yield return StartCoroutine(WaitForErrorDismissal());
				}
			}
		}

		// DiscardResults and Banned end up here too, but OnLoadFinished runs only after an empty
		// error.
		if (LastLoadResult == ResultStatus.Complete) {
			long currentServerTime = GetServerTime(LoadResult);
			// GetServerTime returns -1 when no usable value exists, so the game state never
			// receives zero or negative times.
			if (currentServerTime > 0) {
				GWGameState.Inst.UpdateServerTime(currentServerTime);
			}

			yield return StartCoroutine(OnLoadFinished(LoadResult));
		}
	}

	protected IEnumerator WaitForErrorDismissal()
	{
		while (ShowingError) {
			yield return null;
		}
	}

	public abstract string FunctionName { get; }

	/// <summary>
	/// This version loads data from a local json resource.
	/// </summary>
	protected IEnumerator LoadFromDebugAsync()
	{
		Debug.LogWarning(string.Format("Fetching data for {0} request from DataFile '{1}' - NOT from Server.",
		                                FunctionName, DataFile.name));
        
		//For debugging purposes, save the name of the Resource file we read in the request.
		RequestData = DataFile.name;

		// This version loads data from a local json resource.
		ResponseData = GetJsonFromResource(DataFile);
		// No check happens here; LoadAsync reads this object's error field just as it would for a
		// server reply.
		LoadResult = GWJson.DeserializeObject<TLoadResultData>(ResponseData);

		yield break;
	}

	/// <summary>
	/// This version loads data from the parse server.
	/// </summary>
	protected virtual IEnumerator LoadFromParse(bool isRetry)
	{
		// Reset before sending so the polling loop cannot exit on the previous call's flag and old
		// results are not reused.
		_LoadedFromParse = false;

		LastResultWWWError = null;
		LastResultWWWText = null;
		LoadResult = null;

		// Simulated outage. "Transaction failed." is in ConnectionErrorMessages, so LoadAsync
		// classifies it as Retry and the dialog shows the generic connection message.
		if (GWMaster.Inst.MimicDisabledNetwork) {
			LoadResult = null;
			LastResultWWWText = null;
			LastResultWWWError = "Transaction failed.";
			yield break;
		}
		
		// Fetch it from the server.
		GenericObject pData = CreateCommonParseFunction(FunctionName);

		// On the first attempt, the clientCallTime that CreateCommonParseFunction put into pData
		// is saved (0 if absent); a retry overwrites it with that saved value.
		if (isRetry) {
			pData.Set("clientCallTime", _LastLoadCallTime);
		} else {
			_LastLoadCallTime = pData.GetLong("clientCallTime", 0);
		}

		SetupRequestData(pData);
		RequestData = JSON.stringify(pData);

		// The completion callback starts a separate coroutine, so this loop only reports progress
		// until that coroutine sets _LoadedFromParse.
		URLLoader loader = Parse.CallFunction(FunctionName, pData, "POST", OnLoadFromParseCompleted);

		LoadingProgress = 0.0f;

		while (!_LoadedFromParse) {
			LoadingProgress = loader.Progress;
			yield return null;
		}

		// Animate it out.
		LoadingProgress = 1.0f;
		yield return null;
	}
	protected void OnLoadFromParseCompleted(Event result)
	{
		StartCoroutine(OnLoadFromParseCompletedAsync(result));
	}

	protected IEnumerator OnLoadFromParseCompletedAsync(Event result)
	{
		// The reply text is serialized again, so a string reply comes back quoted with its inner
		// quotes escaped. The steps below unwrap it: "{\"a\":1}" becomes "{"a":1}" after the first
		// replace, then {"a":1} after trimming the outer quotes.
		object responseText = result.Get("text");
		string response = GWJson.SerializeObject(responseText, false);

		//This can happen if some control characters got sent via parse to the json parser.
		response = response.Replace("\\\"", "\"");

		if (response.StartsWith("\"") && response.EndsWith("\"")) {
			response = response.Substring(1, response.Length - 2);
		}

		// A second pass catches escapes that only show up after the trim; then doubled backslashes
		// collapse to single ones.
		response = response.Replace("\\\"", "\"");
		response = response.Replace("\\\\", "\\");
		ResponseData = response;
        
		string errorReport = string.Empty;
		// Starts at 1 so report entries are numbered Er1, Er2, and so on.
		int errorsFound = 1;
		string errorCode = string.Empty;

		// Give some time to deserialize.
		if (GWGameState.Inst.Features != null && GWGameState.Inst.Features.DeserializeJSONThreaded) {
			ThreadedJob currentJob = DeserializeJSONThreadedJob.DeserializeAsset<TLoadResultData>(response, delegate(object deserializeResult) {
				LoadResult = deserializeResult as TLoadResultData;
			}, delegate(Exception exception, string eReport) {
				MainThreadActionQueue.Enqueue(delegate {
					ParseJSONException(exception, eReport, response, ref result, out errorCode);
				});
			});

			// A null job counts as done. The loop keeps yielding until the job finishes and every
			// queued action has run, one per frame, so the error fields read below are final.
			while ((currentJob != null && !currentJob.IsDone) || MainThreadActionQueue.Count > 0) {
				if (MainThreadActionQueue.Count > 0 && MainThreadActionQueue.Peek() != null)
					MainThreadActionQueue.Dequeue().Invoke();
				yield return null;
			}
		} else {
			try {
				var settings = new Newtonsoft.Json.JsonSerializerSettings();
				// Null JSON values are skipped, so those fields keep their defaults.
				settings.NullValueHandling = Newtonsoft.Json.NullValueHandling.Ignore;
				// Appends one line per deserialization error to errorReport, with N/A for any
				// piece it cannot read. It does not mark the error handled, so Json.NET still
				// throws into the catch below.
				settings.Error = (sender, args) =>
				{
					errorReport += "Er" + errorsFound + ": ";
					try {
						const string NA = "N/A";

						string targetSite = NA;
						string source = NA;
						string message = NA;
						string objectType = NA;
						string originalObject = NA;
						string currentObject = NA;
						string member = NA;

						if (args != null) {
							if (args.CurrentObject != null) {
								currentObject = args.CurrentObject.ToString();
							}

							var e = args.ErrorContext;

							if (e != null) {
								if (e.Member != null) {
									member = e.Member.SafeToString();
								}

								if (e.OriginalObject != null) {
									originalObject = e.OriginalObject.GetType().FullName;
								}

								var ex = e.Error;

								if (ex != null) {
									if (ex.Message != null) {
										message = ex.Message;
									}

									if (ex.Source != null) {
										source = ex.Source;
									}

									if (ex.TargetSite != null) {
										targetSite = ex.TargetSite.ToString();
									}
								}
							}
						}

						errorReport += string.Format("Member: {0}, Message: {1}, Object: {2}, Type: {3}, Target Site: {4}", member, message, originalObject, currentObject, targetSite);
					} catch (Exception e) {
						// A failure while building an entry is written into the report instead of
						// escaping the handler.
						errorReport += string.Format("Failed to grab error! Exception = {0}", e.ToString());
					}

					errorReport += "\n";

					errorsFound++;
				};

				LoadResult = GWJson.DeserializeObject<TLoadResultData>(response, settings);


			} catch (Exception e) {
				// errorReport holds what the Error handler collected before the throw.
				// ParseJSONException uses the exception text instead when the report is 20
				// characters or fewer.
				ParseJSONException(e, errorReport, response, ref result, out errorCode);
			}
		}

		//if the error return is empty and there was no incident, we don't need to hand the error back to the code handling errors.
		if (string.IsNullOrEmpty(errorCode)) {
			LastResultWWWErrorCode = null;
		}

		// Read after ParseJSONException, which may have put an error into result. GetErrorString
		// falls back to this value when LoadResult is null.
		LastResultWWWError = result.GetString("error", string.Empty);
		LastResultWWWText = result.GetString("text", string.Empty);

		// Set last so LoadFromParse resumes only after LoadResult and the error fields are final.
		_LoadedFromParse = true;
	}

	protected abstract IEnumerator OnLoadFinished(TLoadResultData loadResult);
	protected abstract void SetupRequestData(GenericObject pData);

	/// <summary>
	/// Reads a public field named ServerTime by reflection and parses its text as a long. It
	/// returns -1 when the result is null, the field is missing or null, or the text is not a
	/// number.
	/// </summary>
	protected long GetServerTime(TLoadResultData loadResult)
	{
		System.Reflection.FieldInfo errorField = null;

		long currentServerTime = -1;

		if (loadResult != null) {
			errorField = loadResult.GetType().GetField("ServerTime");
			if (errorField != null) {
				var currentServerTimeValue = errorField.GetValue(loadResult);
				long newServerTime = 0;
				if (currentServerTimeValue != null && long.TryParse(currentServerTimeValue.ToString(), out newServerTime)) {
					currentServerTime = newServerTime;
				}
			}
		}

		return currentServerTime;
	}

	protected string GetErrorString(TLoadResultData loadResult)
	{
		System.Reflection.FieldInfo errorField = null;
		string errorValue = null;

		// A null result is replaced by a new TLoadResultData whose error field gets the transport
		// error. If that is empty, it gets [UNEXPECTED_ERROR_NULL] when no text arrived, or
		// [UNEXPECTED_ERROR_PARSE] when text arrived but did not deserialize.
		if (loadResult == null) {
			loadResult = new TLoadResultData();
			errorField = loadResult.GetType().GetField("error");
			errorValue = this.LastResultWWWError;

			if (string.IsNullOrEmpty(errorValue)) {
				if (string.IsNullOrEmpty(LastResultWWWText)) {
					errorValue = "[UNEXPECTED_ERROR_NULL]";
				} else {
					errorValue = "[UNEXPECTED_ERROR_PARSE]";
				}
			}

			if (errorField != null) {
				errorField.SetValue(loadResult, errorValue);
			}

			LoadResult = loadResult;
		}

		if (errorField == null) {
			errorField = loadResult.GetType().GetField("error");
		}

		// When the type has an error field, the returned value comes from it. Without the field, a
		// non-null result returns null, which counts as Complete.
		if (errorField != null) {
			var newErrorValue = errorField.GetValue(loadResult);
			errorValue = (newErrorValue == null ? null : newErrorValue.ToString());
		}

		return errorValue;
	}

	/// <summary>
	/// An empty error gives Complete. Otherwise &lt;banned&gt; gives Banned;
	/// &lt;recoverable_error&gt;, &lt;warning&gt; or &lt;switch_error&gt; gives DiscardResults;
	/// anything else gives Retry. Banned wins when tags are mixed.
	/// </summary>
	protected ResultStatus GetResultStatusFromError(string errorValue)
	{
		if (string.IsNullOrEmpty(errorValue))
			return ResultStatus.Complete;

		bool banned = errorValue.Contains("<banned>");
		bool recoverable = errorValue.Contains("<recoverable_error>") || errorValue.Contains("<warning>")
			|| errorValue.Contains("<switch_error>");

		return (banned ? ResultStatus.Banned : (recoverable ? ResultStatus.DiscardResults : ResultStatus.Retry));
	}

	protected IEnumerator ShowErrorAsync(string errorValue)
	{
		// Chooses the dialog. Banned shows its localized message, and <blocking_error> offers only
		// a restart that reloads the main scene. All others show the converted message with
		// CONTINUE for recoverable tags and RETRY otherwise.
		bool banned = errorValue.Contains("<banned>");
		bool blocking = errorValue.Contains("<blocking_error>");
		bool recoverable = errorValue.Contains("<recoverable_error>") || errorValue.Contains("<warning>")
			|| errorValue.Contains("<switch_error>");
        
		string message = errorValue
			.Replace("<recoverable_error>", string.Empty)
				.Replace("<warning>", string.Empty)
				.Replace("<banned>", string.Empty)
				.Replace("<blocking_error>", string.Empty);
        
		// Set before the dialog opens so that WaitForErrorDismissal blocks until OnErrorDismissal
		// clears it.
		ShowingError = true;

		string buttonText = recoverable ? "[CONTINUE]" : "[RETRY]";
		if (banned) {
			yield return MessageDialog.ShowError("[BANNED]", LocalizationMgr.GetText("[BANNED_MESSAGE]") + " " + message);
		} else if (blocking) {
			yield return MessageDialog.ShowError("[ERROR]", ConvertErrorMessage(message), "[RESTART_GAME]", null,
			                                     delegate(int result) {
						HelperFunctions.ReloadMainSceneSafe();
				});
		} else {
			yield return MessageDialog.ShowError("[ERROR]", ConvertErrorMessage(message), buttonText, null,
			                                     OnErrorDismissal);
		}
	}

	/**
	 * The presence of any errors in this list will be considered a "connection / network error".
	 */
	private List<string> ConnectionErrorMessages = new List<string> {
		"Transaction failed.",
		"Request timed out",
		"504",
		"Error while opening",
		"Request Result",
		"UnknownHostException",
		"Could not resolve host",
		"Unable to resolve host"
	};

	/// <summary>
	/// Case-sensitive substring match; for example, any message containing "504" counts as a
	/// connection error.
	/// </summary>
	public bool IsConnectionError(string errorMessage)
	{
		foreach (string connectionError in ConnectionErrorMessages) {
			if (errorMessage.Contains(connectionError)) {
				return true;
			}
		}

		return false;
	}

	/// <summary>
	/// Connection errors become the single localized [CONNECTION_ERROR] text. An "Invalid scheme"
	/// error is passed as a format argument to its own entry, and any other text is shown
	/// unchanged.
	/// </summary>
	private string ConvertErrorMessage(string errorText)
	{
		if (IsConnectionError(errorText)) {
			return LocalizationMgr.Inst.GetEntry("[CONNECTION_ERROR]");
		}

		if (errorText.Contains("Invalid scheme")) {
			return LocalizationMgr.GetText("[CONNECTION_ERROR_INVALID_SCHEME]", new object[] { errorText });
		}

		return errorText;
	}

	public void OnErrorDismissal(int results)
	{
		ShowingError = false;
	}

	/// <summary>
	/// Setting Retry while LoadAsync waits on ShowingError makes its loop send the request again.
	/// </summary>
	public void OnRecoverableErrorDismissal(int results)
	{
		//results will 0 for continue and 1 for retry
		if (results == 1) {
			LastLoadResult = ResultStatus.Retry;
		}
		ShowingError = false;
	}

	/// <summary>
	/// Returns false in every case. When either guild key appears, it returns to the map or quest
	/// and sets GuildId to "none".
	/// </summary>
	protected bool CheckForUserNoLongerInGuildError(string error)
	{
		if (error.Contains("[ERROR_USER_NOT_IN_GUILD]") || error.Contains("[NOT_IN_A_GUILD]")) {
			GWMenuSuperSystem.Inst.ReturnToMapOrQuest(false);
			GWGameState.Inst.UserData.GuildId = "none";
		}
		return false;
	}

	/// <summary>
	/// Sends a new report only when the window has passed or no code is stored; otherwise it reuses
	/// the stored code. If the reply has no error, it writes a localized [UNEXPECTED_ERROR_JSON]
	/// message with that code into result, so GetErrorString reports a failure.
	/// </summary>
	protected virtual void ParseJSONException(Exception e, string errorReport, string response, ref global::Port.Event result, out string errorCode)
	{
		if (string.IsNullOrEmpty(errorReport) || errorReport.Length <= 20) {
			errorReport = e.ToString();
		}

		long currentCallTime = HelperFunctions.GetCurrentUTCTimeAsEpoch();

		if (currentCallTime - lastSentErrorTimeInMilliseconds > TIME_BETWEEN_ERROR_REPORTS
			|| string.IsNullOrEmpty(LastResultWWWErrorCode)) {
			errorCode = LastResultWWWErrorCode = GoWUtilities.SendParseError(errorReport, FunctionName, response, e.StackTrace);
			lastSentErrorTimeInMilliseconds = currentCallTime;
		} else {
			errorCode = LastResultWWWErrorCode;
		}

		if (string.IsNullOrEmpty(result.GetString("error", string.Empty))) {
			result.Set("error", LocalizationMgr.GetText("[UNEXPECTED_ERROR_JSON]", errorCode));
		}
	}
}

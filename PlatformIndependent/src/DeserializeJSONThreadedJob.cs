/*
 * Deserializes a JSON string into a new T on a threaded job. DeserializeAsset creates a GameObject
 * carrying this component, stores the string and callbacks, binds DeserializeFunc to the generic
 * method for T, and starts the job. The non-generic override forwards to that bound delegate,
 * because the base class calls a parameterless method. Parse errors are collected into a text
 * report, which is handed to the exception callback if deserialization throws.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public class DeserializeJSONThreadedJob : DeserializeJSONBaseThreadedJob
{
	private Action<object> OnCompleteCallback;
	private Action<Exception, string> OnExceptionCallback;

	// NOTE: Use either the OnCompleteCallback or the DeserializeFunc when starting threads. Do NOT use both!
	private Action DeserializeFunc;

	public DeserializeJSONThreadedJob() {}

	public static ThreadedJob DeserializeAsset<T>(string assetJsonString, Action<object> onCompleteCallback, Action<Exception, string> onExceptionCallback = null) where T : class, new()
	{
		// RunningCount is the static count inherited from the base class, so a running
		// UpdateUserDataThreadedJob also blocks this call and makes it return null.
		if (RunningCount > 0)
		{
			Debug.LogWarning("Attempting to run another DeserializeParseResultThreadedJob threaded job. This is currently not allowed - Investigate if this is needed or not.");
			return null;
		}

		RunningCount++;

		// Job & Coroutine go to master game object
		GameObject go = new GameObject(typeof(DeserializeJSONThreadedJob).ToString());
		DeserializeJSONThreadedJob job = (DeserializeJSONThreadedJob)go.AddComponent(typeof(DeserializeJSONThreadedJob));
		// Init assets
		job.AssetJsonString = assetJsonString;
		job.OnCompleteCallback = onCompleteCallback;
		job.OnExceptionCallback = onExceptionCallback;

		// Binding the generic method here is what carries T from this static call into the
		// non-generic thread function.
		job.DeserializeFunc = new Action(job.DeserializeAssetThreadFunction<T>);
		
		job.StartJob();

		return job;
	}

	protected override void DeserializeAssetThreadFunction()
	{
		if (DeserializeFunc != null)
		{
			DeserializeFunc();
		}
	}

	protected void DeserializeAssetThreadFunction<T>() where T : class, new()
	{
		string errorReport = string.Empty;

		try
		{
			// Set up error handling callback
			int errorsFound = 1;
			JsonSerializerSettings serializerSettings = new JsonSerializerSettings() { NullValueHandling = NullValueHandling.Ignore };
			// Each error appends one line to errorReport, such as "Er1: Member: ..., Message:
			// ...", with the number counting up per error. Every field starts as "N/A" and is
			// replaced only when its source is non-null.
			serializerSettings.Error = delegate (object sender, Newtonsoft.Json.Serialization.ErrorEventArgs args)
			{
				errorReport += "Er" + errorsFound + ": ";
				try
				{
					// Get / Check all strings exist
					string currentObject = "N/A";
					string member = "N/A";
					string originalObjectTypeFullName = "N/A";
					string errorMessage = "N/A";
					string errorSource = "N/A";
					string errorTargetSite = "N/A";

					if (args != null)
					{
						if (args.CurrentObject != null) { currentObject = args.CurrentObject.ToString(); }
						if (args.ErrorContext != null)
						{
							// Get data - REALLY SLOW but should be OK since this only happens upon an error ;)
							if (args.ErrorContext.Member != null) // gettype doesn't return FULL NAME!
							{
								member = args.ErrorContext.Member.SafeToString();
							}
							if (args.ErrorContext.OriginalObject != null)
							{
								originalObjectTypeFullName = args.ErrorContext.OriginalObject.GetType().FullName;
							}
							if (args.ErrorContext.Error != null)
							{
								if (args.ErrorContext.Error.Message != null) { errorMessage = args.ErrorContext.Error.Message; }
								if (args.ErrorContext.Error.Source != null) { errorSource = args.ErrorContext.Error.Source; }
								if (args.ErrorContext.Error.TargetSite != null) { errorTargetSite = args.ErrorContext.Error.TargetSite.ToString(); }
							}
						}
					}
					errorReport += string.Format("Member: {0}, Message: {1}, Object: {2}, Type: {3}, Target Site: {4}", member, errorMessage, originalObjectTypeFullName, currentObject, errorTargetSite);
				}
				catch (Exception e)
				{
					errorReport += string.Format("Failed to grab error! Exception = {0}", e.ToString());
				}
				errorReport += "\n";
				errorsFound++;
			};

			// Deserialize!
			T asset = GWJson.DeserializeObject<T>(AssetJsonString, serializerSettings);

			if (OnCompleteCallback != null)
			{
				OnCompleteCallback(asset);
			}
		}
		catch (Exception e)
		{
			// errorReport holds whatever the Error handler collected before the throw. Exceptions
			// thrown by OnCompleteCallback also land here, and they are dropped when no exception
			// callback was given.
			if (OnExceptionCallback != null)
			{
				OnExceptionCallback(e, errorReport);
			}
		}
	}
}

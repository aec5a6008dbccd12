/*
 * Builds updated user data on a threaded job. DeserializeNewUserData refuses to start while any
 * job sharing the base RunningCount is running. The thread function then takes CloneUserData of
 * the current data, or a new GWUserData, applies the JSON onto it, and passes the result to the
 * callback.
 */
using System;
using UnityEngine;

public class UpdateUserDataThreadedJob : DeserializeJSONBaseThreadedJob
{
	private Action<GWUserData> OnCompleteCallback;

	public UpdateUserDataThreadedJob() { }

	public static ThreadedJob DeserializeNewUserData(string assetJsonString, Action<GWUserData> onCompleteCallback)
	{
		if (RunningCount > 0)
		{
			Debug.LogWarning("Attempting to run another UpdateUserDataThreadedJob threaded job. This is currently not allowed - Investigate if this is needed or not.");
			return null;
		}

		RunningCount++;

		// Job & Coroutine go to master game object
		GameObject go = new GameObject(typeof(UpdateUserDataThreadedJob).ToString());
		UpdateUserDataThreadedJob job = (UpdateUserDataThreadedJob)go.AddComponent(typeof(UpdateUserDataThreadedJob));
		// Init assets
		job.AssetJsonString = assetJsonString;
		job.OnCompleteCallback = onCompleteCallback;

		// Start thread!
		job.StartJob();

		return job;
	}

	protected override void DeserializeAssetThreadFunction()
	{
		// Grab user data
		GWUserData userData = GWGameState.Inst.UserData != null ? GWGameState.Inst.UserData.CloneUserData() : null;
		if (userData == null) { userData = new GWUserData(); }

		// Set updated data
		HelperFunctions.DeserializeVariables(ref userData, AssetJsonString);

		// Do the callback
		if (OnCompleteCallback != null)
		{
			// If deserializing throws, the base ThreadFunction swallows the exception and this
			// callback is never called.
			OnCompleteCallback(userData);
		}
	}
}

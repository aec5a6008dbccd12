/*
 * Saves one object to a file through GWAssetManager on a threaded job, with the static
 * RunningCount allowing only one save at a time. SerializeAsset rejects a concurrent request or a
 * null asset, then stores a string asset and any other asset in separate fields. ThreadFunction
 * chooses the Save overload by which field is filled.
 */
using System;
using UnityEngine;

public class SerializeAssetThreadedJob : ThreadedJob
{
	public static int RunningCount = 0;
	public static new bool Busy { get { return RunningCount > 0; } }

	public string FileName;
	public string AssetToSaveString = string.Empty;
	public object AssetToSave;
	public bool UseCryptKeeper;

	public SerializeAssetThreadedJob() { }

	public static void SerializeAsset(string fileName, object assetToSave, bool useCryptKeeper)
	{
		if (RunningCount > 0)
		{
			Debug.LogWarning("Attempting to run another SerializeAsset threaded job. This is currently not allowed - Investigate if this is needed or not. SaveFile: " + fileName);
			return;
		}
		if (assetToSave == null)
		{
			Debug.LogWarning("Attempting to serialize a null asset. SaveFile: " + fileName);
			return;
		}

		RunningCount++;

		// Job & Coroutine go to master game object
		GameObject go = new GameObject(typeof(SerializeAssetThreadedJob).ToString());
		SerializeAssetThreadedJob job = (SerializeAssetThreadedJob)go.AddComponent(typeof(SerializeAssetThreadedJob));
		// Init assets
		job.FileName = fileName;
		if (assetToSave.GetType() == typeof(string))
		{
			job.AssetToSaveString = assetToSave as string;
		}
		else
		{
			job.AssetToSave = assetToSave;
		}
		job.UseCryptKeeper = useCryptKeeper;
		job.StartJob();
	}

	protected override void ThreadFunction()
	{
		// An empty string asset leaves both fields empty, so it reaches the object overload with a
		// null AssetToSave.
		if (string.IsNullOrEmpty(AssetToSaveString))
		{
			GWAssetManager.Inst.Save(FileName, AssetToSave, UseCryptKeeper);
		}
		else
		{
			GWAssetManager.Inst.Save(FileName, AssetToSaveString, UseCryptKeeper);
		}
	}

	protected override void OnFinished()
	{
		RunningCount--;
		UnityEngine.Object.Destroy(gameObject);
	}
}

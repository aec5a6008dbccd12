/*
 * Base for JSON deserialization jobs: ThreadFunction runs the subclass's
 * DeserializeAssetThreadFunction and swallows any exception, then OnFinished decrements the shared
 * static RunningCount and destroys the job's GameObject.
 */
using System;
using UnityEngine;
using Newtonsoft.Json;

public abstract class DeserializeJSONBaseThreadedJob : ThreadedJob
{
	public static int RunningCount = 0;
	public static new bool Busy { get { return RunningCount > 0; } }

	protected string AssetJsonString;

	protected DeserializeJSONBaseThreadedJob() { }

	protected override void ThreadFunction()
	{
		try
		{
			DeserializeAssetThreadFunction();
		}
		catch (Exception e)
		{
			if (e != null)
			{
				// Eat exceptions and run cleanup code
			}
		}
	}

	protected override void OnFinished()
	{
		RunningCount--;
		Destroy(gameObject);
	}

	protected abstract void DeserializeAssetThreadFunction();
}

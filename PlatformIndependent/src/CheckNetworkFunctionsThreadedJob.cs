using UnityEngine;

/// <summary>
/// Checks if we are logged in correctly or if the session has been invalidated
/// </summary>
public class CheckNetworkFunctionsThreadedJob : ThreadedJob
{
	/// <summary>
	/// Allows only one check at a time. CheckNetworkFeaturesAvailable starts nothing while the
	/// count is above zero, and OnFinished decrements it.
	/// </summary>
	private static int RunningCount = 0;

	private bool NetworkFeaturesAvailable = true;
	private string NetworkErrorMessage = string.Empty;

	public CheckNetworkFunctionsThreadedJob() { }

	private bool AreNetworkFeaturesAvailable(out string errorMessage)
	{
		errorMessage = string.Empty;
		return true;
	}

	/// <summary>
	/// An aborted check counts as success and still runs OnFinished. It never sends the player to
	/// the title screen, and it releases the count.
	/// </summary>
	public override void Abort()
	{
		base.Abort();

		NetworkFeaturesAvailable = true;
		OnFinished();
	}

	protected override void ThreadFunction()
	{
		NetworkFeaturesAvailable = AreNetworkFeaturesAvailable(out NetworkErrorMessage);
	}

	protected override void OnFinished()
	{
		// If we have an error - gracefully return to title
		if (!NetworkFeaturesAvailable)
		{
			GWMaster.DisplayErrorAndReturnToTitleScreen("[ERROR]", NetworkErrorMessage);
		}

		// Done Cleanup
		RunningCount--;
		Destroy(gameObject);
	}

	public static void CheckNetworkFeaturesAvailable()
	{
		if (RunningCount > 0)
		{
			return;
		}

		RunningCount++;

		// Job & Coroutine go to master game object
		GameObject go = new GameObject(typeof(CheckNetworkFunctionsThreadedJob).ToString());
		CheckNetworkFunctionsThreadedJob job = (CheckNetworkFunctionsThreadedJob)go.AddComponent(typeof(CheckNetworkFunctionsThreadedJob));
		job.StartJob();
	}
}

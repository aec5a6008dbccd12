using UnityEngine;

// Reminder = This is meant for processing the read-only textures. To edit an existing blank texture for a render target just use the default ThreadedJob
public class GWTextureAtlasReadXMLThreadedJob : ThreadedJob
{
	public static int RunningCount = 0;
	public static new bool Busy { get { return RunningCount > 0; } }

	public GWTextureAtlas TextureAtlas;
	public string XMLText;

	public GWTextureAtlasReadXMLThreadedJob() { }

	/// <summary>
	/// There is no RunningCount check here, so several atlas reads can run at once. Busy stays true
	/// until each one reaches OnFinished. A null atlas returns null without being counted.
	/// </summary>
	public static ThreadedJob ReadFromXMLText(GWTextureAtlas textureAtlas, string xmlText)
	{
		if (textureAtlas == null)
		{
			Debug.LogWarning("Attempting to load into a null entry.");
			return null;
		}

		RunningCount++;

		// Job & Coroutine go to master game object
		GameObject go = new GameObject(typeof(GWTextureAtlasReadXMLThreadedJob).ToString());
		GWTextureAtlasReadXMLThreadedJob job = (GWTextureAtlasReadXMLThreadedJob)go.AddComponent(typeof(GWTextureAtlasReadXMLThreadedJob));

		// Init assets
		job.TextureAtlas = textureAtlas;
		job.XMLText = xmlText;

		// Start thread!
		job.StartJob();

		return job;
	}

	protected override void ThreadFunction()
	{
		TextureAtlas.ReadFromXMLText(XMLText);
	}

	protected override void OnFinished()
	{
		RunningCount--;
		Destroy(gameObject);
	}
}

using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>
/// Reads the server status file: a JSON object with "ServerConfig" (a GoWServerConfig) and
/// "ServerStatus" (a list of ServerStatus notices). It fills GWMaster's ServerConfig and
/// ServerStatus and points the game-function and asset addresses at the servers it names.
/// </summary>
public static class GoWServerManager
{
	private class StatusFile
	{
		public GoWServerConfig ServerConfig;
		public ServerStatus[] ServerStatus;
	}

	/// <summary>
	/// Whether the last status file asked for was read.
	/// </summary>
	public static bool ServerStatusReceived { get; private set; }

	/// <summary>
	/// With testBestServer, the asset servers are asked in order for the asset timestamp file and
	/// the first that answers is used; otherwise the first listed is used.
	/// </summary>
	public static Coroutine LoadServerData(string statusURL, bool testBestServer)
	{
		return GWMaster.Inst.StartCoroutine(LoadServerDataAsync(statusURL, testBestServer));
	}

	private static IEnumerator LoadServerDataAsync(string statusURL, bool testBestServer)
	{
		WWW request = new WWW(GetStatusFileURL(statusURL));
		yield return WaitForRequest(request);

		StatusFile statusFile = null;
		if (request.isDone && string.IsNullOrEmpty(request.error))
		{
			try
			{
				statusFile = JsonConvert.DeserializeObject<StatusFile>(request.text);
			}
			catch (JsonException e)
			{
				Debug.LogError("Server status file " + statusURL + " could not be read: " + e.Message);
			}
		}
		else
		{
			Debug.LogError("Server status file " + statusURL + " could not be downloaded: " + (request.isDone ? request.error : "Request timed out"));
		}

		if (statusFile == null || statusFile.ServerConfig == null)
		{
			ServerStatusReceived = false;
			yield break;
		}

		GoWServerConfig config = statusFile.ServerConfig;
		if (testBestServer)
		{
			yield return FindFirstAnsweringAssetsServer(config);
		}

		GWMaster master = GWMaster.Inst;
		master.ServerConfig = config;
		master.ServerStatus = statusFile.ServerStatus ?? new ServerStatus[0];
		master.LastServerStatusReceivedTime = Time.realtimeSinceStartup;

		GoWApplication.OverwriteParseURL();
		GoWApplication.OverwriteAssetsURLs(false);

		ServerStatusReceived = true;
	}

	/// <summary>
	/// The status server setting replaces the folder of the address, keeping the file name.
	/// </summary>
	private static string GetStatusFileURL(string statusURL)
	{
		string folder = GoWApplication.STATUS_SERVER_URL;
		if (string.IsNullOrEmpty(folder))
		{
			return statusURL;
		}

		string fileName = statusURL.Substring(statusURL.LastIndexOf('/') + 1);
		return folder.EndsWith("/") ? folder + fileName : folder + "/" + fileName;
	}

	private static IEnumerator FindFirstAnsweringAssetsServer(GoWServerConfig config)
	{
		if (config.AssetsURLs == null)
		{
			yield break;
		}

		for (int i = 0; i < config.AssetsURLs.Length; i++)
		{
			WWW probe = new WWW(config.AssetsURLs[i] + GWAssetManager.ASSETS_TIMESTAMP_FILENAME);
			yield return WaitForRequest(probe);
			if (probe.isDone && string.IsNullOrEmpty(probe.error))
			{
				config.AssetsURLIndex = i;
				yield break;
			}
		}
	}

	/// <summary>
	/// Waits until the request is done, or until its progress has not moved for the request
	/// time-out.
	/// </summary>
	private static IEnumerator WaitForRequest(WWW request)
	{
		float stalledTime = 0f;
		float lastProgress = -1f;
		while (!request.isDone && stalledTime <= URLRequestManager.DURATION_BEFORE_TIMEOUT)
		{
			if (request.progress != lastProgress)
			{
				lastProgress = request.progress;
				stalledTime = 0f;
			}
			else
			{
				stalledTime += Time.deltaTime;
			}
			yield return null;
		}
	}
}

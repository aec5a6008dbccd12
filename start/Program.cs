// The start: plays the engine's part for the game. Loads the main scene, runs frames in real time, and takes the player's buttons as typed lines.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using UnityEngine;

namespace Start
{
	public static class Program
	{
		private const string Usage =
			"Start [--server http://127.0.0.1:PORT/] [--data DIR] [--seconds N] [--cheats]\n" +
			"  --server   the game's server: where the server status file is fetched from (GOW_STATUS_SERVER_URL is\n" +
			"             set to SERVER/status/) and where analytics go (GOW_DELTADNA_API_URL, SERVER/analytics/)\n" +
			"  --data     the player's folder: PlayerPrefs, saves and downloads (" + EngineHost.PersistentDataPathVariable + ")\n" +
			"  --seconds  once the input has ended, how long the game runs on (default 120)\n" +
			"  --cheats   a development build: the debug menus open (hold x, then rb)\n" +
			"Typed lines: " + Device.Help;

		private const float FrameSeconds = 1f / 30f;

		public static int Main(string[] args)
		{
			string server = null;
			float seconds = 120f;
			for (int i = 0; i < args.Length; i++)
			{
				string value = i + 1 < args.Length ? args[i + 1] : null;
				if (args[i] == "--server" && value != null)
					server = args[++i];
				else if (args[i] == "--data" && value != null)
					Environment.SetEnvironmentVariable(EngineHost.PersistentDataPathVariable, Path.GetFullPath(args[++i]));
				else if (args[i] == "--seconds" && value != null && float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					i++;
				else if (args[i] == "--cheats")
					GoWApplication.CHEATS = true;
				else
				{
					Console.Error.WriteLine(Usage);
					return 2;
				}
			}
			if (server != null)
				PointAtServer(server);

			Device device = new Device();
			ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
			bool inputEnded = false;
			Thread reader = new Thread(() =>
			{
				string line;
				while ((line = Console.In.ReadLine()) != null)
					lines.Enqueue(line);
				inputEnded = true;
			});
			reader.IsBackground = true;
			reader.Start();

			MainScene.Register();
			EngineHost.LoadScene(MainScene.Name);

			Stopwatch clock = Stopwatch.StartNew();
			double endedAt = -1;
			int frame = 0;
			while (!device.QuitAsked && !EngineHost.QuitRequested)
			{
				string line;
				if (Time.realtimeSinceStartup >= device.WaitUntil && lines.TryDequeue(out line))
					device.Handle(line);

				EngineHost.Step(FrameSeconds);
				device.AfterFrame();
				frame++;

				if (inputEnded && lines.IsEmpty && endedAt < 0)
					endedAt = clock.Elapsed.TotalSeconds;
				if (endedAt >= 0 && clock.Elapsed.TotalSeconds - endedAt >= seconds)
					break;

				// Frames keep to real time: the game's time-outs and its server's answers are in real time.
				double ahead = frame * FrameSeconds - clock.Elapsed.TotalSeconds;
				if (ahead > 0)
					Thread.Sleep(TimeSpan.FromSeconds(ahead));
			}
			Application.Quit();
			return 0;
		}

		/// <summary>
		/// Points the game at its server through the game's own settings: the folder the server status
		/// file is fetched from (which names the server for the game functions and the assets) and the
		/// analytics collector. Settings given in the environment are kept.
		/// </summary>
		public static void PointAtServer(string server)
		{
			string root = server.EndsWith("/", StringComparison.Ordinal) ? server : server + "/";
			if (string.IsNullOrEmpty(GoWApplication.STATUS_SERVER_URL))
				GoWApplication.STATUS_SERVER_URL = root + "status/";
			if (string.IsNullOrEmpty(GoWApplication.DELTADNA_API_URL))
				GoWApplication.DELTADNA_API_URL = root + "analytics/";
		}
	}
}

// Stand-in for the game's server: the asset files the game downloads (asset lists, the language files, the world data).
using System;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GameServer
{
	/// <summary>
	/// Answers the asset names GWAssetManager, LocalizationMgr and GWWorldLoader ask for. The server has
	/// no asset bundles and lists none, so the game skips every bundle; the files it does serve are
	/// read from the data folder on each request.
	/// </summary>
	public class AssetFiles
	{
		private static readonly Regex TimestampName = new Regex(@"^AssetsTimestamp\d+_\w+\.json$");
		private static readonly Regex RemoteListName = new Regex(@"^AssetsRemote\d+_\w+\.json$");
		private static readonly Regex ListingsName = new Regex(@"^AssetListings\d+_\w+\.json$");
		private static readonly Regex LanguageName = new Regex(@"^Localization/[^/]+_(\w+)\.json$");

		private readonly string Folder;

		public AssetFiles(string folder)
		{
			Folder = folder;
		}

		private string WorldFile
		{
			get { return Path.Combine(Folder, "World.json"); }
		}

		private string EnglishFile
		{
			get { return Path.Combine(Folder, "Localization", "English.json"); }
		}

		/// <summary>
		/// The text of the named asset, or null when the server has no such asset.
		/// </summary>
		public string Get(string name)
		{
			if (TimestampName.IsMatch(name))
			{
				return new JObject(new JProperty("timestamp", Timestamp())).ToString(Formatting.None);
			}
			if (RemoteListName.IsMatch(name))
			{
				// The remote list names no asset, so every file is fetched again whenever the list's
				// timestamp moves on.
				return new JObject(
					new JProperty("timestamp", Timestamp()),
					new JProperty("AssetVersionEntries", new JObject())).ToString(Formatting.None);
			}
			if (ListingsName.IsMatch(name))
			{
				return new JArray().ToString(Formatting.None);
			}
			Match language = LanguageName.Match(name);
			if (language.Success)
			{
				// A language the data folder has no file for is not served.
				string file = Path.Combine(Folder, "Localization", language.Groups[1].Value + ".json");
				return File.Exists(file) ? File.ReadAllText(file) : null;
			}
			if (name == "World.json")
			{
				// The game decodes the world data with its CryptKeeper, so it is served encoded by the
				// same.
				return CryptKeeper.GoToWork(File.ReadAllText(WorldFile));
			}
			return null;
		}

		/// <summary>
		/// The version of the served assets: the last time, in seconds, one of the data files changed.
		/// </summary>
		private long Timestamp()
		{
			DateTime newest = File.GetLastWriteTimeUtc(WorldFile);
			DateTime english = File.GetLastWriteTimeUtc(EnglishFile);
			if (english > newest)
				newest = english;
			return new DateTimeOffset(newest).ToUnixTimeSeconds();
		}
	}
}

using UnityEngine;
using System.Collections;
using System;
using System.Linq;
using System.Collections.Generic;
using Port;

#if UNITY_EDITOR
using UnityEditor;
#endif

/// <summary>
/// Class containing all audio collected from listings
/// </summary>
public class GWAudioManager : MonoBehaviour
{
	public static GWAudioManager Inst
	{
		get
		{
			return GWAssetManager.Inst.AudioManager;
		}
	}

	List<Entry> _Entries = new List<Entry>();
	public List<Entry> Entries { get { return _Entries; } }

	/// <summary>
	/// Add to this manager's entries list given a listing
	/// </summary>
	/// <param name="listing"></param>
	public void AppendListing(Listing listing)
	{
		var entries = listing.Entries.FindAll(el => el.FileType == "UnityEngine.AudioClip");
		for (var i = 0; i < entries.Count; i++)
		{
			var entry = entries[i];
			var actualName = entry.FilePath.Remove(entry.FilePath.LastIndexOf("."));
			var theEntry = new Entry();
			theEntry.AudioListing = entry;
			this.Entries.Add(theEntry);

			if (actualName.Contains("Music/"))
			{
				var mmName = actualName.Substring(actualName.LastIndexOf("/") + 1);
				MusicManager.Entry mmEntry = MusicManager.Inst.Entries.Find(el => el.name == mmName);
				bool recreateObject = mmEntry != null;
				if (!recreateObject)
				{
					mmEntry = new MusicManager.Entry();
				}
				mmEntry.bundleEntry = theEntry;
				mmEntry.name = mmName;
				if (!recreateObject)
				{
					MusicManager.Inst.Entries.Add(mmEntry);
				}
			}
		}
	}

	public class Entry
	{
		public ListingEntry AudioListing;
		public bool Loaded { get; set; }
		public AudioClip Audio { get; set; }
	}

	public Coroutine LoadAudio(string filePath)
	{
		var entry = this.Entries.Find(el => el.AudioListing.FilePath == filePath);
		return this.LoadAudio(entry);
	}

	public Coroutine LoadAudio(Entry entry)
	{
		return StartCoroutine(this.LoadAudioAsync(entry));
	}

	IEnumerator LoadAudioAsync(Entry entry)
	{
		if (entry == null || entry.Loaded == true)
			yield break;

		AudioClip audio = null;
		if (entry.AudioListing.BundleIdx <= 0)
		{
			var dataPath = GWAssetManager.GetResourcesDataPathRelativeToResources();
			string pathToAudio = dataPath + entry.AudioListing.FilePath;
			string actualPathToAsset = pathToAudio.Remove(pathToAudio.LastIndexOf("."));
			audio = Resources.Load<AudioClip>(actualPathToAsset);
			entry.Audio = audio;
			entry.Loaded = true;
		}
		else
		{
			yield return GWAssetManager.Inst.GetAsset<AudioClip>(entry.AudioListing, (asset) =>
			{
				audio = asset;
			}, false);

			entry.Audio = audio;
			entry.Loaded = true;
		}
	}
}

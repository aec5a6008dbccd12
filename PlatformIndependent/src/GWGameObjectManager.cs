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
/// Class containing all gameobject assets collected from listings.
/// </summary>
public class GWGameObjectManager : MonoBehaviour
{
	public static GWGameObjectManager Inst
	{
		get
		{
			return GWAssetManager.Inst.GameObjectManager;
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
		var entries = listing.Entries.FindAll(el => el.FileType == "UnityEngine.GameObject" && el.FilePath.Contains("Prefabs/"));
		for (var i = 0; i < entries.Count; i++)
		{
			var entry = entries[i];
			var theEntry = new Entry();
			theEntry.DataListing = entry;
			this.Entries.Add(theEntry);
		}
	}

	public class Entry
	{
		public ListingEntry DataListing;
		public bool Loaded { get; set; }
		public GameObject Data { get; set; }
	}

	public Coroutine LoadData(string filePath)
	{
		var entry = this.Entries.Find(el => el.DataListing.FilePath == filePath);
		return this.LoadData(entry);
	}

	public Coroutine LoadData(Entry entry)
	{
		return StartCoroutine(this.LoadDataAsync(entry));
	}

	IEnumerator LoadDataAsync(Entry entry)
	{
		if (entry == null || entry.Loaded == true)
			yield break;

		GameObject data = null;
		if (entry.DataListing.BundleIdx <= 0)
		{
			var dataPath = GWAssetManager.GetResourcesDataPathRelativeToResources();
			string theDataPath = dataPath + entry.DataListing.FilePath;
			string actualDataPath = theDataPath.Remove(theDataPath.LastIndexOf("."));
			data = Resources.Load<GameObject>(actualDataPath);
			entry.Data = data;
			entry.Loaded = true;
		}
		else
		{
			yield return GWAssetManager.Inst.GetAsset<GameObject>(entry.DataListing, (asset) =>
			{
				data = asset;
			}, false);
			entry.Data = data;
			entry.Loaded = true;
		}
	}
}

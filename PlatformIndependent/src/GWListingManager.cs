/*
 * Describes each file in a listing by bundle index, path and type name, and lets a Listing find
 * one by exact path and return its object. Entries with a bundle index of 0 or less load
 * themselves from Resources on first request; others return only what SetObject stored.
 * GWBundleMgr is created on first access and gives the bundles folder under streaming assets.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using Port;

public class ListingEntry
{
	public int BundleIdx { get; set; }
	public string FilePath;
	public string FileType;

	Type _ActualFileType = null;
	public Type ActualFileType
	{
		get
		{
			// The type is resolved once and cached; a name that does not resolve stays null and is
			// looked up again on every call.
			if (this._ActualFileType == null)
			{
				this._ActualFileType = ReflectionUtil.GetTypeFromFullTypeName(this.FileType);
			}

			return this._ActualFileType;
		}
	}

	UnityEngine.Object _Object = null;
	public void SetObject(UnityEngine.Object obj)
	{
		this._Object = obj;
	}

	public UnityEngine.Object GetObject()
	{
		if (this.BundleIdx <= 0 && this._Object == null && this.ActualFileType != null)
		{
			// For example, "Sounds/hit.ogg" becomes "Data/Sounds/hit"; a path with no dot makes
			// Remove throw.
			var resourceName = "Data/" + this.FilePath.Remove(this.FilePath.LastIndexOf("."));
			this._Object = Resources.Load(resourceName, this._ActualFileType);
		}

		return this._Object;
	}
}

public class Listing
{
	public AssetBundle Bundle;
	public List<ListingEntry> Entries;
	public string BundleName;
	public int BundleIdx = -1;

	public UnityEngine.Object GetObject(string filePath)
	{
		var foundEntry = this.Entries.Find(entry => entry.FilePath == filePath);
		return foundEntry == null ? null : foundEntry.GetObject();
	}
}

public class GWBundleMgr
{
	static GWBundleMgr _Inst = null;
	public static GWBundleMgr Inst
	{
		get
		{
			if (_Inst == null)
				_Inst = new GWBundleMgr();
			return _Inst;
		}
	}

	public string GetBundlesPath()
	{
		var dataPath = Application.dataPath + "/StreamingAssets/Bundles/";
		dataPath = Application.streamingAssetsPath + "/Bundles/";
		return dataPath;
	}
}

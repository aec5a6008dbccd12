/*
 * Maps asset paths to asset bundle file names. Init stores the bundle listings, builds a name list
 * by appending .unity3d to each BundleName, and stamps every listing and entry with its listing's
 * index, which later selects from AssetBundleNames. GetAssetBundleName first matches the file name
 * against those bundle names, then searches the entries by full path, and finally falls back to
 * GWAssetManager's default bundle name.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Dalnorex.Utility;

public class AssetsListing
{
    public List<Listing> BundleListings;
    public List<string> AssetBundleNames = new List<string>();

    public AssetsListing() { }

    public Coroutine Init(List<Listing> listings, bool loadAllAssets)
    {
        BundleListings = listings;

        List<string> bundleNamesToDownload = new List<string>();
        for (var listingIdx = 0; listingIdx < BundleListings.Count; ++listingIdx)
        {
            var listing = BundleListings[listingIdx];
            // Names are added in listing order, so AssetBundleNames[i] belongs to BundleIdx i as
            // long as the list started empty.
            string assetBundleName = listing.BundleName + ".unity3d";
            AssetBundleNames.Add(assetBundleName);
            listing.BundleIdx = listingIdx;
            for (var entryIdx = 0; entryIdx < listing.Entries.Count; ++entryIdx)
            {
                listing.Entries[entryIdx].BundleIdx = listingIdx;
            }

			if (listing.BundleIdx > 0)
			{
                bundleNamesToDownload.Add(assetBundleName);
			}
        }

        return null;
    }

    public string GetAssetBundleName(string assetNamePath)
    {
        string bundleName = string.Empty;

        // A file name with no '.' is kept whole.
        string assetName = assetNamePath.Remove(0, assetNamePath.LastIndexOf("/") + 1);
        // Cuts at the first dot, so "ui/icons.atlas.png" becomes "icons" and is looked up as
        // "icons.unity3d".
        int dotIdx = assetName.IndexOf(".");
        if (dotIdx >= 0)
        {
            assetName = assetName.Remove(dotIdx);
        }
        int bundleIdx = AssetBundleNames.IndexOf(assetName + ".unity3d");
        if (bundleIdx >= 0)
        {
            bundleName = AssetBundleNames[bundleIdx];
        }

        if (bundleName == string.Empty)
        {
            // This fallback needs Init to have set BundleListings; the first entry whose FilePath
            // equals the full path wins.
            foreach (var listing in BundleListings)
            {
                foreach (var entry in listing.Entries)
                {
                    if (entry.FilePath == assetNamePath)
                    {
                        bundleName = AssetBundleNames[entry.BundleIdx];
                        return bundleName;
                    }
                }
            }
        }

        if (bundleName == string.Empty)
        {
            bundleName = GWAssetManager.DEFAULT_PLATFORM_ASSET_BUNDLE_FILENAME;
        }

        return bundleName;
    }
    
}

/*
 * Holds a timestamp and a string-keyed map of AssetVersionsEntry records; Init creates the map
 * only when it is null, so repeated calls keep existing entries.
 */
using System;
using System.Collections.Generic;

[Serializable]
public class AssetsList
{
	public long 										timestamp;
    public Dictionary<string, AssetVersionsEntry>      AssetVersionEntries;

    public AssetsList()
    {
        timestamp = 0;
        Init();
    }

    public void Init()
    {
        if(AssetVersionEntries == null)
        {
            AssetVersionEntries = new Dictionary<string, AssetVersionsEntry>();
        }
    }
}

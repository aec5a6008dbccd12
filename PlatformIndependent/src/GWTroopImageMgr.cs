/*
 * Caches troop textures by file base name: the first request for a name creates an entry and
 * starts a coroutine that loads the image through GWTextureManager, and later requests reuse that
 * entry.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;



public class GWTroopImageMgr : MonoBehaviour
{
    public static GWTroopImageMgr Inst
    {
        get
        {
            return GWGameState.Inst.TroopImageMgr;
        }
    }

    public List<Entry> Entries { get; private set; }

	/// <summary>
	/// Returns at once; a new entry has no texture and Loaded false until the coroutine finishes,
	/// and repeated names share one entry so each image is loaded once.
	/// </summary>
	public Entry Get( string fileBase )
	{
        if (Entries == null)
        {
            Entries = new List<Entry>();
        }

        var entry = Entries.Find(el => el.FileBase == fileBase);
        if (entry == null)
        {
            entry = new Entry();
            entry.FileBase = fileBase;
            Entries.Add(entry);
            StartCoroutine(Load(entry, fileBase));
        }

		return entry;
	}

    IEnumerator Load(Entry entry, string fileBase)
    {
        entry.Loaded = false;
		string filePath = string.Format ("Graphics/{0}/Troops/{1}.png", 1, fileBase);
		yield return GWTextureManager.Inst.LoadTexture( filePath, null );

        GWTextureManager.Entry tmEntry = GWTextureManager.Inst.FindEntry(filePath);
        entry.FileTexture = tmEntry.MainTexture;
        entry.Loaded = true;
    }

	public Texture2D GetFileTexture( string fileBase )
	{
        var entry = Get(fileBase);
        return entry.FileTexture;
	}


    public class Entry
    {
        public bool Loaded;
        public string FileBase;
        public Texture2D FileTexture;
    }
}

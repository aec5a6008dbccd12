using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The music tracks found in the asset listings (filled by GWAudioManager) and the source that
/// plays one of them in a loop at MaxVolume.
/// </summary>
public class MusicManager : MonoBehaviour
{
	public static MusicManager Inst { get { return GWMaster.Inst == null ? null : GWMaster.Inst.MusicManager; } }

	public class Entry
	{
		/// <summary>
		/// The track's file name without folder and extension.
		/// </summary>
		public string name;
		public GWAudioManager.Entry bundleEntry;
	}

	public List<Entry> Entries = new List<Entry>();

	private AudioSource Source;
	private float _MaxVolume = 1f;

	public float MaxVolume
	{
		get
		{
			return _MaxVolume;
		}
		set
		{
			_MaxVolume = value;
			if (Source != null)
			{
				Source.volume = value;
			}
		}
	}

	/// <summary>
	/// Loads the track if needed and plays it in place of the current one.
	/// </summary>
	public Coroutine Play(Entry entry)
	{
		return StartCoroutine(PlayAsync(entry));
	}

	private IEnumerator PlayAsync(Entry entry)
	{
		if (entry == null || entry.bundleEntry == null)
		{
			yield break;
		}

		if (!entry.bundleEntry.Loaded)
		{
			yield return GWAudioManager.Inst.LoadAudio(entry.bundleEntry);
		}

		if (entry.bundleEntry.Audio == null)
		{
			yield break;
		}

		if (Source == null)
		{
			Source = gameObject.AddComponent<AudioSource>();
			Source.playOnAwake = false;
		}

		Source.Stop();
		Source.clip = entry.bundleEntry.Audio;
		Source.loop = true;
		Source.volume = MaxVolume;
		Source.Play();
	}
}

/*
 * Plays clips through one default audio source list and holds a global maximum volume. PlayByPath
 * starts a coroutine that waits for the initial assets and checks the active config's SFX switch.
 * It then finds the audio entry by bundle path, loads it if needed and plays it.
 */
using UnityEngine;
using System.Collections;

public class SoundManager : MonoBehaviour
{
	public FlexibleAudioSourceList DefaultSource;

	/// <summary>
	/// Null when GWMaster.Inst is missing, in which case GetMaxVolume falls back to full volume, 1.
	/// </summary>
	public static SoundManager Inst { get { return GWMaster.Inst == null ? null : GWMaster.Inst.SoundManager; } }
	public static float GetMaxVolume() 
	{ 
		if (Inst == null) return 1f;
		else return Inst.MaxVolume;
	}

    /// <summary>
    /// Serialized so the value is saved with the component, but hidden in the inspector; read and
    /// written through MaxVolume.
    /// </summary>
    [SerializeField, HideInInspector]
    private float _maxVolume = 1f;

    public float MaxVolume 
    {
        get
        {
            return _maxVolume;
        }
        set
        {
            _maxVolume = value;
        }
    }

	public void Play(AudioClip clip)
	{
		// Without a DefaultSource, Play, Stop and StopAll do nothing.
		if (DefaultSource != null)
		{
			DefaultSource.Play(clip);
		}
	}

	public void Stop(AudioClip clip)
	{
		if (DefaultSource != null)
		{
			DefaultSource.Stop(clip);
		}
	}

	public void StopAll()
	{
		if (DefaultSource != null)
		{
			DefaultSource.StopAll();
		}
	}

	public Coroutine PlayByPath(string bundlePath)
	{
		return StartCoroutine(PlayByPathAsync(bundlePath));
	}
	
	private IEnumerator PlayByPathAsync(string bundlePath)
	{
		// A null or empty path ends the coroutine at once, without waiting for assets.
		if (string.IsNullOrEmpty(bundlePath))
		{
			yield break;
		}

		// Checks once per frame; if the initial assets never finish loading, this coroutine never
		// ends.
		while (!GWAssetManager.Inst.InitialAssetsLoaded)
		{
			yield return null;
		}

		if (GoWConfig.Inst.ActiveEntry != null && GoWConfig.Inst.ActiveEntry.DisableSFX)
		{
			yield break;
		}

		GWAudioManager.Entry entry = GWAudioManager.Inst.Entries.Find(el => el.AudioListing.FilePath == bundlePath);
		if (entry == null && !bundlePath.Contains(".mp3"))
		{
			// if the entry is still null, let's try it with .mp3 appended.  This isn't agood solution as it would
			// make it impossible to play an actual wav file like this.
			entry = GWAudioManager.Inst.Entries.Find(el => el.AudioListing.FilePath == bundlePath + ".mp3");
		}

		// A path with no matching entry ends silently, without playing anything.
		if (entry == null)
		{
			yield break;
		}

		if (!entry.Loaded)
		{
			Coroutine loadAudioEntry = GWAudioManager.Inst.LoadAudio(entry);

			// If LoadAudio returns null, playback starts without waiting.
			if (loadAudioEntry != null)
				yield return loadAudioEntry;
		}

		Play(entry.Audio);

		yield break;
	}
}

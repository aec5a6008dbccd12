using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A pool of audio sources on this object: each clip plays on an idle source, and a new source is
/// added when all are busy, so sounds can overlap.
/// </summary>
public class FlexibleAudioSourceList : MonoBehaviour
{
	private readonly List<AudioSource> Sources = new List<AudioSource>();

	public void Play(AudioClip clip)
	{
		if (clip == null)
		{
			return;
		}

		AudioSource source = Sources.Find(el => el != null && !el.isPlaying);
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			source.playOnAwake = false;
			Sources.Add(source);
		}

		source.clip = clip;
		source.loop = false;
		source.volume = SoundManager.GetMaxVolume();
		source.Play();
	}

	public void Stop(AudioClip clip)
	{
		for (int i = 0; i < Sources.Count; i++)
		{
			if (Sources[i] != null && Sources[i].clip == clip)
			{
				Sources[i].Stop();
			}
		}
	}

	public void StopAll()
	{
		for (int i = 0; i < Sources.Count; i++)
		{
			if (Sources[i] != null)
			{
				Sources[i].Stop();
			}
		}
	}
}

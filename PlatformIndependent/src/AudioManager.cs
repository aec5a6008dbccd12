/*
 * Gives each clip its own AudioSource component on the singleton's GameObject and keeps every
 * source in one list, so they can be stopped or destroyed together. prepareClip picks the volume
 * by category and adds the source; playClip then plays it and, for one-shots, starts a coroutine
 * that removes it once the clip has finished. The list is created in Awake, so Awake must run
 * before any other call here.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AudioManager : Singleton<AudioManager> 
{
	/// <summary>
	/// Which volume setting a clip plays at.
	/// </summary>
	public enum AudioType
	{
		SFX,
		AMBIENT,
		MUSIC,
	}

	List<AudioSource> audioSources;
	public float MusicVolume = 1;
	public float SFXVolume = 1;
	public float AmbientVolume = 1;
	
	
	#region Public Functions
	public void playOneShotClip(AudioClip clip)
	{
		playClip(AudioType.SFX, clip, false, true);
	}
	
	public AudioSource prepareClip(AudioType type, AudioClip clip, bool loop = false)
	{
		// The category's volume is copied into the source when it is created, so changing
		// MusicVolume or the others later does not change sources that already exist.
		float volume = 0;
		switch (type)
		{
		case AudioType.AMBIENT:
			volume = AmbientVolume;
			break;
		case AudioType.MUSIC:
			volume = MusicVolume;
			break;
		case AudioType.SFX:
			volume = SFXVolume;
			break;
		default:
			Debug.LogError("Unknown Audio Type");
			return null;
		}
		
		//Add a Source for this object, store it in our list of sources.
		AudioSource source = gameObject.AddComponent <AudioSource>();
		audioSources.Add(source);
		
		//Set some useful defaults
		source.playOnAwake = false;
		source.clip = clip;
		source.loop = loop;
		source.volume = volume;
		
		return source;
	}
	
	public AudioSource playClip(AudioType type, AudioClip clip, bool loop = false, bool autoDestroy = false)
	{
		// A looping clip never ends, so a timed destroy would cut it off; this combination is
		// rejected with null and no source is created.
		if (loop && autoDestroy)
		{
			Debug.LogError("Cannot auto destroy and loop clip at the same time");
			return null;
		}
		
		AudioSource source = prepareClip(type, clip, loop);
		
		//Play and Autodestroy stuff
		source.Play();
		if(autoDestroy)
		{
			StartCoroutine(autoDestroySource(source));
		}
		
		return source;
	}
	
	public void stopAllClips(bool destroy = false)
	{
		foreach (AudioSource source in audioSources)
		{
			source.Stop();
			if (destroy)
				Destroy(source);
		}
		
		// The list is cleared only after the loop, because removing items while the foreach is
		// enumerating the list would throw.
		if (destroy)
			audioSources.Clear();
	}
	
	public void changeClip(AudioSource source, AudioClip clip)
	{
		if(source == null)
			return;
		
		source.Stop();
		source.clip = clip;
		source.Play();
	}
	




	void OnDestroy()
	{
		// Stops and destroys every tracked source when the manager itself is destroyed.
		stopAllClips(true);
	}
	
	IEnumerator autoDestroySource(AudioSource source)
	{
		// Waits the clip length plus a 0.1 s margin before removing the source, e.g. a 2.0 s clip
		// is removed after 2.1 s.
		yield return new WaitForSeconds(source.clip.length + .1f);
		stopClip(source, true);
	}
	
	public void stopClip(AudioSource source, bool destroy = false)
	{
		//Check if it is still playing, stop it.
		if(source.isPlaying)
			source.Stop();
		if(destroy)
		{
			//Get rid of it.
			audioSources.Remove(source);
			DestroyObject(source);
		}
	}
	#endregion
	
	#region Unity Calls
	void Awake()
	{
		audioSources = new List<AudioSource>();
	}
	#endregion
}

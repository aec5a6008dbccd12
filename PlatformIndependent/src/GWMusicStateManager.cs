using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Picks the music for what the game is showing. Each state has a list of track names (set on the
/// object); setting State plays one of that state's tracks, preferring tracks not yet played.
/// </summary>
public class GWMusicStateManager : MonoBehaviour
{
	public static GWMusicStateManager Inst { get { return GWMaster.Inst == null ? null : GWMaster.Inst.MusicStateManager; } }

	public enum eState
	{
		EVENT_WORLDMAP,
		EVENT_CONVERSATION,
		EVENT_UNLOCKKINGDOM,
		EVENT_SETUP,
		EVENT_GAME,
		EVENT_LOOT,
		EVENT_LEGENDARYBATTLE,
		RESULTS_WIN,
		RESULTS_LOSE,
	}

	[Serializable]
	public class StateTracks
	{
		public eState State;
		public List<string> Tracks = new List<string>();
	}

	public List<StateTracks> Tracks = new List<StateTracks>();

	private readonly List<string> PlayedTracks = new List<string>();
	private eState _State;
	private bool HasState;

	public eState State
	{
		get
		{
			return _State;
		}
		set
		{
			// The track only changes when the state does, so repeated sets keep the music going.
			if (HasState && _State == value)
			{
				return;
			}
			_State = value;
			HasState = true;
			PlayRandomUnplayedMusic(value);
		}
	}

	/// <summary>
	/// Plays a random track of the state among those not played yet; once all have been played the
	/// choice starts over.
	/// </summary>
	public void PlayRandomUnplayedMusic(eState state)
	{
		MusicManager musicManager = MusicManager.Inst;
		StateTracks stateTracks = Tracks.Find(el => el.State == state);
		if (musicManager == null || stateTracks == null)
		{
			return;
		}

		List<MusicManager.Entry> available = musicManager.Entries.FindAll(el => stateTracks.Tracks.Contains(el.name));
		if (available.Count == 0)
		{
			return;
		}

		List<MusicManager.Entry> unplayed = available.FindAll(el => !PlayedTracks.Contains(el.name));
		if (unplayed.Count == 0)
		{
			available.ForEach(el => PlayedTracks.Remove(el.name));
			unplayed = available;
		}

		MusicManager.Entry track = unplayed[UnityEngine.Random.Range(0, unplayed.Count)];
		PlayedTracks.Add(track.name);
		musicManager.Play(track);
	}
}

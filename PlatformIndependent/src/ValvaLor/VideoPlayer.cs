/// @file VideoPlayer.cs
///
/// \defgroup GlobalVideoPlayer Global Video Player
///
/// The video player is used to play full-screen, non-interactive video data.
///
/// Until another player is set with SetInstance(), a StubVideoPlayer is used, which
/// plays nothing and returns false.

using UnityEngine;


namespace ValvaLor
{
	/// Base Video Player.
	///
	public class VideoPlayer
	{
		/// <summary>
		/// Null until the first read of Inst, which then creates a stub.
		/// </summary>
		static private VideoPlayer _instance;

		/// @fn VideoPlayer.Inst
		/// @ingroup GlobalVideoPlayer
		/// Get the current instance of all video players.
		static public VideoPlayer Inst
		{
			get {
				if (_instance == null) {
					_instance = new StubVideoPlayer();
				}
				return _instance;
			}
		}

		/// @fn VideoPlayer.SetInstance(VideoPlayer newinst)
		/// Change the current VideoPlayer instance.
		static public void SetInstance(VideoPlayer newinst)
		{
			// A null argument is ignored, so Inst never becomes null again once created or set.
			if (newinst != null) {
				_instance = newinst;
			}
		}

		/// @fn VideoPlayer.IsEnabled
		///
		/// Returns true if video playback is supported on this device.
		///
		public virtual bool IsEnabled
		{
			get {
				return false;
			}
		}

		/// @fn VideoPlayer.Play(string path)
		///
		/// Play a full-screen video.
		///
		/// Returns true if this video player is capable of playing videos.
		///
		public virtual
		bool Play(string path, bool loop)
		{
			return false;
		}

		/// @fn VideoPlayer.Stop()
		///
		/// Immediately stop a video from playing. Has no effect if a video is not playing.
		///
		public virtual
		void Stop()
		{
		}

		/// @fn VideoPlayer.isPlaying
		///
		/// Returns true if a video is playing.
		///
		public virtual
		bool IsPlaying()
		{
			return false;
		}
	}

	/// Stub Video Player.
	///
	/// Plays nothing and reports that no video is playing.
	///
	public
	class StubVideoPlayer: VideoPlayer
	{
		/// <summary>
		/// Gives the same answers as the base class and is the default instance type.
		/// </summary>
		public override bool IsEnabled {
			get {
				return false;
			}
		}

		public override
		bool Play(string path, bool loop)
		{
			return false;
		}

		public override
		void Stop()
		{
		}

		public override
		bool IsPlaying()
		{
			return false;
		}
	}
}

using System.Collections;

using GooglePlayGames;
using GooglePlayGames.BasicApi;

using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace PlatformIndependent
{
	/*!  
    		* function wrapper for UserManagerAndroid -> Google Play Authentication Service
    		* \class UserManagerAndroid
    		* Unified interval interface for accessing player information through Googles
    		* Play's Authentication Service
    		 */
	public class AndroidUserManager : UserManager
	{
		/// <summary>
		/// Set only after a successful sign-in. Other managers poll it and treat null as meaning
		/// the player is not ready.
		/// </summary>
		public GooglePlayGames.PlayGamesPlatform GooglePlayPlatform { get; protected set; }
		protected ISocialPlatform socialPlatform;

		private bool attemptReconnection = true;

		public override bool LoggedIn
		{
			get
			{
				// The value is resynced from Social.localUser on every read, so values set
				// elsewhere are overridden by the real authentication state.
				bool authenicationStatus = Social.localUser != null && Social.localUser.authenticated;
				if (base.LoggedIn != authenicationStatus)
					base.LoggedIn = authenicationStatus;

				return base.LoggedIn;
			}
			protected set
			{
				base.LoggedIn = value;
			}
		}

		protected override IEnumerator InitCoroutine (UserStat[] stats)
		{
			LoggedIn = false;

			//this is done here to make this function work in the stand alone test since its on an alternate scene
			if (!IsInitialised)
			{
				GooglePlayGames.BasicApi.PlayGamesClientConfiguration config = new
			   GooglePlayGames.BasicApi.PlayGamesClientConfiguration.Builder()
				.EnableSavedGames()
				.Build();

				GooglePlayGames.PlayGamesPlatform.InitializeInstance(config);

				PlayGamesPlatform.DebugLogEnabled = false;
				PlayGamesPlatform.Activate();
			}

			IsInitialised = true;
			CurrentStats = stats;
			OnLogIn();
			yield break;
		}

		public override Coroutine OnLogIn(bool silently = true)
		{
			//only login if the user is not already logged in
			if (!LoggedIn || !Social.localUser.authenticated)
			{
				PlayGamesPlatform.Instance.Authenticate(Authenticated, silently);

				//Force check again this should be redundant
				if (PlatformManager.Inst != null && PlatformManager.Inst.AndroidAchievementManager != null)
				{ PlatformManager.Inst.AndroidAchievementManager.LoadAchievements(); }
			}
			return null;
		}

		private void Authenticated(bool success, string errors)
		{

			if (success)
			{
				//cache references to google play platform
				socialPlatform = Social.Active;
				GooglePlayPlatform = socialPlatform as GooglePlayGames.PlayGamesPlatform;
				if (GooglePlayPlatform != null)
				{
					GooglePlayPlatform.SetGravityForPopups(Gravity.TOP);
				}
				LoggedIn = true;
			}
			else
			{
				LoggedIn = false;
			}

			// After a failure, one silent retry is made. The flag blocks nested retries until that
			// retry's result has been handled.
			if (!Social.localUser.authenticated && attemptReconnection == true)
			{
				attemptReconnection = false;
				PlayGamesPlatform.Instance.Authenticate((reconnectSuccess, reconnectError) =>
				{
					Authenticated(reconnectSuccess, reconnectError);
					attemptReconnection = true;
				}, true);
				
			}
			
			// This is set on both success and failure, so waiters carry on even when the player
			// stays signed out.
			IsInitialised = true;
		}

		public override void OnLogOut()
		{
			if (LoggedIn)
			{
				PlayGamesPlatform.Instance.SignOut();
				LoggedIn = false;
			}
		}

        protected virtual void OnPlayerStatsCollected(CommonStatusCodes codes, PlayerStats stats)
        {
        }

		public override string GetUniqueUserID()
		{
			if (GooglePlayPlatform != null)
				return GooglePlayPlatform.GetUserId();

			return string.Empty;
		}

		public override string GetUserName()
		{
			if (GooglePlayPlatform != null)
				return GooglePlayPlatform.GetUserDisplayName();

			return string.Empty;
		}

		public override string GetGameLanguage()
		{
			return Application.systemLanguage.ToString();
		}

		public override UserStat GetStat(UserStat stat)
		{
			//no action required the stat itself contains no extra data
			return stat;
		}

		public override bool SaveStat(UserStat stat)
		{
			//no action required the stat itself contains no extra data
			return true;
		}
	}
}

// Stand-in for the Google Play Games plugin's platform (no one ever signs in; every call that needs a player reports failure), written for this game's calls.
using System;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    /// <summary>
    /// Once activated it is the engine's social platform; its local user is never signed in.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private const string NotSignedIn = "Google Play Games sign-in is not available";

        private static PlayGamesPlatform instance;

        private readonly ISavedGameClient savedGameClient = new UnavailableSavedGameClient();
        private readonly ILocalUser user = new SignedOutUser();

        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            // The configuration is ignored in this stub, unlike the plugin, which builds its
            // platform from it.
            instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public ISavedGameClient SavedGame
        {
            get { return savedGameClient; }
        }

        /// <summary>
        /// Sign-in always fails, silent or not; the callback gets the reason.
        /// </summary>
        public void Authenticate(Action<bool, string> callback, bool silent)
        {
            if (callback != null)
            {
                callback(false, NotSignedIn);
            }
        }

        public void SignOut()
        {
        }

        public string GetUserId()
        {
            return string.Empty;
        }

        public string GetUserDisplayName()
        {
            return string.Empty;
        }

        public void SetGravityForPopups(Gravity gravity)
        {
        }

        public void ReportProgress(string achievementId, double progress, Action<bool> callback)
        {
            if (callback != null)
            {
                callback(false);
            }
        }

        public void ShowAchievementsUI()
        {
        }

        /// <summary>
        /// With no player there are no achievements: the callback gets an empty list.
        /// </summary>
        public void LoadAchievements(Action<IAchievement[]> callback)
        {
            if (callback != null)
            {
                callback(new IAchievement[0]);
            }
        }

        public Achievement GetAchievement(string achievementId)
        {
            return null;
        }

        private class SignedOutUser : ILocalUser
        {
            public bool authenticated
            {
                get { return false; }
            }
        }

        private class UnavailableSavedGameClient : ISavedGameClient
        {
            public void OpenWithAutomaticConflictResolution(string filename, DataSource source, ConflictResolutionStrategy resolutionStrategy,
                Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            {
                if (completedCallback != null)
                {
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                }
            }

            public void ReadBinaryData(ISavedGameMetadata metadata, Action<SavedGameRequestStatus, byte[]> completedCallback)
            {
                if (completedCallback != null)
                {
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                }
            }

            public void CommitUpdate(ISavedGameMetadata metadata, SavedGameMetadataUpdate updateForMetadata, byte[] updatedBinaryData,
                Action<SavedGameRequestStatus, ISavedGameMetadata> completedCallback)
            {
                if (completedCallback != null)
                {
                    completedCallback(SavedGameRequestStatus.AuthenticationError, null);
                }
            }
        }
    }
}

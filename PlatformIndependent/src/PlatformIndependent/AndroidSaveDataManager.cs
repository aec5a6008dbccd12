/*
 * Reads and writes save data through Google Play Saved Games under a per-user file name. Local
 * saving is marked ready at once. It then retries until the user manager is initialised and polls
 * for sign-in with a timeout, rescheduling itself when the timeout runs out. Once signed in it
 * opens the cloud file, resolving conflicts by longest playtime, decodes the bytes as UTF-8 and
 * passes the text to SetSaveFromCloudData. Saving serialises the object to JSON and commits it
 * with new metadata. IsLoggedIn is gated by ENABLE_CLOUD_DATA, so while that constant is false no
 * cloud read or write starts.
 */
using System;
using System.Collections;
using System.Text;

using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;

using UnityEngine;

namespace PlatformIndependent
{
    /*!  
    		* function wrapper for AndroidSaveDataManager -> Google Play Saved Games
    		* \class AndroidSaveDataManager
    		* Unified interval interface for accessing and storing data from the players
    		* Google Play Account for cross device data persistence
    		*/
    public class AndroidSaveDataManager : SaveDataManager
    {
        /// <summary>
        /// While false, IsLoggedIn is always false: InitWhenLoggedInAsync keeps timing out and
        /// rescheduling, and SaveToCloud returns at once.
        /// </summary>
        private const bool ENABLE_CLOUD_DATA = false;

        public bool GoogleCloudAvailable;
        //request flags
        protected bool fileReceived;
        /// <summary>
        /// Set by GetCloudDataAsync, or lazily by SaveToCloud; the read callback uses it.
        /// </summary>
        protected GooglePlayGames.BasicApi.SavedGame.ISavedGameClient savedGameClient;

        protected AndroidUserManager _androidUserManager;

        protected string _cloudSaveFileName;

        protected GooglePlayGames.PlayGamesPlatform playGamesPlatform
        {
            get
            {
                if (PlatformManager.Inst != null && PlatformManager.Inst.AndroidUserManager != null)
                    return PlatformManager.Inst.AndroidUserManager.GooglePlayPlatform;

                return null;
            }
        }

        protected bool IsLoggedIn
        {
            get
            {
                // Caches the user manager on first use; with no user manager the result is false.
                if (_androidUserManager == null)
                    _androidUserManager = PlatformManager.Inst.AndroidUserManager;

                bool loggedIn = _androidUserManager != null ? _androidUserManager.LoggedIn : false;
                return ENABLE_CLOUD_DATA && loggedIn;
            }
        }

        public string CloudFileName
        {
            get
            {
				// Built once and cached. For example, user id abc gives abc_CloudSave.json, and
				// with no UserManager the name is CloudSave.json. A later change of user does not
				// alter it.
				if (string.IsNullOrEmpty(_cloudSaveFileName))
				{
					_cloudSaveFileName = string.Empty;

					UserManager userManager = UserManager.Inst;
					if (userManager != null)
						_cloudSaveFileName += userManager.GetUniqueUserID() + "_";

					_cloudSaveFileName += "CloudSave.json";
				}

				return _cloudSaveFileName;
            }
        }

        protected override IEnumerator InitCoroutine()
        {
            // Local saving is ready immediately and only the cloud part waits. If the user manager
            // is not ready, Init is retried after TimeOutTime seconds.
            Initialised = true;
            IsCloudInitialised = false;

            if (PlatformManager.Inst.UserManager == null || !PlatformManager.Inst.UserManager.IsInitialised)
            {
                PlatformHelperFunctions.DoActionAfterDelay(() => { Init(); }, PlatformManager.TimeOutTime);
                yield break;
            }

            InitWhenLoggedIn();

            yield break;
        }

        public Coroutine InitWhenLoggedIn()
        {
            if (PlatformManager.Inst == null)
                return null;

            return PlatformManager.Inst.StartCoroutine(InitWhenLoggedInAsync());
        }

        protected IEnumerator InitWhenLoggedInAsync()
        {
            // Counts down TimeOutTime seconds of frame time. On expiry the wait is abandoned and
            // restarted after another TimeOutTime delay, so polling repeats until sign-in.
            float timeOutTime = PlatformManager.TimeOutTime;
            while (!IsLoggedIn)
            {
                timeOutTime -= Time.deltaTime;

                //abort function and try again at a later point
                if (timeOutTime < 0)
                {
                    PlatformHelperFunctions.DoActionAfterDelay(() => { InitWhenLoggedIn(); }, PlatformManager.TimeOutTime);
                    yield break;
                }
                yield return null;
            }

            IsCloudInitialised = false;
            GetCloudData(CloudFileName);
        }

        protected override IEnumerator GetCloudDataAsync(string fileName)
        {
            // Returns without setting IsCloudInitialised when the platform is missing, so it stays
            // false.
            if (playGamesPlatform == null
				|| PlatformManager.Inst.AndroidUserManager.GooglePlayPlatform == null)
				yield break;

            savedGameClient = playGamesPlatform.SavedGame;

            savedGameClient.OpenWithAutomaticConflictResolution(fileName, 
                DataSource.ReadCacheOrNetwork, ConflictResolutionStrategy.UseLongestPlaytime,
                 OnCloudDataReceived);
        }

        public void OnCloudDataReceived(SavedGameRequestStatus result, ISavedGameMetadata saveData)
        {
            // Every path ends with IsCloudInitialised set to true, including failures and null
            // metadata. On success the read is asynchronous, and the flag is set inside its
            // callback.
            if(result == SavedGameRequestStatus.Success)
            {
                if(saveData == null)
                {
                    IsCloudInitialised = true;
                    return;
                }

                savedGameClient.ReadBinaryData(saveData, 
                    (SavedGameRequestStatus status, byte[] Data) =>
                    {
                        if(status != SavedGameRequestStatus.Success)
                        {
                            IsCloudInitialised = true;
                            return;
                        }
                        // Decodes as UTF-8, the same encoding SaveToCloud writes.
                        string cloudData = System.Text.Encoding
                            .UTF8.GetString(Data);
                        SetSaveFromCloudData(cloudData);
                        IsCloudInitialised = true;
                    }
                );


            }
            else
            {
                IsCloudInitialised = true;
            }

            
        }

        protected override void SaveToCloud(object saveData)
        {
            if (!IsLoggedIn)
                return;

            try
            {
                if (savedGameClient == null)
                    savedGameClient = playGamesPlatform.SavedGame;

                //OpenWithAutomaticConflictResolution
                savedGameClient.OpenWithAutomaticConflictResolution(CloudFileName, 
                    DataSource.ReadCacheOrNetwork, 
                    ConflictResolutionStrategy.UseLongestPlaytime, 
                    (SavedGameRequestStatus result, ISavedGameMetadata savedDataMetaData) =>
                    {
                        // Nothing is written unless the file opened successfully.
                        if (result != SavedGameRequestStatus.Success)
                            return;

                        try
                        {
                            string jsonString = GWJson.SerializeObject(saveData, false);
                            // GetByteCount sizes the buffer so that GetBytes fills it exactly. For
                            // example, ten ASCII characters plus one two-byte character give 12
                            // bytes.
                            byte[] jsonAsBytes = new byte[Encoding.UTF8.GetByteCount(jsonString)];
                            Encoding.UTF8.GetBytes(jsonString, 0, jsonString.Length, jsonAsBytes, 0);

                            SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
                            builder = builder
                                .WithUpdatedPlayedTime(PlatformHelperFunctions.GetCurrentEpochTimeSpan())
                                .WithUpdatedDescription("Gems of War Save Data: " + System.DateTime.UtcNow.ToString());

                            SavedGameMetadataUpdate updatedMetadata = builder.Build();

                            // The commit callback is empty, so the outcome of the write is not
                            // observed.
                            savedGameClient.CommitUpdate(savedDataMetaData, updatedMetadata, jsonAsBytes, 
                                (SavedGameRequestStatus savedResults, ISavedGameMetadata saveCompleteMetaData) => { });

                        }
                        catch(Exception e)
                        {
                            if (e != null)
                                return;
                        }
                    });
            }
            catch(Exception e)
            {
                // Exceptions thrown while starting the open are caught and ignored, for example
                // when the platform is missing; those inside the callback are handled the same
                // way.
                if (e != null)
                { }//do nothing since the plugin is in beta  
            }

        }

    }
}

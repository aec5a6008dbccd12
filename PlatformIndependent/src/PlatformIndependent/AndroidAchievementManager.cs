/*
 * Keeps the Android achievement list in step with Google Play Games. Initialisation waits for the
 * user manager and installs the local achievements. If the user is signed in, it loads the server
 * list through a coroutine that waits for the platform. The load callback rebuilds the list from
 * server entries joined to the local definitions. The award, progress and menu calls do nothing
 * while the platform reference is null.
 */
using System;
using System.Collections;

using GooglePlayGames.BasicApi;

using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace PlatformIndependent
{
    public class AndroidAchievementManager : AchievementManager
    {
        /// <summary>
        /// True only once server achievements have replaced the local list; both early exits leave
        /// it false.
        /// </summary>
        protected bool IsUsingServerData;

        public AndroidAchievementManager():base()
		{

		}

		/// <summary>
		/// Null until AndroidUserManager stores the platform after a successful sign-in, so every
		/// caller checks for null.
		/// </summary>
		protected GooglePlayGames.PlayGamesPlatform googlePlayPlatform
		{
			get
			{
				if (PlatformManager.Inst != null && PlatformManager.Inst.AndroidUserManager != null)
					return PlatformManager.Inst.AndroidUserManager.GooglePlayPlatform;

				return null;
			}
		}

		protected override IEnumerator InitCoroutine(BaseAchievement[] achievements)
        {
            // Waits for the user manager to initialise, so the LoggedIn check below runs after
            // authentication has been started.
            while (!UserManager.Inst.IsInitialised)
                yield return null;

			//allow the base methods to setup the achievements for local keeping
			CurrentAchievements = achievements;

			if (!UserManager.Inst.LoggedIn)
			{
				IsUsingServerData = false;
				IsInitialised = true;
				yield break;
			}

			//load achievements from Google Play servers
			LoadAchievements();
        }

        /// <summary>
        /// Returns null and starts nothing when there is no PlatformManager; IsInitialised is then
        /// not set by this path.
        /// </summary>
        public Coroutine LoadAchievements()
        {
            if (PlatformManager.Inst == null)
                return null;

            return PlatformManager.Inst.StartCoroutine(LoadAchievementsAsync());
        }

        protected IEnumerator LoadAchievementsAsync()
        {
			//wait for primary platformManager
			while (googlePlayPlatform == null)
				yield return null;

			//This method calls OnAchievementsLoaded internally
			googlePlayPlatform.LoadAchievements(OnAchievementsLoaded);
        }

        protected void OnAchievementsLoaded(IAchievement[] achievements)
        {
            // An empty or failed server result leaves CurrentAchievements untouched and finishes
            // initialisation with local data only.
            if (achievements == null || achievements.Length <= 0)
            {
                IsUsingServerData = false;
                IsInitialised = true;
                return;
            }

            BaseAchievement[] cachedOriginalAchievements = CurrentAchievements;
            AndroidUserManager cachedAndroidUserManager = PlatformManager.Inst.AndroidUserManager;

			// Without the platform the load is restarted instead of finishing, and IsInitialised
			// stays false until the retry completes.
			if (googlePlayPlatform == null)
			{
				LoadAchievements();
				return;
			}

            AndroidAchievement[] newAchievements = new AndroidAchievement[achievements.Length];
            for (int i = 0; i < achievements.Length; i++)
            {
                IAchievement achievement = achievements[i];

                string achievementId = achievement.id;

                string achievementName = string.Empty;
                string description = string.Empty;
                bool achieved = achievement.completed;

                DateTime lastReportedTime = achievement.lastReportedDate;

                ulong points = 0;

                // Static data supplies name, description, points and a modification time that
                // overrides the reported date. Without it the entry keeps empty text and zero
                // points.
                GooglePlayGames.BasicApi.Achievement staticAchievement = googlePlayPlatform.GetAchievement(achievementId);
                if (staticAchievement != null)
                {
                    achievementName = staticAchievement.Name;
                    description = staticAchievement.Description;
                    lastReportedTime = staticAchievement.LastModifiedTime;
                    points = staticAchievement.Points;
                }

                //all achievements *should* have similar conditional structure
                AchievementCondition condition = AchievementCondition.Max(int.MaxValue);

                // InGameId -1 and the placeholder condition remain only if no local achievement
                // matches in the loop below.
                AndroidAchievement result = new AndroidAchievement(-1, achievementId, condition, achievementName, description, achieved);
                result.IsHidden = achievement.hidden;
                result.LastModifiedTime = lastReportedTime;
                result.Points = points;
                result.SavedProgress = achievement.percentCompleted;
                newAchievements[i] = result;                
            }

            // Joins each server entry to a local definition through GetAchievementByName, keyed on
            // the server id.
            for (int i = 0; i < newAchievements.Length; i++)
            {
                AndroidAchievement andAchievement = newAchievements[i];
                BaseAchievement baseAchievement = GetAchievementByName(andAchievement.AchievementId);
                andAchievement.StoreBaseAchievement(baseAchievement);
            }

            // The local array is replaced wholesale, so a local achievement with no server entry
            // drops out of CurrentAchievements.
            CurrentAchievements = newAchievements;

            IsUsingServerData = true;
            IsInitialised = true;            
        }

        protected override void AwardAchievement(BaseAchievement achievement, int checkValue)
        {
            if (achievement == null || achievement.Achieved)
                return;

			if (googlePlayPlatform == null)
			{
				return;
			}

			// The callback overwrites Achieved with the real result, so a failed report turns the
			// optimistic true below back to false. It notifies AchievementCompleteCallback either
			// way.
			googlePlayPlatform.ReportProgress(achievement.AchievementId, 100, (bool succeeded) =>
			{
				achievement.Achieved = succeeded;

				if (AchievementCompleteCallback != null)
					AchievementCompleteCallback(achievement);
			}
			);

			//for the purposes of avoiding caching issues assume we've earned the achievement
			achievement.Achieved = true;

			// Achieved is already true here, so UpdateAssociatedStat only updates the linked stat
			// and reports no progress.
			UpdateAssociatedStat(achievement, checkValue);
		}

		protected override void UpdateAssociatedStat(BaseAchievement achievement, int checkValue)
		{
			if (achievement == null)
				return;

			//update the associated stat
			if (achievement.AssociatedUserStat != null)
			{
				achievement.AssociatedUserStat.UpdateValue(checkValue);
			}

			if (!achievement.Achieved)
			{
				if (googlePlayPlatform != null)
				{
					// Conditions giving 40 and 80 average to 60, which is reported. Values of 0
					// and 100 are not sent here; completion goes through AwardAchievement.
					int progress = achievement.GetAchievementProgress(checkValue);
					//only report progress if it is valid progress (more than nothing, less than complete)
					if(progress > 0 && progress < 100)
                        googlePlayPlatform.ReportProgress(achievement.AchievementId, progress, (bool succeeded) => { });
				}
			}
		}

		/// <summary>
		/// Returns false without showing anything while the platform reference is null.
		/// </summary>
		public override bool ShowAchievementMenu()
		{
			if (googlePlayPlatform == null)
			{
				return false;
			}

			googlePlayPlatform.ShowAchievementsUI();

			return true;
		}
	}
}

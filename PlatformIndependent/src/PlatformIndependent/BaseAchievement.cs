/*
 * Holds one achievement's definition and state and decides whether a reported value earns it.
 * Setup normalises the conditions and detects sum conditions, whose values accumulate into a
 * persisted total. It also links a user stat by in-game id or string id. ShouldAwardAchievement
 * passes the value, accumulated if needed, to DoesFulfilConditions. GetAchievementProgress
 * averages the progress of each condition.
 */
using System;

using UnityEngine;

namespace PlatformIndependent
{

    public class BaseAchievement
    {
        /// <summary>
        /// Appended to AchievementId to form the save key for the running total; for example, id
        /// win gives win_StoredValue.
        /// </summary>
        protected const string SAVE_SUFFIX = "_StoredValue";

        public int InGameId;
        public string AchievementId;
        public string AchievementName;
        public AchievementCondition[] Conditions;
        /// <summary>
        /// Running total for sum achievements, loaded during setup and increased by
        /// ShouldAwardAchievement.
        /// </summary>
        public int StoredValue;
        public bool Achieved;
		public string ReferenceName = null;

		public Texture2D Icon = null;

        public StatIdentifier AssociatedStatIdentifier = null;
		public UserStat _associatedUserStat;

        public bool isSumValue { get; protected set; }

		public UserStat AssociatedUserStat
		{
			get { return _associatedUserStat; }
			// Null is ignored, so a failed lookup during a repeated setup keeps the stat already
			// linked.
			set
			{
				if (value == null)
					return;

				_associatedUserStat = value;
			}
		}

        public bool Valid = true;
        public BaseAchievement(int inGameId, string id, AchievementCondition condition, bool achieved = false
            , StatIdentifier statIdentifier = null)
        {
            SetupAchievement(inGameId, id, new AchievementCondition[1] { condition }, achieved
                , statIdentifier);
        }

        public BaseAchievement(int inGameId, string id, AchievementCondition[] conditions, bool achieved = false
            , StatIdentifier statIdentifier = null)
        {
            SetupAchievement(inGameId, id, conditions, achieved
                , statIdentifier);
        }

        protected void SetupAchievement(int inGameId, string id, AchievementCondition[] conditions, bool achieved
            , StatIdentifier statIdentifier)
        {
            // A null array becomes empty, which makes DoesFulfilConditions return false and
            // progress 0.
            if (conditions == null)
                conditions = new AchievementCondition[0];

            InGameId = inGameId;
            AchievementId = id;
            Achieved = achieved;
            Conditions = conditions;

			isSumValue = false;
            AssociatedStatIdentifier = statIdentifier;

			//check if any of its conditions are 'sum' conditions, so we know when this should be treated as a sum value
			for (int i = 0; i < Conditions.Length; i++)
			{
				// The first Sum condition marks a sum and loads its saved total; later conditions
				// are not examined.
				if (Conditions[i].Condition == AchievementCondition.Type.Sum)
				{
					isSumValue = true;

                    //only check stored values if it's a sum value
                    GetSavedStoredValue();
					break;
				}
			}

			//setup associated UserStat
			if (AssociatedStatIdentifier != null && PlatformManager.Inst != null)
			{
				var userManager = PlatformManager.Inst.UserManager;
				if (userManager != null)
				{
					// Looks up by in-game id first and falls back to the string id only when that
					// finds nothing.
					var stat = userManager.GetStatByInGameId(AssociatedStatIdentifier.StatInGameId);
					if (stat == null)
						stat = userManager.GetStatById(AssociatedStatIdentifier.StatId);

					AssociatedUserStat = stat;
				}
			}
		}

        public virtual bool ShouldAwardAchievement(int checkValue)
        {
            // The total is saved before the Achieved check, so it keeps growing after the award.
            // For example, stored 5 plus reported 3 saves and checks 8.
            if (isSumValue)
            {
                SaveStoredValue(checkValue + StoredValue);
                checkValue = StoredValue;
            }

            if (Achieved)
                return false;

            return DoesFulfilConditions(checkValue);
        }

        protected virtual bool DoesFulfilConditions(int checkValue)
        {
            if (Conditions == null || Conditions.Length == 0)
                return false;

            // Every condition must pass, and the loop stops at the first failure.
            bool fulfilled = true;
            for (int i = 0; i < Conditions.Length; i++)
            {
                if (!Conditions[i].CheckCondition(checkValue))
                {
                    fulfilled = false;
                    break;
                }
            }

            return fulfilled;
        }

        public virtual int GetAchievementProgress(int checkValue)
        {
            if (Conditions == null || Conditions.Length == 0)
                return 0;

            int progress = 0;
            for (int i = 0; i < Conditions.Length; i++)
            {
                progress += Conditions[i].GetCurrentProgress(checkValue);
            }
            // Integer average, clamped to 0..100. For example, 40 and 80 give 60, and 50 and 51
            // give 50.
            progress /= Conditions.Length;

            return Mathf.Clamp(progress, 0, 100);
        }

        public virtual void GetSavedStoredValue()
        {
            // Without a SaveDataManager the stored value is left unchanged.
            if (SaveDataManager.Inst != null)
                StoredValue = SaveDataManager.Inst.GetInt(AchievementId + SAVE_SUFFIX);
        }

        public virtual void SaveStoredValue(int value)
        {
            StoredValue = value;

            if (SaveDataManager.Inst != null)
                SaveDataManager.Inst.SetFloat(AchievementId + SAVE_SUFFIX, StoredValue);
        }

        public virtual Texture GetAchievementIcon()
        {
            return Icon;
        }

        public class StatIdentifier
        {
            public string StatId;
            /// <summary>
            /// Stays -1 unless an in-game id is given; the int-only constructor leaves StatId null.
            /// </summary>
            public int StatInGameId = -1;

            public StatIdentifier(int inGameId = -1)
            {
				StatInGameId = inGameId;
            }

            public StatIdentifier(string statId = "")
            {
                StatId = statId;
            }

            public StatIdentifier(int inGameId = -1, string statId = "")
            {
                StatInGameId = inGameId;
                StatId = statId;
            }
        }

    }
}

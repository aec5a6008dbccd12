/*
 * Extends BaseAchievement with the details Google Play reports for one achievement. The manager
 * fills the public fields after construction. It then calls StoreBaseAchievement to copy in the
 * matching local definition.
 */
using System;

using UnityEngine;

namespace PlatformIndependent
{
    public class AndroidAchievement : BaseAchievement
    {
        public string Description;

        public bool IsHidden;
        public DateTime LastModifiedTime;
        public ulong Points;
        public double SavedProgress;
        public bool AchievedIcon;

        public AndroidAchievement(int inGameId, string id, AchievementCondition condition
            , string name, string description, bool achieved) : base(inGameId, id, condition, achieved)
        {
            AchievementId = id;
            AchievementName = name;
            Description = description;
            Achieved = achieved;
        }

        public BaseAchievement StoredBaseAchievement { get; protected set; }
        public void StoreBaseAchievement(BaseAchievement originalAchievement)
        {
            if (originalAchievement == null)
                return;

            // A null original is ignored. Otherwise setup re-runs with the local in-game id,
            // conditions and stat identifier, while the server id and completion flag are kept.
            StoredBaseAchievement = originalAchievement;
            SetupAchievement(StoredBaseAchievement.InGameId, AchievementId, StoredBaseAchievement.Conditions, Achieved, StoredBaseAchievement.AssociatedStatIdentifier);
        }
    }
}

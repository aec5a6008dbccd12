/*
 * Fallback achievement manager for platforms without an achievement service. Initialisation is
 * left to the base class, and awarding an achievement or updating its linked stat has no effect,
 * whether or not the achievement is null.
 */
using System.Collections;

namespace PlatformIndependent
{
    public sealed class NotImplementedAchievementManager : AchievementManager
    {
        protected override IEnumerator InitCoroutine(BaseAchievement[] achievements)
        {
            return base.InitCoroutine(achievements);
        }

        protected override void AwardAchievement(BaseAchievement achievement, int checkValue)
        {
            if (achievement == null)
            {
                return;
            }
        }

        protected override void UpdateAssociatedStat(BaseAchievement achievement, int checkValue)
        {
            if (achievement == null)
            {
                return;
            }

            if (achievement.AssociatedStatIdentifier != null)
            {
            }
        }
    }
}

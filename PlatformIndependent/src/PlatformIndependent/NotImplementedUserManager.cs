/*
 * Fallback user manager with no account behind it. The id and name are empty strings, stats are
 * returned unchanged and never saved, and the language comes from the device.
 */
using System.Collections;
using UnityEngine;

namespace PlatformIndependent
{
    public sealed class NotImplementedUserManager : UserManager
    {
        protected override IEnumerator InitCoroutine(UserStat[] stats)
        {
            return base.InitCoroutine(stats);
        }

        public override string GetUniqueUserID()
        {
            return string.Empty;
        }

        public override string GetUserName()
        {
            return string.Empty;
        }

        public override string GetGameLanguage()
        {
            // Gives the name of the device language's enum value, for example "English".
            return Application.systemLanguage.ToString();
        }

        public override UserStat GetStat(UserStat stat)
        {
            return stat;
        }

        public override bool SaveStat(UserStat stat)
        {
            return false;
        }
    }
}

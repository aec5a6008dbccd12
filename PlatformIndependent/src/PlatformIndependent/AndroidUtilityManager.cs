/*
 * Android version of the mobile utility manager. Initialisation only stores the rich presence tags
 * and finishes in one step. The rate prompt opens the app's store page, and all three popup checks
 * report true.
 */
using UnityEngine;
using System.Collections;

namespace PlatformIndependent
{
    public class AndroidUtilityManager : MobileUtilityManager
    {
        protected override IEnumerator InitCoroutine(RichPresenceObject[] richPresence)
        {
            RichPresenceTags = richPresence;
            IsInitialised = true;

            yield break;
        }

        public override void ShowRateUsPopup(bool useNewPrompt = false)
        {
            if (string.IsNullOrEmpty(AppId))
            {
                // When no AppId was set, the package identifier of the running build is used, so
                // the store link still points at this app.
                AppId = Application.identifier;
            }
            Application.OpenURL(string.Format("http://play.google.com/store/apps/details?id={0}", AppId));
            base.ShowRateUsPopup(false);
        }

        public override bool CanShowRatePopup()
        {
            return true;
        }
        
        public override bool CanShowLinkPromptPopup()
        {
            return true;
        }

        public override bool CanShowAlertPromptPopup()
        {
            return true;
        }
    }
}

/*
 * Fallback utility manager in which every platform feature is inert. Rich presence, vibration and
 * the rate popup do nothing, the rate and link prompt checks report false, and file sharing
 * reports failure at once.
 */
using System.Collections;

namespace PlatformIndependent
{
    public sealed class NotImplementedUtilityManager : UtilityManager
    {
        protected override IEnumerator InitCoroutine(RichPresenceObject[] richPresence)
        {
            return base.InitCoroutine(richPresence);
        }

        public override void SetRichPresence(RichPresenceObject presenceObject, string[] parameters = null)
        {
        }

        protected override IEnumerator SetControllerVibrationCoroutine(float intensity, float delay, int controllerIndex)
        {
            yield break;
        }

        public override void ShowRateUsPopup(bool useNewPrompt = false)
        {
        }

        public override bool CanShowRatePopup()
        {
            return false;
        }
        
        public override bool CanShowLinkPromptPopup()
        {
            return false;
        }

        protected override IEnumerator UploadFileToExternalLocationAsync(ShareObject shareObject, System.Action<bool> onCompleteCallback)
        {
            // The callback is still invoked, with false, so a caller that passed one always gets a
            // result.
            if(onCompleteCallback != null)
            {
                onCompleteCallback(false);
            }

            yield break;
        }
    }
}

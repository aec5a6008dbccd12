/*
 * Mobile base for the utility manager. Rich presence and controller vibration do nothing, sharing
 * goes through NativeShare, and photo paths are made relative to the storage folder.
 */
using System.Collections;

namespace PlatformIndependent
{
    public class MobileUtilityManager : UtilityManager
	{
        public override void SetRichPresence(RichPresenceObject presenceObject, string[] parameters = null)
        {
            //Not Needed on Mobile
        }

        protected override IEnumerator SetControllerVibrationCoroutine(float intensity, float delay, int controllerIndex)
        {
            //Nothing needed here on mobile
            yield break;
        }

        protected override IEnumerator UploadFileToExternalLocationAsync(ShareObject shareObject, System.Action<bool> onCompleteCallback)
        {
            // An absent or invalid share object is reported as failure without opening the share
            // sheet.
            if (shareObject == null || !shareObject.IsValid(true))
            {
                if(onCompleteCallback != null)
                {
                    onCompleteCallback(false);
                }
                yield break;
            }

            // Success only means Share() returned without throwing. Any exception is caught and
            // reported as false through the callback, which runs before the coroutine ends.
            var ret = false;
            try
            {
                var nativeShare = new NativeShare();
                nativeShare.SetTitle(shareObject.Title);
                nativeShare.SetSubject(shareObject.Subject);
                nativeShare.SetText(shareObject.Body);

                var filesToUpload = shareObject.FilesToUpload;
                if (filesToUpload != null)
                {
                    for (var i = 0; i < filesToUpload.Length; i++)
                    {
                        nativeShare.AddFile(filesToUpload[i], null);
                    }
                }
                nativeShare.Share();

                ret = true;
            }
            catch (System.Exception)
            {

            }
            
            if(onCompleteCallback != null)
            {
                onCompleteCallback(ret);
            }

            yield break;
        }

        protected override string GetFilePathForSavingPhoto(string filePath)
        {
            // Removes the persistent data folder from the path: with that folder at "P/", the path
            // "P/photos/a.png" becomes "photos/a.png". Every occurrence is removed, not just a
            // leading one.
            return filePath.Replace(StorageManager.ASSET_DATA_PATH, string.Empty);
        }
    }
}

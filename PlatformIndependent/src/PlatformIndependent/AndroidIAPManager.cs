using System.Collections;

using UnityEngine;
using UnityEngine.Purchasing;

namespace PlatformIndependent
{
    public class AndroidIAPManager : UnityIAPManager
    {
        protected IGooglePlayConfiguration googlePlayConfiguration = null;

        public override IAPPlatform Platform
        {
            get { return UnityIAPManager.IAPPlatform.GooglePlay; }
        }

        protected override void InitConfigurationBuilder(ref ConfigurationBuilder builder)
        {
            base.InitConfigurationBuilder(ref builder);

            googlePlayConfiguration = builder.Configure<IGooglePlayConfiguration>();
            if (googlePlayConfiguration == null)
                return;

            // The licence key is taken from PlatformManager, so PlatformManager.Inst must exist
            // before the builder is configured.
            googlePlayConfiguration.SetPublicKey(PlatformManager.Inst.APIKey);
        }

        /*! \brief start calls to google iap API and finish purchase when complete
         * 
         */
        protected override void FinishDoingPurchase(PurchasableItem item, string payload = null)
        {
            //if the payload is empty at this point, manually obtain the payload
            if (string.IsNullOrEmpty(payload))
            {
                GetPayload(item);
                return;
            }

            base.FinishDoingPurchase(item, payload);
        }

        protected Coroutine GetPayload(PurchasableItem item)
        {
            return PlatformManager.Inst.StartCoroutine(GetPayloadAsync(item));
        }

        protected IEnumerator GetPayloadAsync(PurchasableItem item)
        {
            //start the API call to retrieve the payload data from google IAP
            string payload = null;
            var androidPurchaseLoader = GWAndroidPurchaseLoader.Inst;

            //load payload
            yield return androidPurchaseLoader.DoRequest();            
            payload = androidPurchaseLoader.Payload;

            //wait a frame if the payload is empty
            if (string.IsNullOrEmpty(payload))
                yield return null;

            //finish purchase; an empty payload is requested again
            FinishDoingPurchase(item, payload);
        }

        protected override void InitExtensions(ref IExtensionProvider extension)
        {
            //no need to do anything on android function's don't supply anything here and compile google play from there
        }

        public override void RestoreUnredeemedPurchases()
        {

        }

        public override bool IsValidReceiptLocalCheck(PurchaseEventArgs e)
        {
            return base.IsValidReceiptLocalCheck(e);
        }
    }
}

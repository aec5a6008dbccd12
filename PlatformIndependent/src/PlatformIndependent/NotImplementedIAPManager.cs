/*
 * Fallback purchase manager. The base initialisation stores the catalogue, but retrieving products
 * returns null, and consuming, completing, restoring and purchasing do nothing, so none of these
 * methods raises the purchase callback.
 */
using System.Collections;

namespace PlatformIndependent
{
    public sealed class NotImplementedIAPManager : IAPManager
    {
        protected override IEnumerator InitCoroutine(PurchasableItem[] storeItems)
        {
            return base.InitCoroutine(storeItems);
        }

        public override PurchasableItem[] RetrieveProducts()
        {
            return null;
        }

        public override void ConsumeProduct()
        {
        }

        public override void PurchaseComplete(IAPResult results, PurchasedItem item)
        {
        }

        public override void RestoreUnredeemedPurchases()
        {
        }

        public override void DoPurchase(PurchasableItem item, int quantity)
        {
            if (item == null)
            {
                return;
            }
        }
    }
}

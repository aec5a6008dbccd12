/*
 * Defines the store-purchase layer: a shared IAPManager reached through PlatformManager.Inst, the
 * PurchasableItem catalogue entry and the PurchasedItem result record. Init runs InitCoroutine on
 * the PlatformManager to store the catalogue and mark the manager initialised. Lookups by store id
 * then search that array. Platform subclasses supply the actual store calls, and a result is
 * reported through the single callback registered with AddOnPurchaseCompleteCallback as an
 * IAPResult with its PurchasedItem.
 */
using UnityEngine;
using System.Collections;

namespace PlatformIndependent
{
    /// <summary>Classes inheriting from IAPManager must be able to work with the following Unity functions:
    /// http://docs.unity3d.com/ScriptReference/UnityEngine.Purchasing.IStoreListener.html#methods
    ///     -InitializePurchasing ==> http://docs.unity3d.com/ScriptReference/UnityEngine.Purchasing.UnityPurchasing.Initialize.html
    /// </summary>
    public abstract class IAPManager
    {
        public static IAPManager Inst
        {
            get
            {
                if (PlatformManager.Inst == null)
                {
                    return null;
                }

                return PlatformManager.Inst.IAPManager;
            }
        }
        public bool IsInitialised { get; protected set; }
        public PurchasableItem[] PurchasableItems { get; protected set; }
        public bool IsPurchasing;
        /// <summary>
        /// True in development builds and false in release builds; the value is read when the
        /// manager is constructed.
        /// </summary>
        public bool UseSandbox = Debug.isDebugBuild;

        public virtual Coroutine Init(PurchasableItem[] storeItems)
        {
            return PlatformManager.Inst.StartCoroutine(InitCoroutine(storeItems));
        }

        protected virtual IEnumerator InitCoroutine(PurchasableItem[] storeItems)
        {
            PurchasableItems = storeItems;
            IsInitialised = true;

            yield break;
        }

        public virtual bool CanMakePayments
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Looks the item up by store id and hands the result to the platform's DoPurchase
        /// overload. That result is null for an unknown id.
        /// </summary>
        public virtual void DoPurchase(string itemName, int quantity = 1)
        {
            var item = GetPurchasableItem(itemName);
            DoPurchase(item, quantity);
        }

        public virtual PurchasableItem GetPurchasableItem(string itemName)
        {
            if (PurchasableItems == null)
            {
                return null;
            }

            for (var i = 0; i < PurchasableItems.Length; i++)
            {
                var item = PurchasableItems[i];
                // Null slots in the catalogue array are skipped rather than dereferenced.
                if (item == null)
                {
                    continue;
                }

                // Store ids are matched with exact, case-sensitive string equality, and the first
                // match is returned.
                if (item.StoreId == itemName)
                {
                    return item;
                }
            }

            return null;
        }

        public enum IAPResult
        {
            Success,
            Failed,
            TimedOut,
            Cancelled,
            PurchaseInProgress,
        }

        public delegate void PurchaseCompleteCallback(IAPResult result, PurchasedItem purchasedItem);
        protected PurchaseCompleteCallback OnPurchaseComplete;

        /// <summary>
        /// Keeps exactly one subscriber. A null callback is ignored, and any callback already
        /// registered is dropped before the new one is added.
        /// </summary>
        public void AddOnPurchaseCompleteCallback(PurchaseCompleteCallback callback)
        {
            if (callback == null)
            {
                return;
            }

            if(OnPurchaseComplete != null)
            {
                OnPurchaseComplete = null;
            }

            OnPurchaseComplete -= callback;
            OnPurchaseComplete += callback;
        }

        public abstract PurchasableItem[] RetrieveProducts();
        public abstract void ConsumeProduct();
        public abstract void PurchaseComplete(IAPResult results, PurchasedItem item);
        public abstract void RestoreUnredeemedPurchases();
        public abstract void DoPurchase(PurchasableItem item, int quantity);
    }

    public class PurchasableItem
    {
        public enum PurchasableType
        {
            Consumable,
            NonConsumable,
            Subscription,
        }

        public string StoreId;
        public string DisplayName;
        public float Price;
        public string CurrencyType;
        public PurchasableType Type;
        public bool Available;

        public string GetLocalizedPriceString(string culture)
        {
            // The culture name is turned into a CultureInfo; an unknown name makes that
            // constructor throw.
            return this.GetLocalizedPriceString(new System.Globalization.CultureInfo(culture));
        }

        /// <summary>
        /// Formats with the culture's currency symbol and decimals, not with CurrencyType; for
        /// example Price 0.99 with en-US gives "$0.99".
        /// </summary>
        public virtual string GetLocalizedPriceString(System.Globalization.CultureInfo cultureInfo)
        {
            return this.Price.ToString("C", cultureInfo);
        }
    }

    public class PurchasedItem
    {
        public PurchasableItem ItemPurchased
        {
            // Returns the first element of ItemsPurchased, or null when the array is null or
            // empty.
            get
            {
                return (ItemsPurchased != null && ItemsPurchased.Length > 0) ? ItemsPurchased[0] : null;
            }

            set
            {
                // Creates a one-element array when none exists. Otherwise only index 0 is
                // replaced, and any further items stay.
                if (ItemsPurchased == null || ItemsPurchased.Length <= 0)
                {
                    ItemsPurchased = new PurchasableItem[1];
                }
                ItemsPurchased[0] = value;
            }
        }
        public PurchasableItem[] ItemsPurchased;
        public string OrderId;
        public string Receipt;
        public IAPManager.IAPResult Result;
        public string ErrorCode;
        public string Error;
    }
}

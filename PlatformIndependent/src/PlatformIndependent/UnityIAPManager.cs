/*
 * Connects the abstract IAPManager to Unity IAP. InitCoroutine registers each configured item with
 * a ConfigurationBuilder under the store name for Platform and starts UnityPurchasing, which later
 * calls back OnInitialized or OnInitializeFailed. OnInitialized replaces PurchasableItems with
 * UnityPurchasableItem entries built from the store's products and marks the manager initialised.
 * DoPurchase checks that state, then FinishDoingPurchase starts the store purchase and sets
 * IsPurchasing. Unity IAP reports the outcome through ProcessPurchase or OnPurchaseFailed, and
 * both lead into PurchaseComplete, which stamps the result, clears IsPurchasing and invokes
 * OnPurchaseComplete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;

namespace PlatformIndependent
{
	/// <summary>
	/// Subclasses supply Platform and InitExtensions, and may override the receipt check, the
	/// builder setup and the store callbacks.
	/// </summary>
	public abstract class UnityIAPManager : IAPManager, IStoreListener
	{
		public enum IAPPlatform
		{
			GooglePlay = 0,
			iOS,
			Amazon,
			MacAppStore,
			WindowsStore,
			SamsungAppStore,
			CloudMoolahStore,
			TizenStore
		}

		public abstract IAPPlatform Platform { get; }

		/// <summary>
		/// GooglePlay, Amazon, SamsungAppStore and CloudMoolahStore map to their Android AppStore
		/// values. Every other platform gives NotSpecified, which InitCoroutine then passes to
		/// StandardPurchasingModule.Instance.
		/// </summary>
		public virtual AppStore AndroidStoreType
		{
			get { return GetAndroidStoreForPlatform( Platform ); }
		}

		protected string StoreName
		{
			get { return GetStoreNameForPlatform( Platform ); }
		}

		/// <summary>
		/// Both stay null until OnInitialized runs, and DoPurchase refuses to buy while the
		/// controller is null.
		/// </summary>
		protected IStoreController IAPController;
		protected IExtensionProvider IAPExtensions;

		protected abstract void InitExtensions( ref IExtensionProvider extension );

		public override PurchasableItem[] RetrieveProducts()
		{
			return PurchasableItems;
		}

		public virtual void OnInitialized( IStoreController controller, IExtensionProvider extensions )
		{
			IAPController = controller;
			IAPExtensions = extensions;

			// These early returns leave IsInitialised unchanged and skip InitExtensions, so
			// DoPurchase keeps refusing purchases.
			if ( IAPController == null || IAPController.products == null )
			{
				return;
			}
			
			Product[] allProducts = IAPController.products.all;
			if ( allProducts == null )
			{
				return;
			}
			
			// The rebuilt list comes from the store's products and drops null entries, so
			// PurchasableItems may end up shorter than the array given to InitCoroutine.
			List<UnityPurchasableItem> updatedPurchasableItems = new List<UnityPurchasableItem>( allProducts.Length );
			
			for ( int i = 0; i < allProducts.Length; i++ )
			{
				Product prod = allProducts[i];
				if ( prod == null )
				{
					continue;
				}

				UnityPurchasableItem item = new UnityPurchasableItem();

				item.Available = prod.availableToPurchase;
				item.StoreId = prod.definition.id;
				item.AltId = prod.definition.storeSpecificId;
				// Any product type other than the three listed falls to the default branch and is
				// treated as Consumable.
				switch ( prod.definition.type )
				{
					case ProductType.Consumable:
					default:
						item.Type = PurchasableItem.PurchasableType.Consumable;
						break;
					case ProductType.NonConsumable:
						item.Type = PurchasableItem.PurchasableType.NonConsumable;
						break;
					case ProductType.Subscription:
						item.Type = PurchasableItem.PurchasableType.Subscription;
						break;
				}

				ProductMetadata metaData = prod.metadata;
				if ( metaData != null )
				{
					item.CurrencyType = metaData.isoCurrencyCode;
					item.Description = metaData.localizedDescription;
					item.DisplayName = metaData.localizedTitle;
					item.LocalizedPrice = metaData.localizedPriceString;
					// The store price is a decimal; converting it to float can lose precision
					// beyond about seven significant digits.
					item.Price = decimal.ToSingle( metaData.localizedPrice );
				}

				updatedPurchasableItems.Add( item );
			}

			PurchasableItems = updatedPurchasableItems.ToArray();

			// Extensions reach the subclass only after PurchasableItems is rebuilt. IsInitialised
			// is set last, so DoPurchase cannot proceed before both are done.
			InitExtensions( ref extensions );
			IsInitialised = true;
		}

		public virtual void OnInitializeFailed( InitializationFailureReason error )
		{
			IsInitialised = false;
		}

		public virtual PurchaseProcessingResult ProcessPurchase( PurchaseEventArgs e )
		{
			if ( e == null || e.purchasedProduct == null )
			{
				// If the purchase info is null, we failed
				SendFailedCallbackInformation( IAPResult.Failed, "Purchase Received no product information" );
				// Returning Pending tells Unity IAP not to finish the transaction, so the store
				// keeps it and can deliver it again later.
				return PurchaseProcessingResult.Pending;
			}

			// The base check accepts every receipt. If a subclass override returns false, the
			// caller is told the purchase failed while the transaction stays pending.
			if ( !IsValidReceiptLocalCheck( e ) )
			{
				// Invalid Receipt
				UnityPurchasedItem invalidItem = GetPurchasedItemFromProduct( e.purchasedProduct );
				PurchaseComplete( IAPResult.Failed, invalidItem );
				return PurchaseProcessingResult.Pending;
			}

			// Get the product that was purchased
			Product product = e.purchasedProduct;

			UnityPurchasedItem item = GetPurchasedItemFromProduct( product, IAPResult.Success );

			PurchaseComplete( IAPResult.Success, item );
			// Complete lets Unity IAP finish the transaction, which for consumable products
			// consumes them.
			return PurchaseProcessingResult.Complete;
		}

		public virtual void OnPurchaseFailed( Product i, PurchaseFailureReason p )
		{
			UnityPurchasedItem item = GetPurchasedItemFromProduct( i );
			// Error holds the reason's enum name, and ErrorCode holds its integer value as text.
			item.Error = p.ToString();
			item.ErrorCode = ( (int)p ).ToString();
			PurchaseComplete( IAPResult.Failed, item );
		}

		public virtual bool IsValidReceiptLocalCheck( PurchaseEventArgs e )
		{
			return true;
		}

		protected override IEnumerator InitCoroutine( PurchasableItem[] storeItems )
		{
			PurchasableItems = storeItems;
			// The module is chosen by AndroidStoreType. InitConfigurationBuilder gets the builder
			// before any product is added.
			StandardPurchasingModule module = StandardPurchasingModule.Instance( AndroidStoreType );
			ConfigurationBuilder builder = ConfigurationBuilder.Instance( module );

			InitConfigurationBuilder( ref builder );

			string storeTypeName = this.StoreName;
			for ( int i = 0; i < storeItems.Length; i++ )
			{
				PurchasableItem item = storeItems[i];
				if ( item == null )
				{
					continue;
				}

				// Each product is registered with its StoreId as the store-specific id under
				// StoreName, so one string serves as both the generic id and the store id.
				IDs productIds = new IDs()
				{
					{item.StoreId, storeTypeName}
				};

				builder.AddProduct( item.StoreId, UnityPurchasableItem.ConvertStaticType( item.Type ), productIds );
			}

			// Initialisation completes asynchronously through the IStoreListener callbacks; this
			// coroutine ends at once without waiting for them.
			UnityPurchasing.Initialize( this, builder );
			yield break;
		}

		protected virtual void InitConfigurationBuilder( ref ConfigurationBuilder builder )
		{
		}

		public override void ConsumeProduct()
		{
		}

		public override void PurchaseComplete( IAPResult results, PurchasedItem item )
		{
			if ( item != null )
			{
				item.Result = results;
			}

			IsPurchasing = false;

			if ( OnPurchaseComplete != null )
			{
				OnPurchaseComplete( results, item );
				return;
			}

			// With no handler, the same result and item are sent again after
			// PlatformManager.TimeOutTime seconds. This repeats at that interval until a handler
			// is assigned, and IsPurchasing is already false throughout.
			PlatformHelperFunctions.DoActionAfterDelay( () => PurchaseComplete( results, item ),
				PlatformManager.TimeOutTime );
			Debug.LogError( "UnityIAPManager::PurchaseComplete - ERROR! No purchase callback has been provided. This code purchase will now retry in " + PlatformManager.TimeOutTime + " seconds!" );
		}

		public override void DoPurchase( PurchasableItem item, int quantity )
		{
			if ( !IsInitialised )
			{
				Debug.LogWarning( "UnityIAPManager::DoPurchase - IAP Manager has not been initialised" );
				return;
			}
			if ( IAPController == null )
			{
				Debug.LogWarning( "UnityIAPManager::DoPurchase - IAP Controller has not been initialised" );
				SendFailedCallbackInformation( IAPResult.Failed, "No items passed in to purchase?", item );
				return;
			}

			if ( item == null )
			{
				Debug.LogWarning( "UnityIAPManager::DoPurchase - Item provided is null, breaking out of purchasing" );
				SendFailedCallbackInformation( IAPResult.Failed, "No items passed in to purchase?", item );
				return;
			}

			FinishDoingPurchase( item );
		}

		protected virtual void FinishDoingPurchase( PurchasableItem item, string payload = null )
		{
			// InitiatePurchase only starts the flow; the outcome arrives later through
			// ProcessPurchase or OnPurchaseFailed. The optional payload is passed on to the store.
			IAPController.InitiatePurchase( item.StoreId, payload );
			IsPurchasing = true;
		}

		protected UnityPurchasedItem GetPurchasedItemFromProduct( Product prod, IAPResult result = IAPResult.Failed )
		{
			// Reads prod.receipt and prod.transactionID directly, so prod must not be null here,
			// although GetPurchasableItemFromProduct tolerates null. Result defaults to Failed.
			return new UnityPurchasedItem() { ItemPurchased = GetPurchasableItemFromProduct( prod ), PurchasedUnityProduct = prod, Receipt = prod.receipt, OrderId = prod.transactionID, Result = result };
		}

		protected PurchasableItem GetPurchasableItemFromProduct( Product prod )
		{
			if ( prod == null || prod.definition == null )
			{
				return null;
			}

			// Tries the product's generic id first, then its store-specific id, and returns null
			// when neither matches a configured item.
			PurchasableItem result = GetPurchasableItem( prod.definition.id );
			if ( result == null )
			{
				result = GetPurchasableItem( prod.definition.storeSpecificId );
			}

			return result;
		}

		protected void SendFailedCallbackInformation( IAPResult result, string errorMessage, PurchasableItem purchasableItem = null, string errorCode = null )
		{
			PurchasedItem purchasedItem = new PurchasedItem();
			purchasedItem.Error = errorMessage;
			// Without an explicit code, the result's enum name is used, e.g. "Failed".
			purchasedItem.ErrorCode = string.IsNullOrEmpty( errorCode ) ? result.ToString() : errorCode;
			// The item is wrapped in a one-element array even when it is null.
			purchasedItem.ItemsPurchased = new[] {purchasableItem};
			purchasedItem.Result = result;

			PurchaseComplete( result, purchasedItem );
		}

		// Helper function to convert our game clientType to its correct Unity Purchasing AppStore association
		public static string GetStoreNameForPlatform( IAPPlatform platform )
		{
			// iOS and MacAppStore both return "MacAppStore", and any unlisted value gives
			// "UnknownStore".
			switch ( platform )
			{
				case IAPPlatform.GooglePlay: return "GooglePlay";
				case IAPPlatform.iOS:
				case IAPPlatform.MacAppStore: return "MacAppStore";
				case IAPPlatform.Amazon: return "AmazonApps";
				case IAPPlatform.WindowsStore: return "WinRT";
				case IAPPlatform.SamsungAppStore: return "SamsungApps";
				case IAPPlatform.CloudMoolahStore: return "MoolahAppStore";
				case IAPPlatform.TizenStore: return "TizenStore";
				default: return "UnknownStore";
			}
		}

		public static AppStore GetAndroidStoreForPlatform( IAPPlatform platform )
		{
			switch ( platform )
			{
				case IAPPlatform.GooglePlay: return AppStore.GooglePlay;
				case IAPPlatform.Amazon: return AppStore.AmazonAppStore;
				case IAPPlatform.SamsungAppStore: return AppStore.SamsungApps;
				case IAPPlatform.CloudMoolahStore: return AppStore.CloudMoolah;
				default: return AppStore.NotSpecified;
			}
		}
	}

	public class UnityPurchasableItem : PurchasableItem
	{
		public string Description;
		public string LocalizedPrice;
		public string AltID;
		public object AltId { get; internal set; }

		public override string GetLocalizedPriceString( System.Globalization.CultureInfo cultureInfo )
		{
			// Prefers the store's formatted price string and falls back to the base formatting
			// only when that string is null or empty.
			return string.IsNullOrEmpty( LocalizedPrice ) ? base.GetLocalizedPriceString( cultureInfo ) : LocalizedPrice;
		}

		public ProductType GetProductType()
		{
			return ConvertStaticType( Type );
		}

		public static ProductType ConvertStaticType( PurchasableType type )
		{
			// Unknown values fall through to Consumable, matching the default branch used in
			// OnInitialized.
			switch ( type )
			{
				case PurchasableType.Consumable:
					return ProductType.Consumable;
				case PurchasableType.NonConsumable:
					return ProductType.NonConsumable;
				case PurchasableType.Subscription:
					return ProductType.Subscription;
			}

			return ProductType.Consumable;
		}
	}

	public class UnityPurchasedItem : PurchasedItem
	{
		public Product PurchasedUnityProduct;
	}
}

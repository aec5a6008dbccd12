// Stand-in for the Unity engine API (UnityEngine.Purchasing: the store initialises and answers every purchase as not paid), written for this game's calls.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public enum AppStore
    {
        NotSpecified = 0,
        GooglePlay = 1,
        AmazonAppStore = 2,
        CloudMoolah = 3,
        SamsungApps = 4,
    }

    public enum ProductType
    {
        Consumable = 0,
        NonConsumable = 1,
        Subscription = 2,
    }

    public enum PurchaseProcessingResult
    {
        Complete = 0,
        Pending = 1,
    }

    public enum InitializationFailureReason
    {
    }

    public enum PurchaseFailureReason
    {
        ProductUnavailable = 2,
        PaymentDeclined = 5,
    }

    public interface IGooglePlayConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IExtensionProvider
    {
    }

    /// <summary>
    /// Unity's IStoreListener also declares OnInitializeFailed and ProcessPurchase. This one has
    /// neither, so initialisation never reports failure and no purchase is ever processed.
    /// </summary>
    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnPurchaseFailed(Product i, PurchaseFailureReason p);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(string productId, string payload);
    }

    public sealed class StandardPurchasingModule
    {
        private StandardPurchasingModule()
        {
        }

        /// <summary>
        /// The store argument is ignored and each call returns a new module, where Unity uses it to
        /// choose the Android store.
        /// </summary>
        public static StandardPurchasingModule Instance(AppStore androidStore)
        {
            return new StandardPurchasingModule();
        }
    }

    /// <summary>Product ids per store, filled by a collection initialiser.</summary>
    public class IDs : IEnumerable<KeyValuePair<string, string>>
    {
        private readonly Dictionary<string, string> m_Ids = new Dictionary<string, string>();

        public void Add(string id, params string[] stores)
        {
            foreach (string store in stores)
                m_Ids[store] = id;
        }

        public IEnumerator<KeyValuePair<string, string>> GetEnumerator()
        {
            return m_Ids.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id, string storeSpecificId, ProductType type)
        {
            this.id = id;
            this.storeSpecificId = storeSpecificId;
            this.type = type;
        }

        public string id { get; private set; }
        public string storeSpecificId { get; private set; }
        public ProductType type { get; private set; }
    }

    /// <summary>The store has no catalogue data: the title is the product id, the price 0.</summary>
    public class ProductMetadata
    {
        internal ProductMetadata(string title)
        {
            localizedTitle = title;
        }

        public string localizedPriceString { get; private set; } = "";
        public string localizedTitle { get; private set; }
        public string localizedDescription { get; private set; } = "";
        public string isoCurrencyCode { get; private set; } = "";
        public decimal localizedPrice { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition)
        {
            this.definition = definition;
            metadata = new ProductMetadata(definition.id);
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
        public bool availableToPurchase { get; internal set; } = true;
        public string receipt { get; internal set; }
        public string transactionID { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_Products;

        internal ProductCollection(List<Product> products)
        {
            m_Products = products;
        }

        public Product[] all
        {
            get { return m_Products.ToArray(); }
        }

        internal Product WithID(string id)
        {
            return m_Products.Find(p => p.definition.id == id || p.definition.storeSpecificId == id);
        }
    }

    public class PurchaseEventArgs
    {
        /// <summary>
        /// Never assigned, so it is always null here, where Unity gives the bought product.
        /// </summary>
        public Product purchasedProduct { get; private set; }
    }

    public class ConfigurationBuilder
    {
        private sealed class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            internal string PublicKey;

            public void SetPublicKey(string key)
            {
                PublicKey = key;
            }
        }

        internal readonly List<Product> m_Products = new List<Product>();
        private readonly GooglePlayConfiguration m_GooglePlay = new GooglePlayConfiguration();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public ConfigurationBuilder AddProduct(string id, ProductType type, IDs storeIDs)
        {
            string storeId = id;
            if (storeIDs != null)
            {
                // Only the first store id the IDs object yields is kept, whichever store is
                // running, where Unity uses the id listed for the current store.
                foreach (KeyValuePair<string, string> pair in storeIDs)
                {
                    storeId = pair.Value;
                    break;
                }
            }
            m_Products.RemoveAll(p => p.definition.id == id);
            m_Products.Add(new Product(new ProductDefinition(id, storeId, type)));
            return this;
        }

        public T Configure<T>()
        {
            if (m_GooglePlay is T config)
                return config;
            return default(T);
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>The store comes up on the next frame with the products of the builder.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            StoreController controller = new StoreController(listener, new ProductCollection(new List<Product>(builder.m_Products)));
            EngineLoop.Post(() => listener.OnInitialized(controller, controller));
        }
    }

    internal sealed class StoreController : IStoreController, IExtensionProvider
    {
        private readonly IStoreListener m_Listener;

        internal StoreController(IStoreListener listener, ProductCollection products)
        {
            m_Listener = listener;
            this.products = products;
        }

        public ProductCollection products { get; private set; }

        // Answered on the next frame: declined.
        public void InitiatePurchase(string productId, string payload)
        {
            Product product = products.WithID(productId);
            if (product == null)
            {
                Product unknown = new Product(new ProductDefinition(productId, productId, ProductType.Consumable)) { availableToPurchase = false };
                EngineLoop.Post(() => m_Listener.OnPurchaseFailed(unknown, PurchaseFailureReason.ProductUnavailable));
                return;
            }
            EngineLoop.Post(() => m_Listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined));
        }
    }
}

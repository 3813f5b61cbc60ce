// Stands in for the Unity IAP billing service (UnityEngine.Purchasing).
// No store is reached and nothing is ever charged:
// - UnityPurchasing.Initialize succeeds at once and hands the listener a controller holding one
//   Product for every product the ConfigurationBuilder registered, each with a made-up price string.
// - IStoreController.InitiatePurchase answers unpaid: the listener's OnPurchaseFailed is called with
//   PurchaseFailureReason.UserCancelled. Only a test's own call to StoreStandIn.ApprovePurchases(true)
//   makes it call the listener's ProcessPurchase instead; no setting or environment variable does.
// - IAppleExtensions.RestoreTransactions finds nothing: it calls ProcessPurchase for no product and
//   reports, through the callback, that the restore finished (callback(true)).
// - IGooglePlayConfiguration.SetPublicKey only stores the key.
// Uses System types only, so it does not depend on the rest of the engine stand-in.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>Test hook of the billing stand-in. Purchases answer unpaid until a test approves them here.</summary>
    public static class StoreStandIn
    {
        private static volatile bool s_purchasesApproved;

        /// <summary>
        /// true: every later InitiatePurchase calls the listener's ProcessPurchase (the purchase is paid).
        /// false (the starting state): every later InitiatePurchase calls OnPurchaseFailed (unpaid).
        /// </summary>
        public static void ApprovePurchases(bool approve)
        {
            s_purchasesApproved = approve;
        }

        internal static bool PurchasesApproved
        {
            get { return s_purchasesApproved; }
        }
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
    }

    public interface IExtensionProvider
    {
        T GetExtension<T>();
    }

    public interface IAppleExtensions
    {
        void RestoreTransactions(Action<bool> callback);
    }

    public interface IGooglePlayConfiguration
    {
        void SetPublicKey(string key);
    }

    public enum ProductType
    {
        Consumable,
        NonConsumable
    }

    public enum PurchaseFailureReason
    {
        UserCancelled
    }

    public enum InitializationFailureReason
    {
        PurchasingUnavailable,
        NoProductsAvailable,
        AppNotKnown
    }

    public enum PurchaseProcessingResult
    {
        Complete
    }

    public enum AppStore
    {
        GooglePlay,
        AppleAppStore
    }

    /// <summary>Store-specific ids of one product; built with a collection initializer.</summary>
    public class IDs : IEnumerable
    {
        private readonly Dictionary<AppStore, string> m_ids = new Dictionary<AppStore, string>();

        public void Add(string id, AppStore store)
        {
            m_ids[store] = id;
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return m_ids.GetEnumerator();
        }
    }

    public class ProductDefinition
    {
        internal ProductDefinition(string id)
        {
            this.id = id;
        }

        public string id { get; private set; }
    }

    public class ProductMetadata
    {
        internal ProductMetadata(string localizedPriceString)
        {
            this.localizedPriceString = localizedPriceString;
        }

        public string localizedPriceString { get; private set; }
    }

    public class Product
    {
        internal Product(ProductDefinition definition, ProductMetadata metadata)
        {
            this.definition = definition;
            this.metadata = metadata;
        }

        public ProductDefinition definition { get; private set; }
        public ProductMetadata metadata { get; private set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> m_products;

        internal ProductCollection(List<Product> products)
        {
            m_products = products;
        }

        /// <summary>The product with this id, or null when none was registered.</summary>
        public Product WithID(string id)
        {
            foreach (Product product in m_products)
            {
                if (string.Equals(product.definition.id, id, StringComparison.Ordinal))
                {
                    return product;
                }
            }
            return null;
        }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs()
        {
        }

        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        private StandardPurchasingModule()
        {
        }

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }
    }

    public class ConfigurationBuilder
    {
        private readonly GooglePlayConfiguration m_googlePlay = new GooglePlayConfiguration();

        // Registered product ids, in order, each once. The product type and store ids are not needed
        // by the stand-in store.
        internal readonly List<string> ProductIds = new List<string>();

        private ConfigurationBuilder()
        {
        }

        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            if (module == null)
            {
                throw new ArgumentNullException("module");
            }
            return new ConfigurationBuilder();
        }

        public T Configure<T>()
        {
            if (m_googlePlay is T configuration)
            {
                return configuration;
            }
            throw new NotSupportedException("The billing stand-in has no store configuration of type " + typeof(T).Name);
        }

        public void AddProduct(string id, ProductType type, IDs storeIDs)
        {
            if (id == null)
            {
                throw new ArgumentNullException("id");
            }
            if (!ProductIds.Contains(id))
            {
                ProductIds.Add(id);
            }
        }

        private sealed class GooglePlayConfiguration : IGooglePlayConfiguration
        {
            private string m_publicKey;

            internal string PublicKey
            {
                get { return m_publicKey; }
            }

            public void SetPublicKey(string key)
            {
                m_publicKey = key;
            }
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Initialises at once: the listener's OnInitialized runs before this returns.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (listener == null)
            {
                throw new ArgumentNullException("listener");
            }
            if (builder == null)
            {
                throw new ArgumentNullException("builder");
            }

            var products = new List<Product>();
            foreach (string id in builder.ProductIds)
            {
                products.Add(new Product(new ProductDefinition(id), new ProductMetadata(PriceFor(id))));
            }

            var store = new Store(listener, new ProductCollection(products));
            listener.OnInitialized(store, store);
        }

        // "$0.99" for an id ending in 01 up to "$49.99" for 06; "$4.99" for any other id.
        private static string PriceFor(string id)
        {
            if (id.EndsWith("01", StringComparison.Ordinal)) return "$0.99";
            if (id.EndsWith("02", StringComparison.Ordinal)) return "$1.99";
            if (id.EndsWith("03", StringComparison.Ordinal)) return "$4.99";
            if (id.EndsWith("04", StringComparison.Ordinal)) return "$9.99";
            if (id.EndsWith("05", StringComparison.Ordinal)) return "$19.99";
            if (id.EndsWith("06", StringComparison.Ordinal)) return "$49.99";
            return "$4.99";
        }

        private sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            private readonly IStoreListener m_listener;
            private readonly ProductCollection m_products;

            public Store(IStoreListener listener, ProductCollection products)
            {
                m_listener = listener;
                m_products = products;
            }

            public ProductCollection products
            {
                get { return m_products; }
            }

            public void InitiatePurchase(Product product)
            {
                if (product == null)
                {
                    throw new ArgumentNullException("product");
                }

                if (StoreStandIn.PurchasesApproved)
                {
                    m_listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                }
                else
                {
                    m_listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
                }
            }

            public T GetExtension<T>()
            {
                if (this is T extension)
                {
                    return extension;
                }
                throw new NotSupportedException("The billing stand-in has no store extension of type " + typeof(T).Name);
            }

            // A restore finds nothing: no product is handed to ProcessPurchase, and the callback
            // reports that the restore finished.
            public void RestoreTransactions(Action<bool> callback)
            {
                if (callback != null)
                {
                    callback(true);
                }
            }
        }
    }
}

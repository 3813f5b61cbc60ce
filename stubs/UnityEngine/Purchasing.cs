// Stands in for the Unity IAP billing service (UnityEngine.Purchasing). No store is reached and nothing is charged:
// Initialize hands the listener one product, with a price string, for every product registered; with no internet the
// store waits for a connection (it neither initialises nor fails); with GAME_PURCHASING_UNAVAILABLE=1 it fails
// (OnInitializeFailed, PurchasingUnavailable). A purchase answers unpaid (OnPurchaseFailed) unless a
// test's own call StoreStandIn.ApprovePurchases(true) approves it. A restore finds nothing and reports that it finished.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    /// <summary>Test hook: purchases answer unpaid until a test approves them here.</summary>
    public static class StoreStandIn
    {
        internal static bool PurchasesApproved;

        public static void ApprovePurchases(bool approve)
        {
            PurchasesApproved = approve;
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

    public enum ProductType { Consumable, NonConsumable }

    public enum PurchaseFailureReason { UserCancelled }

    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public enum PurchaseProcessingResult { Complete }

    public enum AppStore { GooglePlay, AppleAppStore }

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
        public string id { get; internal set; }
    }

    public class ProductMetadata
    {
        public string localizedPriceString { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public ProductMetadata metadata { get; internal set; }
    }

    public class ProductCollection
    {
        internal readonly List<Product> All = new List<Product>();

        public Product WithID(string id)
        {
            return All.Find(product => product.definition.id == id);
        }
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        private static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();

        public static StandardPurchasingModule Instance()
        {
            return s_instance;
        }
    }

    public class ConfigurationBuilder : IGooglePlayConfiguration
    {
        internal readonly List<string> ProductIds = new List<string>();

        /// <summary>
        /// The module argument is ignored and each call gives a new, empty builder, where Unity IAP
        /// takes its store setup from the module.
        /// </summary>
        public static ConfigurationBuilder Instance(StandardPurchasingModule module)
        {
            return new ConfigurationBuilder();
        }

        public T Configure<T>()
        {
            return (T)(object)this;
        }

        // No receipt is checked here, so the key is not kept.
        void IGooglePlayConfiguration.SetPublicKey(string key)
        {
        }

        /// <summary>
        /// Only the id is kept: the type and store IDs are dropped, where Unity IAP records them in
        /// the product's definition, and an id added twice becomes two products here.
        /// </summary>
        public void AddProduct(string id, ProductType type, IDs storeIDs)
        {
            ProductIds.Add(id);
        }
    }

    public static class UnityPurchasing
    {
        // Prices of the packs ending in 01..06; any other product costs $4.99.
        private static readonly string[] PackPrices = { "$0.99", "$1.99", "$4.99", "$9.99", "$19.99", "$49.99" };

        /// <summary>
        /// The listener is called back before Initialize returns, where Unity IAP answers
        /// asynchronously once the store has replied; purchases and restores below also answer at
        /// once.
        /// </summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
                return;
            if (Environment.GetEnvironmentVariable("GAME_PURCHASING_UNAVAILABLE") == "1")
            {
                listener.OnInitializeFailed(InitializationFailureReason.PurchasingUnavailable);
                return;
            }

            var store = new Store { Listener = listener };
            foreach (string id in builder.ProductIds)
            {
                int pack;
                string price = int.TryParse(id.Substring(id.Length - 2), out pack) && pack >= 1 && pack <= 6 ? PackPrices[pack - 1] : "$4.99";
                store.products.All.Add(new Product { definition = new ProductDefinition { id = id }, metadata = new ProductMetadata { localizedPriceString = price } });
            }
            listener.OnInitialized(store, store);
        }

        private sealed class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            public IStoreListener Listener;

            public ProductCollection products { get; } = new ProductCollection();

            public void InitiatePurchase(Product product)
            {
                if (StoreStandIn.PurchasesApproved)
                    Listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
                else
                    Listener.OnPurchaseFailed(product, PurchaseFailureReason.UserCancelled);
            }

            public T GetExtension<T>()
            {
                return (T)(object)this;
            }

            public void RestoreTransactions(Action<bool> callback)
            {
                callback(true);
            }
        }
    }
}

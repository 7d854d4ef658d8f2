// Stand-in for Unity IAP (UnityEngine.Purchasing), a billing service that is not rebuilt. The store
// answers unpaid: a purchase is declined unless a test's own call has set Store.approvePurchases.
// Receipts last while the process runs.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete, Pending }
    public enum PurchaseFailureReason { PurchasingUnavailable, PaymentDeclined, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args);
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

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class Product
    {
        public ProductDefinition definition { get; internal set; }
        public bool availableToPurchase => true;
        public bool hasReceipt => Store.receipts.Contains(definition.id);
    }

    public class ProductCollection
    {
        internal readonly List<Product> all = new List<Product>();
        public Product WithID(string id) => all.FirstOrDefault(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        public Product purchasedProduct { get; internal set; }
    }

    public class StandardPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<string> ids = new List<string>();
        public static ConfigurationBuilder Instance(StandardPurchasingModule module) => new ConfigurationBuilder();
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            ids.Add(id);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Hands the listener a store holding the builder's products, none paid for yet.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener);
            foreach (var id in builder.ids)
                store.products.all.Add(new Product { definition = new ProductDefinition { id = id, storeSpecificId = id } });
            listener.OnInitialized(store, store);
        }
    }

    /// <summary>The stand-in store: controller, extension provider and Apple extensions in one.</summary>
    public class Store : IStoreController, IExtensionProvider, IAppleExtensions
    {
        /// <summary>Off: every purchase is declined. Only a test's own call sets it.</summary>
        public static bool approvePurchases;
        internal static readonly HashSet<string> receipts = new HashSet<string>();
        readonly IStoreListener listener;

        internal Store(IStoreListener listener) { this.listener = listener; }

        public ProductCollection products { get; } = new ProductCollection();

        /// <summary>Takes back every receipt, for a test that starts from a new install.</summary>
        public static void ClearReceipts() => receipts.Clear();

        public void InitiatePurchase(Product product)
        {
            if (!approvePurchases)
            {
                listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                return;
            }
            receipts.Add(product.definition.id);
            listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = product });
        }

        public T GetExtension<T>() => (T)(object)this;

        /// <summary>Replays ProcessPurchase for each product with a receipt, then calls back true.</summary>
        public void RestoreTransactions(Action<bool> callback)
        {
            foreach (var p in products.all.Where(p => p.hasReceipt).ToArray())
                listener.ProcessPurchase(new PurchaseEventArgs { purchasedProduct = p });
            callback(true);
        }
    }
}

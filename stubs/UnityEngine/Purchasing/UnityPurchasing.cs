// Stand-in for Unity IAP's store setup and purchases (ConfigurationBuilder, StandardPurchasingModule,
// ProductCatalog, IAPConfigurationHelper, UnityPurchasing, the listener and controller interfaces):
// there is no store here. It initialises with the products it is given, and every purchase answers
// unpaid (OnPurchaseFailed, PaymentDeclined) unless a test's own call to
// StandardPurchasingModule.StandInPayNextPurchase set the next one to pay; a paid purchase goes to
// ProcessPurchase with a receipt, and once that answers Complete it is listed as completed.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

namespace UnityEngine.Purchasing
{
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { PurchasingUnavailable, ExistingPurchasePending, ProductUnavailable, SignatureInvalid, UserCancelled, PaymentDeclined, DuplicateTransaction, Unknown }
    public enum InitializationFailureReason { PurchasingUnavailable, NoProductsAvailable, AppNotKnown }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product purchasedProduct) { this.purchasedProduct = purchasedProduct; }
        public Product purchasedProduct { get; }
    }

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

    public interface IExtensionProvider { T GetExtension<T>() where T : class; }
    public interface IAppleExtensions { void RestoreTransactions(Action<bool> callback); }

    public class StandardPurchasingModule
    {
        static bool _payNext;

        // Purchases that ProcessPurchase completed, for tests to read.
        public static readonly List<Product> StandInCompletedPurchases = new List<Product>();

        public static StandardPurchasingModule Instance() { return new StandardPurchasingModule(); }

        // Test-only: the next purchase is paid. Nothing else sets it.
        public static void StandInPayNextPurchase() { _payNext = true; }

        internal static bool TakePayment()
        {
            bool paid = _payNext;
            _payNext = false;
            return paid;
        }
    }

    // The game ships no default catalog, so it holds no products.
    public class ProductCatalog
    {
        public static ProductCatalog LoadDefaultCatalog() { return new ProductCatalog(); }
    }

    public static class IAPConfigurationHelper
    {
        public static void PopulateConfigurationBuilder(ref ConfigurationBuilder builder, ProductCatalog catalog) { }
    }

    public class ConfigurationBuilder
    {
        internal readonly List<ProductDefinition> Products = new List<ProductDefinition>();

        public static ConfigurationBuilder Instance(StandardPurchasingModule module) { return new ConfigurationBuilder(); }

        public ConfigurationBuilder AddProduct(string id, ProductType type) { return AddProducts(new[] { new ProductDefinition(id, type) }); }

        public ConfigurationBuilder AddProducts(IEnumerable<ProductDefinition> products)
        {
            foreach (ProductDefinition product in products)
                if (!Products.Any(p => p.id == product.id)) Products.Add(product);
            return this;
        }
    }

    public static class UnityPurchasing
    {
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            if (builder.Products.Count == 0)
            {
                listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable);
                return;
            }
            var store = new Store(listener, new ProductCollection(builder.Products));
            listener.OnInitialized(store, store);
        }

        class Store : IStoreController, IExtensionProvider, IAppleExtensions
        {
            readonly IStoreListener _listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                _listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (!StandardPurchasingModule.TakePayment())
                {
                    _listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.transactionID = Guid.NewGuid().ToString("N");
                product.receipt = JsonConvert.SerializeObject(new { Store = "StandInStore", TransactionID = product.transactionID, productId = product.definition.id });
                if (_listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Complete)
                    StandardPurchasingModule.StandInCompletedPurchases.Add(product);
            }

            public T GetExtension<T>() where T : class { return this as T; }

            // Nothing was bought on this device before, so there is nothing to restore.
            public void RestoreTransactions(Action<bool> callback) { callback(true); }
        }
    }
}

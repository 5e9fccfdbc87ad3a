// A plain stand-in for Unity IAP (UnityEngine.Purchasing): a store with the products it is given that answers every purchase unpaid, unless a test's own call pays it.
using System.Collections.Generic;

namespace UnityEngine.Purchasing
{
    public interface IPurchasingModule { }

    public interface IExtensionProvider { }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void ConfirmPendingPurchase(Product product);
    }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason);
    }

    public enum ProductType { Consumable }

    public enum PurchaseProcessingResult { Complete, Pending }

    public enum PurchaseFailureReason { PaymentDeclined, UserCancelled }

    public enum InitializationFailureReason { PurchasingUnavailable }

    public class StandardPurchasingModule : IPurchasingModule
    {
        public static StandardPurchasingModule Instance() => new StandardPurchasingModule();
    }

    public class ConfigurationBuilder
    {
        internal readonly List<Product> all = new List<Product>();

        public static ConfigurationBuilder Instance(IPurchasingModule first, params IPurchasingModule[] rest) => new ConfigurationBuilder();

        /// <summary>
        /// The product type is not kept here.
        /// </summary>
        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            all.Add(new Product(id));
            return this;
        }
    }

    public class ProductDefinition
    {
        public string id { get; internal set; }
        public string storeSpecificId { get; internal set; }
    }

    public class ProductMetadata
    {
        // No store here, so no localized price.
        public string localizedPriceString { get; } = string.Empty;
    }

    public class Product
    {
        internal Product(string id) => definition = new ProductDefinition { id = id, storeSpecificId = id };

        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        /// <summary>
        /// Every product is always on sale here, with no store to say otherwise.
        /// </summary>
        public bool availableToPurchase => true;
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        private readonly List<Product> all;
        internal ProductCollection(List<Product> products) => all = products;

        public Product WithID(string id) => all.Find(p => p.definition.id == id);
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) => purchasedProduct = product;

        public Product purchasedProduct { get; }
    }

    public static class UnityPurchasing
    {
        /// <summary>Set by a test's own call: the receipt that pays the next purchase. Unset, every purchase is declined.</summary>
        public static string PaidReceipt;

        /// <summary>Paid purchases the listener left pending and has not confirmed yet.</summary>
        public static readonly List<Product> Pending = new List<Product>();

        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var store = new Store(listener, new ProductCollection(builder.all));
            // The listener hears OnInitialized inside this call, before Initialize returns,
            // whereas the Unity IAP store answers later, once it has fetched its products.
            listener.OnInitialized(store, store);
        }

        private class Store : IStoreController, IExtensionProvider
        {
            private readonly IStoreListener listener;

            public Store(IStoreListener listener, ProductCollection products)
            {
                this.listener = listener;
                this.products = products;
            }

            public ProductCollection products { get; }

            public void InitiatePurchase(Product product)
            {
                if (PaidReceipt == null)
                {
                    listener.OnPurchaseFailed(product, PurchaseFailureReason.PaymentDeclined);
                    return;
                }
                product.receipt = PaidReceipt;
                PaidReceipt = null;
                // A completed purchase is done at once; one left Pending stays in Pending until
                // ConfirmPendingPurchase and is never handed to the listener again.
                if (listener.ProcessPurchase(new PurchaseEventArgs(product)) == PurchaseProcessingResult.Pending)
                {
                    Pending.Add(product);
                }
            }

            public void ConfirmPendingPurchase(Product product) => Pending.Remove(product);
        }
    }
}

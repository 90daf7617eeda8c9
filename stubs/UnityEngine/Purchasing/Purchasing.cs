// Stand-in for UnityEngine.Purchasing (Unity IAP cannot run here): the catalogue, the store
// controller and the listener's call-backs. Initialisation succeeds with the products asked for;
// every purchase is answered unpaid on a later frame, unless a test marked it paid (StandInStore).
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Purchasing.Extension;

namespace UnityEngine.Purchasing
{
    public enum ProductType { Consumable, NonConsumable, Subscription }
    public enum PurchaseProcessingResult { Complete }
    public enum PurchaseFailureReason { ProductUnavailable, PaymentDeclined }
    public enum InitializationFailureReason { NoProductsAvailable }

    public interface IStoreListener
    {
        void OnInitialized(IStoreController controller, IExtensionProvider extensions);
        void OnInitializeFailed(InitializationFailureReason error);
        PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e);
        void OnPurchaseFailed(Product product, PurchaseFailureReason reason);
    }

    public interface IStoreController
    {
        ProductCollection products { get; }
        void InitiatePurchase(Product product);
        void InitiatePurchase(Product product, string payload);
    }

    public interface IStoreExtension { }

    public interface IExtensionProvider
    {
        T GetExtension<T>() where T : IStoreExtension;
    }

    public interface IAppleExtensions : IStoreExtension
    {
        void RestoreTransactions(Action<bool> callback);
        void RegisterPurchaseDeferredListener(Action<Product> callback);
    }

    public interface IGooglePlayConfiguration : IStoreConfiguration
    {
        void SetPublicKey(string key);
    }

    public interface IAppleConfiguration : IStoreConfiguration { }

    public class StandardPurchasingModule : IPurchasingModule, IGooglePlayConfiguration, IAppleConfiguration
    {
        static readonly StandardPurchasingModule s_instance = new StandardPurchasingModule();
        internal string m_googlePublicKey;

        public static StandardPurchasingModule Instance() { return s_instance; }
        public void SetPublicKey(string key) { m_googlePublicKey = key; }
    }

    public class ConfigurationBuilder
    {
        readonly IPurchasingModule m_module;
        internal readonly List<ProductDefinition> m_products = new List<ProductDefinition>();

        ConfigurationBuilder(IPurchasingModule module) { m_module = module; }

        public static ConfigurationBuilder Instance(IPurchasingModule module) { return new ConfigurationBuilder(module); }

        /// <summary>The module's settings of that store (null if the module has none).</summary>
        public T Configure<T>() where T : IStoreConfiguration { return m_module is T config ? config : default(T); }

        public ConfigurationBuilder AddProduct(string id, ProductType type)
        {
            m_products.RemoveAll(p => p.id == id);
            m_products.Add(new ProductDefinition(id, type));
            return this;
        }
    }

    public static class UnityPurchasing
    {
        /// <summary>Answers the listener on a later frame, with a store holding the products asked for.</summary>
        public static void Initialize(IStoreListener listener, ConfigurationBuilder builder)
        {
            var definitions = builder.m_products.ToList();
            Engine.RunLater(() =>
            {
                if (definitions.Count == 0) { listener.OnInitializeFailed(InitializationFailureReason.NoProductsAvailable); return; }
                var store = new StandInStore(listener, definitions);
                listener.OnInitialized(store, store);
            });
        }
    }

    public class ProductDefinition
    {
        public ProductDefinition(string id, ProductType type) { this.id = id; this.type = type; }
        public string id { get; }
        public ProductType type { get; }
    }

    public class ProductMetadata
    {
        /// <summary>The store's price text; the stand-in store has no prices, so it is empty.</summary>
        public string localizedPriceString { get; } = "";
    }

    public class Product
    {
        internal Product(ProductDefinition definition) { this.definition = definition; }
        public ProductDefinition definition { get; }
        public ProductMetadata metadata { get; } = new ProductMetadata();
        public bool availableToPurchase { get { return true; } }
        /// <summary>The receipt of the last paid purchase (null until one).</summary>
        public string receipt { get; internal set; }
    }

    public class ProductCollection
    {
        readonly Product[] m_all;
        internal ProductCollection(IEnumerable<Product> products) { m_all = products.ToArray(); }
        public Product[] all { get { return m_all; } }
        public Product WithID(string id) { return m_all.FirstOrDefault(p => p.definition.id == id); }
    }

    public class PurchaseEventArgs
    {
        internal PurchaseEventArgs(Product product) { purchasedProduct = product; }
        public Product purchasedProduct { get; }
    }
}

namespace UnityEngine.Purchasing.Extension
{
    public interface IPurchasingModule { }
    public interface IStoreConfiguration { }
}

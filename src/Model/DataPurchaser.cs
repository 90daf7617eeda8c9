/*
 * Wraps Unity IAP for the game's shop. Init builds a store configuration from a product list and
 * starts UnityPurchasing.Initialize, and the store answers through OnInitialized or
 * OnInitializeFailed, which fire the caller's init callback once. BuyProductByID stores a purchase
 * callback and starts a purchase; ProcessPurchase or OnPurchaseFailed later reports the outcome
 * through that callback. Non-subscription packs also have their receipt parsed and queued in
 * PendingPurchases with the current race id and leg. The store controller, extension provider and
 * configuration are static, so all instances share them, while the callbacks belong to each
 * instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using UnityEngine.Purchasing.Extension;
using UnityEngine.Purchasing.Security;

/// <summary>
/// Maps the outer receipt JSON from Product.receipt by field name; Payload is itself a JSON string
/// that is parsed only on demand.
/// </summary>
[System.Serializable]
public struct ReceiptHelperAndroid
{
    public string Store;
    public string TransactionID;
    public string Payload;

    /// <summary>
    /// Re-parses Payload on every read, because nothing is cached.
    /// </summary>
    public ReceiptHelperAndroidPayload PayloadObject { get { return JsonUtility.FromJson<ReceiptHelperAndroidPayload>(Payload); } }

    /// <summary>
    /// Builds a tree-shaped dump for logs. It parses twice, first Payload and then the json string
    /// inside it, so a malformed receipt shows up when this is called.
    /// </summary>
    public override string ToString()
    {
        string _result = "[RECEIPT]";

        _result += "\n|_ Store : " + Store;
        _result += "\n|_ Transaction ID : " + TransactionID;

        ReceiptHelperAndroidPayload _payload = PayloadObject;
        ReceiptHelperAndroidPayloadPurchaseData _data = _payload.JsonData;

        _result += "\n|_ Payload :";
        _result += "\n|\t|_ signature : " + _payload.signature;
        _result += "\n|\t|_ json :";
        _result += "\n|\t|\t|_  autoRenewing : " + _data.autoRenewing;
        _result += "\n|\t|\t|_  orderId : " + _data.orderId;
        _result += "\n|\t|\t|_  packageName : " + _data.packageName;
        _result += "\n|\t|\t|_  productId : " + _data.productId;
        _result += "\n|\t|\t|_  purchaseTime : " + _data.purchaseTime;
        _result += "\n|\t|\t|_  purchaseState : " + _data.purchaseState;
        _result += "\n|\t|\t|_  developerPayload : " + _data.developerPayload;
        _result += "\n|\t|\t|_  purchaseToken : " + _data.purchaseToken;

        return _result;
    }
}

/// <summary>
/// ProcessPurchase forwards json and signature from this level to PendingPurchases.
/// </summary>
[System.Serializable]
public struct ReceiptHelperAndroidPayload
{
    public string json;
    public string signature;

    /// <summary>
    /// Second parse level, because json is a JSON string nested in the payload; it is re-parsed on
    /// each access.
    /// </summary>
    public ReceiptHelperAndroidPayloadPurchaseData JsonData { get { return JsonUtility.FromJson<ReceiptHelperAndroidPayloadPurchaseData>(json); } }
}

/// <summary>
/// One product entry for Init, which reads only ProductId and ProductType; the two store-specific
/// names are stored but not used there.
/// </summary>
public struct PurchaserInitHelper
{
    public string ProductId;
    public ProductType ProductType;

    public string SubscribeAppleName;
    public string SubscribeGoogleName;

    public PurchaserInitHelper(string productId, ProductType productType, string subscribeAppleName = null, string subscribeGoogleName = null)
    {
        ProductId = productId;
        ProductType = productType;
        SubscribeAppleName = subscribeAppleName;
        SubscribeGoogleName = subscribeGoogleName;
    }
}

public class Purchaser : MonoBehaviour, IStoreListener
{
    /// <summary>
    /// Static and shared by all instances; Init clears it and OnInitialized sets it.
    /// </summary>
    private static IExtensionProvider m_StoreExtensionProvider;
    private static ConfigurationBuilder m_ConfigurationBuilder;
    private static IStoreConfiguration m_StoreConfiguration;

    /// <summary>
    /// Both callbacks fire once: _OnInit and _OnPurchaseProcess null them after invoking.
    /// </summary>
    private Action<bool> m_initCallback;
    private Action<PurchaseEventArgs, PurchaseProcessResult> m_processCallback;

    /// <summary>
    /// ProcessPurchase adds non-subscription purchases to this queue.
    /// </summary>
    public PendingPurchases PendingPurchases = new PendingPurchases();

    public static IStoreController StoreController { get { return m_StoreController; } }

    public static IExtensionProvider StoreExtensionProvider { get { return m_StoreExtensionProvider; } }

    public static ConfigurationBuilder ConfigurationBuilder { get { return m_ConfigurationBuilder; } }

    /// <summary>
    /// Yields null unless the configured object also implements IAppleConfiguration, because Init
    /// configures only the Google Play interface.
    /// </summary>
    public static IAppleConfiguration AppleConfiguration { get { return m_StoreConfiguration as IAppleConfiguration; } }

    /// <summary>
    /// Dereferences the extension provider directly, so reading this before OnInitialized throws
    /// NullReferenceException.
    /// </summary>
    public static IAppleExtensions AppleExtensions { get { return m_StoreExtensionProvider.GetExtension<IAppleExtensions>(); } }

    public static IGooglePlayConfiguration AndroidConfiguration { get { return m_StoreConfiguration as IGooglePlayConfiguration; } }

    /// <summary>
    /// Checks the controller and the builder, whereas IsInitialized checks the controller and the
    /// extension provider. The controller is null from the start of Init until OnInitialized, so
    /// both report false during that time.
    /// </summary>
    public bool IsInit { get { return m_StoreController != null && m_ConfigurationBuilder != null; } }

    /// <summary>
    /// Returns null, not an empty array, before initialisation.
    /// </summary>
    public Product[] AllProducts { get { return IsInit ? m_StoreController.products.all : null; } }

    static IStoreController m_StoreController = null;          // The Unity Purchasing system.

    /// <summary>
    /// Clears the static controller and provider first, so both init checks report false until the
    /// store answers. The callback is stored before the empty-list check, so that case still
    /// reports false to it.
    /// </summary>
    public void Init(List<PurchaserInitHelper> productsData, Action<bool> callback = null)
    {
        m_StoreController = null;
        m_StoreExtensionProvider = null;
        m_initCallback = callback;

        // A null list and an empty list are both treated as having no products.
        int productsCount = productsData == null ? 0 : productsData.Count;
        if (productsCount == 0)
        {
            Debug.LogError("[Purchaser][Init] No products passed".ColorTo("ff4000ff"));
            _OnInit(false);
            return;
        }
        
        var _builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

        m_StoreConfiguration = _builder.Configure<IGooglePlayConfiguration>();
        (m_StoreConfiguration as UnityEngine.Purchasing.IGooglePlayConfiguration).SetPublicKey("YOUR_GOOGLE_PLAY_PUBLIC_KEY");
        // Products whose type is not Consumable, NonConsumable or Subscription are skipped without
        // a log.
        for (int i = 0; i < productsCount; i++)
        {
            PurchaserInitHelper _productData = productsData[i];

            if (_productData.ProductType == ProductType.Consumable || _productData.ProductType == ProductType.NonConsumable)
            {
                Debug.LogFormat("[Purchaser][Init] Adding product data with id : {0} ({1})".ColorTo("d440a1ff"), _productData.ProductId, _productData.ProductType.ToString());
                _builder.AddProduct(_productData.ProductId, _productData.ProductType);
            }
            else if (_productData.ProductType == ProductType.Subscription)
            {
                Debug.LogFormat("[Purchaser][Init] Adding product data with id : {0} ({1})".ColorTo("d440a1ff"), _productData.ProductId, ProductType.Subscription.ToString());
                _builder.AddProduct(_productData.ProductId, ProductType.Subscription);
            }
        }

        // Stores the builder in the static field and starts initialisation in one step. The result
        // arrives later, asynchronously, through OnInitialized or OnInitializeFailed.
        UnityPurchasing.Initialize(this, m_ConfigurationBuilder = _builder);
    }

    public bool IsInitialized()
    {
        return (m_StoreController != null) && (m_StoreExtensionProvider != null);
    }

    /// <summary>
    /// Returns true only when a purchase was started, and the result comes later through the
    /// callback. The callback is stored before any check, so each early failure reports Failure
    /// with null args at once. A second call made before the result arrives replaces the first
    /// callback.
    /// </summary>
    public bool BuyProductByID(string productId, Action<PurchaseEventArgs, PurchaseProcessResult> callback, string developerPayload = null)
    {
        m_processCallback = callback;

        if (IsInitialized())
        {
            Product product = m_StoreController.products.WithID(productId);

            // The product must be known to the controller, have a definition and be available to
            // purchase.
            if (product != null && product.definition != null && product.availableToPurchase)
            {
                Debug.Log(string.Format("Purchasing product asychronously: '{0}'".ColorTo("d440a1ff"), product.definition.id));

                try
                {
                    if (developerPayload != null)
                        m_StoreController.InitiatePurchase(product, developerPayload);
                    else
                        m_StoreController.InitiatePurchase(product);

                    return true;
                }
                catch (Exception e)
                {
                    if (e == null)
                        Debug.LogErrorFormat("BuyProductByID : Error on trying to buy {0}".ColorTo("ff4000ff"), product.definition.id);
                    else
                        Debug.LogErrorFormat("BuyProductByID : Error on trying to buy {0} : {1}".ColorTo("ff4000ff"), product.definition.id, e.Message);
                }
            }

            // Reached for a missing or unavailable product and also after InitiatePurchase throws.
            Debug.Log("BuyProductID: FAIL. Not purchasing product, either is not found or is not available for purchase");
            _OnPurchaseProcess();
            return false;
        }

        Debug.Log("BuyProductID FAIL. Not initialized.");
        _OnPurchaseProcess();
        return false;
    }

    /// <summary>
    /// Works only on iPhone and macOS players, and elsewhere it just logs. A false result shows a
    /// localized notice, with fixed English text when Game or its Localizator is missing.
    /// </summary>
    public void RestorePurchases()
    {
        if (!IsInitialized())
        {
            Debug.Log("RestorePurchases FAIL. Not initialized.");
            return;
        }

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.OSXPlayer)
        {
            Debug.Log("RestorePurchases started ...");

            var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();

            apple.RestoreTransactions((result) =>
            {
                Debug.Log("RestorePurchases continuing: " + result + ". If no further messages, no purchases available to restore.");

                if(!result && Singleton<ErrorLogDisplayer>.Instance != null)
                    Singleton<ErrorLogDisplayer>.Instance.Show(Game.Instance != null && Game.Instance.Localizator != null ? Game.Instance.Localizator.GetLoc("vro.app.store.PurchaseRestoreButtonLabel", "No purchase to restore") : "No purchase to restore");
            });
        }
        else
            Debug.Log("RestorePurchases FAIL. Not supported on this platform. Current = " + Application.platform);
    }

    public void OnInitialized(IStoreController controller, IExtensionProvider extensions)
    {
        Debug.Log("[Purchaser][OnInitialized] <color=#55ff55ff>Purchaser initialized</color>");

        m_StoreController = controller;
        m_StoreExtensionProvider = extensions;

        // The deferred-purchase listener is registered on every platform, not just Apple ones.
        var apple = m_StoreExtensionProvider.GetExtension<IAppleExtensions>();
        apple.RegisterPurchaseDeferredListener(_OnDeferredPurchase);
        
        _OnInit(true);
    }

    public void OnInitializeFailed(InitializationFailureReason error)
    {
        Debug.LogErrorFormat("Purchaser initialization failure : {0}".ColorTo("d440a1ff"), error.ToString().ColorTo("ff4000ff"));
        _OnInit(false);
    }

    /// <summary>
    /// Always returns Complete, so Unity IAP treats the transaction as finished. Before that,
    /// receipt data for known non-subscription packs is kept in PendingPurchases.
    /// </summary>
    public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs args)
    {
        // A purchase is well formed only when the full chain down to a non-empty product id is
        // present.
        bool _isWellFormed = args != null && args.purchasedProduct != null && args.purchasedProduct.definition != null && args.purchasedProduct.definition.id != null && args.purchasedProduct.definition.id.Length > 0;

        Debug.LogFormat("Processing product with id : {0}".ColorTo("d440a1ff"), _isWellFormed ? args.purchasedProduct.definition.id : "unknown");

        if (_isWellFormed && Singleton<CreditsShopManager>.Instance != null)
        {
            Pack _pack = Singleton<CreditsShopManager>.Instance.GetPack(args.purchasedProduct.definition.id);

            // Subscriptions and ids with no matching pack are not queued, but a well-formed
            // purchase is still reported as Success below.
            if (_pack != null && !_pack.IsSubscription)
            {
                // The receipt is parsed with the Android layout whatever store produced it;
                // JsonUtility leaves absent fields at their defaults.
                ReceiptHelperAndroid _pARH = JsonUtility.FromJson<ReceiptHelperAndroid>(args.purchasedProduct.receipt);
                ReceiptHelperAndroidPayload _pARHPay = _pARH.PayloadObject;

                // Stays 0 when the shop has no race data.
                int _raceId = 0;
                int _nLeg = 0;

                if (Singleton<CreditsShopManager>.Instance.RaceData != null)
                {
                    _raceId = Singleton<CreditsShopManager>.Instance.RaceData.Id;
                    _nLeg = Singleton<CreditsShopManager>.Instance.RaceData.LegNum;
                }

                // The typed null casts fix which parameter types the Add call binds to.
                PendingPurchases.Add(_pARHPay.json, _pack, (ReceiptAdditionalDataAndroid)null, (ReceiptAdditionalDataIOS)null, _raceId, _nLeg, _pARHPay.signature, true);
            }
        }

        if (_isWellFormed)
            _OnPurchaseProcess(PurchaseProcessResult.Success, args);
        else
            _OnPurchaseProcess();

        return PurchaseProcessingResult.Complete;
    }

    /// <summary>
    /// Reports StoreFailure with null args through the pending purchase callback.
    /// </summary>
    public void OnPurchaseFailed(Product product, PurchaseFailureReason failureReason)
    {
        bool _isWellFormed = true;

        if (_isWellFormed)
            Debug.Log("Error buying product with id : " + (product != null && product.definition != null && product.definition.id != null ? product.definition.id : "<null>") + ", for reason : " + failureReason.ToString());

        _OnPurchaseProcess(PurchaseProcessResult.StoreFailure);
    }

    void _OnInit(bool success)
    {
        if (m_initCallback != null)
        {
            m_initCallback.Invoke(success);
            m_initCallback = null;
        }
    }

    /// <summary>
    /// With no arguments this reports Failure with null args, as the early exits in BuyProductByID
    /// rely on.
    /// </summary>
    void _OnPurchaseProcess(PurchaseProcessResult result = PurchaseProcessResult.Failure, PurchaseEventArgs args = null)
    {
        if(m_processCallback != null)
        {
            m_processCallback.Invoke(args, result);
            m_processCallback = null;
        }
    }

    /// <summary>
    /// Returns false when the user settings report the product expired and renewed it, and true
    /// otherwise, including when there are no player details.
    /// </summary>
    bool _CheckSubscriptionsExpiration(string productId)
    {
        if (Game.Instance != null && Game.Instance.PlayerDetails != null)
        {
            DataPlayerDetails.UserSettings _settings = Game.Instance.PlayerDetails.userSettings;

            if (_settings != null && _settings.CheckIfExpiredAndRenewIfNeeded(productId))
                return false;
        }

        return true;
    }

    /// <summary>
    /// Only logs the deferred purchase; nothing else happens here.
    /// </summary>
    void _OnDeferredPurchase(Product product)
    {
        Debug.LogFormat("Deferred purchase for production : {0}", product != null && product.definition.id != null ? product.definition.id : "<null>");
    }
}

using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Purchasing;
using Services.GameSparks;

// Sells the shop's packs (credits, fullpack, subscriptions) through the store (Purchaser),
// then has each receipt checked by the server: a purchase succeeds only once the server accepts it
public class CreditsShopManager : Singleton<CreditsShopManager>
{
    [SerializeField] private Purchaser m_purchaser = null;

    private Pack[] m_packs = new Pack[0];
    private Action<PurchaseProcessResult, string, PurchaseProductType, int> m_purchaseCallback;
    private PurchaseProductType m_purchaseType = PurchaseProductType.Unknown;
    private bool m_isVerifying = false;

    public bool IsInit { get; private set; }
    public bool IsValid { get; private set; }     // store initialised with the packs

    public OverlayPopupCreditsShop.RaceData RaceData { get; private set; }

    public Pack[] Packs
    {
        get { return m_packs; }
    }

    private Purchaser _Purchaser
    {
        get
        {
            if (m_purchaser == null)
            {
                m_purchaser = GetComponent<Purchaser>();
            }
            return m_purchaser;
        }
    }

    // Registers the packs' products in the store
    public void Setup(Pack[] packs, OverlayPopupCreditsShop.RaceData raceData, Action<bool> callback)
    {
        IsInit = false;
        IsValid = false;
        m_packs = packs ?? new Pack[0];
        RaceData = raceData != null ? raceData.Copy() : null;

        List<PurchaserInitHelper> products = new List<PurchaserInitHelper>();
        foreach (Pack pack in m_packs)
        {
            if (pack != null && pack.IsValid && !string.IsNullOrEmpty(pack.ProductID))
            {
                products.Add(new PurchaserInitHelper(pack.ProductID, pack.IsSubscription ? ProductType.Subscription : ProductType.Consumable));
            }
        }

        _Purchaser.Init(products, (bool success) =>
        {
            IsValid = success;
            IsInit = true;
            if (callback != null)
            {
                callback(success);
            }
        });
    }

    // The shop is closed: nobody waits for the purchase's end any more
    public void Clear()
    {
        m_purchaseCallback = null;
    }

    public Pack GetPack(string productId)
    {
        foreach (Pack pack in m_packs)
        {
            if (pack != null && pack.ProductID == productId)
            {
                return pack;
            }
        }
        return null;
    }

    // Starts a store purchase; the callback gets its end, once the server checked the receipt
    public bool TryBuyProduct(string productId, PurchaseProductType purchaseType, Action<PurchaseProcessResult, string, PurchaseProductType, int> callback)
    {
        if (!IsInit || !IsValid || GetPack(productId) == null)
        {
            Debug.LogErrorFormat("[CreditsShopManager][TryBuyProduct] Cannot buy {0}: shop not ready or unknown product".ColorTo("ff4000ff"), productId);
            if (callback != null)
            {
                callback(PurchaseProcessResult.Failure, "unknown product", purchaseType, 0);
            }
            return false;
        }

        m_purchaseCallback = callback;
        m_purchaseType = purchaseType;
        return _Purchaser.BuyProductByID(productId, _OnStorePurchase);
    }

    // Sends the first receipt paid but not yet checked to the server; true if one is sent
    public bool TryVerifyPendingPurchases()
    {
        if (m_isVerifying)
        {
            return true;
        }

        foreach (PendingPurchases.PendingPurchase pending in _Purchaser.PendingPurchases.Get())
        {
            if (pending.IsValid)
            {
                _VerifyReceipt(pending);
                return true;
            }
        }
        return false;
    }

    // End of a purchase: tells whoever waits for it
    public void OnDone(PurchaseProcessResult result, string errorMsg, PurchaseProductType purchaseType, int numCreditsAdded = 0, TransactionDetails? transactionDetails = null)
    {
        Debug.LogFormat("[CreditsShopManager][OnDone] {0} ({1}), credits added : {2}{3}", result, purchaseType, numCreditsAdded,
            transactionDetails.HasValue ? ", " + transactionDetails.Value : string.Empty);

        Action<PurchaseProcessResult, string, PurchaseProductType, int> callback = m_purchaseCallback;
        m_purchaseCallback = null;
        if (callback != null)
        {
            callback(result, errorMsg, purchaseType, numCreditsAdded);
        }
    }

    private void _OnStorePurchase(PurchaseEventArgs args, PurchaseProcessResult result)
    {
        if (result != PurchaseProcessResult.Success)
        {
            OnDone(result, "store purchase failed", m_purchaseType);
            return;
        }

        Pack pack = GetPack(args.purchasedProduct.definition.id);
        if (pack != null && pack.IsSubscription)
        {
            _VerifySubscriptionReceipt(pack, args.purchasedProduct);
            return;
        }

        // The purchaser saved the receipt among the pending purchases
        if (!TryVerifyPendingPurchases())
        {
            OnDone(PurchaseProcessResult.ServerValidationFailed, "no receipt to check", m_purchaseType);
        }
    }

    private void _VerifyReceipt(PendingPurchases.PendingPurchase pending)
    {
        GameSparksManager gsManager = Game.Instance != null ? Game.Instance.GameSparksManager : null;
        if (gsManager == null)
        {
            return;
        }

        m_isVerifying = true;
        PurchaseProductType purchaseType = pending.Pack.IsFullPack ? PurchaseProductType.Fullpack : PurchaseProductType.CreditsPack;
        Action<ResponseVerifyReceipt> onResponse = (ResponseVerifyReceipt response) => _OnReceiptVerified(pending, purchaseType, response);
        gsManager.VerifyReceiptAndroid(onResponse, pending.Signature, pending.Payload, pending.Pack.code, pending.SubscriptionDataAndroid,
            pending.RaceId, pending.LegNum, onResponse, onResponse);
    }

    private void _OnReceiptVerified(PendingPurchases.PendingPurchase pending, PurchaseProductType purchaseType, ResponseVerifyReceipt response)
    {
        m_isVerifying = false;

        if (response == null || !response.IsValid || response.HasError)
        {
            // Kept to be checked again on the next login
            _Purchaser.PendingPurchases.IgnoreCurrent();
            OnDone(PurchaseProcessResult.ServerValidationFailed, response != null ? response.ErrorMessage : "receipt not checked", purchaseType);
            return;
        }

        _Purchaser.PendingPurchases.Remove(pending.Payload);
        OnDone(PurchaseProcessResult.Success, null, purchaseType, response.numCreditsAdded);
    }

    private void _VerifySubscriptionReceipt(Pack pack, Product product)
    {
        GameSparksManager gsManager = Game.Instance != null ? Game.Instance.GameSparksManager : null;
        ReceiptHelperAndroid receipt = JsonUtility.FromJson<ReceiptHelperAndroid>(product.receipt);
        ReceiptHelperAndroidPayload payload = receipt.PayloadObject;
        if (gsManager == null || string.IsNullOrEmpty(payload.json))
        {
            OnDone(PurchaseProcessResult.ServerValidationFailed, "no subscription receipt", m_purchaseType);
            return;
        }

        ReceiptAdditionalDataAndroid subscriptionData = ReceiptAdditionalDataAndroid.FromPayload(receipt.TransactionID, payload.JsonData);
        Action<ResponseVerifyReceiptSubscriptions> onResponse = (ResponseVerifyReceiptSubscriptions response) =>
        {
            bool isValid = response != null && response.IsValid && !response.HasError;
            OnDone(isValid ? PurchaseProcessResult.Success : PurchaseProcessResult.ServerValidationFailed,
                isValid ? null : (response != null ? response.ErrorMessage : "subscription not checked"), m_purchaseType);
        };
        gsManager.VerifyReceiptAndroid(onResponse, payload.signature, payload.json, pack.code, subscriptionData, onResponse, onResponse);
    }
}

using UnityEngine;
using UnityEngine.Purchasing;

// Fills the credits shop's tabs with the packs on sale (credits packs, fullpack, subscriptions)
// and buys the one clicked, telling the player how it ended
public class OverlayPopupCreditShopManager : MonoBehaviour
{
    [SerializeField] private OverlayPopupCreditsPurchaseConfirm m_creditsPurchaseConfirm = null;
    [SerializeField] private OverlayPopupSubscriptionPurchaseConfirm m_subscriptionPurchaseConfirm = null;
    [SerializeField] private OverlayPopupBase m_fullpackPurchaseConfirm = null;

    private OverlayPopupCreditsShopPackDisplayer[] m_packDisplayers;
    private SubscriptionShopDisplayer[] m_subscriptionDisplayers;

    public bool IsFilled { get; private set; }
    public bool IsValid { get; private set; }

    // The shop's tiles, found once (the popup may clear before this object ever woke)
    private void _FindDisplayers()
    {
        if (m_packDisplayers == null)
        {
            m_packDisplayers = GetComponentsInChildren<OverlayPopupCreditsShopPackDisplayer>(true);
            m_subscriptionDisplayers = GetComponentsInChildren<SubscriptionShopDisplayer>(true);
        }
    }

    // One displayer per pack that the store sells, at the store's price
    public void Fill(bool shouldDisplayFullPack)
    {
        Clear();

        CreditsShopManager shopManager = Singleton<CreditsShopManager>.Instance;
        IsValid = shopManager != null && shopManager.IsValid;
        if (!IsValid)
        {
            IsFilled = true;
            return;
        }

        int packIndex = 0;
        int subscriptionIndex = 0;
        foreach (Pack pack in shopManager.Packs)
        {
            Product product = _GetProduct(pack);
            if (product == null || (pack.IsFullPack && !shouldDisplayFullPack))
            {
                continue;
            }

            string localizedPrice = product.metadata.localizedPriceString;
            ButtonScaleOnMouse button;
            if (pack.IsSubscription)
            {
                if (subscriptionIndex >= m_subscriptionDisplayers.Length)
                {
                    continue;
                }
                SubscriptionShopDisplayer displayer = m_subscriptionDisplayers[subscriptionIndex++];
                displayer.gameObject.SetActive(true);
                displayer.SetData(pack.ProductID, pack.durationInMonths, localizedPrice);
                button = displayer.Button;
            }
            else
            {
                if (packIndex >= m_packDisplayers.Length)
                {
                    continue;
                }
                OverlayPopupCreditsShopPackDisplayer displayer = m_packDisplayers[packIndex++];
                displayer.gameObject.SetActive(true);
                // fullpack: price discount; credits pack: bonus credits
                float ratio = float.IsNaN(pack.discount) ? 0f : (pack.IsFullPack ? -pack.discount : pack.discount) / 100f;
                displayer.SetData(pack.ProductID, pack.IsFullPack, (uint)Mathf.Max(0, pack.nbCredits), localizedPrice, ratio, pack.LimitTS);
                button = displayer.Button;
            }

            if (button != null)
            {
                Pack packToBuy = pack;
                button.RemoveAllClickListeners();
                button.AddClickListener(() => _Buy(packToBuy));
            }
        }

        IsFilled = true;
    }

    public void Clear()
    {
        _FindDisplayers();
        IsFilled = false;
        IsValid = false;

        foreach (OverlayPopupCreditsShopPackDisplayer displayer in m_packDisplayers)
        {
            displayer.Reset();
            displayer.gameObject.SetActive(false);
        }

        foreach (SubscriptionShopDisplayer displayer in m_subscriptionDisplayers)
        {
            displayer.Reset();
            displayer.gameObject.SetActive(false);
        }
    }

    // Buys a pack asked for from outside (pushed purchase); Unknown when it is not on sale
    public PurchaseProductType ForcePurchase(string purchaseId)
    {
        CreditsShopManager shopManager = Singleton<CreditsShopManager>.Instance;
        Pack pack = shopManager != null ? shopManager.GetPack(purchaseId) : null;
        if (pack == null)
        {
            return PurchaseProductType.Unknown;
        }

        return _Buy(pack);
    }

    private PurchaseProductType _Buy(Pack pack)
    {
        PurchaseProductType purchaseType = pack.IsFullPack ? PurchaseProductType.Fullpack
            : (pack.IsSubscription ? PurchaseProductType.Subscription : PurchaseProductType.CreditsPack);

        if (!GameSparksManager.IsPlayerRegistered)
        {
            OverlayPopupRecommendedRegistering.EngageProcess(pack.ProductID, purchaseType);
            return purchaseType;
        }

        CreditsShopManager shopManager = Singleton<CreditsShopManager>.Instance;
        Game.Instance.SetGlobalBlockerVisible(true);
        shopManager.TryBuyProduct(pack.ProductID, purchaseType, _OnPurchaseDone);
        return purchaseType;
    }

    private void _OnPurchaseDone(PurchaseProcessResult result, string errorMsg, PurchaseProductType purchaseType, int numCreditsAdded)
    {
        Game.Instance.SetGlobalBlockerVisible(false);

        if (result == PurchaseProcessResult.Cancel)
        {
            return;
        }

        if (result != PurchaseProcessResult.Success)
        {
            Debug.LogWarningFormat("[OverlayPopupCreditShopManager] Purchase failed ({0}): {1}", result, errorMsg);
            LobbyPopupManager.Instance.OpenPopupByTag("PopupInfoGeneric",
                new PopupInfoParams(PopupInfoOptionButtons.OKOnly,
                    "vro.app.general.ERROR",
                    "ERROR",
                    null,
                    Localizator.Get("vro.app.store.PurchaseFailed", "The purchase failed"),
                    true
                ));
            return;
        }

        if (purchaseType == PurchaseProductType.Subscription)
        {
            m_subscriptionPurchaseConfirm.Open(false);
        }
        else if (purchaseType == PurchaseProductType.Fullpack)
        {
            m_fullpackPurchaseConfirm.Open();
        }
        else
        {
            m_creditsPurchaseConfirm.Open(numCreditsAdded);
        }
    }

    private Product _GetProduct(Pack pack)
    {
        IStoreController store = Purchaser.StoreController;
        if (pack == null || store == null)
        {
            return null;
        }

        Product product = store.products.WithID(pack.ProductID);
        return (product != null && product.availableToPurchase) ? product : null;
    }
}

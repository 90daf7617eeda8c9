// The Unity project's content for the shop's popups (credits shop, purchases, card packs, fullpack, pilot boat, rating), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsShop(GameObject popups)
        {
            CreditsShop(popups.transform.Find("CreditsShop").GetComponent<OverlayPopupCreditsShop>(), popups);

            // the menu's shop buttons (the lobby's top bar holds them; they live with the popups until it does)
            GameObject menu = Child(popups, "ShopMenu", null);
            Set(Child(menu, "BtnCredits", null, typeof(UnityEngine.UI.Button), typeof(BtnOpenOverlayPopup)).GetComponent<BtnOpenOverlayPopup>(), "popupTag", "CreditsShop");
            Set(Child(menu, "BtnSubscriptions", null, typeof(UnityEngine.UI.Button), typeof(BtnOpenSubscriptions)).GetComponent<BtnOpenSubscriptions>(), "popupTag", "CreditsShop");
        }

        /// <summary>The credits shop: its tabs' toggles, the store's seller (a scene singleton), and the tiles that the shop fills under each panel.</summary>
        static void CreditsShop(OverlayPopupCreditsShop shop, GameObject popups)
        {
            // the seller of the store's products, one for the game
            Object.DestroyImmediate(Field<CreditsShopManager>(shop, "m_creditsShopManager").gameObject);
            CreditsShopManager seller = Singleton<CreditsShopManager>(Child(popups, "CreditsShopManager", null));
            Set(seller, "m_purchaser", seller.gameObject.AddComponent<Purchaser>());
            Set(shop, "m_creditsShopManager", seller);

            // the tiles stand in the panels, which the filler holds
            OverlayPopupCreditShopManager filler = Field<OverlayPopupCreditShopManager>(shop, "m_overlayPopupManager");
            GameObject credits = Field<GameObject>(shop, "m_creditsPanel");
            GameObject subscriptions = Field<GameObject>(shop, "m_subscriptionsPanel");
            credits.transform.SetParent(filler.transform, false);
            subscriptions.transform.SetParent(filler.transform, false);
            for (int i = 1; i <= 4; i++) { Child(credits, "Pack" + i, null, typeof(OverlayPopupCreditsShopPackDisplayer)); }
            for (int i = 1; i <= 3; i++) { Child(subscriptions, "Subscription" + i, null, typeof(SubscriptionShopDisplayer)); }

            // the tabs
            OnToggled(Field<ToggleScaleWithLabel>(shop, "creditsToggle"), shop.OpenCreditsTab);
            OnToggled(Field<ToggleScaleWithLabel>(shop, "cardsToggle"), shop.OpenCardTab);
            OnToggled(Field<ToggleScaleWithLabel>(shop, "m_subscriptionToggle"), shop.OpenSubscriptionsTab);
        }

        /// <summary>A tab toggle's persistent listener.</summary>
        static void OnToggled(ToggleScaleWithLabel toggle, System.Action action)
        {
            Field<ToggleScaleWithLabelClickEvent>(toggle, "m_toggleEventListener").AddListener(phase => action());
        }
    }
}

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

            // the popup's content shows with it; the purchases' confirmations are popups of their own
            // its close button, in the lobby and in a race
            CloseButtonInside(shop);
            Inside(shop, "creditsToggle", "cardsToggle", "m_subscriptionToggle", "m_cardsPanel", "m_overlayPopupManager", "m_creditsAmountPermanent",
                "m_creditsAmountRaceOnly", "m_creditsPlusImageContainer", "m_anim", "m_scrollRect", "displayersRoot", "shopRoot", "fullPackPanel",
                "m_innerBlocker", "m_restorationContainer", "m_restorationButton", "m_subsLegalLabel");
            Inside(Confirmation<OverlayPopupCreditsPurchaseConfirm>(filler, "m_creditsPurchaseConfirm", popups), "m_mainLabel");
            Inside(Confirmation<OverlayPopupSubscriptionPurchaseConfirm>(filler, "m_subscriptionPurchaseConfirm", popups), "m_purchaseTextGameObject", "m_upgradeTextGameObject");
            Fullpack(popups, filler);
            PilotBoat(popups);
            Cards(popups);
        }

        /// <summary>The free cards received (a card per type, each with its info button) and one card's details.</summary>
        static void Cards(GameObject popups)
        {
            // built before it wakes, as the prefab holds its cards
            GameObject popup = Child(popups, "PopupFreeCards", "PopupFreeCards");
            popup.SetActive(false);
            OverlayPopupFreeCards free = popup.AddComponent<OverlayPopupFreeCards>();
            RectTransform root = Field<RectTransform>(free, "displayersRoot");
            foreach (BoatCardType type in new[] { BoatCardType.HL, BoatCardType.WF, BoatCardType.AS, BoatCardType.WP, BoatCardType.PR, BoatCardType.SM })
            {
                Child(root.gameObject, "Card" + type, null, typeof(CardDisplayer)).GetComponent<CardDisplayer>().cardType = type;
            }
            OnClick(Child(Field<GameObject>(free, "m_container"), "BtnClose", null, typeof(UnityEngine.UI.Button)), free.Close);
            Inside(free, "displayersRoot");
            popup.SetActive(true);

            OverlayPopupCardDetails details = Popup<OverlayPopupCardDetails>(popups, "PopupCardDetails");
            OnClick(Child(Field<GameObject>(details, "m_container"), "BtnClose", null, typeof(UnityEngine.UI.Button)), details.Close);
            Inside(details, "cardDisplayer");
        }

        /// <summary>The pilot boat's offer (miles gained, cost, join) and its purchase's progress (loading, ready or error, then OK).</summary>
        static void PilotBoat(GameObject popups)
        {
            Inside(Popup<OverlayPopupPilotBoatIncentive>(popups, "PopupPilotBoatIncentive"), "mainLabel", "costLabel", "okButton");
            OverlayPopupPilotBoatPurchased purchased = Popup<OverlayPopupPilotBoatPurchased>(popups, "PopupPilotBoatPurchased");
            Field<RectTransform>(purchased, "loadingImage").gameObject.AddComponent<BumpObject>();
            Field<ButtonScaleOnMouse>(purchased, "okButton").AddClickListener(purchased.Close);
            Inside(purchased, "mainLabel", "loadingImage", "okImage", "errorImage", "okButton");
        }

        /// <summary>The fullpack offer (early-bird countdown, price, what it gives) and its confirmation, whose options each tell what they give.</summary>
        static void Fullpack(GameObject popups, OverlayPopupCreditShopManager filler)
        {
            OverlayPopupBuyFullpack offer = Popup<OverlayPopupBuyFullpack>(popups, "PopupBuyFullpack");
            Inside(offer, "buyButton", "earlyBirdCounterText", "earlyBirdGameObject", "earlyBirdTimer", "realPrice", "oldPrice", "percentPrice",
                "boatPromoLabel", "skinPromoLabel", "cardsPromoLabel", "bottomHint", "m_blocker");
            Inside(Confirmation<OverlayPopupBase>(offer, "m_fullpackPurchaseError", popups));

            OverlayPopupFullpackPurchaseConfirm confirm = Popup<OverlayPopupFullpackPurchaseConfirm>(popups, "PopupFullpackPurchaseConfirm");
            foreach (Component holder in new Component[] { offer, filler })
            {
                Object.DestroyImmediate(Field<OverlayPopupBase>(holder, "m_fullpackPurchaseConfirm").gameObject);
                Set(holder, "m_fullpackPurchaseConfirm", confirm);
            }
            GameObject options = Child(Field<GameObject>(confirm, "m_container"), "Options", null);
            string[] names = { "foil", "winch", "radio", "skin", "hull", "reach", "light", "heavy" };
            var buttons = new ButtonScaleOnMouse[names.Length];
            for (int i = 0; i < names.Length; i++)
            {
                buttons[i] = Child(options, names[i], null, typeof(RectTransform), typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>();
                Child(buttons[i].gameObject, "Icon", null, typeof(RectTransform));
                ButtonScaleOnMouse option = buttons[i];
                option.AddClickListener(() => confirm.OnBtnOptionClick(option));
            }
            Set(confirm, "m_optionsButtons", buttons);
            Object.DestroyImmediate(Field<ButtonScaleOnMouse>(confirm, "m_defaultOptionSelected").gameObject);
            Set(confirm, "m_defaultOptionSelected", buttons[0]);
            Inside(confirm, "unlimitedCardLabel", "m_bubbleTransform", "m_bubbleArrowTransform");
            Field<UnityEngine.UI.Text>(confirm, "m_bubbleText").transform.SetParent(Field<RectTransform>(confirm, "m_bubbleTransform"), false);
        }

        /// <summary>
        /// The rating popup, on its own canvas: rate (the store's page), later (the remind-me-later button, hidden when the player asked for
        /// the popup) and never, over its background (a tap there is a later); the update popup beside it. Their listeners as the prefab holds them.
        /// </summary>
        static GameObject RatingCanvas()
        {
            GameObject canvas = Obj("RatingCanvas", null, typeof(Canvas), typeof(RatingPopup));
            RatingPopup popup = canvas.GetComponent<RatingPopup>();
            GameObject rating = Field<GameObject>(popup, "ratingPopup");
            rating.transform.SetAsLastSibling();
            Child(rating, "BtnRate", null, typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(popup, "OnRateButtonClicked");
            GameObject later = Field<GameObject>(popup, "remindMeLaterButton");
            later.transform.SetParent(rating.transform, false);
            later.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(popup, "OnLaterClicked", false);
            Child(rating, "BtnNever", null, typeof(UnityEngine.UI.Button)).GetComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(popup, "OnLaterClicked", true);
            Field<UnityEngine.UI.Button>(popup, "backgroundButton").onClick.AddPersistentListener(popup, "OnLaterClicked", false);
            return canvas;
        }

        /// <summary>A confirmation popup that a shop part holds, placed with the other popups.</summary>
        static T Confirmation<T>(Component holder, string field, GameObject popups) where T : OverlayPopupBase
        {
            T popup = Field<T>(holder, field);
            popup.transform.SetParent(popups.transform, false);
            return popup;
        }

        /// <summary>A tab toggle's persistent listener.</summary>
        static void OnToggled(ToggleScaleWithLabel toggle, System.Action action)
        {
            Field<ToggleScaleWithLabelClickEvent>(toggle, "m_toggleEventListener").AddListener(phase => action());
        }
    }
}

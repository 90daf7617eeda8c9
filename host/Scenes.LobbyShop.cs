// The Unity project's content for the lobby's and the shop's parts in a race (free card packs) and those that join other areas' popups (the history's ranking, the challenge's offer), as the host registers it.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static void PopupsLobbyShop(GameObject popups)
        {
            // a past leg's full ranking opens in the race ranking popup
            LobbyField(popups.transform.Find("PopupLegHistory").GetComponent<OverlayPopupLegHistory>(), "rankingPopup", popups.transform.Find("PopupRanking").GetComponent<OverlayPopupRanking>());
            // a pay-per-play challenge's offer is the fullpack offer, which closes itself (by its tag) once the store has answered
            LobbyField(popups.transform.Find("PopupEnterChallenge").GetComponent<OverlayPopupEnterChallenge>(), "fullPackPopup", popups.transform.Find("PopupBuyFullpack").GetComponent<OverlayPopupBuyFullpack>());

            // the cards earned: laid out in the popup's bounds, a card for each (built before it wakes, as the prefab holds its cards)
            GameObject earned = Child(popups, "PopupEarnedCards", "PopupEarnedCards");
            earned.SetActive(false);
            OverlayPopupEarnedRegPack popup = earned.AddComponent<OverlayPopupEarnedRegPack>();
            Set(popup, "m_positionsBounds", new Rect(-600f, -300f, 1200f, 600f));
            GameObject cards = Child(Field<GameObject>(popup, "m_container"), "Cards", null);
            for (int i = 1; i <= 8; i++) { Child(cards, "Card" + i, null, typeof(RectTransform), typeof(CardDisplayer)).GetComponent<RectTransform>().sizeDelta = new Vector2(150f, 210f); }
            Inside(popup, "validationButton");
            earned.SetActive(true);
        }

        /// <summary>The race HUD's free card packs: the welcome pack's button, the periodic pack's (or the time until the next), and the pack's choice, classic or random.</summary>
        static void RaceCardPacks(GameObject ui)
        {
            RegPackDisplayer packs = Child(ui, "RegPack", null, typeof(RegPackDisplayer)).GetComponent<RegPackDisplayer>();
            GameObject wrapper = Field<GameObject>(packs, "buttonWrapper");
            GameObject welcome = Field<GameObject>(packs, "WelcomeContainer");
            GameObject available = Field<GameObject>(packs, "AvailableContainer");
            GameObject unavailable = Field<GameObject>(packs, "UnavailableContainer");
            Under(welcome, Field<Component>(packs, "getWelcomeButton"));
            Under(available, Field<Component>(packs, "getButton"));
            Under(unavailable, Field<Component>(packs, "offButton"), Field<Component>(packs, "nextPackTimer"));
            Under(wrapper, welcome.transform, available.transform, unavailable.transform, Field<Component>(packs, "bubble"));
            Field<WarningBubble>(packs, "bubble").gameObject.SetActive(false);
            wrapper.SetActive(false);

            OverlayPopupRegPack choice = Field<OverlayPopupRegPack>(packs, "regPackPopup");
            choice.transform.SetParent(ui.transform, false);
            GameObject classic = Child(Field<GameObject>(choice, "m_container"), "Classic", null);
            var displayers = new CardDisplayer[3];
            for (int i = 0; i < displayers.Length; i++) { displayers[i] = Child(classic, "Card" + (i + 1), null, typeof(CardDisplayer)).GetComponent<CardDisplayer>(); }
            Set(choice, "regPackDisplayers", displayers);
            Inside(choice, "classicPackButton", "randomPackDisplayer", "randomPackButton");
        }

        /// <summary>
        /// The race-prep button, shown before a leg's start: the preparation's button (the HUD's) with its label and help, and the
        /// early-bird discount's button, which opens the fullpack offer while the boat state's early-bird timer runs.
        /// </summary>
        static void RacePrep(GameObject ui)
        {
            RacePrepButton prep = Singleton<RacePrepButton>(Child(ui, "RacePrep", null));
            GameObject button = ui.transform.Find("BtnPrepareBoat").gameObject;
            Under(Field<GameObject>(prep, "prepGameObject"), button.transform, Field<GameObject>(prep, "helpLabel").transform);
            Under(button, Field<Component>(prep, "prepButton"), Field<Component>(prep, "prepBump"), Field<Component>(prep, "prepLabel"),
                Field<Component>(prep, "prepBg"), Field<Component>(prep, "prepIcon"));
            GameObject discount = Field<GameObject>(prep, "discountContainer");
            Under(discount, Field<Component>(prep, "earlyBirdButton"));
            discount.SetActive(false);
        }

        /// <summary>
        /// The credits shop, built before it wakes as the prefab holds its cards tab: the player's cards (one per type, each with its
        /// info button) and the card packs sold (the tabs and the rest are set up with the shop's popups).
        /// </summary>
        static void CreditsShopWithCards(GameObject popups)
        {
            GameObject go = Child(popups, "CreditsShop", "CreditsShop");
            go.SetActive(false);
            OverlayPopupCreditsShop shop = go.AddComponent<OverlayPopupCreditsShop>();
            GameObject mine = Field<RectTransform>(shop, "displayersRoot").gameObject;
            foreach (BoatCardType type in new[] { BoatCardType.HL, BoatCardType.WF, BoatCardType.AS, BoatCardType.WP, BoatCardType.PR, BoatCardType.SM })
            {
                Child(mine, "Card" + type, null, typeof(CardDisplayer)).GetComponent<CardDisplayer>().cardType = type;
            }
            GameObject sold = Field<RectTransform>(shop, "shopRoot").gameObject;
            for (int i = 1; i <= 3; i++) { Child(sold, "Pack" + i, null, typeof(CardPackDisplayer)); }
            go.SetActive(true);
        }

        /// <summary>A tap's listener as the scene or prefab holds it: a method of target called with an object (Instantiate points a copy's at the copies).</summary>
        static void Persistent(ButtonScaleOnMouse button, Object target, string method, Object argument)
        {
            Field<ButtonScaleOnMouseClickEvent>(button, "m_onClickListenerThis").AddPersistentListener(target, method, argument);
        }
    }
}

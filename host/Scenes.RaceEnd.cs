// The Unity project's content for the end of a race in the InGame scene: the arrival message, the end-of-race and
// end-of-challenge popups, the partner shop's popup and the 3D boat they show, as the host registers it.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        /// <summary>The race's end on the race's screen (its HUD).</summary>
        static void RaceEnd(GameObject ui)
        {
            // the arrival message: its labels in the container that it moves from the centre to the corner
            GameObject message = Child(ui, "EndRaceMessage", null);
            GameObject labels = Child(message, "Labels", null);
            EndRaceMessage endRaceMessage = Singleton<EndRaceMessage>(message);
            Under(labels, Field<Component>(endRaceMessage, "m_labelMain"), Field<Component>(endRaceMessage, "m_labelDSQ"));
            Field<Text>(endRaceMessage, "m_labelDSQ").text = "DSQ";

            // the boat that the popups show, as the preparation shows it
            Child(ui, "BoatPrep3D", "BoatPrep3D", typeof(Boat3DDisplay));

            // the end of the race: rank, time, distance, VSR points, the unused cards bought back, the credits won
            EndRacePopupManager endRace = RaceEndPopup<EndRacePopupManager, OverlayPopupEndRace>(ui, "PopupEndRace");
            RaceEndInside(Field<GameObject>(endRace.GetComponent<OverlayPopupEndRace>(), "m_container"), endRace, "unusedCardPanel");
            RaceEndInside(Field<GameObject>(endRace, "unusedCardPanel"), endRace, "unusedCardLabel", "unusedCardCreditLabel", "unusedCardBtn", "creditsCardSource");
            RaceEndClaim(endRace, "unusedCardBtn", () => endRace.ClaimCredits("cards"));
            RaceEndClaim(endRace, "raceWonBtn", () => endRace.ClaimCredits("leg"));
            Child(Field<GameObject>(endRace, "definitiveResultContainer"), "Sparkles", null, typeof(PseudoParticleSystemUI));

            // the end of a challenge: the same, with whether I beat the champion
            EndChallengePopupManager endChallenge = RaceEndPopup<EndChallengePopupManager, OverlayPopupEndChallenge>(ui, "PopupEndChallenge");
            RaceEndInside(Field<GameObject>(endChallenge.GetComponent<OverlayPopupEndChallenge>(), "m_container"), endChallenge, "championLabel");
            RaceEndClaim(endChallenge, "raceWonBtn", () => endChallenge.ClaimCredits("leg"));

            // the partner's shop, which the end of the race links to: its text, picture and button
            OverlayPopupEndRaceShop shop = Popup<OverlayPopupEndRaceShop>(ui, "PopupEndRaceShop");
            GameObject shopContainer = Inside(shop, "desc", "image", "iconLoading");
            OnClick(Child(shopContainer, "BtnShop", null, typeof(Button)), shop.OnShopButtonClick);
            OnClick(Child(shopContainer, "BtnClose", null, typeof(Button)), shop.Close);
        }

        /// <summary>An end popup and its manager on one object: the figures inside the popup's container, the time label, a close button.</summary>
        static M RaceEndPopup<M, P>(GameObject ui, string name) where M : Component where P : OverlayPopupBase
        {
            GameObject go = Child(ui, name, null, typeof(P));
            M manager = Singleton<M>(go);
            P popup = go.GetComponent<P>();
            Own(manager, "popup", popup);
            GameObject container = Inside(popup, "m_labelTitle");
            RaceEndInside(container, manager, "credits", "userNameLabel", "rankLabel", "temporaryRankLabel", "m_raceInfosContainerLeg", "m_raceInfosContainerRecord",
                "VsrPointsLabel", "VsrInfoButton", "VsrInfoBubble", "definitiveResultContainer", "temporaryResultContainer", "defaultBoat");
            GameObject leg = Field<GameObject>(manager, "m_raceInfosContainerLeg");
            RaceEndInside(leg, manager, "distanceLabel");
            Set(manager, "raceTimeLabels", new[] { Child(leg, "raceTimeLabel", null, typeof(Text)).GetComponent<Text>() });
            RaceEndInside(Field<GameObject>(manager, "definitiveResultContainer"), manager, "creditWonLabel", "creditNbLabel", "raceWonBtn", "creditsLegSource");
            OnClick(Child(container, "BtnClose", null, typeof(Button)), popup.Close);
            return manager;
        }

        /// <summary>Puts the objects of a component's fields under a parent object.</summary>
        static void RaceEndInside(GameObject parent, Component owner, params string[] fields)
        {
            foreach (string field in fields)
            {
                object value = Field<object>(owner, field);
                GameObject go = value as GameObject ?? ((Component)value).gameObject;
                go.transform.SetParent(parent.transform, false);
            }
        }

        /// <summary>A claim button: the object of the manager's field, a button calling the manager.</summary>
        static void RaceEndClaim(Component manager, string field, UnityEngine.Events.UnityAction claim)
        {
            OnClick(Field<GameObject>(manager, field).AddComponent<Button>().gameObject, claim);
        }
    }
}

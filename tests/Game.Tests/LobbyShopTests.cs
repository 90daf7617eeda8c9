using Xunit;

namespace GameTests
{
    /// <summary>LOBBY and SHOP: the history's full ranking, free card packs and card packs bought in a race, from the host's boot.</summary>
    public class LobbyShopTests
    {
        [Fact]
        public void APastLegsFullRankingFromItsHistoryRowOpensThatLegsRanking()
        {
            const string Rows = "Popups/PopupLegHistory/m_container/listContent/listRoot/";
            var play = new Play();
            play.Login();
            play.Do("click Lobby/BtnLegHistory", "wait 2", "click " + Rows + "RaceHistory/BtnFullRanking", "wait 4");
            Assert.Equal("Noah Gale", Play.Shown("Popups/PopupRanking/m_container/topRoot/Row/userName")); // the second leg's winner

            // the second row is a copy of the first: its tap calls the popup with the copied row
            System.Threading.Thread.Sleep(1100); // popups stack by the wall clock's second
            play.Do("click Lobby/BtnLegHistory", "wait 2", "click " + Rows + "RaceHistory(Clone)/BtnFullRanking", "wait 4");
            Assert.Equal("Maud Mistral", Play.Shown("Popups/PopupRanking/m_container/topRoot/Row/userName"));
            RaceLegInfos leg = Host.Scenes.Field<RaceLegInfos>(UnityEngine.Object.FindObjectOfType<OverlayPopupRanking>(), "currentRaceInfos");
            Assert.Equal(4, leg.raceId);
            Assert.Equal(1, leg.legNum);
            Assert.Equal(LegStatus.ended, leg.status);
        }

        [Fact]
        public void FreeCardPacksInARaceTheWelcomePackThenThePeriodicPackChosenRandom()
        {
            const string Packs = "HUD/RegPack/buttonWrapper/";
            const string Earned = "Popups/PopupEarnedCards/m_container/";
            var play = RaceTests.EnterRace();
            play.Do("click " + Packs + "WelcomeContainer/getWelcomeButton", "wait 4");
            Assert.Equal("HL", Play.Shown(Earned + "Cards/Card1/m_labelTitle"));
            Assert.Equal("AS", Play.Shown(Earned + "Cards/Card2/m_labelTitle"));
            Assert.Null(Play.Shown(Earned + "Cards/Card3"));
            Assert.Equal(2, Deck().Count(BoatCardType.AS));

            // the periodic pack, offered once the game has the boat state again: classic (two WP, a PR) or three random cards; the
            // player leaves the race (the game sends and refreshes the boat's state) and comes back to it
            play.Do("click " + Earned + "validationButton", "wait 1");
            Assert.Null(Play.Shown(Packs + "AvailableContainer"));
            play.Do("key Escape", "wait 6", "click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20");
            play.Do("click " + Packs + "AvailableContainer/getButton", "wait 3");
            Assert.Equal("x2", Play.Shown("HUD/regPackPopup/m_container/Classic/Card1/m_labelCount"));
            Assert.Equal("x3", Play.Shown("HUD/regPackPopup/m_container/randomPackDisplayer/m_labelCount"));
            play.Do("click HUD/regPackPopup/m_container/randomPackButton", "wait 4");
            Assert.Equal("WF", Play.Shown(Earned + "Cards/Card2/m_labelTitle"));
            Assert.Equal(1, Deck().Count(BoatCardType.WF));
            Assert.NotEmpty(Play.Shown(Packs + "UnavailableContainer/nextPackTimer"));
        }

        static DataCardDeck Deck() { return ((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.cardDeck; }

        [Fact]
        public void AfterThePreparationTheFreeCardsThenACardPackBoughtWithCreditsAndACardsDetails()
        {
            const string Shop = "Popups/CreditsShop/m_container/";
            var play = new Play();
            play.Login();
            // a race that has not started: prepared and validated, the free cards come with the boat
            UnityEngine.Input.Click(System.Array.Find(UnityEngine.Object.FindObjectsOfType<RaceLauncherButton>(), c => Host.Commands.Shown(c.transform.Find("m_RaceTitle").gameObject) == "Cowes - Poole").transform.Find("m_button").gameObject);
            play.Do("wait 3", "click Lobby/EnterRaceScreen/m_overallContainer/m_playButton", "wait 2", "click Lobby/EnterRaceScreen/m_overallContainer/m_contentGiftContainer/m_prepareBoatButton", "wait 10",
                "click HUD/RacePrep/prepGameObject/BtnPrepareBoat", "wait 8", "click Viewer/Popups/PopupPrepRace/racePrepValidationButton", "wait 2",
                "click Viewer/Popups/PopupPrepRace/racePrepValidationButton", "wait 15"); // the fullpack offered at the first tap, without option bought
            Assert.Equal("x2", Play.Shown("Popups/PopupFreeCards/m_container/displayersRoot/CardWP/m_labelCount"));
            play.Do("click Popups/PopupFreeCards/m_container/BtnClose", "wait 1", "click Popups/PopupInfoGeneric/m_container/m_buttonText", "wait 1"); // then the game's warning

            // the shop's cards tab: the boat's cards and the packs sold; a pack of three WP bought with the credits
            System.Threading.Thread.Sleep(1100); // popups stack by the wall clock's second
            play.Do("click Popups/ShopMenu/BtnCredits", "wait 3", "click " + Shop + "cardsToggle", "wait 3");
            Assert.Equal("x2", Play.Shown(Shop + "displayersRoot/CardWP/m_labelCount"));
            Assert.Equal("100", Play.Shown(Shop + "shopRoot/Pack1/m_labelPrice"));
            System.Threading.Thread.Sleep(1100);
            play.Do("click " + Shop + "shopRoot/Pack1/m_btnBuy", "wait 2", "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 4");
            Assert.Equal("WP", Play.Shown("Popups/PopupEarnedCards/m_container/Cards/Card3/m_labelTitle"));
            Assert.Equal("x5", Play.Shown(Shop + "displayersRoot/CardWP/m_labelCount"));
            Assert.Equal(150, Game.Instance.PermanentCredits);

            // a card's details
            play.Do("click Popups/PopupEarnedCards/m_container/validationButton", "wait 1");
            System.Threading.Thread.Sleep(1100);
            play.Do("click " + Shop + "displayersRoot/CardWP/m_btnInfo", "wait 2");
            Assert.Equal("x5", Play.Shown("Popups/PopupCardDetails/m_container/cardDisplayer/m_labelCount"));
        }
    }
}

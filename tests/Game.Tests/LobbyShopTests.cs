using Xunit;

namespace GameTests
{
    /// <summary>LOBBY and SHOP: the history's full ranking, free card packs and card packs bought in a race, from the host's boot.</summary>
    public class LobbyShopTests
    {
        [Fact]
        public void APastLegsFullRankingFromItsHistoryRowOpensThatLegsRanking()
        {
            var play = new Play();
            play.Login();
            // the second row is a copy of the first: its tap calls the popup with the copied row
            play.Do("click Lobby/BtnLegHistory", "wait 2", "click Popups/PopupLegHistory/listRoot/RaceHistory(Clone)/BtnFullRanking", "wait 4");
            Assert.Equal("Maud Mistral", Play.Shown("Popups/PopupRanking/topRoot/Row/userName"));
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

            // the periodic pack, offered once the boat state is refreshed: classic (two WP, a PR) or three random cards
            play.Do("click " + Earned + "validationButton", "wait 60");
            RefreshManager.Instance.CallBoatStateRefresh("test"); // as the race refreshes the boat state
            System.Threading.Thread.Sleep(1100); // popups stack by the wall clock's second
            play.Do("wait 3", "click " + Packs + "AvailableContainer/getButton", "wait 3");
            Assert.Equal("x2", Play.Shown("HUD/regPackPopup/m_container/Classic/Card1/m_labelCount"));
            Assert.Equal("x3", Play.Shown("HUD/regPackPopup/m_container/randomPackDisplayer/m_labelCount"));
            play.Do("click HUD/regPackPopup/m_container/randomPackButton", "wait 4");
            Assert.Equal("WF", Play.Shown(Earned + "Cards/Card2/m_labelTitle"));
            Assert.Equal(1, Deck().Count(BoatCardType.WF));
            Assert.NotEmpty(Play.Shown(Packs + "UnavailableContainer/nextPackTimer"));
        }

        static DataCardDeck Deck() { return ((StateInGame)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.cardDeck; }
    }
}

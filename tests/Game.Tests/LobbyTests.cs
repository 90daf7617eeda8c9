using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>LOBBY: the race list and what the player reaches from it, from the host's boot.</summary>
    public class LobbyTests
    {
        const string FirstCard = "Lobby/RaceList/RaceLauncherButton(Clone)";
        const string Enter = "Lobby/EnterRaceScreen";

        static Play InLobby()
        {
            var play = new Play();
            play.Login();
            return play;
        }

        [Fact]
        public void RaceListShowsACardPerRaceAndTheSkippersTotalAndRefreshesOnItsTimer()
        {
            var play = InLobby();
            // the entry without a race id is left out
            RaceLauncherButton[] cards = Object.FindObjectsOfType<RaceLauncherButton>();
            Assert.Equal(2, cards.Length);
            Assert.Equal("Cherbourg - Brighton", Play.Shown(FirstCard + "/m_RaceTitle"));
            Assert.StartsWith("Start in ", Play.Shown(FirstCard + "/m_mainLabel"));
            Assert.Equal("Subscribe!", Play.Shown(FirstCard + "/m_secondaryLabel"));
            Assert.Equal("340 skippers", Play.Shown(FirstCard + "/m_PlayerNumTitle"));
            Assert.Equal("1", Play.Shown(FirstCard + "/m_vsrRank"));
            string racing = Host.Commands.Shown(cards[1].transform.Find("m_mainLabel").gameObject);
            Assert.Equal("In race", racing);
            // only the running race's skippers count
            Assert.Equal("1 250", Play.Shown("Lobby/RaceGlobalCounter/nbBoatsTotal").Trim());

            int requests = GameSparks.StandIn.Server.RequestsReceived;
            play.Do("wait 125");
            Assert.True(GameSparks.StandIn.Server.RequestsReceived > requests);
            Assert.Equal(2, Object.FindObjectsOfType<RaceLauncherButton>().Length);
        }

        [Fact]
        public void RaceCardInfosShowTheRaceDetails()
        {
            var play = InLobby();
            play.Do("click " + FirstCard + "/m_buttonInfos", "wait 3");
            Assert.Equal("Cherbourg - Brighton", Play.Shown("Popups/PopupRaceInfos/m_labelTitle"));
            string tree = play.Tree();
            Assert.Contains("= 340 skippers", tree);
            Assert.Contains("\"Brighton\"", tree);
            Assert.Contains("110 nm", tree);
        }

        [Fact]
        public void EnterARaceWithAPartnerCodeCheckedByTheServerThenPrepareTheBoat()
        {
            var play = InLobby();
            play.Do("click " + FirstCard + "/m_button", "wait 3");
            Assert.IsType<StateEnterRace>(Game.Instance.FSM.CurrState);
            Assert.Equal("Channel Sprint", Play.Shown(Enter + "/m_labelRaceNameBox/m_labelRaceName"));
            Assert.Equal("110 nm", Play.Shown(Enter + "/m_labelDistBox/m_labelDist"));

            // a code the server does not know: refused, the field emptied
            play.Do("type " + Enter + "/m_inputfieldPartnerCode WRONG", "click " + Enter + "/m_playButton", "wait 2");
            Assert.Equal("", Play.Shown(Enter + "/m_inputfieldPartnerCode"));
            Assert.Null(Play.Shown(Enter + "/m_contentGiftContainer"));

            play.Do("type " + Enter + "/m_inputfieldPartnerCode Channel27", "click " + Enter + "/m_playButton", "wait 2");
            Assert.Equal("Offshore Racing Club", Play.Shown("Popups/PopupPartnerCode/brandingNameLabel"));
            play.Do("click Popups/PopupPartnerCode/BtnClose", "wait 2");
            Assert.Equal("300", Play.Shown(Enter + "/m_giftCreditsAnim/m_labelAmount"));

            // entered: on to the race's loading with the boat the server gives for race 2
            EnterRaceData loading = null;
            Game.Instance.FSM.SignalOnStateChanged += (from, to) => { if (to is StateInGameLoading && from is StateEnterRace entering) { loading = entering.EnterRaceData; } };
            play.Do("click " + Enter + "/m_prepareBoatButton", "wait 0.5");
            Assert.NotNull(loading);
            Assert.Equal(2, loading.CurrentBoatState.boatState._id.race_id);
            Assert.True(loading.CurrentBoatState.justEntered);
        }

        [Fact]
        public void ScheduleListsTheLegsByStartDate()
        {
            var play = InLobby();
            play.Do("click Lobby/BtnSchedule", "wait 2");
            RaceScheduleDisplay[] rows = Object.FindObjectsOfType<RaceScheduleDisplay>();
            // the leg without a race id is left out; the others sorted by their start
            Assert.Equal(new[] { "La Rochelle - Gustavia", "Cherbourg - Brighton", "Plymouth - Plymouth" },
                rows.Select(r => Commands(r.transform.Find("legName").gameObject)).ToArray());
            Assert.Equal("December 2026", Play.Shown("Popups/PopupSchedule/listRoot/RaceScheduleTitle/date"));
            Assert.Equal("provisional", Commands(rows[2].transform.Find("statusSchedule").gameObject));
            Assert.Equal("1", Play.Shown("Popups/PopupSchedule/pageNumberLabel"));
        }

        [Fact]
        public void HistoryShowsTheRanksAndAMultiLegRaceOverallRank()
        {
            var play = InLobby();
            play.Do("click Lobby/BtnLegHistory", "wait 2");
            const string row = "Popups/PopupLegHistory/listRoot/RaceHistory";
            Assert.Equal("Lorient - Saint-Malo", Play.Shown(row + "/legName"));
            Assert.Equal("14 / 420", Play.Shown(row + "/ranking"));
            Assert.Equal("+ 35", Play.Shown(row + "/vsrPoints"));
            string tree = play.Tree();
            Assert.Contains("\"dsq.\"", tree);
            Assert.Contains("\"Race Archives\"", tree);

            play.Do("click " + row + "/multiLegButton", "wait 2");
            Assert.Equal("Tour de Bretagne", Play.Shown("Popups/PopupLegHistory/multiLegBubble/raceTitle"));
            Assert.Equal("21 / 415", Play.Shown("Popups/PopupLegHistory/multiLegBubble/raceRanking"));
        }

        static string Commands(GameObject go) { return Host.Commands.Shown(go); }
    }
}

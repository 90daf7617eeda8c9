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
            Assert.Equal(4, cards.Length);
            Assert.Equal("Cherbourg - Brighton", Play.Shown(FirstCard + "/m_RaceTitle"));
            Assert.StartsWith("Start in ", Play.Shown(FirstCard + "/m_mainLabel"));
            Assert.Equal("Subscribe!", Play.Shown(FirstCard + "/m_secondaryLabel"));
            Assert.Equal("340 skippers", Play.Shown(FirstCard + "/m_PlayerNumTitle"));
            Assert.Equal("1", Play.Shown(FirstCard + "/m_vsrRank"));
            string racing = Host.Commands.Shown(cards[1].transform.Find("m_mainLabel").gameObject);
            Assert.Equal("In race", racing);
            // only the running races' skippers count
            Assert.Equal("1 415", Play.Shown("Lobby/RaceGlobalCounter/nbBoatsTotal").Trim());

            int requests = GameSparks.StandIn.Server.RequestsReceived;
            play.Do("wait 125");
            Assert.True(GameSparks.StandIn.Server.RequestsReceived > requests);
            Assert.Equal(4, Object.FindObjectsOfType<RaceLauncherButton>().Length);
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
            Assert.Equal(StateInRace.waiting, loading.CurrentBoatState.boatState.state);
        }

        [Fact]
        public void EnterAFreeChallengeAndAPayPerPlayOneGoesThroughTheFullpackOffer()
        {
            var play = InLobby();
            EnterRaceData loading = null;
            Game.Instance.FSM.SignalOnStateChanged += (from, to) => { if (to is StateInGameLoading && from is StateEnterRace entering) { loading = entering.EnterRaceData; } };

            Input.Click(Card("Night Sprint").transform.Find("m_button").gameObject);
            play.Do("wait 3");
            Assert.Equal("Already 45 skippers!", Play.Shown("Popups/PopupEnterChallenge/m_labelNbRegisteredBox/m_labelNbRegistered"));
            // pay per play: the fullpack offer (after the challenge's page), unpaid, so the challenge is not entered
            play.Do("click Popups/PopupEnterChallenge/m_btnStart", "wait 2", "click Popups/PopupEnterChallenge/BtnClose", "wait 4");
            Assert.True(Host.Scenes.Field<OverlayPopupBuyFullpack>(Object.FindObjectOfType<OverlayPopupEnterChallenge>(), "fullPackPopup").IsShown);
            Assert.IsType<StateEnterRace>(Game.Instance.FSM.CurrState);
            Assert.Null(loading);
            play.Do("click Popups/PopupEnterChallenge/fullPackPopup/BtnClose", "wait 1");

            Input.Click(Card("Round the Solent").transform.Find("m_button").gameObject);
            play.Do("wait 3");
            Assert.Equal("Round the Solent", Play.Shown("Popups/PopupEnterChallenge/m_labelRaceTitleBox/m_labelRaceTitle"));
            play.Do("click Popups/PopupEnterChallenge/m_btnStart", "wait 1");
            Assert.Equal(10, loading.CurrentBoatState.boatState._id.race_id);
        }

        static RaceLauncherButton Card(string title)
        {
            return System.Array.Find(Object.FindObjectsOfType<RaceLauncherButton>(), c => Host.Commands.Shown(c.transform.Find("m_RaceTitle").gameObject) == title);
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

        [Fact]
        public void AnEventOfTheInGameSettingsLeadsToItsRace()
        {
            var play = InLobby();
            play.Do("click Popups/BtnIngameSettingsEvents", "wait 2");
            const string firstEvent = "Popups/IngameSettingsEvents/m_eventsContentContainer/Event";
            Assert.Equal("Channel Sprint", Play.Shown(firstEvent + "/m_labelTitle"));
            Assert.Equal(4, Object.FindObjectsOfType<IngameSettingsEventDisplayer>().Length);

            play.Do("click " + firstEvent + "/BtnAccess", "wait 10");
            Assert.IsType<StateEnterRace>(Game.Instance.FSM.CurrState);
            Assert.Equal(2, Game.Instance.FSM.CurrState.RaceInfos.raceId);
            Assert.Equal("Channel Sprint", Play.Shown(Enter + "/m_labelRaceNameBox/m_labelRaceName"));
        }

        [Fact]
        public void TheServersMaintenanceFlagShowsTheMaintenanceScreenInsteadOfTheLobby()
        {
            string data = GameSparks.StandIn.Server.DataFolder;
            string copy = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lobby-maintenance-" + System.Guid.NewGuid().ToString("N"));
            foreach (string dir in System.IO.Directory.GetDirectories(data, "*", System.IO.SearchOption.AllDirectories)) { System.IO.Directory.CreateDirectory(dir.Replace(data, copy)); }
            System.IO.Directory.CreateDirectory(copy);
            foreach (string file in System.IO.Directory.GetFiles(data, "*", System.IO.SearchOption.AllDirectories)) { System.IO.File.Copy(file, file.Replace(data, copy)); }
            string list = System.IO.Path.Combine(copy, "Leg_GetList.json");
            System.IO.File.WriteAllText(list, System.IO.File.ReadAllText(list).Replace("\"maintenanceMode\": false", "\"maintenanceMode\": true"));
            GameSparks.StandIn.Server.DataFolder = copy;
            try
            {
                InLobby();
                Assert.Equal("Maintenance", Game.Instance.SceneController.CurrSceneName);
                Assert.NotNull(Play.Shown("Maintenance/MaintenanceText1"));
                Assert.Null(Play.Shown("Lobby"));
            }
            finally
            {
                GameSparks.StandIn.Server.DataFolder = data;
                System.IO.Directory.Delete(copy, true);
            }
        }

        [Fact]
        public void ALegsParsingSkipsOneWithoutRaceIdAndCountsAtLeastItsRegisteredSkippers()
        {
            var legs = (System.Collections.Generic.List<object>)MiniJSON.Json.Deserialize("[{\"legNum\": 1, \"legName\": \"no race\"}, {\"raceId\": 5, \"status\": \"somethingNew\", \"nbRegistered\": 30, \"nbTotalSkippers\": 12}]");
            Assert.False(new RaceLegInfos().FromJsonDict((System.Collections.Generic.Dictionary<string, object>)legs[0]));
            var leg = new RaceLegInfos();
            Assert.True(leg.FromJsonDict((System.Collections.Generic.Dictionary<string, object>)legs[1]));
            Assert.Equal(0, leg.legNum);
            Assert.Equal(LegStatus.opened, leg.status);
            Assert.Equal(30, leg.nbTotalSkippers);
        }

        static string Commands(GameObject go) { return Host.Commands.Shown(go); }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>LOBBY: the race list and what the player reaches from it, from the host's boot.</summary>
    public class LobbyTests
    {
        const string FirstCard = "Lobby/RaceList/RaceLauncherButton(Clone)";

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
            RaceLauncherButton[] cards = Object.FindObjectsOfType<RaceLauncherButton>();
            // the entry without a race id is left out
            Assert.Equal(2, cards.Length);
            Assert.Equal("La Rochelle - Gustavia", Play.Shown(FirstCard + "/m_RaceTitle"));
            Assert.Equal("Race currently running", Play.Shown(FirstCard + "/m_mainLabel"));
            Assert.Equal("Subscribe!", Play.Shown(FirstCard + "/m_secondaryLabel"));
            Assert.Equal("1250 skippers", Play.Shown(FirstCard + "/m_PlayerNumTitle"));
            Assert.Equal("2", Play.Shown(FirstCard + "/m_vsrRank"));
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
            Assert.Equal("La Rochelle - Gustavia", Play.Shown("Popups/PopupRaceInfos/m_labelTitle"));
            Assert.Contains("= 1250 skippers", play.Tree());
            Assert.Contains("Gustavia", play.Tree());
            Assert.Contains("3550 nm", play.Tree());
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

using Host;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>SOCIAL, RANK and TEAMS: the social popup, rankings and teams, from the host's boot.</summary>
    public class SocialTests
    {
        const string Social = "Popups/PopupSocial";

        [Fact]
        public void SocialPopupListsFollowedPlayersAndSearchesByName()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnSocial", "wait 2");
            Assert.Equal("Rival", Play.Shown(Social + "/Player/ModelNameLabel"));
            Assert.Equal("Maud\u00A0Mistral", Play.Shown(Social + "/Player(Clone)/ModelNameLabel"));

            // under three letters the game does not search: no one is listed
            play.Do("type " + Social + "/m_searchField/input Ri", "click " + Social + "/m_searchField/send", "wait 2");
            Assert.Null(Play.Shown(Social + "/Player"));

            play.Do("type " + Social + "/m_searchField/input Riv", "click " + Social + "/m_searchField/send", "wait 2");
            Assert.Equal("Rivière\u00A0Noire", Play.Shown(Social + "/Player(Clone)/ModelNameLabel"));
        }
    
        [Fact]
        public void VsrRankingShowsMyLevelPointsRankAndTheTopList()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnVSR", "wait 3");
            const string Vsr = "Popups/PopupVSRRanking";
            Assert.Equal("3rd", Play.Shown(Vsr + "/currentRank"));
            Assert.Equal("1 250", Play.Shown(Vsr + "/currentPoints"));
            Assert.Equal("2", Play.Shown(Vsr + "/VSRSlider/currentLevel"));
            Assert.Equal("La Rochelle - Gustavia", Play.Shown(Vsr + "/lastRaceName"));
            Assert.Equal("Maud Mistral", Play.Shown(Vsr + "/rankingListRoot/Row/userName"));
            Assert.Equal("+350", Play.Shown(Vsr + "/rankingListRoot/Row(Clone)/pointsDelta"));
        }
    
        const string TeamSearch = "Popups/Teams/m_panelSearch";

        [Fact]
        public void TeamSearchListsTeamsPagesAndOpensOne()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3");
            Assert.Equal("Trade Winds", Play.Shown(TeamSearch + "/Results/Team_0/m_labelName"));
            Assert.Equal("Restricted", Play.Shown(TeamSearch + "/Results/Team_1/m_labelAccessType"));

            // no page before the first; the server tells there is a next one
            play.Do("click " + TeamSearch + "/prev", "wait 2");
            Assert.Equal("Page 1", Play.Shown(TeamSearch + "/m_labelPage"));
            play.Do("type " + TeamSearch + "/input winds", "click " + TeamSearch + "/next", "wait 2");
            Assert.Equal("Page 2", Play.Shown(TeamSearch + "/m_labelPage"));

            play.Do("click " + TeamSearch + "/Results/Team_0", "wait 2");
            Assert.Null(Play.Shown(TeamSearch));
            Assert.Equal("Trade Winds", Play.Shown("Popups/Teams/m_panelTeam/m_labelTeamName"));
        }

        [Fact]
        public void TeamPageShowsItsDetailsAndMembers()
        {
            var play = new Play();
            play.Login();
            play.Do("click Popups/SocialBar/BtnTeams", "wait 3", "click " + TeamSearch + "/Results/Team_0", "wait 2");
            const string Page = "Popups/Teams/m_panelTeam";
            Assert.Equal("Open to every sailor who likes long downwind legs.", Play.Shown(Page + "/m_labelTeamDesc"));
            Assert.Equal("2 / 50", Play.Shown(Page + "/m_labelNumMembers"));
            Assert.Equal("Rival", Play.Shown(Page + "/m_contentTeam/Member_0/m_labelName"));
            Assert.Equal("Coach", Play.Shown(Page + "/m_contentTeam/Member_0/m_labelRole"));
            Assert.Equal("5", Play.Shown(Page + "/m_contentTeam/Member_1/m_labelVSRLevel"));
        }
    
        [Fact]
        public void NewsTickerShowsTheNewestNewsAndThePopupReadsThem()
        {
            var play = new Play();
            // the lobby scene's news (button, popup, ticker), as the Lobby scene holds them
            Engine.RegisterScene("Lobby", () => Scenes.LobbyNews(Scenes.Obj("Lobby", null)));
            play.Login();
            Assert.Equal("The fleet left La Rochelle: follow the leaders from the lobby.", Play.Shown("Lobby/NewsTicker/m_labelNews"));
            Assert.Equal("2", Play.Shown("Lobby/BtnNews/Badge/m_label"));

            play.Do("click Lobby/BtnNews", "wait 2");
            Assert.Equal("Start!", Play.Shown("Lobby/PopupNews/m_container/News0/Title"));
            Assert.Equal("Atlantic Crossing", Play.Shown("Lobby/PopupNews/m_container/News1/Title"));
            Assert.Null(Play.Shown("Lobby/PopupNews/m_container/News2"));
            Assert.Null(Play.Shown("Lobby/BtnNews/Badge"));
        }
    }
}

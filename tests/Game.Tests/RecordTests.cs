using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>RANK: the record race's attempts (the end-of-attempt popup, back to port, start, stop), the in-race rank's progress and fleet refresh; SOCIAL: a player's card's buttons.</summary>
    public class RecordTests
    {
        const string Buttons = "HUD/RecordButtons", Confirm = "click Popups/PopupInfoGeneric/m_container/m_buttonOk";

        /// <summary>Signs in and taps the record race's card in the lobby's race list: the race loads.</summary>
        static Play EnterRecordRace()
        {
            var play = new Play();
            play.Login();
            RaceLauncherButton card = System.Array.Find(Object.FindObjectsOfType<RaceLauncherButton>(), c => Host.Commands.Shown(c.transform.Find("m_RaceTitle").gameObject) == "Cowes - Poole record");
            Input.Click(card.transform.Find("m_button").gameObject);
            play.Do("wait 20");
            return play;
        }

        [Fact]
        public void AnAttemptEndsWithItsTimeBestAndRankThenBackToPortAnotherStartsAndStops()
        {
            Play play = EnterRecordRace();
            // arrived: the last attempt's time, slower than my best, and my rank
            const string Popup = "HUD/PopupEndRaceRecord/m_container";
            Assert.Equal("Attempt #3 completed in", Play.Shown(Popup + "/m_labelCurrentAttemptTitle"));
            Assert.Equal("06h 30m 00s", Play.Shown(Popup + "/m_labelCurrentAttemptValue"));
            Assert.Equal("06h 15m 00s", Play.Shown(Popup + "/m_contentRegular/PersonalBest"));
            Assert.Equal("7th", Play.Shown(Popup + "/m_labelCurrentRankingValue"));
            Assert.Equal("BACK TO PORT", Play.Shown(Buttons + "/m_stopContainer/m_buttonStop/m_label"));

            play.Do("click " + Popup + "/m_buttonBackToPort", "wait 2");
            Assert.Null(Play.Shown(Popup));
            Assert.Equal(StateInRace.waiting, Game.Instance.PlayersManager.Me.State);

            play.Do("click " + Buttons + "/m_startContainer/m_buttonStart", "wait 1", Confirm, "wait 3");
            Assert.Equal(StateInRace.racing, Game.Instance.PlayersManager.Me.State);
            Assert.Equal("STOP THE ATTEMPT", Play.Shown(Buttons + "/m_stopContainer/m_buttonStop/m_label"));
            Assert.Null(Play.Shown(Buttons + "/m_startContainer"));

            play.Do("click " + Buttons + "/m_stopContainer/m_buttonStop", "wait 1", Confirm, "wait 3");
            Assert.Equal(StateInRace.waiting, Game.Instance.PlayersManager.Me.State);
            Assert.NotNull(Play.Shown(Buttons + "/m_startContainer/m_buttonStart"));
        }

        [Fact]
        public void AnAttemptFasterThanMyBestShowsItAsTheNewRecord()
        {
            // my best so far: 7 hours; this attempt: 6 h 30
            using (new ServerWorld("LDB_GetLegRank.race_id=4.json", "22500000", "25200000"))
            {
                EnterRecordRace();
                const string Popup = "HUD/PopupEndRaceRecord/m_container";
                Assert.Null(Play.Shown(Popup + "/m_contentRegular"));
                Assert.Equal("06h 30m 00s", Play.Shown(Popup + "/m_contentNewRecord/PersonalBest"));
            }
        }

        [Fact]
        public void TheRankProgressSinceMyLastVisitShowsWhenItPassesTheThreshold()
        {
            // last seen 240th two days ago, 212th now
            RaceTests.EnterRace();
            const string Message = "HUD/ActionMessages/m_container/Message(Clone)/m_label";
            Assert.Equal("Well done Skipper! You gained 28 places since your last visit", Play.Shown(Message));

            // 8 places gained: under the server's threshold (10)
            using (new ServerWorld("Game_GetBoatState.json", "\"rank\": 240", "\"rank\": 220"))
            {
                RaceTests.EnterRace();
                Assert.Null(Play.Shown(Message));
            }
        }

        [Fact]
        public void TheFleetRefreshIsKeptForTheFullpackAndBringsTheFleetsNewPositions()
        {
            // without the fullpack (the store answers unpaid): no refresh button
            RaceTests.EnterRace();
            Assert.Null(Play.Shown("HUD/Ranking/m_refreshButton"));

            using (new ServerWorld("Game_GetBoatState.json", "\"fullOptions\": false", "\"fullOptions\": true"))
            {
                Play play = RaceTests.EnterRace();
                // the rival has sailed on since the race loaded: the refresh brings his new position
                string fleet = System.IO.Path.Combine(GameSparks.StandIn.Server.DataFolder, "Game_GetFleet.json");
                System.IO.File.WriteAllText(fleet, System.IO.File.ReadAllText(fleet).Replace("\"lat\": 16.8, \"lon\": -49.9", "\"lat\": 16.5, \"lon\": -50.6"));
                play.Do("click HUD/Ranking/m_refreshButton", "wait 2");
                Assert.Equal(-50.6f, Game.Instance.PlayersManager.GetById("000000000000000000000002").BoatState.pos.lon);
            }
        }

        [Fact]
        public void ACardsLinksAskBeforeOpeningAndARacingPlayerIsWatchedInTheViewer()
        {
            Play play = RaceTests.EnterRace();
            const string Ranking = "Popups/PopupRanking", Card = Ranking + "/PlayerInfosPopup(Clone)/container/m_rootContainer";
            // a certified skipper: his website and facebook page, no twitter, no follow
            play.Do("click Popups/SocialBar/BtnRanking", "wait 3", "click " + Ranking + "/m_container/topRoot/Row/seeUserButton", "wait 3");
            Assert.Equal("Certified skipper", Play.Shown(Card + "/specialLabel"));
            Assert.NotNull(Play.Shown(Card + "/facebookBtn"));
            Assert.Null(Play.Shown(Card + "/twitterBtn"));
            Assert.Null(Play.Shown(Card + "/friendBtn"));
            play.Do("click " + Card + "/urlBtn", "wait 1");
            Assert.Equal("You are about to open an external page", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 1");
            Assert.Equal("https://maud-mistral.example.com", Application.LastOpenedURL);

            // the rival sails this leg: watch him in the viewer
            play.Do("click " + Ranking + "/m_container/topRoot/Row(Clone)#2/seeUserButton", "wait 3", "click " + Card + "/buttonContainer/buttonViewer", "wait 10");
            StateInViewer viewer = Assert.IsType<StateInViewer>(Game.Instance.FSM.CurrState);
            Assert.Equal("Rival", viewer.currentPlayer.displayName);
        }

        [Fact]
        public void MyCardBuysAMissingOptionThenExplainsItAndSendsMeToTheCreditsShopForOneBeyondMyCredits()
        {
            Play play = RaceTests.EnterRace();
            const string Options = "Popups/PopupRanking/PlayerInfosPopup(Clone)/container/m_rootContainer/m_optionsDisplayContainer/m_profileOptionsDisplayer", Buy = "Popups/PopupBuyOption/m_container";
            play.Do("click Popups/SocialBar/BtnRanking", "wait 3", "click Popups/PopupRanking/m_container/aroundMeRoot/Row/seeUserButton", "wait 3");
            play.Do("click " + Options + "/m_btnOptionRadio", "wait 1");
            Assert.Equal("Radio", Play.Shown(Buy + "/optionTitle"));
            Assert.Equal("50", Play.Shown(Buy + "/optionPrice"));
            Assert.Equal("Buy", Play.Shown(Buy + "/confirmButton/m_label"));
            play.Do("click " + Buy + "/confirmButton", "wait 3", "click " + Options + "/m_btnOptionRadio", "wait 1");
            Assert.Equal("Your radio receives every forecast", Play.Shown(Options + "/m_profilOptionBubble/m_descLabel"));
            // the foils cost 300 credits, 200 are left
            play.Do("click " + Options + "/m_btnOptionFoils", "wait 1", "click " + Buy + "/confirmButton", "wait 3");
            Assert.NotNull(Play.Shown("Popups/CreditsShop/m_container"));
        }

        [Fact]
        public void APlayerOutOfMyLegIsInvitedToIt()
        {
            Play play = EnterRecordRace();
            const string Card = "Popups/PopupSocial/PlayerInfosPopup(Clone)/container/m_rootContainer";
            play.Do("click Popups/SocialBar/BtnSocial", "wait 2", "click Popups/PopupSocial/m_container/Player", "wait 3");
            Assert.Null(Play.Shown(Card + "/WarningOutOfLeg/m_inviteCheck"));
            play.Do("click " + Card + "/WarningOutOfLeg/m_btnInvite", "wait 2");
            Assert.NotNull(Play.Shown(Card + "/WarningOutOfLeg/m_inviteCheck"));
        }
    }
}

using System.Linq;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>LOBBY: the race list and what the player reaches from it, from the host's boot.</summary>
    public class LobbyTests
    {
        const string FirstCard = "Lobby/RaceList/RaceLauncherButton(Clone)";
        const string Enter = "Lobby/EnterRaceScreen/m_overallContainer";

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
            Assert.Equal(7, cards.Length);
            Assert.Equal("Cherbourg - Brighton", Play.Shown(FirstCard + "/m_RaceTitle"));
            Assert.StartsWith("Start in ", Play.Shown(FirstCard + "/m_mainLabel"));
            Assert.Equal("Subscribe!", Play.Shown(FirstCard + "/m_secondaryLabel"));
            Assert.Equal("340 skippers", Play.Shown(FirstCard + "/m_PlayerNumTitle"));
            Assert.Equal("1", Play.Shown(FirstCard + "/m_vsrRank"));
            string racing = Host.Commands.Shown(cards[1].transform.Find("m_mainLabel").gameObject);
            Assert.Equal("In race", racing);
            // only the running races' skippers count
            Assert.Equal("1 855", Play.Shown("Lobby/RaceGlobalCounter/nbBoatsTotal").Trim());
            // a registered player has no login button
            Assert.Null(Play.Shown("Lobby/TopBar/GSLoginButton/loginButtonContainer"));

            int requests = GameSparks.StandIn.Server.RequestsReceived;
            play.Do("wait 125");
            Assert.True(GameSparks.StandIn.Server.RequestsReceived > requests);
            Assert.Equal(7, Object.FindObjectsOfType<RaceLauncherButton>().Length);
        }

        [Fact]
        public void NoPartOfAClosedPopupNorOfTheRaceEntryShowsInTheLobbyNorInARace()
        {
            var play = InLobby();
            string[] parts = { "m_playButton", "m_labelRaceNameBox", "m_btnStart", "buyButton", "BtnConnection", "m_searchField", "OrderUnread", "myRankingBlocker", "focusMeBtn", "m_attemptCurrentOrLastTitleLabel", "sliderManager", "BtnEnable", "News0" };
            void NoneShows()
            {
                string tree = play.Tree();
                foreach (string part in parts) { Assert.DoesNotContain(" " + part, tree); }
            }
            NoneShows();
            // a race picked then left, a challenge's page and the chat opened then closed
            play.Do("click " + FirstCard + "/m_button", "wait 3", "key Escape", "wait 3", "click Lobby/RaceList/RaceLauncherButton(Clone)#3/m_button", "wait 3");
            Assert.Equal("Round the Solent", Play.Shown("Popups/PopupEnterChallenge/m_container/m_labelRaceTitleBox/m_labelRaceTitle"));
            play.Do("click Popups/PopupEnterChallenge/m_container/BtnClose", "wait 3", "click Popups/SocialBar/BtnChat", "wait 3");
            Assert.NotNull(Play.Shown("Popups/PopupChat/m_container/OrderUnread"));
            play.Do("click Popups/m_blocker", "wait 2");
            NoneShows();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20");
            Assert.IsType<StateInGame>(Game.Instance.FSM.CurrState);
            NoneShows();
        }

        [Fact]
        public void AGuestLogsInFromTheLobbysLoginButton()
        {
            var play = new Play();
            play.Do("click Popups/PopupWelcome/m_container/BtnGuest", "wait 14", "click Lobby/TopBar/GSLoginButton/loginButtonContainer/BtnLogin", "wait 2");
            Assert.NotNull(Play.Shown(Play.SignIn + "/email"));
        }

        [Fact]
        public void RaceCardInfosShowTheRaceDetails()
        {
            var play = InLobby();
            play.Do("click " + FirstCard + "/m_buttonInfos", "wait 3");
            Assert.Equal("Cherbourg - Brighton", Play.Shown("Popups/PopupRaceInfos/m_container/m_labelTitle"));
            string tree = play.Tree();
            Assert.Contains("= 340 skippers", tree);
            Assert.Contains("\"Brighton\"", tree);
            Assert.Contains("110 nm", tree);

            // closed, another card's details replace them
            play.Do("click Popups/PopupRaceInfos/m_container/BtnClose", "wait 1", "click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_buttonInfos", "wait 3");
            Assert.Equal("La Rochelle - Gustavia", Play.Shown("Popups/PopupRaceInfos/m_container/m_labelTitle"));
        }

        [Fact]
        public void EnterARaceWithAPartnerCodeCheckedByTheServerThenPrepareTheBoat()
        {
            var play = InLobby();
            play.Do("click " + FirstCard + "/m_button", "wait 3");
            Assert.IsType<StateEnterRace>(Game.Instance.FSM.CurrState);
            Assert.Equal("Channel Sprint", Play.Shown(Enter + "/m_labelRaceNameBox/m_labelRaceName"));
            Assert.NotNull(Play.Shown("Lobby/BoatPrep3D/imoca_InGame(Clone)")); // the race's boat, from the bundle
            Assert.Equal("110 nm", Play.Shown(Enter + "/m_labelDistBox/m_labelDist"));

            // a code the server does not know: refused, the field emptied
            play.Do("type " + Enter + "/m_inputfieldPartnerCode WRONG", "click " + Enter + "/m_playButton", "wait 2");
            Assert.Equal("", Play.Shown(Enter + "/m_inputfieldPartnerCode"));
            Assert.Null(Play.Shown(Enter + "/m_contentGiftContainer"));

            play.Do("type " + Enter + "/m_inputfieldPartnerCode Channel27", "click " + Enter + "/m_playButton", "wait 2");
            Assert.Equal("Offshore Racing Club", Play.Shown("Popups/PopupPartnerCode/m_container/brandingNameLabel"));
            play.Do("click Popups/PopupPartnerCode/m_container/BtnClose", "wait 2");
            Assert.Equal("300", Play.Shown(Enter + "/m_contentGiftContainer/m_giftCreditsAnim/m_labelAmount"));
            Assert.NotNull(Play.Shown("Lobby/Credit3D/m_coin"));

            // entered: on to the race's loading with the boat the server gives for race 2
            EnterRaceData loading = null;
            Game.Instance.FSM.SignalOnStateChanged += (from, to) => { if (to is StateInGameLoading && from is StateEnterRace entering) { loading = entering.EnterRaceData; } };
            play.Do("click " + Enter + "/m_contentGiftContainer/m_prepareBoatButton", "wait 0.5");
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
            Assert.Equal("Already 45 skippers!", Play.Shown("Popups/PopupEnterChallenge/m_container/m_labelNbRegisteredBox/m_labelNbRegistered"));
            // the packs' request fails: the offer closes
            using (new ServerWorld("Shop_GetPacks.json", "\"rc\": \"ok\"", "\"rc\": \"ERR500\""))
            {
                play.Do("click Popups/PopupEnterChallenge/m_container/m_btnStart", "wait 2", "click Popups/PopupEnterChallenge/m_container/BtnClose", "wait 4");
                Assert.Null(Play.Shown("Popups/PopupBuyFullpack/m_container"));
            }
            Input.Click(Card("Night Sprint").transform.Find("m_button").gameObject);
            play.Do("wait 3");
            // pay per play: the fullpack offer (after the challenge's page), unpaid, so the challenge is not entered
            play.Do("click Popups/PopupEnterChallenge/m_container/m_btnStart", "wait 2", "click Popups/PopupEnterChallenge/m_container/BtnClose", "wait 4");
            Assert.Equal("-30%", Play.Shown("Popups/PopupBuyFullpack/m_container/percentPrice"));
            Assert.IsType<StateEnterRace>(Game.Instance.FSM.CurrState);
            Assert.Null(loading);
            // bought, the store declines: the offer closes
            play.Do("click Popups/PopupBuyFullpack/m_container/buyButton", "wait 3");
            Assert.Null(Play.Shown("Popups/PopupBuyFullpack/m_container"));

            Input.Click(Card("Round the Solent").transform.Find("m_button").gameObject);
            play.Do("wait 3");
            Assert.Equal("Round the Solent", Play.Shown("Popups/PopupEnterChallenge/m_container/m_labelRaceTitleBox/m_labelRaceTitle"));
            play.Do("click Popups/PopupEnterChallenge/m_container/m_btnStart", "wait 1");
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
            // the month of the first leg's start: 1 December 2026 in the sample's world, which the stand-in moves to today
            Assert.Equal(new System.DateTime(2026, 12, 1).AddDays(GameSparks.StandIn.Server.DaysMoved).ToString("MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture), Play.Shown("Popups/PopupSchedule/m_container/listContent/listRoot/RaceScheduleTitle/date"));
            Assert.Equal("provisional", Commands(rows[2].transform.Find("statusSchedule").gameObject));
            Assert.Equal("1", Play.Shown("Popups/PopupSchedule/m_container/pageNumberLabel"));
        }

        [Fact]
        public void HistoryShowsTheRanksAndAMultiLegRaceOverallRank()
        {
            var play = InLobby();
            const string row = "Popups/PopupLegHistory/m_container/listContent/listRoot/RaceHistory";
            // the rows show once the page is loaded
            play.Do("click Lobby/BtnLegHistory");
            Assert.Null(Play.Shown(row));
            play.Do("wait 2");
            Assert.Equal("Lorient - Saint-Malo", Play.Shown(row + "/legName"));
            Assert.Equal("14 / 420", Play.Shown(row + "/ranking"));
            Assert.Equal("+ 35", Play.Shown(row + "/vsrPoints"));
            string tree = play.Tree();
            Assert.Contains("\"dsq.\"", tree);
            Assert.Contains("\"Race Archives\"", tree);

            play.Do("click " + row + "/multiLegButton", "wait 2");
            Assert.Equal("Tour de Bretagne", Play.Shown("Popups/PopupLegHistory/m_container/multiLegBubble/raceTitle"));
            Assert.Equal("21 / 415", Play.Shown("Popups/PopupLegHistory/m_container/multiLegBubble/raceRanking"));
        }

        [Fact]
        public void EachEventOfTheInGameSettingsLeadsToItsRace()
        {
            var play = InLobby();
            play.Do("click Popups/BtnIngameSettingsEvents", "wait 2");
            const string Events = "Popups/IngameSettingsEvents/m_eventsContentContainer/";
            Assert.Equal("Channel Sprint", Play.Shown(Events + "Event/m_labelTitle"));
            Assert.Equal(7, Object.FindObjectsOfType<IngameSettingsEventDisplayer>().Length);

            // the list's copies of the first event: the third, a challenge, opens the challenge's page; the second, a race the skipper is in, the race
            play.Do("click " + Events + "Event(Clone)#2/BtnAccess", "wait 10");
            Assert.Equal(10, Game.Instance.FSM.CurrState.RaceInfos.raceId);
            Assert.Equal("Round the Solent", Play.Shown("Popups/PopupEnterChallenge/m_container/m_labelRaceTitleBox/m_labelRaceTitle"));
            // the page closes as the scene changes, and does not stay over the race entered
            Assert.Null(Play.Shown("Popups/IngameSettingsEvents"));
            play.Do("click Popups/PopupEnterChallenge/m_container/BtnClose", "wait 3", "click Popups/BtnIngameSettingsEvents", "wait 2", "click " + Events + "Event(Clone)/BtnAccess", "wait 20");
            Assert.IsType<StateInGame>(Game.Instance.FSM.CurrState);
            Assert.Equal(1, Game.Instance.FSM.CurrState.RaceInfos.raceId);
            Assert.Null(Play.Shown("Popups/IngameSettingsEvents"));

            // the last, a race on its second leg, enters that leg
            play.Do("key Escape", "wait 10", "click Popups/BtnIngameSettingsEvents", "wait 2", "click " + Events + "Event(Clone)#6/BtnAccess", "wait 20");
            Assert.IsType<StateInGame>(Game.Instance.FSM.CurrState);
            Assert.Equal("Cork - Brest", Game.Instance.FSM.CurrState.RaceInfos.legName);
        }

        [Fact]
        public void SpanishChosenInTheSettingsShowsTheSpanishTexts()
        {
            var play = InLobby();
            play.Do("click Popups/AccountMenu/BtnSettings", "wait 3", "click Popups/PopupSettings/m_container/langSettingsRoot/langSettingsTemplate(Clone)#3", "wait 3",
                "click Popups/PopupSettings/m_container/BtnClose", "wait 3", "click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20",
                "click HUD/BtnSettings", "click HUD/Settings/BtnAssistance", "wait 1");
            Assert.Equal("Asistencia", Play.Shown("HUD/Settings/m_labelTitle"));
            Assert.Equal("Nuestro equipo responde a todas las preguntas", Play.Shown("HUD/Settings/Assistance/m_IntroContent"));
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

        const string Prep = "Viewer/Popups/PopupPrepRace";

        /// <summary>A race entered from its card (no partner code), its boat to prepare, then the race screen's preparation button tapped.</summary>
        static Play InPreparation()
        {
            var play = InLobby();
            Input.Click(Card("Cowes - Poole").transform.Find("m_button").gameObject);
            play.Do("wait 3", "click " + Enter + "/m_playButton", "wait 2", "click " + Enter + "/m_contentGiftContainer/m_prepareBoatButton", "wait 10");
            Assert.IsType<StateInGame>(Game.Instance.FSM.CurrState);
            // the race before its start invites to prepare the boat
            Assert.Equal("Prepare your boat", Play.Shown("Popups/PopupModifyRace/m_container/Message"));
            play.Do("click Popups/PopupModifyRace/m_container/BtnOpenBoatPrep", "wait 8");
            Assert.Null(Play.Shown("Popups/PopupModifyRace/m_container"));
            return play;
        }

        [Fact]
        public void PrepareTheBoatBuyAnOptionSeeItsPolarGainGoToTheShopWhenShortAndValidate()
        {
            var play = InPreparation();
            const string options = Prep + "/optionsContainer/";
            Assert.Equal("Radio", Play.Shown(options + "Option1/Option/nameLabel"));
            Assert.Equal("50", Play.Shown(options + "Option1/Option/underNameLabel"));
            Assert.Equal("Foils", Play.Shown(options + "Option3/Option(Clone)/nameLabel"));
            Assert.Equal("300", Play.Shown(options + "Option3/Option(Clone)/underNameLabel"));
            Assert.Equal("250", Play.Shown(Prep + "/globalCreditsDisplay/m_label"));

            // the radio's page: its explanation and price; bought with the player's credits, it is on board
            const string single = Prep + "/singleOptionContainer/singleOptionDisplay/";
            play.Do("click " + options + "Option1/Option/openButton", "wait 1");
            Assert.Equal("Weather forecasts updated four times a day", Play.Shown(single + "descLabel"));
            Assert.Equal("50", Play.Shown(single + "priceContainer/priceLabel"));
            play.Do("click " + single + "BuyOptionButton", "wait 2");
            Assert.Equal("200", Play.Shown(Prep + "/globalCreditsDisplay/m_label"));
            Assert.Equal("Your radio receives every forecast", Play.Shown(single + "descLabel"));
            Assert.Null(Play.Shown(single + "priceContainer"));

            // the foils' page: the polar with the foils reaches further than the boat's own; too dear, the credits shop opens
            play.Do("click " + Prep + "/BtnBack", "wait 1", "click " + options + "Option3/Option(Clone)/openButton", "wait 2");
            PolarDisplayer polar = Object.FindObjectOfType<PolarDisplayer>();
            Assert.True(Reach(polar.optionShape) > Reach(polar.currentShape) * 1.01f);
            play.Do("click " + single + "BuyOptionButton", "wait 2");
            Assert.True(Object.FindObjectOfType<OverlayPopupCreditsShop>().IsShown);
            Assert.Equal(BoatOptionType.radio, ((StateInViewer)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.options);

            // validated: the server ends the preparation and the race loads with the boat ready
            EnterRaceData validated = null;
            Game.Instance.FSM.SignalOnStateChanged += (from, to) => { if (to is StateInGameLoading && from is StateInViewer viewer) { validated = viewer.EnterRaceData; } };
            Object.FindObjectOfType<OverlayPopupCreditsShop>().Close();
            play.Do("wait 1", "click " + Prep + "/racePrepValidationButton", "wait 2");
            Assert.Equal(3, validated.RaceId);
        }

        [Fact]
        public void AValidationTheServerRefusedCanBeTriedAgain()
        {
            var play = InPreparation();
            using (new ServerWorld("Game_EndLegPrep.raceId=3.json", "\"rc\": \"ok\"", "\"rc\": \"ERR500\""))
            {
                play.Do("click " + Prep + "/racePrepValidationButton", "wait 2");
                Assert.Equal("The full pack gives every option for this race", Play.Shown("Popups/PopupBuyFullpack/m_container/bottomHint"));
                play.Do("click " + Prep + "/racePrepValidationButton", "wait 3");
                Assert.IsType<StateInViewer>(Game.Instance.FSM.CurrState);
            }
            // the server answers again: the player's next tap loads the race
            play.Do("click " + Prep + "/racePrepValidationButton", "wait 3");
            Assert.IsNotType<StateInViewer>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void BoatSkinsListedPreviewedAndOneBought()
        {
            var play = InPreparation();
            play.Do("click " + Prep + "/skinButtonContainer/skinButton", "wait 2");
            const string skins = Prep + "/skinContainer/boatSkinManager/";
            SkinTileSelector[] tiles = Object.FindObjectsOfType<SkinTileSelector>();
            Assert.Equal(new[] { "Classic White", "Ocean Blue", "Sunset" }, tiles.Select(t => t.skin.name).ToArray());
            // the boat's own skin selected, owned
            Assert.Equal("Classic White", Play.Shown(skins + "skinName"));
            Assert.NotNull(Play.Shown(skins + "boughtContainer"));

            // another previewed: its name and price; bought with the player's credits, it becomes the boat's
            play.Do("click " + skins + "Skins/SkinTile(Clone)#2", "wait 1");
            Assert.Equal("Ocean Blue", Play.Shown(skins + "skinName"));
            Assert.Equal("150", Play.Shown(skins + "buyContainer/costLabel"));
            Assert.True(tiles[1].selector.activeSelf);
            Assert.False(tiles[0].selector.activeSelf);
            play.Do("click " + skins + "buyContainer/BtnBuy", "wait 2");
            Assert.Equal("100", Play.Shown(Prep + "/globalCreditsDisplay/m_label"));
            Assert.Equal("skin_ocean", ((StateInViewer)Game.Instance.FSM.CurrState).EnterRaceData.CurrentBoatState.boatState.boat.skin_id);
            Assert.NotNull(Play.Shown(skins + "boughtContainer"));

            // one dearer than the credits left, less the price of the skin bought: the credits shop
            play.Do("click " + skins + "Skins/SkinTile(Clone)#3", "wait 1");
            Assert.Equal("250", Play.Shown(skins + "buyContainer/costLabel"));
            Assert.Equal("Skins 150 credits cheaper", Play.Shown(skins + "discountLabel"));
            play.Do("click " + skins + "buyContainer/BtnBuy", "wait 2");
            Assert.True(Object.FindObjectOfType<OverlayPopupCreditsShop>().IsShown);
        }

        [Fact]
        public void ABoatsOptionsAndALegsOptionPricesParseSkippingUnknownOnes()
        {
            var boat = new DataBoatState();
            boat.FromJsonDict((System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"options\": [\"radio\", \"foil\", \"rocket\"]}"));
            Assert.Equal(2, boat.NumOptionBought);
            Assert.True(boat.HasOption(BoatOptionType.foil));
            Assert.False(boat.HasOption(BoatOptionType.hull));
            var prices = new DataOptions();
            prices.FromJsonDict((System.Collections.Generic.Dictionary<string, object>)MiniJSON.Json.Deserialize("{\"foil\": 300, \"rocket\": 10, \"hull\": \"free\"}"));
            Assert.Equal(300, prices.GetOptionPrice(BoatOptionType.foil));
            Assert.Equal(0, prices.GetOptionPrice(BoatOptionType.hull));
        }

        static float Reach(MeshFilter shape) { return shape.mesh.vertices.Max(v => v.magnitude); }

        static string Commands(GameObject go) { return Host.Commands.Shown(go); }
    }
}

using System.Globalization;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    /// <summary>RACE-CONTROLS: the forecast card, cards, the route suggestion, the steering controls on the HUD (compass, sails,
    /// auto-sail, programs, waypoints, stealth), the prediction, the main controls and the menu.</summary>
    public class RaceControlsTests
    {
        const string Meteo = "HUD/MeteoSystem/meteoSystemPopupContainer";
        const string Main = "HUD/ControlsPopups/PopupMainControls/m_container";
        const string Route = "HUD/ControlsPopups/PopupRouteSuggestion/m_container/RouteSuggestion";
        const string Compass = "HUD/CompassContainer/Compass";
        const string Sails = "HUD/ControlsPopups/PopupSails/m_container/SailsList";
        const string AutoSail = "HUD/SecondaryControlsPopups/PopupAutoSail/m_container/AutoSail";
        const string Programs = "HUD/ControlsPopups/PopupPrograms/m_container/ProgramsList";
        const string Waypoints = "HUD/ControlsPopups/PopupWaypoints/m_container/WaypointsList";
        const string Stealth = "HUD/ControlsPopups/PopupStealth/m_container/Stealth";

        /// <summary>The boat's actions have gone to the server and its answer came back.</summary>
        static void AssertSent(Play play)
        {
            play.Do("wait 6");
            Assert.False(BoatActionsManager.Instance.IsDirty);
        }

        /// <summary>A finger on the compass' head, dragged round the dial to a heading.</summary>
        static string DragCompassTo(float heading)
        {
            Transform head = GameObject.Find(Compass + "/m_cursorTransform/Head").transform;
            float radius = Vector3.Distance(head.position, head.parent.position);
            Vector3 to = head.parent.position + radius * new Vector3(Mathf.Sin(heading * Mathf.Deg2Rad), Mathf.Cos(heading * Mathf.Deg2Rad), 0f);
            return string.Format(CultureInfo.InvariantCulture, "drag {0}/m_cursorTransform/Head {1} {2}", Compass, to.x - head.position.x, to.y - head.position.y);
        }

        [Fact]
        public void TheForecastCardIsBoughtThenThePartnersSiteOpens()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnWeather", "wait 1", "click " + Meteo + "/contentContainer/BtnPurchase", "wait 3");
            // the forecast unlocked for this race (race 1, leg 1) until the preview's end, the popup closed
            Assert.Contains("\"1_1\"", PlayerPrefs.GetString(WindPlayerPrefKeys.EndTimestampsKey));
            Assert.Null(Play.Shown(Meteo));
            play.Do("click HUD/BtnWeather", "wait 1", "click " + Meteo + "/brandingContainer/brandingLinkBtn", "wait 1",
                "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 1");
            // the partner's map at my boat
            Assert.Matches(@"^https://weather\.partner\.example/map\?lat=1[56](\.\d+)?&lon=-4\d(\.\d+)?$", Application.LastOpenedURL);
        }

        [Fact]
        public void ACardShowsItsCostAndStockAndTheShopOpensWhenShort()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnWeather", "wait 1");
            Assert.Equal("Cost : 1 / ", Play.Shown(Meteo + "/contentContainer/cardCostText"));
            Assert.Equal("1", Play.Shown(Meteo + "/contentContainer/Stock/cardPossessedText"));
            Assert.Equal("Cards stock : 1", Play.Shown(Meteo + "/contentContainer/StockDisplay/m_stockLabel"));
            play.Do("click HUD/BtnPrograms", "wait 1");
            Assert.Equal("Cards stock : 2", Play.Shown(Programs + "/m_stockContainer/m_stockLabel"));
            play.Do("click " + Meteo + "/contentContainer/BtnPurchase", "wait 3", "click HUD/BtnWeather", "wait 1");
            Assert.Equal("Cards stock : 0", Play.Shown(Meteo + "/contentContainer/StockDisplay/m_stockLabel"));
            Assert.NotNull(Play.Shown(Meteo + "/contentContainer/Stock/redCirclePicto"));
            play.Do("click " + Meteo + "/contentContainer/BtnPurchase", "wait 2");
            Assert.NotNull(Play.Shown("Popups/CreditsShop/m_container"));
        }

        [Fact]
        public void ARouteIsSuggestedForACardThenApplied()
        {
            var play = RaceTests.EnterRace();
            play.Do("click " + Main + "/BtnRouteSuggestion", "wait 1", "click " + Route + "/BeforePurchaseContainer/BtnPurchase", "wait 10");
            string heading = Play.Shown(Route + "/AfterPurchaseContainer/headAngleText");
            Assert.EndsWith("°", heading);
            Assert.EndsWith("°", Play.Shown(Route + "/AfterPurchaseContainer/twaAngleText"));
            Assert.NotEqual("", Play.Shown(Route + "/AfterPurchaseContainer/sailNameText"));
            Assert.Null(Play.Shown(Main));
            play.Do("click " + Route + "/AfterPurchaseContainer/validateRoadButton", "wait 3");
            Assert.Equal(heading, Mathf.RoundToInt(HeadingControlManager.Instance.Heading) + "°");
            Assert.False(BoatActionsManager.Instance.IsDirty);
            Assert.Null(Play.Shown(Route));
            // the main controls, hidden while the heading changed, come back with its live TWA
            Assert.Equal(Mathf.RoundToInt(HeadingControlManager.Instance.Twa) + "°", Play.Shown(Main + "/m_labelTWA"));
            Assert.Equal(HeadingControlManager.Instance.Twa < 0 ? "Port." : "Strb.", Play.Shown(Main + "/m_labelTwaSide"));
        }

        [Fact]
        public void TheCompassTurnsTheHeadingADegreeATapBesideItsHeadAndSendsIt()
        {
            var play = RaceTests.EnterRace();
            string plus = "click " + Compass + "/m_cursorTransform/m_rightArrowContainerTransform", minus = plus.Replace("right", "left");
            play.Do(plus, plus, minus);
            Assert.Equal("251°", Play.Shown(Compass + "/m_labelHeading"));
            AssertSent(play);
            Assert.Equal(251f, HeadingControlManager.Instance.BoatAction.value);
            // a tap on the head itself is on neither side
            play.Do("click " + Compass + "/m_cursorTransform/Head");
            Assert.Equal("251°", Play.Shown(Compass + "/m_labelHeading"));
        }

        [Fact]
        public void TheCompassDraggedShowsThePredictedTrackAndItsCursorTakesTheBestVmgColoursAsDoesAProgramsCompass()
        {
            var play = RaceTests.EnterRace();
            Image cursor = GameObject.Find(Compass + "/m_cursorTransform").GetComponent<Image>();
            Assert.Equal("0096FFFF".FromHexa(), cursor.color);
            // dragged round to 50° off the wind at my boat (the forecast's, which turns through the day): the spinnaker's worst VMG
            float heading = SailUtils.GetHeading(-50f, HeadingControlManager.Instance.WindAngleDegrees);
            play.Do(DragCompassTo(heading));
            Assert.InRange(Mathf.DeltaAngle(heading, HeadingControlManager.Instance.Heading), -1f, 1f);
            Assert.Equal("C53030FF".FromHexa(), cursor.color);
            // the predicted track's hour dots show as the heading changes, then go
            Assert.Equal("24h", Play.Shown("PredictionContainer/Dot_prediction_24/Hour"));
            play.Do("wait 8");
            Assert.Null(Play.Shown("PredictionContainer/Dot_prediction_24"));
            // a program added there: its compass takes the colours of its heading
            play.Do("click HUD/BtnPrograms", "wait 1", "click " + Programs + "/BtnAdd", "click " + Programs + "/m_purchaseContainer/BtnPurchase", "wait 2");
            Assert.Equal("C53030FF".FromHexa(), GameObject.Find(Programs + "/m_infoContainer/Compass/Cursor").GetComponent<Image>().color);
        }

        [Fact]
        public void AWaitingBoatsMapOpensFramedOnItsCourseAndTheCompassDraggedShowsThePredictedTrack()
        {
            var play = new Play();
            play.Login();
            // race 10, a challenge: my boat waits at its start, the map framed on the course at its own zoom (its start, mark
            // and finish are one point, Cowes: close in)
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#3/m_button", "wait 3", "click Popups/PopupEnterChallenge/m_container/m_btnStart", "wait 20");
            Assert.Equal("2 miles", Play.Shown("HUD/MapScale/m_labelDistance"));
            PlayerMe me = Game.Instance.PlayersManager.Me;
            Assert.False(MapDisplayGrid.Instance.Projection.CheckIfInvisibleOnScreenFromCoord(me.Latitude, me.Longitude));
            play.Do(DragCompassTo(202f));
            Assert.Equal("24h", Play.Shown("PredictionContainer/Dot_prediction_24/Hour"));
        }

        [Fact]
        public void TheTwaLockKeepsTheWindAngleWhenTheWindTurns()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/CompassContainer/BtnTwaLock", "wait 1");
            Assert.True(HeadingControlManager.Instance.IsAutoTwaActivated);
            AssertSent(play);
            string twa = Play.Shown(Main + "/m_labelTWA"), heading = Play.Shown(Compass + "/m_labelHeading");
            // the server pushes my boat's state further north, in another wind
            var root = System.Text.Json.Nodes.JsonNode.Parse(System.IO.File.ReadAllText(System.IO.Path.Combine(GameSparks.StandIn.Server.DataFolder, "Game_GetBoatState.json")));
            root["boatState"]["pos"]["lat"] = 24.0;
            play.Do("push " + Services.GameSparks.MessagesManager.BoatStatePush + " " + root["boatState"].ToJsonString(), "wait 2");
            Assert.Equal(twa, Play.Shown(Main + "/m_labelTWA"));
            Assert.NotEqual(heading, Play.Shown(Compass + "/m_labelHeading"));
        }

        [Fact]
        public void TheSailsShowTheirSpeedsTheBestLitOneChosenIsSentAndOneTheBoatLacksIsBought()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnSail", "wait 1");
            // each sail's speed in this wind, the fastest of mine lit: downwind, the spinnaker
            Assert.Matches(@"^<b>\d+(\.\d)?</b> ", Play.Shown(Sails + "/SailJib/m_labelSailSpeed"));
            Assert.NotNull(Play.Shown(Sails + "/SailSpi/Best"));
            Assert.Null(Play.Shown(Sails + "/SailJib/Best"));
            play.Do("click " + Sails + "/SailJib");
            Assert.Equal("Jib", Play.Shown("HUD/BtnSail/m_label"));
            AssertSent(play);
            Assert.Equal((float)Constants.SailsId.Jib, SailControlManager.Instance.BoatAction.value);
            // the light gennaker needs the light sails, bought with credits
            play.Do("click " + Sails + "/SailLightGnk", "wait 1");
            Assert.Equal("200", Play.Shown("Popups/PopupBuyOption/m_container/optionPrice"));
            play.Do("click Popups/PopupBuyOption/m_container/confirmButton", "wait 2");
            Assert.Contains(Constants.SailsId.LightGnk, Game.Instance.PlayersManager.Me.OwnedSails);
        }

        [Fact]
        public void ASailTheBoatLacksWithTooFewCreditsLeadsToTheCreditsShop()
        {
            using (new ServerWorld("Game_GetBoatState.json", "\"light\": 200", "\"light\": 2000"))
            {
                var play = RaceTests.EnterRace();
                play.Do("click HUD/BtnSail", "wait 1", "click " + Sails + "/SailLightGnk", "wait 1", "click Popups/PopupBuyOption/m_container/confirmButton", "wait 2");
                Assert.NotNull(Play.Shown("Popups/CreditsShop/m_container"));
                Assert.DoesNotContain(Constants.SailsId.LightGnk, Game.Instance.PlayersManager.Me.OwnedSails);
            }
        }

        [Fact]
        public void AutoSailShowsTheCardsCostAndStockThenRunsForADayOnACard()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnSail", "wait 1", "click HUD/ControlsPopups/PopupSails/m_container/BtnAutoSail", "wait 1");
            Assert.Equal("Cost : 1 / ", Play.Shown(AutoSail + "/m_purchaseContainer/cardCostText"));
            Assert.Equal("1", Play.Shown(AutoSail + "/m_purchaseContainer/cardPossessedText"));
            play.Do("click " + AutoSail + "/m_purchaseContainer/purchaseButton", "wait 2");
            Assert.True(SailControlManager.Instance.IsAutoSailActivated);
            // a day from the clock's second of the activation: a day, or a second less once that second has passed
            Assert.Matches("^(1d 00h 00m|23h 59m)$", Play.Shown("HUD/BtnAutoSail/m_label"));
            AssertSent(play);
            // no card left: the shop
            play.Do("click " + AutoSail + "/m_purchaseContainer/purchaseButton", "wait 2");
            Assert.NotNull(Play.Shown("Popups/CreditsShop/m_container"));
        }

        [Fact]
        public void TheAutoSailPopupClosesWithTheMainControlsWhenAnotherControlOpens()
        {
            var play = RaceTests.EnterRace();
            play.Do("wait 2", "click HUD/BtnSail", "wait 1", "click HUD/ControlsPopups/PopupSails/m_container/BtnAutoSail", "wait 1");
            Play.Later();   // the programs' popup opened in the sails' second would stay behind them
            play.Do("click HUD/BtnPrograms", "wait 1");
            Assert.NotNull(Play.Shown(Programs));
            Assert.Null(Play.Shown(AutoSail));
        }

        [Fact]
        public void ProgramsAreAddedOnACardMovedAndRemovedTheNinthBeingTheLast()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnPrograms", "wait 1", "click " + Programs + "/BtnAdd", "click " + Programs + "/m_purchaseContainer/BtnPurchase", "wait 2");
            // an hour from now at my heading, its dot on the predicted track
            ProgramControlManager programs = ProgramControlManager.Instance;
            Assert.Equal(250f, programs.ProgList[0].Heading);
            string time = Play.Shown(Programs + "/Btn1/Label");
            // from the boat's worked-out time, the next whole minute: in an hour's last minute, the next hour
            System.Func<System.DateTime, string[]> hoursOf = t => new[] { t.ToString("HH"), t.AddMinutes(1).ToString("HH") };
            Assert.Contains(time.Substring(0, 2), hoursOf(System.DateTime.Now.AddHours(1)));
            // its dot at its time on the predicted track, where it starts and its TWA worked out
            Assert.Equal("1", Play.Shown("PredictionContainer/Prog_circle_1/m_textMesh"));
            Vector3 circle = GameObject.Find("PredictionContainer/Prog_circle_1").transform.position;
            Assert.True(Vector3.Distance(circle, GameObject.Find("PredictionContainer/Dot_prediction_1").transform.position) < 1f);
            Assert.False(float.IsNaN(programs.ProgList[0].Lat) || float.IsNaN(programs.ProgList[0].Twa));
            AssertSent(play);
            play.Do("click " + Programs + "/m_infoContainer/BtnHourPlus", "click " + Programs + "/m_infoContainer/BtnHeadingPlus");
            Assert.Contains(Play.Shown(Programs + "/Btn1/Label").Substring(0, 2), hoursOf(System.DateTime.Now.AddHours(2)));
            Assert.Equal(251f, programs.ProgList[0].Heading);
            // no later than the forecast's 24 hours
            play.Do(Enumerable.Repeat("click " + Programs + "/m_infoContainer/BtnHourPlus", 30).ToArray());
            Assert.InRange(programs.ProgList[0].TimeStamp - TimeUtils.UnixTimeStampNowServer, 23.5 * 3600, 24.5 * 3600);
            // the selected program's button: a tap to confirm, another to remove
            play.Do("click " + Programs + "/Btn1", "click " + Programs + "/Btn1", "wait 1");
            Assert.Equal(0, programs.Count);
            for (int i = 0; i < 9; i++) { play.Do("click " + Programs + "/BtnAdd", "click " + Programs + "/m_purchaseContainer/BtnPurchase", "wait 1"); }
            Assert.Equal(9, programs.Count);
            Assert.Equal("! no active object at " + Programs + "/BtnAdd", play.Do("click " + Programs + "/BtnAdd").Trim());
        }

        [Fact]
        public void WaypointsAreAddedOnACardWithTheirBearingDistanceAndEtaDraggedOnTheMapAndRemoved()
        {
            // my boat's state just computed: the boat has not sailed off the map's centre, where the first waypoint lands on it
            using (RaceTests.BoatStateComputedAgo(0))
            {
                var play = RaceTests.EnterRace();
                string add = "click " + Waypoints + "/BtnAdd", buy = "click " + Waypoints + "/m_purchaseContainer/BtnPurchase";
                play.Do("click HUD/BtnWaypoints", "wait 1", add, buy, "wait 2");
                Assert.Equal("W1", Play.Shown("WaypointsDisplay/Waypoint(Clone)/Marker/m_textMesh"));
                // at the centre of what the map shows: the boat's position from the server, where the map opened
                WaypointsControlManager waypoints = WaypointsControlManager.Instance;
                Assert.True(Vector2.Distance(new Vector2(-45.0f, 16.2f), waypoints.GetCoords(0).Value) < 0.05f, "W1 at " + waypoints.GetCoords(0).Value);
                Assert.EndsWith("°", Play.Shown(Waypoints + "/m_infoContainer/m_infosController/m_textAngle"));
                Assert.EndsWith(" nm", Play.Shown(Waypoints + "/m_infoContainer/m_infosController/m_textDistance"));
                Assert.Matches(@"^\d\d-\d\d-\d{4}$", Play.Shown(Waypoints + "/m_infoContainer/m_infosController/m_textDate"));
                AssertSent(play);
                // a second one, removed: its button's second tap confirms, the third removes
                play.Do(add, buy, "wait 2", "click " + Waypoints + "/BtnW2", "click " + Waypoints + "/BtnW2", "wait 1");
                Assert.Equal(1, waypoints.Count);
                // the first dragged north on the map: the heading follows it
                Vector2 start = waypoints.GetCoords(0).Value;
                play.Do("drag WaypointsDisplay/Waypoint(Clone)/m_collider1 0 300", "wait 1");
                Vector2 moved = waypoints.GetCoords(0).Value;
                Assert.True(moved.y > start.y + 0.2f, "moved north: " + moved);
                Assert.InRange(Mathf.DeltaAngle(SailUtils.GetAngleOrthoDegrees(Game.Instance.PlayersManager.Me.Coords, moved), HeadingControlManager.Instance.Heading), -1f, 1f);
                Assert.Equal("1h", Play.Shown("WaypointsDisplay/DotWaypoint(Clone)/Hour"));
                AssertSent(play);
                // dropped beyond the 500 miles around the boat: it comes back
                play.Do("drag WaypointsDisplay/Waypoint(Clone)/m_collider1 -8000 0", "wait 1");
                Assert.Equal(moved, waypoints.GetCoords(0).Value);
            }
        }

        [Fact]
        public void StealthShowsTheCardsCostThenADayBoughtIsSentWithItsTimer()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnStealth", "wait 1");
            Assert.Equal("Cost : 1 / ", Play.Shown(Stealth + "/m_buyStealthPanel/cardCostText"));
            Assert.Equal("1", Play.Shown(Stealth + "/m_buyStealthPanel/cardPossessedText"));
            play.Do("click " + Stealth + "/m_buyStealthPanel/BtnPurchase", "wait 1");
            Assert.Matches(@"^(1d 00h 00m|23h 59m) \d\ds$", Play.Shown(Stealth + "/alreadyHaveStealthRoot/timeOutText"));
            Assert.Equal("Option active", Play.Shown(Stealth + "/alreadyHaveStealthRoot/timeOutDesc"));
            AssertSent(play);
            Assert.InRange(StealthControlManager.Instance.GetStealthLeft, 86000, 86400);
            // while it runs, no other day is bought
            Assert.Null(Play.Shown(Stealth + "/m_buyStealthPanel/BtnPurchase"));
        }

        [Fact]
        public void TheMenuOfABoatRacingHasTheBrandingCodeAndMyCardsInTheShopClosedByItsButtonOrATapBesideIt()
        {
            const string MyCards = "click HUD/MenuPopups/PopupMenu/m_container/BtnCards/m_btnMyCards";
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnMenu", "wait 1");
            Assert.NotNull(Play.Shown("HUD/MenuPopups/PopupMenu/m_container/m_btnBrandingCode"));
            play.Do(MyCards, "wait 2");
            Assert.NotNull(Play.Shown("Popups/CreditsShop/m_container"));
            // closed by its close button, then by a tap on the popups' blocker; the race goes on
            play.Do("click Popups/CreditsShop/m_container/BtnClose", "wait 1");
            Assert.Null(Play.Shown("Popups/CreditsShop/m_container"));
            play.Do(MyCards, "wait 2", "click Popups/m_blocker", "wait 1");
            Assert.Null(Play.Shown("Popups/CreditsShop/m_container"));
            play.Do("click " + Compass + "/m_cursorTransform/m_rightArrowContainerTransform");
            AssertSent(play);
            Assert.Equal(251f, HeadingControlManager.Instance.BoatAction.value);
        }
    }
}

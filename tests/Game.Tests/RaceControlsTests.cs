using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>RACE-CONTROLS: the forecast card, cards, the route suggestion, the prediction, the controls popups, programs' time shifts.</summary>
    public class RaceControlsTests
    {
        const string Meteo = "HUD/MeteoSystem/meteoSystemPopupContainer";
        const string Main = "HUD/ControlsPopups/PopupMainControls/m_container";
        const string Route = "HUD/ControlsPopups/PopupRouteSuggestion/m_container/RouteSuggestion";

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
            Assert.Matches(@"^https://weather\.partner\.example/map\?lat=1[56]\.\d+&lon=-4\d\.\d+$", Application.LastOpenedURL);
        }

        [Fact]
        public void ACardShowsItsCostAndStockAndTheShopOpensWhenShort()
        {
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnWeather", "wait 1");
            Assert.Equal("Cost : 1 / ", Play.Shown(Meteo + "/contentContainer/cardCostText"));
            Assert.Equal("1", Play.Shown(Meteo + "/contentContainer/Stock/cardPossessedText"));
            Assert.Equal("Cards stock : 1", Play.Shown(Meteo + "/contentContainer/StockDisplay/m_stockLabel"));
            Assert.Equal("Cards stock : 2", Play.Shown("HUD/ControlsPopups/ProgramsList/m_stockContainer/m_stockLabel"));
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
            play.Do("click " + Route + "/AfterPurchaseContainer/validateRoadButton", "wait 3");
            Assert.Equal(heading, Mathf.RoundToInt(HeadingControlManager.Instance.Heading) + "°");
            Assert.False(BoatActionsManager.Instance.IsDirty);
            Assert.Null(Play.Shown(Route));
        }

        [Fact]
        public void AfterAnActionThePredictedTrackShowsItsHourDots()
        {
            var play = RaceTests.EnterRace();
            HeadingControlManager.Instance.SetHeading(265f, true);
            play.Do("wait 1");
            Assert.True(Game.Instance.PredictionManager.IsShowing);
            // as the map moves: the dots follow, their labels kept apart
            Game.Instance.PredictionManager.DoUpdate(true);
            Assert.Equal("24h", Play.Shown("PredictionContainer/Dot_prediction_24/Hour"));
            Vector3 sixHours = GameObject.Find("PredictionContainer/Dot_prediction_6").transform.position;
            Vector3 day = GameObject.Find("PredictionContainer/Dot_prediction_24").transform.position;
            Assert.True(day.x < sixHours.x, "the track heads west: " + sixHours + " then " + day);
        }

        [Fact]
        public void ThePredictionFollowsAProgramAndTheWaypointsGetTheirHours()
        {
            var play = RaceTests.EnterRace();
            ProgramControlManager programs = ProgramControlManager.Instance;
            programs.Add(new ProgData(false, 200f, 2 * 3600));
            play.Do("wait 2");
            Game.Instance.PredictionManager.Show(true, false, true);
            play.Do("wait 2");
            // the program's circle at its time on the track, its start position and TWA worked out
            Vector3 circle = GameObject.Find("PredictionContainer/Prog_circle_1").transform.position;
            Assert.True(Vector3.Distance(circle, GameObject.Find("PredictionContainer/Dot_prediction_2").transform.position) < 1f);
            Assert.False(float.IsNaN(programs.ProgList[0].Lat) || float.IsNaN(programs.ProgList[0].Twa));
            programs.SelectionIndex = 0;
            programs.Remove();
            Vector2 boat = Game.Instance.PlayersManager.Me.Coords;
            WaypointsControlManager.Instance.Add(new Vector2(boat.x - 3f, boat.y));
            play.Do("wait 3");
            Assert.Equal("1h", Play.Shown("WaypointsDisplay/DotWaypoint(Clone)/Hour"));
        }

        [Fact]
        public void TheMainControlsShowTheLiveTwaUnderTheOtherControlsAndTheMenuItsButtons()
        {
            var play = RaceTests.EnterRace();
            HeadingControlManager.Instance.SetHeading(265f, true);
            play.Do("wait 1");
            Assert.Equal(Mathf.RoundToInt(HeadingControlManager.Instance.Twa) + "°", Play.Shown(Main + "/m_labelTWA"));
            // the route popup shows over the main controls, which come back once it is no more relevant
            play.Do("click " + Main + "/BtnRouteSuggestion", "wait 1");
            Assert.Null(Play.Shown(Main));
            ControlsPopupManager.Instance.HideNonRelevant();
            play.Do("wait 1");
            Assert.Null(Play.Shown(Route));
            Assert.NotNull(Play.Shown(Main));
            // the menu of a boat racing: my cards and the branding code
            play.Do("click HUD/BtnMenu", "wait 1");
            Assert.True(Host.Scenes.Field<ButtonScaleOnMouse>(Object.FindObjectOfType<OverlayPopupMenu>(), "m_btnMyCards").IsEnabled);
            Assert.NotNull(Play.Shown("HUD/MenuPopups/PopupMenu/m_container/m_btnBrandingCode"));
        }

        [Fact]
        public void AProgramIsShiftedByMinutesAndHoursWithinTheForecast()
        {
            RaceTests.EnterRace();
            ProgramControlManager programs = ProgramControlManager.Instance;
            Assert.True(programs.Add(new ProgData(false, 275f, 2 * 3600)));
            long start = programs.ProgList[0].TimeStamp;
            programs.IncrementHour(0, 1);
            Assert.Equal(start + 3600, programs.ProgList[0].TimeStamp);
            programs.IncrementMinute(0, 1);
            Assert.Equal(start + 3600 + 60, programs.ProgList[0].TimeStamp);
            // no later than the forecast's 24 hours
            programs.IncrementHour(0, 48);
            Assert.InRange(programs.ProgList[0].TimeStamp - TimeUtils.UnixTimeStampNowServer, 23.5 * 3600, 24.5 * 3600);
        }
    }
}

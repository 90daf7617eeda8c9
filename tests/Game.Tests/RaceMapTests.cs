using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>RACE-MAP: the race map's tracks, relief, layers, panels and the boats' player cards, in the sample race.</summary>
    public class RaceMapTests
    {
        [Fact]
        public void TheReliefTilesAroundTheBoatGiveTheMapItsSeaDepth()
        {
            RaceTests.EnterRace();
            MapDisplayGrid grid = MapDisplayGrid.Instance;
            Assert.True(Object.FindObjectOfType<MapDataManager>().IsLoaded);
            // the sample tiles: 4 800 m deep, scaled by the grid's resolution
            Assert.Contains(grid.Vertices, v => Mathf.Abs(v.y + 4.8f * grid.ResolutionRatioMultiplier) < 0.01f);
        }

        const string MapCard = "MapDisplay/m_playerInfosContainerTransform/PlayerInfosPopup(Clone)/container/m_rootContainer";

        [Fact]
        public void MyTrackComesFromTheServerWithADailyBeacon()
        {
            RaceTests.EnterRace();
            // the sample track: nine days from La Rochelle; a beacon at each day's hour of the start
            Assert.NotNull(Play.Shown("Boats/MyBoatContainer/Line_000000000000000000000001_1"));
            Assert.Equal("Day 1", Play.Shown("Boats/MyBoatContainer/TrajectoryBeacon_0/m_labelDay"));
            Assert.Equal("Day 8", Play.Shown("Boats/MyBoatContainer/TrajectoryBeacon_7/m_labelDay"));
        }

        [Fact]
        public void TappingABoatOnTheMapOpensItsPlayersCard()
        {
            Play play = RaceTests.EnterRace();
            PlayerBase rival = Game.Instance.PlayersManager.GetById("000000000000000000000002");
            play.Do("click Boats/FriendsBoatsContainer/Boat_000000000000000000000002", "wait 3");
            Assert.Equal("Rival", Play.Shown(MapCard + "/normalBoatName"));
            // his boat is pointed and his track asked for and drawn
            Assert.True(rival.BoatGameObject.GetComponent<BoatDisplay>().IsPointed);
            Assert.Equal("Day 1", Play.Shown("Boats/FriendsBoatsContainer/TrajectoryBeacon_0/m_labelDay"));
        }

        [Fact]
        public void APlayersCardTargetsHisBoatOnTheMap()
        {
            Play play = RaceTests.EnterRace();
            const string Ranking = "Popups/PopupRanking";
            play.Do("click Popups/SocialBar/BtnRanking", "wait 3", "click " + Ranking + "/m_container/topRoot/Row(Clone)#2/seeUserButton", "wait 3");
            Assert.NotEqual("Rival", Play.Shown(MapCard + "/normalBoatName"));
            play.Do("click " + Ranking + "/PlayerInfosPopup(Clone)/container/m_rootContainer/m_btnTargetPlayer", "wait 3");
            // the map's card takes the player over, on his boat
            Assert.Equal("Rival", Play.Shown(MapCard + "/normalBoatName"));
            Assert.True(Game.Instance.PlayersManager.GetById("000000000000000000000002").BoatGameObject.GetComponent<BoatDisplay>().IsPointed);
        }

        [Fact]
        public void TheSponsorsLogoShowsAndOpensItsPageOnceConfirmed()
        {
            Play play = RaceTests.EnterRace();
            Assert.NotNull(GameObject.Find("HUD/RaceSponsorLogo").GetComponent<UnityEngine.UI.Image>().overrideSprite);
            play.Do("click HUD/RaceSponsorLogo", "wait 1");
            Assert.Equal("You are about to open an external page", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 1");
            Assert.Equal("https://www.sailgame.example/partners/atlantic-crossing", Application.LastOpenedURL);
        }

        [Fact]
        public void TheFleetDensityImageIsPaintedOnItsLayer()
        {
            RaceTests.EnterRace();
            Texture2D layer = (Texture2D)GameObject.Find("DensityDisplay").GetComponent<MeshRenderer>().material.mainTexture;
            Assert.Contains(layer.GetPixels(), c => c.a > 0);
        }

        [Fact]
        public void TheDebugPanelShowsTheMapsDataUntilItsButtonHidesIt()
        {
            Play play = RaceTests.EnterRace();
            const string Text = "HUD/DebugPanel/m_debugPanelGo/m_debugPanelText";
            Assert.Null(Play.Shown(Text));
            play.Do("click HUD/BtnDebug", "wait 0.5");
            Assert.Contains("Deg. step : 1\\nMap resolution : ", Play.Shown(Text));
            play.Do("click HUD/BtnDebug", "wait 0.5");
            Assert.Null(Play.Shown(Text));
        }

        [Fact]
        public void HoldingTheZoomButtonsAndDraggingTheMapChangeTheScaleThePlaceNamesAndTheCentre()
        {
            Play play = RaceTests.EnterRace();
            const string Name = "GeoInfos/InfoCartoDisplay(Clone)/nameLabel", Scale = "HUD/MapScale/m_labelDistance";
            Assert.Equal("North Atlantic Ocean", Play.Shown(Name));
            Assert.Equal("10 miles", Play.Shown(Scale));
            play.Do("hold MapDisplay/m_btnZoomIn 3", "wait 1");
            // the ocean's name gives way to the ridge's; the nearest 10° lines are labelled
            Assert.Equal("Researcher Ridge", Play.Shown(Name));
            Assert.Equal("-50°", Play.Shown("GeoLines/GeoLineInfoLon_0/m_label"));
            Assert.Equal("10°", Play.Shown("GeoLines/GeoLineInfoLat_0/m_label"));
            Assert.Equal("7 miles", Play.Shown(Scale));
            play.Do("hold MapDisplay/m_btnZoomOut 8", "wait 1");
            Assert.Equal("North Atlantic Ocean", Play.Shown(Name));
            Assert.Equal("90 miles", Play.Shown(Scale));
            Assert.Equal("-60°", Play.Shown("GeoLines/GeoLineInfoLon_0/m_label"));
            // the map dragged to the right: the view goes west, to the finish
            play.Do("drag MapDisplay 900 0", "wait 1");
            Assert.Equal("-70°", Play.Shown("GeoLines/GeoLineInfoLon_0/m_label"));
            Assert.Equal("Gustavia", Play.Shown(Name));
        }

        /// <summary>Where a coordinate stands on the screen, in pixels.</summary>
        static Vector3 OnScreen(Vector2 coord)
        {
            MapDisplayGrid grid = MapDisplayGrid.Instance;
            return grid.MapGUIBotCamera.WorldToScreenPoint(grid.GetWorldPos3DFromCoord(coord.y, coord.x) + grid.WorldOffset);
        }

        [Fact]
        public void ZoomingKeepsTheViewsCentreInPlaceAndADragMovesTheMapAsFarUpAsAcross()
        {
            var play = new Play();
            play.Login();
            play.Do("click Lobby/RaceList/RaceLauncherButton(Clone)#3/m_button", "wait 3", "click Popups/PopupEnterChallenge/m_container/m_btnStart", "wait 20");
            MapDisplayGrid grid = MapDisplayGrid.Instance;
            const string Scale = "HUD/MapScale/m_labelDistance";
            Vector2 centre = grid.GetViewCenterCoord();
            string scale = Play.Shown(Scale);
            // race 10, off Cowes (50.76 N): the zoom buttons zoom about the view's centre, which stays where it was
            play.Do("hold MapDisplay/m_btnZoomOut 3", "wait 1");
            Assert.NotEqual(scale, Play.Shown(Scale));
            Assert.InRange(SailUtils.GetDistLoxoMiles(centre, grid.GetViewCenterCoord()), 0f, 0.1f);
            play.Do("hold MapDisplay/m_btnZoomIn 2", "wait 1");
            Assert.InRange(SailUtils.GetDistLoxoMiles(centre, grid.GetViewCenterCoord()), 0f, 0.1f);
            // the map follows the finger as far up as across (within one row of the map's grid)
            Vector3 before = OnScreen(centre);
            play.Do("drag MapDisplay 0 300");
            Vector3 after = OnScreen(centre);
            float up = after.y - before.y;
            play.Do("drag MapDisplay 300 0");
            float across = OnScreen(centre).x - after.x;
            Assert.True(up > 100f, "moved up " + up);
            Assert.InRange(up / across, 0.95f, 1.05f);
        }

        const string Boats = "Boats/", Filter = "HUD/BoatsFilter/";

        [Fact]
        public void TheBoatsFilterShowsAllThenFriendsThenMineAndTheNamesComeAndGo()
        {
            Play play = RaceTests.EnterRace();
            const string Rival = Boats + "FriendsBoatsContainer/Boat_000000000000000000000002", Others = Boats + "OtherBoatsContainer";
            play.Do("click " + Filter + "BtnFriends", "wait 0.5");
            Assert.NotNull(Play.Shown(Rival));
            Assert.Null(Play.Shown(Others));
            play.Do("click " + Filter + "BtnMine", "wait 0.5");
            Assert.Null(Play.Shown(Rival));
            Assert.NotNull(Play.Shown(Boats + "MyBoatContainer/Boat_000000000000000000000001"));
            play.Do("click " + Filter + "BtnAll", "wait 0.5");
            Assert.NotNull(Play.Shown(Others + "/Boat_0000000000000000000000a1"));
            // the names: on, then off again
            Assert.Null(Play.Shown(Rival + "/BoatName/nameLabel"));
            play.Do("click HUD/BtnBoatNames", "wait 0.5");
            Assert.Equal("Rival", Play.Shown(Rival + "/BoatName/nameLabel"));
            play.Do("click HUD/BtnBoatNames", "wait 0.5");
            Assert.Null(Play.Shown(Rival + "/BoatName/nameLabel"));
            // the show/hide button steps through the same views: friends, mine, all
            play.Do("click HUD/BtnBoatsShowHide", "wait 0.5");
            Assert.Null(Play.Shown(Others));
            Assert.NotNull(Play.Shown(Rival));
            play.Do("click HUD/BtnBoatsShowHide", "wait 0.5");
            Assert.Null(Play.Shown(Rival));
            play.Do("click HUD/BtnBoatsShowHide", "wait 0.5");
            Assert.NotNull(Play.Shown(Others));
        }

        [Fact]
        public void TheRadarBringsTheNearFleetInForAStaffAccountAndHoldsTheFilterThenTakesItOut()
        {
            var play = new Play();
            // the device keeps the staff account's sign-in: playing on signs it in
            PlayerPrefs.SetString("GSEmail", "crew@sailstudio.example");
            PlayerPrefs.SetString("GSPassword", "seabreeze");
            play.Do("click Popups/PopupWelcome/m_container/BtnGuest", "wait 10", "click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 20");
            play.Do("click HUD/Radar/BtnNearFleet/Toggle", "wait 5");
            Assert.NotNull(Play.Shown(Boats + "NearBoatsContainer/Boat_0000000000000000000000b1"));
            Assert.Null(Play.Shown(Boats + "OtherBoatsContainer"));
            Assert.Null(Play.Shown(Boats + "FriendsBoatsContainer"));
            // while the radar is on, the filter's buttons do nothing
            play.Do("click " + Filter + "BtnAll", "wait 0.5");
            Assert.Null(Play.Shown(Boats + "OtherBoatsContainer"));
            // off: the near fleet goes, the other boats and the friends come back; then on again
            play.Do("click HUD/Radar/BtnNearFleet/Toggle", "wait 5");
            Assert.Null(Play.Shown(Boats + "NearBoatsContainer"));
            Assert.NotNull(Play.Shown(Boats + "OtherBoatsContainer/Boat_0000000000000000000000a1"));
            Assert.NotNull(Play.Shown(Boats + "FriendsBoatsContainer/Boat_000000000000000000000002"));
            play.Do("click HUD/Radar/BtnNearFleet/Toggle", "wait 5");
            Assert.NotNull(Play.Shown(Boats + "NearBoatsContainer/Boat_0000000000000000000000b1"));
        }

        [Fact]
        public void AForecastTimePickedInTheListMovesTheWindsOnTheMapAndAtTheProbe()
        {
            Play play = RaceTests.EnterRace();
            const string Probe = "MapDisplay/probeController/m_speedText", Wind = "HUD/NavigationInfos/m_labelWindSpeedValue";
            // the fixed wind arrows show after six taps on the wind's figure
            play.Do("click HUD/BtnProbe", "click " + Wind, "click " + Wind, "click " + Wind, "click " + Wind, "click " + Wind);
            Assert.Null(Play.Shown("FixedWindDisplay"));
            play.Do("click " + Wind, "wait 1");
            Transform arrow = GameObject.Find("FixedWindDisplay/WindArrow(Clone)").transform;
            Quaternion now = arrow.rotation;
            string probe = Play.Shown(Probe);
            float hours = Object.FindObjectOfType<WindElement>().CurrentDeltaHours;
            play.Do("click HUD/WindsList/Wind+24h", "wait 3");
            Assert.Equal(Constants.PrevisionTime._24h, WindsListController.Instance.PrevisionTimeSelection);
            Assert.Equal(hours + 24f, Object.FindObjectOfType<WindElement>().CurrentDeltaHours, 1);
            Assert.NotEqual(probe, Play.Shown(Probe));
            Assert.NotEqual(now, arrow.rotation);
            // the wind button hides the winds on the map and the list, then shows them again
            play.Do("click HUD/BtnWinds", "wait 0.5");
            Assert.Null(Play.Shown("HUD/WindsList"));
            Assert.Null(Play.Shown("WindsDisplay/WindElement(Clone)"));
            play.Do("click HUD/BtnWinds", "wait 0.5");
            Assert.NotNull(Play.Shown("WindsDisplay/WindElement(Clone)"));
        }

        [Fact]
        public void ARecordRaceShowsTheLeadersAndMyBestAttemptsAsGhosts()
        {
            var play = RaceTests.EnterRace(infos => infos.raceType = RaceType.record);
            const string Ghosts = "Boats/GhostBoatsContainer/";
            Assert.Equal("Trade Wind", Play.Shown(Ghosts + "Boat_0000000000000000000000a1_ghost/GhostBeacon/nameLabel"));
            Assert.Equal("Skipper", Play.Shown(Ghosts + "Boat_000000000000000000000001_ghost/GhostBeacon/nameLabel"));
            // each ghost's boat is of the race's leg
            Assert.Equal(1, GameObject.Find(Ghosts + "Boat_0000000000000000000000a1_ghost").GetComponent<BoatDisplay>().Player.BoatState._id.leg_num);
            Assert.Equal(1, GameObject.Find(Ghosts + "Boat_000000000000000000000001_ghost").GetComponent<BoatDisplay>().Player.BoatState._id.leg_num);
            // a ghost tapped tells how far it is from my boat
            const string Distance = Ghosts + "Boat_0000000000000000000000a1_ghost/GhostBeacon/distanceLabel";
            Assert.DoesNotContain(" nm", Play.Shown(Distance) ?? "");
            play.Do("click " + Ghosts + "Boat_0000000000000000000000a1_ghost", "wait 0.5");
            Assert.EndsWith(" nm", Play.Shown(Distance));
        }
    }
}

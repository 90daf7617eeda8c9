using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>RACE-STATE, RACE-CONTROLS, RACE-MAP and the in-race rank: a race launched from the lobby's race list, then its jobs.</summary>
    public class RaceTests
    {
        /// <summary>Signs in and launches the sample race (race 1, leg 1) as the lobby's race list does, its leg's infos changed first if asked.</summary>
        public static Play EnterRace(System.Action<RaceLegInfos> change = null)
        {
            var play = new Play();
            play.Login();
            RaceLegInfos infos = Game.Instance.RaceListManager.GetLegInfos(1, 1);
            Assert.NotNull(infos);
            // the sample race is under way (as the boat state says)
            if (infos.status < LegStatus.started) { infos.status = LegStatus.started; }
            if (change != null) { change(infos); }
            StateInLobby.OnRaceLaunched(infos);
            play.Do("wait 20");
            return play;
        }

        static StateInGame Race { get { return Game.Instance.FSM.CurrState as StateInGame; } }

        /// <summary>The queued boat actions have gone to the server and its answer came back within that time.</summary>
        static void AssertSentWithin(Play play, string seconds)
        {
            play.Do("wait " + seconds);
            Assert.False(BoatActionsManager.Instance.IsDirty);
        }

        [Fact]
        public void LoadARaceReachesTheRaceWithMyBoatItsPolarAndTheWinds()
        {
            EnterRace();
            Assert.NotNull(Race);
            Assert.Equal(StateInGame.UpdateState.Play, Race.CurrentUpdateState);
            Assert.Equal("Skipper", Game.Instance.PlayersManager.Me.Name);
            Assert.Equal(1, Game.Instance.VPPDataManager.BoatPolar._id);
            Assert.True(Game.Instance.WindsManager.IsStarted);
            Assert.Equal(250f, HeadingControlManager.Instance.Heading);
        }

        [Fact]
        public void TheBoatSailsOnFromItsLastServerPosition()
        {
            EnterRace();
            Vector2 start = new Vector2(-45.0f, 16.2f);
            Vector2 now = Game.Instance.PlayersManager.Me.Coords;
            Assert.True(now.x < start.x, "the boat heads west, downwind in the trades: " + now);
        }

        [Fact]
        public void AHeadingActionIsQueuedSentAndAnswered()
        {
            var play = EnterRace();
            HeadingControlManager.Instance.SetHeading(265f, true);
            Assert.True(BoatActionsManager.Instance.IsDirty);
            AssertSentWithin(play, "6");
            Assert.Equal(265f, HeadingControlManager.Instance.BoatAction.value);
        }

        [Fact]
        public void TheHeadingStepsByOneDegreeAndTheTwaLockKeepsTheWindAngle()
        {
            EnterRace();
            HeadingControlManager heading = HeadingControlManager.Instance;
            heading.IncrementHeading();
            heading.IncrementHeading();
            heading.DecrementHeading();
            Assert.Equal(251f, heading.Heading);
            float twa = heading.Twa;
            Assert.Equal(twa, SailUtils.GetTWA180(heading.WindAngleDegrees, 251f));
            heading.ToggleAutoTwa();
            Assert.True(heading.IsAutoTwaActivated);
            Assert.Equal(twa, heading.BoatAction.value);
            Assert.True(BoatActionsManager.Instance.IsDirty);
        }

        [Fact]
        public void QuittingTheRaceSendsThePendingActionAtOnce()
        {
            var play = EnterRace();
            HeadingControlManager.Instance.SetHeading(240f, true);
            play.Do("key Escape", "wait 0.5"); // Android's back button
            Assert.False(BoatActionsManager.Instance.IsDirty);
            play.Do("wait 3");
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void TheBestSailIsChosenAmongMySailsAndSettingOneQueuesIt()
        {
            EnterRace();
            PlayerMe me = Game.Instance.PlayersManager.Me;
            SailControlManager sails = SailControlManager.Instance;
            float windFrom = Game.Instance.WindsManager.GetWindData(me.Latitude, me.Longitude, Game.Instance.WindsManager.StartDeltaHours).Value.AngleDegree;
            // dead downwind: a gennaker would be best, but without the sail options the spinnaker is mine
            Assert.Equal(Constants.SailsId.LightGnk, sails.GetBestSail(false, 0f, me.Latitude, me.Longitude, windFrom + 180f));
            Assert.Equal(Constants.SailsId.Spi, sails.GetBestSail(true, 0f, me.Latitude, me.Longitude, windFrom + 180f));
            // close-hauled: the jib
            Assert.Equal(Constants.SailsId.Jib, sails.GetBestSail(true, 0f, me.Latitude, me.Longitude, windFrom + 55f));
            sails.SetSail("test", Constants.SailsId.Jib, true);
            Assert.True(BoatActionsManager.Instance.IsSailActionDirty);
        }

        [Fact]
        public void TheFleetBringsTheOpponentsAndTheBoatsIFollow()
        {
            EnterRace();
            PlayersManager players = Game.Instance.PlayersManager;
            Assert.Equal(5, players.NumUsers); // me, three opponents and the pilot boat
            PlayerBase rival = players.GetById("000000000000000000000002");
            Assert.NotNull(rival);
            Assert.Equal("Rival", rival.Name);
            Assert.True(rival.BoatState.flagFollowed);
            Assert.Equal("top", players.GetById("0000000000000000000000a1").Status);
        }

        [Fact]
        public void TheCourseShowsItsRouteItsNumberedBuoyAndGate()
        {
            EnterRace();
            const string Course = "RaceCourseTrajectory/m_trajectoriesContainer/";
            Assert.Equal("1", Play.Shown(Course + "CheckPoint_1_0/m_labelNumber"));
            Assert.Equal("2", Play.Shown(Course + "CheckPoint_2_1/m_labelNumber"));
            Assert.NotNull(Play.Shown(Course + "Gate_2"));
            // the route from the start by the buoys to the finish: two curves, its arrows on them
            Assert.NotNull(Play.Shown(Course + "RaceLine_1_0"));
            Assert.NotNull(Play.Shown(Course + "RaceLine_1_1"));
            Assert.NotNull(Play.Shown(Course + "RaceTrajectoryArrow(Clone)"));
        }

        [Fact]
        public void TheBoatsAreOnTheMapFollowedOnesWithTheFriends()
        {
            EnterRace();
            Assert.NotNull(Play.Shown("Boats/MyBoatContainer/Boat_000000000000000000000001"));
            Assert.NotNull(Play.Shown("Boats/FriendsBoatsContainer/Boat_000000000000000000000002"));
            Assert.NotNull(Play.Shown("Boats/OtherBoatsContainer/Boat_0000000000000000000000a1"));
            Assert.NotNull(Play.Shown("Boats/OtherBoatsContainer/Boat_0000000000000000000000a3"));
        }

        [Fact]
        public void WaypointsAreAddedUpToNineMovedAndRemoved()
        {
            var play = EnterRace();
            WaypointsControlManager waypoints = WaypointsControlManager.Instance;
            Vector2 boat = Game.Instance.PlayersManager.Me.Coords;
            for (int i = 0; i < 10; i++) { waypoints.Add(new Vector2(boat.x - 2f - i, boat.y)); }
            Assert.Equal(9, waypoints.Count);
            // the heading points at the first waypoint, due west
            Assert.InRange(HeadingControlManager.Instance.Heading, 260f, 290f);
            Assert.True(waypoints.MoveTo(8, new Vector2(boat.x - 12f, boat.y + 1f)));
            Assert.Equal(boat.x - 12f, waypoints.GetCoords(8).Value.x);
            Assert.True(waypoints.Remove());
            Assert.Equal(8, waypoints.Count);
            AssertSentWithin(play, "5");
        }

        [Fact]
        public void AProgramIsAddedSentAndRemoved()
        {
            var play = EnterRace();
            ProgramControlManager programs = ProgramControlManager.Instance;
            Assert.True(programs.Add(new ProgData(false, 275f, 2 * 3600)));
            Assert.Equal(1, programs.Count);
            Assert.Equal(275f, programs.ProgList[0].Heading);
            AssertSentWithin(play, "2");
            programs.SelectionIndex = 0;
            Assert.True(programs.Remove());
            Assert.Equal(0, programs.Count);
        }

        [Fact]
        public void AutoSailIsActivatedThenExtendedByACard()
        {
            EnterRace();
            SailControlManager sails = SailControlManager.Instance;
            PlayerMe me = Game.Instance.PlayersManager.Me;
            Assert.False(sails.IsAutoSailActivated);
            sails.IncrementAutoSails();
            Assert.True(sails.IsAutoSailActivated);
            long end = me.AutoSailEndTimestampS.Value;
            Assert.True(end > TimeUtils.UnixTimeStampNowServer);
            sails.IncrementAutoSails();
            Assert.Equal(end + TimeUtils.HoursToSeconds(Game.ServerSettings.autoSailDurationInHour), me.AutoSailEndTimestampS.Value);
        }

        [Fact]
        public void StealthModeBoughtForADayThenAnotherDay()
        {
            EnterRace();
            StealthControlManager stealth = StealthControlManager.Instance;
            Assert.False(stealth.GetStealthLeft > 0);
            stealth.StealthPurchase(true);
            Assert.InRange(stealth.GetStealthLeft, 86000, 86400);
            stealth.StealthPurchase(true);
            Assert.InRange(stealth.GetStealthLeft, 2 * 86400 - 400, 2 * 86400);
        }

        [Fact]
        public void TheWindProbeReadsTheWindWhereItIsDropped()
        {
            var play = EnterRace();
            play.Do("click HUD/BtnProbe", "wait 0.5");
            MapDisplayGrid map = MapDisplayGrid.Instance;
            ProbeController probe = Host.Scenes.Field<ProbeController>(WorldMapInputs.Instance, "probeController");
            Assert.True(probe.gameObject.activeInHierarchy);
            Vector3 at = map.GetWorldPos3DFromCoord(15f, -50f, probe.transform.position.y, true) + map.WorldOffset;
            probe.transform.position = at;
            play.Do("wait 1");
            // the trade wind there, in knots, and how far it is from my boat
            float knots = float.Parse(Host.Scenes.Field<TMPro.TextMeshPro>(probe, "m_speedText").text.Trim(), System.Globalization.CultureInfo.InvariantCulture);
            Assert.InRange(knots, 8f, 25f);
            Assert.EndsWith("°", Host.Scenes.Field<TMPro.TextMeshPro>(probe, "m_angleText").text);
            Assert.NotEqual("", Host.Scenes.Field<TMPro.TextMeshPro>(probe, "m_distAndAngleText").text.Trim());
        }

        [Fact]
        public void TheNearFleetRadarIsKeptFromPlayersOutsideTheStaff()
        {
            EnterRace();
            Transform radar = GameObject.Find("HUD/Radar").transform;
            Assert.False(radar.Find("BtnNearFleet").gameObject.activeSelf);
            Assert.Null(Play.Shown("HUD/Radar/BtnNearFleet"));
        }

        [Fact]
        public void TheInRaceRankShowsMyRank()
        {
            EnterRace();
            Assert.Equal("212", Play.Shown("HUD/Ranking/m_rankingLabelValue"));
            Assert.Equal("th", Play.Shown("HUD/Ranking/m_rankingLabelSuffix"));
        }

        [Fact]
        public void TheNavigationFiguresShowTheTwaSideWindAndBoatSpeedInKnots()
        {
            EnterRace();
            Assert.EndsWith("°", Play.Shown("HUD/NavigationInfos/m_labelTWA"));
            Assert.Equal("Strb.", Play.Shown("HUD/NavigationInfos/m_labelTwaSide"));
            Assert.Equal("Nds", Play.Shown("HUD/NavigationInfos/m_labelWindSpeedMetric"));
            Assert.True(float.Parse(Play.Shown("HUD/NavigationInfos/m_labelBoatpeedValue"), System.Globalization.CultureInfo.InvariantCulture) > 0);
        }

        [Fact]
        public void TheWindAtMyBoatComesFromTheForecastFilesAsTheTradeWind()
        {
            EnterRace();
            IWindManager winds = Game.Instance.WindsManager;
            WindData? wind = winds.GetWindData(16.2f, -45f, winds.StartDeltaHours);
            Assert.True(wind.HasValue);
            // the sample forecast: north-east trades of 10 to 20 knots at 16°N
            Assert.InRange(wind.Value.AngleDegree, 0f, 90f);
            Assert.InRange(wind.Value.SpeedKmh, 15f, 40f);
        }

        [Fact]
        public void ThePolarGivesEachSailItsBestAngle()
        {
            EnterRace();
            VPPDataManager vpp = Game.Instance.VPPDataManager;
            // downwind the spinnaker, upwind the jib
            Assert.True(vpp.GetVPPSpeedKnots((int)Constants.SailsId.Spi, 30f, 150f) > vpp.GetVPPSpeedKnots((int)Constants.SailsId.Jib, 30f, 150f));
            Assert.True(vpp.GetVPPSpeedKnots((int)Constants.SailsId.Jib, 30f, 50f) > vpp.GetVPPSpeedKnots((int)Constants.SailsId.Spi, 30f, 50f));
        }
    }
}

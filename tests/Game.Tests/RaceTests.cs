using Host;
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
        public void TheBoatsPolarIsKeptOnTheDeviceAndTakenFromItAtTheNextStart()
        {
            EnterRace();
            // the server's polar changes, not its update time: the game's next start takes the device's copy, not asking
            using (new ServerWorld("Meta_GetPolar.json", "\"IMOCA 60\"", "\"IMOCA 60 (new)\""))
            {
                EnterRace();
                Assert.Equal("IMOCA 60", Game.Instance.VPPDataManager.BoatPolar.label);
            }
        }

        /// <summary>The server's world where it computed my boat's state that many milliseconds ago, in place of the sample's fixed date (written a sample's date: the stand-in moves it to today).</summary>
        public static ServerWorld BoatStateComputedAgo(long milliseconds)
        {
            long date = System.DateTimeOffset.UtcNow.AddDays(-GameSparks.StandIn.Server.DaysMoved).ToUnixTimeMilliseconds() - milliseconds;
            return new ServerWorld("Game_GetBoatState.json", "\"lastCalcDate\": 1796904000000", "\"lastCalcDate\": " + date);
        }

        [Fact]
        public void TheBoatSailsOnFromItsLastServerPosition()
        {
            // the server computed the boat's position an hour ago (the sample's date ages with the clock)
            using (BoatStateComputedAgo(3600000))
            {
                EnterRace();
                Vector2 start = new Vector2(-45.0f, 16.2f);
                Vector2 now = Game.Instance.PlayersManager.Me.Coords;
                Assert.True(now.x < start.x, "the boat heads west, downwind in the trades: " + now);
            }
        }

        [Fact]
        public void QuittingTheRaceSendsThePendingActionAtOnce()
        {
            var play = EnterRace();
            play.Do("click HUD/CompassContainer/Compass/m_cursorTransform/m_rightArrowContainerTransform");
            Assert.True(BoatActionsManager.Instance.IsDirty);
            play.Do("key Escape", "wait 0.5"); // Android's back button
            Assert.False(BoatActionsManager.Instance.IsDirty);
            play.Do("wait 3");
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void TheBestSailIsChosenAmongMySails()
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
        public void TheWindProbeDraggedOnTheMapReadsTheWindWhereItIsDropped()
        {
            var play = EnterRace();
            const string Probe = "MapDisplay/probeController";
            play.Do("click HUD/BtnProbe", "wait 0.5");
            string angle = Play.Shown(Probe + "/m_angleText"), speed = Play.Shown(Probe + "/m_speedText");
            Vector3 from = Commands.Resolve(Probe).transform.position;
            play.Do("drag " + Probe + " 200 150", "wait 1");
            Assert.NotEqual(from, Commands.Resolve(Probe).transform.position);
            // the trade wind there, in knots, and how far it is from my boat
            Assert.NotEqual(angle + speed, Play.Shown(Probe + "/m_angleText") + Play.Shown(Probe + "/m_speedText"));
            Assert.EndsWith("°", Play.Shown(Probe + "/m_angleText"));
            Assert.InRange(float.Parse(Play.Shown(Probe + "/m_speedText").Split(' ')[0], System.Globalization.CultureInfo.InvariantCulture), 8f, 25f);
            Assert.EndsWith(" Kts", Play.Shown(Probe + "/m_speedText"));
            Assert.NotEmpty(Play.Shown(Probe + "/m_distAndAngleText"));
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
        public void APointsRankingListsThePlayersWithPointsOnly()
        {
            // the leader alone has points: the ranking shows her, the players without points are left out
            using (new ServerWorld("LDB_GetLegRank.json", "\"rank\": 1, \"distance\"", "\"rank\": 1, \"points\": 120, \"distance\""))
            {
                Play play = EnterRace();
                play.Do("click Popups/SocialBar/BtnRanking", "wait 3");
                Assert.Equal("Maud Mistral", Play.Shown("Popups/PopupRanking/m_container/topRoot/Row/userName"));
                Assert.Null(Play.Shown("Popups/PopupRanking/m_container/topRoot/Row(Clone)"));
            }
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

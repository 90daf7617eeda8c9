using Xunit;

namespace GameTests
{
    /// <summary>RACE-STATE, RACE-CONTROLS, RACE-MAP: loading a race from the lobby's launch, then the race's jobs.</summary>
    public class RaceTests
    {
        /// <summary>Signs in and launches the sample race (race 1, leg 1) as the lobby's race list does.</summary>
        public static Play EnterRace()
        {
            var play = new Play();
            play.Login();
            RaceLegInfos infos = Game.Instance.RaceListManager.GetLegInfos(1, 1);
            Assert.NotNull(infos);
            StateInLobby.OnRaceLaunched(infos);
            play.Do("wait 20");
            return play;
        }

        [Fact]
        public void LoadARaceReachesTheRaceWithMyBoatAndItsPolar()
        {
            EnterRace();
            Assert.IsType<StateInGame>(Game.Instance.FSM.CurrState);
            Assert.Equal(StateInGame.UpdateState.Play, ((StateInGame)Game.Instance.FSM.CurrState).CurrentUpdateState);
            Assert.NotNull(Game.Instance.PlayersManager.Me);
            Assert.NotNull(Game.Instance.VPPDataManager.BoatPolar);
        }
    }
}

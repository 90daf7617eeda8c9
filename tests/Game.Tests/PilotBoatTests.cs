using Xunit;

namespace GameTests
{
    public class PilotBoatTests
    {
        [Fact]
        public void JoiningThePilotBoatFromItsCardOnTheMapTakesTheBoatAhead()
        {
            const string Card = "MapDisplay/m_playerInfosContainerTransform/PlayerInfosPopup(Clone)/container/m_rootContainer";
            Play play = RaceTests.EnterRace();
            play.Do("click Boats/OtherBoatsContainer/Boat_pilotBoat", "wait 3");
            Assert.Equal("Cost : 200", Play.Shown(Card + "/pilotBoatPanel/pilotBoatPrice"));

            play.Do("click " + Card + "/pilotBoatPanel/BtnJoin", "wait 2");
            Assert.Equal("Join the pilot boat for 200 credits?", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelSecondary"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 3");
            Assert.NotNull(Play.Shown("Popups/PopupPilotBoatPurchased/m_container/mainLabel"));
            Assert.Null(Game.Instance.PlayersManager.GetById("pilotBoat"));
            Assert.Equal(1390.2, (double)Game.Instance.PlayersManager.Me.BoatState.distanceToEnd.Value, 1);
        }
    }
}

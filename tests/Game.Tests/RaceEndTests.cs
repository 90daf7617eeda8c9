using System.IO;
using GameSparks.StandIn;
using Xunit;

namespace GameTests
{
    /// <summary>RACE-STATE: the end of a race, my boat arrived or the leg ended without it.</summary>
    public class RaceEndTests
    {
        const string Shop = "HUD/PopupEndRaceShop/m_container/";
        const string EndRace = "HUD/PopupEndRace/m_container/";
        const string Message = "HUD/EndRaceMessage/Labels/";

        [Fact]
        public void MyBoatArrivingShowsThePartnerShopThenTheRaceFiguresThenTheArrivalMessage()
        {
            var play = RaceTests.EnterRace();
            // the server pushes my boat's state: the sample race's boat, now arrived
            var root = System.Text.Json.Nodes.JsonNode.Parse(File.ReadAllText(Path.Combine(Server.DataFolder, "Game_GetBoatState.json")));
            root["boatState"]["state"] = "arrived";
            play.Do("push " + Services.GameSparks.MessagesManager.BoatStatePush + " " + root["boatState"].ToJsonString(), "wait 3");
            Assert.Equal("The Atlantic Crossing collection at the partner shop", Play.Shown(Shop + "desc"));
            play.Do("click " + Shop + "BtnClose", "wait 1");
            Assert.Equal("187", Play.Shown(EndRace + "rankLabel"));
            Assert.Equal("9d 02h 14m 30s", Play.Shown(EndRace + "m_raceInfosContainerLeg/raceTimeLabel"));
            Assert.Equal("3560.6 nm", Play.Shown(EndRace + "m_raceInfosContainerLeg/distanceLabel"));
            Assert.Equal("+ 1 250 points", Play.Shown(EndRace + "VsrPointsLabel"));
            Assert.Equal("500", Play.Shown(EndRace + "definitiveResultContainer/creditNbLabel"));
            // the unused cards bought back: claimed once, credited to my balance
            Assert.Equal("180", Play.Shown(EndRace + "unusedCardPanel/unusedCardCreditLabel"));
            play.Do("click " + EndRace + "unusedCardPanel/unusedCardBtn", "wait 2");
            Assert.Equal("Your unused cards earned you:", Play.Shown(EndRace + "unusedCardPanel/unusedCardLabel"));
            Assert.Null(Play.Shown(EndRace + "unusedCardPanel/unusedCardBtn"));
            Assert.Equal(680, Game.Instance.PermanentCredits);
            play.Do("click " + EndRace + "BtnClose", "wait 3");
            Assert.Equal("You have arrived!", Play.Shown(Message + "m_labelMain"));
            Assert.Null(Play.Shown(Message + "m_labelDSQ"));
        }

        [Fact]
        public void ALegEndedWithoutMyBoatShowsTheRaceOverMessageMarkedDsqAndNoResults()
        {
            RaceTests.EnterRace(infos => infos.status = LegStatus.ended);
            Assert.Equal("The race is over", Play.Shown(Message + "m_labelMain"));
            Assert.NotNull(Play.Shown(Message + "m_labelDSQ"));
            Assert.Null(Play.Shown(EndRace));
        }
    }
}

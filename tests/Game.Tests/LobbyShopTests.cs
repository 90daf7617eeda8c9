using Xunit;

namespace GameTests
{
    /// <summary>LOBBY and SHOP: the history's full ranking, free card packs and card packs bought in a race, from the host's boot.</summary>
    public class LobbyShopTests
    {
        [Fact]
        public void APastLegsFullRankingFromItsHistoryRowOpensThatLegsRanking()
        {
            var play = new Play();
            play.Login();
            // the second row is a copy of the first: its tap calls the popup with the copied row
            play.Do("click Lobby/BtnLegHistory", "wait 2", "click Popups/PopupLegHistory/listRoot/RaceHistory(Clone)/BtnFullRanking", "wait 4");
            Assert.Equal("Maud Mistral", Play.Shown("Popups/PopupRanking/topRoot/Row/userName"));
            RaceLegInfos leg = Host.Scenes.Field<RaceLegInfos>(UnityEngine.Object.FindObjectOfType<OverlayPopupRanking>(), "currentRaceInfos");
            Assert.Equal(4, leg.raceId);
            Assert.Equal(1, leg.legNum);
            Assert.Equal(LegStatus.ended, leg.status);
        }
    }
}

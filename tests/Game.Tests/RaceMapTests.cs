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
    }
}

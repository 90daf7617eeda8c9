using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>The rules that jobs rest on: validators, parsing and sailing maths.</summary>
    public class RulesTests
    {
        [Theory]
        [InlineData("skipper@example.com", true)]
        [InlineData("first.last-name@sub.example.org", true)]
        [InlineData("crew@sailstudio.example", true)]
        [InlineData("skipper.example.com", false)]
        [InlineData("skipper@", false)]
        [InlineData("", false)]
        public void EmailValidation(string email, bool valid)
        {
            Assert.Equal(valid, RegexUtils.IsValidEmail(email));
        }

        [Fact]
        public void GreatCircleDistanceInNauticalMiles()
        {
            // one degree of the equator is 60 miles; Nantes to Pointe-a-Pitre about 3473 miles
            Assert.InRange(SphericalTrigo.GetDistOrthoMiles(new Vector2(0f, 0f), new Vector2(1f, 0f)), 59.9f, 60.1f);
            Assert.InRange(SphericalTrigo.GetDistOrthoMiles(new Vector2(-1.55f, 47.2f), new Vector2(-61.53f, 16.24f)), 3465f, 3481f);
        }

        [Fact]
        public void DueEastOneDegreeOfTheEquatorIs111Km()
        {
            Vector2 next = SailUtils.GetNextCoordFromKm(new Vector2(0f, 0f), 90f, 111.12f);
            Assert.InRange(next.x, 0.99f, 1.01f);
            Assert.Equal(0f, next.y);
        }

        [Fact]
        public void ARouteLineDropsItsPointsOnAStraightSegment()
        {
            var line = new System.Collections.Generic.List<Vector2> { new Vector2(0f, 5f), new Vector2(1f, 5f), new Vector2(2f, 5f) };
            Assert.Equal(new[] { new Vector2(0f, 5f), new Vector2(2f, 5f) }, SailUtils.CleanCoords(line));
        }
    }
}

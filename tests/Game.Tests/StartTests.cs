using GameSparks.Core;
using Xunit;

namespace GameTests
{
    /// <summary>START: the program's start and the login jobs, from the host's boot.</summary>
    public class StartTests
    {
        [Fact]
        public void LoginWithEmailAndPasswordLoadsThePlayer()
        {
            var play = new Play();
            play.Login();
            Assert.True(GS.Authenticated);
            Assert.Equal("Skipper", Game.Instance.PlayerDetails.DisplayName);
            Assert.True(Game.Instance.PlayerDetails.IsRegistered);
        }

        [Fact]
        public void WrongPasswordStaysOnTheWelcomePopupWithAnError()
        {
            var play = new Play();
            play.Login(password: "wrong");
            Assert.Null(Game.Instance.PlayerDetails);
            Assert.NotNull(Play.Shown(Play.SignIn + "/email"));
        }
    }
}

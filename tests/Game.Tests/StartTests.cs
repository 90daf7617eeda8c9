using System.Linq;
using GameSparks.Core;
using GameSparks.StandIn;
using Host;
using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>START: the program's start and the login jobs, from the host's boot.</summary>
    public class StartTests
    {
        const string Welcome = "Popups/PopupWelcome/m_container";

        /// <summary>Signs up a new address from the welcome popup (news yes, partners no thanks, terms accepted) to the confirmation screen; gives the code mailed.</summary>
        static string SignUp(Play play, string email)
        {
            play.Do("click " + Welcome + "/BtnSignUp", "wait 1", "type " + Welcome + "/SignUp/email " + email,
                "click " + Welcome + "/SignUp/toggleVirtual/m_toggleOn", "click " + Welcome + "/SignUp/toggleCGU", "click " + Welcome + "/SignUp/confirmButton", "wait 1");
            // the partners' question left unanswered is refused; "no" is an answer
            Assert.Equal("Please choose whether to receive the partners' news", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "click " + Welcome + "/SignUp/togglePartner/m_toggleOff",
                "click " + Welcome + "/SignUp/confirmButton", "wait 6");
            string mail = Server.Mails.Last(m => m.Key == email).Value;
            return mail.Substring(mail.LastIndexOf(' ') + 1);
        }

        [Fact]
        public void LoginWithEmailAndPasswordLoadsThePlayer()
        {
            var play = new Play();
            play.Login();
            Assert.True(GS.Authenticated);
            Assert.Equal("Skipper", Game.Instance.PlayerDetails.DisplayName);
            Assert.True(Game.Instance.PlayerDetails.IsRegistered);
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void AddressWithoutAtShowsIncorrectEmailAndSendsNothing()
        {
            var play = new Play();
            int sent = Server.RequestsReceived;
            play.Login(email: "skipperexample.com");
            Assert.Equal("Incorrect e-mail address", Play.Shown(Play.SignIn + "/errorText"));
            // nor can a new password be asked for it
            play.Do("click " + Play.SignIn + "/m_resetPasswordContainer/m_resetPasswordButton", "wait 1");
            Assert.Null(Play.Shown("Popups/PopupInfoGeneric/m_container"));
            Assert.Equal(sent, Server.RequestsReceived);
        }

        [Fact]
        public void SignUpConfirmThenDisplayNameReachesTheLobby()
        {
            var play = new Play();
            string code = SignUp(play, "newsailor@example.com");
            Assert.Equal("An e-mail was sent to newsailor@example.com\\nwith your connection code", Play.Shown(Welcome + "/SignUpConfirm/confirmationText"));
            play.Do("click " + Welcome + "/SignUpConfirm/confirmButton", "wait 1", "type " + Play.SignIn + "/password " + code,
                "click " + Play.SignIn + "/confirmButton", "wait 6", "type " + Welcome + "/SetUserDetails/nameInputField Newbie",
                "click " + Welcome + "/SetUserDetails/confirmButton", "wait 8");
            Assert.Equal("Newbie", Game.Instance.PlayerDetails.DisplayName);
            Assert.True(Game.Instance.PlayerManager.UserInfos.personal.raceInfos);
            Assert.False(Game.Instance.PlayerManager.UserInfos.personal.partners);
            Assert.Null(Play.Shown(Welcome));
            Assert.True(Game.Instance.PlayerDetails.IsRegistered);
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
        }

        [Fact]
        public void GuestPlaysAndIsAskedToRegister()
        {
            var play = new Play();
            PlayerPrefs.SetString("NextRegisterAsk", "0"); // a guest who was asked before, a while ago
            play.Do("click " + Welcome + "/BtnGuest", "wait 14");
            Assert.True(Game.Instance.PlayerDetails.IsGuest);
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
            Assert.Equal("Register to keep your boat, your races and your credits on every device", Play.Shown("Popups/PopupInfoGuest/m_container/Message"));
            play.Do("click Popups/PopupInfoGuest/m_container/BtnSignUp", "wait 1");
            Assert.Null(Play.Shown("Popups/PopupInfoGuest/m_container"));
            Assert.NotNull(Play.Shown(Welcome + "/SignUp/email"));
        }

        [Fact]
        public void ResendTheSignUpMailCancelItAndResetThePassword()
        {
            var play = new Play();
            SignUp(play, "newsailor@example.com");
            play.Do("click " + Welcome + "/SignUpConfirm/confirmButton", "wait 1", "click " + Play.SignIn + "/resendObject/resendButton", "wait 1");
            Assert.Single(Server.Mails); // too soon after the first: the anti-spam delay holds it
            Game.ServerSettings.deltaTS += 30;
            play.Do("click " + Play.SignIn + "/resendObject/resendButton");
            Assert.NotNull(Play.Shown("Popups/GlobalBlocker/m_container")); // the screen is blocked while the mail is sent
            play.Do("wait 1");
            Assert.Null(Play.Shown("Popups/GlobalBlocker/m_container"));
            Assert.Equal("The e-mail was sent again", Play.Shown(Play.SignIn + "/errorText"));
            Assert.Equal(2, Server.Mails.Count(m => m.Key == "newsailor@example.com"));

            play.Do("click " + Play.SignIn + "/resendObject/m_cancelSignUpButton", "wait 1");
            Assert.Null(Play.Shown(Play.SignIn + "/resendObject"));
            Assert.Equal("", Play.Shown(Play.SignIn + "/email"));

            play.Do("type " + Play.SignIn + "/email skipper@example.com", "wait 0.1", "click " + Play.SignIn + "/m_resetPasswordContainer/m_resetPasswordButton", "wait 1",
                "click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 3");
            Assert.Equal("An e-mail was sent to reset your password", Play.Shown(Play.SignIn + "/errorText"));
            Assert.StartsWith("Your new password", Server.Mails.Last().Value);
        }

        [Fact]
        public void WrongPasswordStaysOnTheWelcomePopupWithAnError()
        {
            var play = new Play();
            play.Login(password: "wrong");
            Assert.Null(Game.Instance.PlayerDetails);
            Assert.NotNull(Play.Shown(Play.SignIn + "/email"));
        }

        [Fact]
        public void LostConnectionRetriesBackToTheLobbyAndASessionEndReturnsToLogin()
        {
            var play = new Play();
            play.Login();
            // the network goes down, then a race is chosen: its request times out
            play.Do("network down", "click Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button", "wait 2");
            Assert.NotNull(Play.Shown("Popups/DisconnectedScreen/m_container/m_btnRetry"));
            Assert.Equal("Retry", Play.Shown("MNPopup/Retry/Text"));

            play.Do("network up", "wait 1", "click MNPopup/Retry", "wait 8");
            Assert.Null(Play.Shown("Popups/DisconnectedScreen/m_container"));
            Assert.True(GS.Authenticated);
            Assert.IsType<StateInLobby>(Game.Instance.FSM.CurrState);
            Assert.NotNull(Play.Shown("Lobby/RaceList/RaceLauncherButton(Clone)#2/m_button")); // the race list asked again, once its request refused offline has come back

            play.Do("push session-end", "wait 4");
            Assert.Equal("You have been disconnected, please sign in again", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 2");
            Assert.IsType<StateLoginIn>(Game.Instance.FSM.CurrState);
            Assert.Equal("skipper@example.com", Play.Shown(Play.SignIn + "/email"));

            play.Do("key Escape", "wait 2"); // signed out: Escape starts the login again
            Assert.IsType<StateLoginIn>(Game.Instance.FSM.CurrState);
            Assert.NotNull(Play.Shown(Play.SignIn + "/email"));
        }

        [Fact]
        public void InterfaceShowsTheChosenLanguageAndKeepsIt()
        {
            var play = new Play();
            Assert.Equal("Welcome aboard", Play.Shown(Welcome + "/Title"));
            Localizator localizator = Game.Instance.Localizator;
            Assert.False(localizator.SwitchLanguage("DE")); // not one of the game's languages: nothing changes
            // as the settings' language choice does
            Assert.True(localizator.SwitchLanguage("FR"));
            localizator.Load("FR", 50);
            play.Do("wait 1");
            Assert.Equal("Bienvenue à bord", Play.Shown(Welcome + "/Title"));
            Assert.Equal("Jouer en invité", Play.Shown(Welcome + "/BtnGuest/Label"));

            Host.Boot.Start(); // the next launch speaks French from the start
            play.Do("wait 6");
            Assert.Equal("Bienvenue à bord", Play.Shown(Welcome + "/Title"));
        }

        [Fact]
        public void InfoPopupQuestionWindowAndErrorToast()
        {
            var play = new Play();
            play.Do("type " + Play.SignIn + "/email skipper@example.com", "wait 0.1", "click " + Play.SignIn + "/m_resetPasswordContainer/m_resetPasswordButton", "wait 1");
            Assert.Equal("Reset the password", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelTitle"));
            play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonCancel", "wait 3");
            Assert.Null(Play.Shown("Popups/PopupInfoGeneric/m_container"));
            Assert.Empty(Server.Mails);

            bool confirmed = false;
            PopupWindow.Instance.Show("Leave the race?", () => confirmed = true);
            Assert.Equal("Leave the race?", Play.Shown("PopupWindow/popupGameObject/questionText"));
            play.Do("click PopupWindow/popupGameObject/cancelButton");
            Assert.False(confirmed);
            Assert.Null(Play.Shown("PopupWindow/popupGameObject"));
            PopupWindow.Instance.Show("Leave the race?", () => confirmed = true);
            play.Do("click PopupWindow/popupGameObject/confirmButton");
            Assert.True(confirmed);
            Assert.Null(Play.Shown("PopupWindow/popupGameObject"));

            Singleton<ErrorLogDisplayer>.Instance.ShowTag("gamesparks.errors.ERR000", "Error");
            play.Do("wait 1");
            Assert.Equal("An error occurred", Play.Shown("ErrorLogDisplayer/Toast/m_label"));
            play.Do("wait 4");
            Assert.Null(Play.Shown("ErrorLogDisplayer/Toast"));
        }

        [Theory]
        [InlineData(false, true)]
        [InlineData(true, false)]
        public void RaceListFlagsTurnOnMaintenanceOrReducedMode(bool maintenance, bool panic)
        {
            using (var world = new ServerWorld("Leg_GetList.json", "\"panicMode\": false", "\"panicMode\": " + (panic ? "true" : "false"),
                "Leg_GetList.json", "\"maintenanceMode\": false", "\"maintenanceMode\": " + (maintenance ? "true" : "false")))
            {
                var play = new Play();
                play.Login();
                Assert.Equal(maintenance ? "Maintenance" : "Lobby", Game.Instance.SceneController.CurrSceneName);
                Assert.Equal(maintenance, Play.Shown("Maintenance/MaintenanceText1") != null);
                Assert.Equal(!maintenance, Play.Shown("Lobby") != null);
                Assert.Equal(panic, Game.Instance.ReducedModeManager.IsInReducedMode);
                if (panic)
                {
                    // the lobby's history button is dimmed, and a tap shows the notice
                    Assert.Equal(0.5f, Commands.Resolve("Lobby/BtnLegHistory").GetComponent<CanvasGroup>().alpha);
                    play.Do("click Lobby/BtnLegHistory", "wait 1");
                    Assert.Equal("This feature is temporarily deactivated", Play.Shown("Popups/PopupInfoGeneric/m_container/m_labelMain"));
                    // the lobby's next refresh of the list, the flag down: the button is itself again
                    world.Change("Leg_GetList.json", "\"panicMode\": true", "\"panicMode\": false");
                    play.Do("click Popups/PopupInfoGeneric/m_container/m_buttonOk", "wait 121");
                    Assert.False(Game.Instance.ReducedModeManager.IsInReducedMode);
                    Assert.Equal(1f, Commands.Resolve("Lobby/BtnLegHistory").GetComponent<CanvasGroup>().alpha);
                }
            }
        }

        [Fact]
        public void MaintenanceShowsEvenWithNoRaceListed()
        {
            // no race open, the servers in maintenance: the player sees the maintenance screen, not an endless loading
            using (new ServerWorld("Leg_GetList.json", "\"maintenanceMode\": false", "\"maintenanceMode\": true", "Leg_GetList.json", "\"res\": [", "\"res\": [], \"legs\": ["))
            {
                new Play().Login();
                Assert.Equal("Maintenance", Game.Instance.SceneController.CurrSceneName);
                Assert.NotNull(Play.Shown("Maintenance/MaintenanceText1"));
            }
        }

        [Fact]
        public void TermsOfUseAndWebsiteLinksOpenTheirUrl()
        {
            var play = new Play();
            play.Do("click " + Welcome + "/BtnWebsite");
            Assert.Equal("https://www.sailgame.example", Application.LastOpenedURL);
            play.Do("click " + Welcome + "/BtnSignUp", "wait 1", "click " + Welcome + "/SignUp/BtnCGU");
            Assert.Equal("https://static.sailgame.example/ressources/CGU.htm?lang=en", Application.LastOpenedURL); // the link of the interface's language
        }

        [Theory]
        [InlineData("FR", "FR")]
        [InlineData("es", "es")]
        [InlineData("DE", "EN")]
        [InlineData("", "EN")]
        [InlineData(null, "EN")]
        public void OnlyTheGamesLanguagesAreKeptOthersFallBackToEnglish(string asked, string kept)
        {
            Assert.Equal(kept, Languages.setApproved(asked));
        }
    }
}

using Host;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    /// <summary>START, ACCOUNT and VIEWER: the help link, the in-race settings, the partner-branded lobby, the viewer's fleet.</summary>
    public class StartAccountViewerTests
    {
        [Fact]
        public void HelpButtonOfTheRulesOpensTheHelpPageOfTheServerSettings()
        {
            var play = new Play(tutorialSeen: false);
            play.Login();
            TutorialSlidesManager.Instance.Play(); // the rules with their help button, as the slides show by default
            play.Do("wait 2", "click Tutorial/Slides/Wind/Navigation/m_btnNext", "wait 2", "click Tutorial/Slides/Sails/Navigation/m_btnNext", "wait 2",
                "click Tutorial/Slides/Finish/Help/m_btnHelp", "wait 1", "click Popups/PopupInfoGeneric/m_container/m_buttonOk");
            Assert.Equal("https://www.sailgame.example/help", Application.LastOpenedURL);
        }

        [Fact]
        public void RaceSettingsMenuShowsTheAssistancePanelAndItsContactLink()
        {
            const string Menu = "HUD/Settings/";
            var play = RaceTests.EnterRace();
            play.Do("click HUD/BtnSettings", "wait 1");
            Assert.NotNull(Play.Shown(Menu + "Preferences"));
            play.Do("click " + Menu + "BtnAssistance", "wait 1");
            Assert.Equal("Assistance", Play.Shown(Menu + "m_labelTitle"));
            Assert.Null(Play.Shown(Menu + "Preferences"));
            Assert.Equal("Our team answers every question", Play.Shown(Menu + "Assistance/m_IntroContent"));
            Assert.Equal("\\n- Describe your problem\\n\\n- Give your boat's name\\n\\n", Play.Shown(Menu + "Assistance/m_ExplanationContent"));
            play.Do("click " + Menu + "Assistance/m_btnContact");
            Assert.Equal("http://www.support.example/faq.php?section=contact#contact", Application.LastOpenedURL);
        }

        [Fact]
        public void PartnerCodeEnteredInARaceBrandsTheLobbysBackground()
        {
            // once a partner's code is added, the server's race list names the partner's background
            using (var world = new ServerWorld())
            {
                world.Change("Leg_GetList.json", "\"panicMode\"", "\"brandingLobbyBackground\": \"orc.png\", \"panicMode\"", "Leg_GetList.after.Game_AddPartnerCode.json");
                var play = RaceTests.EnterRace();
                play.Do("click Popups/AccountMenu/BtnBrandingCode", "wait 2", "type Popups/PopupBrandingCode/m_container/m_inputfieldPartner Channel27",
                    "click Popups/PopupBrandingCode/m_container/m_btnCheckCodePartner", "wait 3", "click Popups/PopupPartnerCode/m_container/BtnClose",
                    "click HUD/BtnSettings", "click HUD/Settings/m_backButton", "wait 10");
                Assert.Equal("Lobby", Game.Instance.SceneController.CurrSceneName);
                Image background = Commands.Resolve("Lobby/BrandingBackground/m_container/m_backgroundImage").GetComponent<Image>();
                Assert.Equal(16, background.sprite.texture.width);
            }
        }

        [Fact]
        public void ViewerFleetShowsOrHidesAndATappedBoatShowsItsNameAndCard()
        {
            const string Boat = "BoatSimulation/Fleet/boat_0000000000000000000000a3";
            const string Infos = "Viewer/ViewerUserController/otherBoatContainer/otherBoatInfos/container/";
            var play = RaceTests.EnterRace(); // the card's viewer button, in the race
            Game.Instance.BundleManager.Reinit(Game.ServerSettings.currentAssetBundleUrl);
            TutoViewerTests.ViewerButtonForCard(play, "000000000000000000000002");
            play.Do("click ViewerButton/buttonViewer", "wait 6");
            Assert.NotNull(Play.Shown(Boat));
            play.Do("click Viewer/BtnFleet");
            Assert.Null(Play.Shown(Boat));
            play.Do("click Viewer/BtnFleet");
            // the view turned towards the boat: its name and its card follow it on the screen
            Commands.Resolve("BoatSimulation/CameraSystem/Camera").transform.rotation = Quaternion.LookRotation(Commands.Resolve(Boat).transform.position);
            play.Do("click " + Boat, "wait 1");
            Assert.Equal("Sea Breeze", Play.Shown(Infos + "name"));
            var thrown = new System.Collections.Generic.List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) { thrown.Add(text); } };
            Application.logMessageReceived += log;
            play.Do("click " + Infos + "showPopupButton", "wait 2");
            Application.logMessageReceived -= log;
            const string Card = "Viewer/ViewerUserController/otherBoatContainer/otherBoatInfos/playerInfosPopupParent/PlayerInfosPopup(Clone)/";
            Assert.NotNull(Play.Shown(Card + "container"));
            Assert.Equal("Sea Breeze", Play.Shown(Card + "container/m_rootContainer/normalBoatName"));
            // its boat in 3D, on the viewer's own 3D boat (the card found none: a NullReferenceException)
            Assert.Empty(thrown);
            Assert.NotNull(Play.Shown("Viewer/BoatPrep3D/imoca_InGame(Clone)"));
        }
    }
}

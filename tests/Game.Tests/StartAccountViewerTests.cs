using UnityEngine;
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
    }
}

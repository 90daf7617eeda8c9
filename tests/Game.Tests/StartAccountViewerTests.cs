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
    }
}

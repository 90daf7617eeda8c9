using UnityEngine;
using Xunit;

namespace GameTests
{
    /// <summary>TUTO and VIEWER: the tutorial slides and race, from the first login.</summary>
    public class TutoViewerTests
    {
        const string Menu = "Tutorial/Menu/m_container/";
        const string Steps = "Tutorial/TutorialController/";

        [Fact]
        public void TutorialSlidesGoForwardBackAndRememberNotToShowAgain()
        {
            var play = new Play(tutorialSeen: false);
            play.Login();
            play.Do("click Tutorial/BtnMenu", "click " + Menu + "BtnRules", "wait 2");
            Assert.Equal("Wind", Play.Shown("Tutorial/Slides/Wind/Title"));
            // the first slide has no previous button
            Assert.Null(Play.Shown("Tutorial/Slides/Wind/Navigation/m_btnPrevious"));

            play.Do("click Tutorial/Slides/Wind/Navigation/m_btnNext", "wait 2", "click Tutorial/Slides/Sails/Navigation/m_btnNext", "wait 2");
            Assert.Equal(2, TutorialSlidesManager.Instance.CurrentIndex);
            Assert.Null(Play.Shown("Tutorial/Slides/Sails"));
            play.Do("click Tutorial/Slides/Finish/ShowNextTime/Toggle");
            Assert.Equal(0, PlayerPrefs.GetInt(TutorialSlidesManager.PlayerPrefsKeyShouldShowTutorial, 1));

            // previous on the last slide starts again from the first
            play.Do("click Tutorial/Slides/Finish/Navigation/m_btnPrevious", "wait 2");
            Assert.Equal(0, TutorialSlidesManager.Instance.CurrentIndex);
            Assert.Equal("Wind", Play.Shown("Tutorial/Slides/Wind/Title"));
        }

        [Fact]
        public void TutorialRaceFromFirstLoginToTheLobby()
        {
            var play = new Play(tutorialSeen: false);
            play.Login();
            Assert.Equal("Tutorial", Game.Instance.SceneController.CurrSceneName);
            Assert.Equal("", play.Do("wait 2", "click " + Steps + "Start/Display/BtnContinue", "wait 1"));
            Assert.Equal("Set your heading to 138°", Play.Shown(Steps + "Heading0/m_labelTitle"));

            // the compass turns a degree a tap, from 135°; within 2° of 138° it snaps and the boat sails
            Assert.Equal("", play.Do("click Tutorial/CompassContainer/Compass", "wait 3"));
            Assert.Equal("138°", Play.Shown("Tutorial/CompassContainer/Compass/m_labelHeading"));
            Assert.Equal(138f, TutorialBoat.Instance.Heading);
            Assert.NotNull(Play.Shown(Steps + "Sailing0"));

            play.Do("wait 2", "click " + Steps + "Sailing0/Display/BtnContinue", "wait 1");
            Assert.Equal(0, TutorialCheckpoints.Instance.CurrentIndex);
            play.Do("wait 3", "click Tutorial/BtnSails", "wait 2", "click Tutorial/SailPopup/m_container/BtnBestSail", "wait 2");
            Assert.True(TutorialWind.Instance.IsInFoc);

            play.Do("click Tutorial/Help/BtnHelp", "wait 2", "click Tutorial/HelperPopup/m_container/Purchase/BtnPurchase", "wait 3");
            Assert.Equal("26°", Play.Shown("Tutorial/HelperPopup/m_container/Suggestion/Heading"));
            play.Do("click Tutorial/HelperPopup/m_container/Suggestion/BtnValidate", "wait 3");
            Assert.Equal(26f, TutorialBoat.Instance.Heading);
            Assert.False(TutorialWind.Instance.IsInFoc);

            play.Do("click " + Steps + "Sailing1/Display/BtnContinue", "wait 6", "click " + Steps + "Sailing2/Display/BtnContinue", "wait 4");
            Assert.Equal(2, TutorialCheckpoints.Instance.CurrentIndex);
            Assert.Equal(TutorialCheckpoints.Instance.GetPosition(2).x, TutorialBoat.Instance.Position.x, 2);

            play.Do("click Tutorial/BtnMenu", "wait 1", "click " + Menu + "BtnQuit", "wait 1");
            Assert.False(TutorialController.Instance.IsRunning);
            Assert.Equal("StateInLobby", Game.Instance.FSM.CurrState.GetType().Name);
        }
    }
}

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
            Assert.Equal("The wind", Play.Shown("Tutorial/Slides/Wind/Title"));
            Assert.NotNull(Play.Shown("Tutorial/Slides/Wind/Winds/TutoWind(Clone)"));
            // the first slide has no previous button
            Assert.Null(Play.Shown("Tutorial/Slides/Wind/Navigation/m_btnPrevious"));

            // the boat sails its course, its dots behind it, the clock's hands turning; at its end the cursor shows its labels
            const string Sails = "Tutorial/Slides/Sails/";
            play.Do("click Tutorial/Slides/Wind/Navigation/m_btnNext", "wait 2");
            Assert.Equal("Heading and sails", Play.Shown(Sails + "Title"));
            Assert.NotNull(Play.Shown(Sails + "Course/Dots/Dot(Clone)"));
            Assert.NotEqual(Vector3.zero, Host.Commands.Resolve(Sails + "Clock/Hours").transform.localEulerAngles);
            Assert.Null(Play.Shown(Sails + "Cursor/Heading"));
            play.Do("wait 3.5");
            Assert.Equal("Heading", Play.Shown(Sails + "Cursor/Heading"));

            // the last slide hides the race's buttons under it
            play.Do("click Tutorial/Slides/Sails/Navigation/m_btnNext", "wait 2");
            Assert.Equal(2, TutorialSlidesManager.Instance.CurrentIndex);
            Assert.Null(Play.Shown("Tutorial/Slides/Sails"));
            Assert.Null(Play.Shown("Tutorial/BtnMenu"));
            play.Do("click Tutorial/Slides/Finish/ShowNextTime/Toggle");
            Assert.Equal(0, PlayerPrefs.GetInt(TutorialSlidesManager.PlayerPrefsKeyShouldShowTutorial, 1));

            // previous on the last slide starts again from the first
            play.Do("click Tutorial/Slides/Finish/Navigation/m_btnPrevious", "wait 2");
            Assert.Equal(0, TutorialSlidesManager.Instance.CurrentIndex);
            Assert.Equal("The wind", Play.Shown("Tutorial/Slides/Wind/Title"));
            Assert.NotNull(Play.Shown("Tutorial/BtnMenu"));
        }

        [Fact]
        public void TutorialRaceFromFirstLoginToTheLobby()
        {
            var play = new Play(tutorialSeen: false);
            play.Login();
            Assert.Equal("Tutorial", Game.Instance.SceneController.CurrSceneName);
            Assert.Equal("", play.Do("wait 2", "click " + Steps + "Start/Display/BtnContinue", "wait 1"));
            Assert.Equal("Set your heading to 138°", Play.Shown(Steps + "Heading0/m_labelTitle"));

            // the compass turns a degree a tap beside its head, from 135°; within 2° of 138° it snaps and the boat sails
            Assert.Equal("", play.Do("click Tutorial/CompassContainer/Compass/m_cursorTransform/m_rightArrowContainerTransform", "wait 3"));
            Assert.Equal("138°", Play.Shown("Tutorial/CompassContainer/Compass/m_labelHeading"));
            Assert.Equal(138f, TutorialBoat.Instance.Heading);
            Assert.NotNull(Play.Shown(Steps + "Sailing0"));

            play.Do("wait 2", "click " + Steps + "Sailing0/Display/BtnContinue", "wait 1");
            Assert.Equal(0, TutorialCheckpoints.Instance.CurrentIndex);
            play.Do("wait 3", "click Tutorial/BtnSails", "wait 2", "click Tutorial/SailPopup/m_container/BtnBestSail", "wait 2");
            Assert.True(TutorialWind.Instance.IsInFoc);
            Assert.Equal("Jib", Play.Shown("Tutorial/SailName"));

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

        /// <summary>The viewer button of a racing boat's card (the player card holds it), fed with the card that the server gives.</summary>
        internal static ChangeStateToViewer ViewerButtonForCard(Play play, string userId)
        {
            Services.GameSparks.ResponseGetUserCard card = null;
            Game.Instance.GameSparksManager.GetUserCard(c => card = c, userId, 1, 1);
            play.Do("wait 1");
            var button = new GameObject("ViewerButton").AddComponent<ChangeStateToViewer>();
            button.Init(card);
            return button;
        }

        [Fact]
        public void WatchARacingBoatInTheViewerThenLeaveIt()
        {
            var play = new Play();
            play.Login();
            // the server settings that start the bundles are not asked for in this build (see the report): started as they would
            Game.Instance.BundleManager.Reinit(Game.ServerSettings.currentAssetBundleUrl);
            ChangeStateToViewer button = ViewerButtonForCard(play, "000000000000000000000002");
            Assert.True(button.IsEnabled);
            play.Do("click ViewerButton/buttonViewer", "wait 6");
            Assert.IsType<StateInViewer>(Game.Instance.FSM.CurrState);
            Assert.Equal("BoatSimulation", Game.Instance.SceneController.CurrSceneName);
            Assert.NotNull(Play.Shown("BoatSimulation/BoatRoot/imoca_InViewer(Clone)"));
            Assert.Equal("Rival", Play.Shown("Viewer/ViewerUserController/nickname"));
            // the server's weather (65% cloud cover) under the cloudy sky
            Assert.Equal(Natural.Weather.WEATHER.CLOUDY, Object.FindObjectOfType<Natural.Weather>().currentWeather);
            // its heading (225°), rocked by the swell
            Assert.InRange(Helper.SceneIndex.boat.eulerAngles.y, 223f, 227f);
            // the ocean's texture, downloaded as a bundle from the static files, its progress to the end on the loading screen
            Controllers.TextureLoader ocean = Object.FindObjectOfType<Controllers.TextureLoader>();
            Assert.True(ocean.loaded);
            Assert.NotNull(ocean.GetComponent<MeshRenderer>().material.mainTexture);
            Assert.Equal("100%", Play.Shown("Viewer/Loading/percent"));

            play.Do("click Viewer/BtnClose", "wait 2");
            Assert.Equal("StateInLobby", Game.Instance.FSM.CurrState.GetType().Name);
        }

        [Fact]
        public void ViewerFiguresOfTheWatchedBoatAndItsDistanceSailedCountingUp()
        {
            const string Hud = "Viewer/ViewerUserController/";
            var play = new Play();
            play.Login();
            Game.Instance.BundleManager.Reinit(Game.ServerSettings.currentAssetBundleUrl);
            ViewerButtonForCard(play, "000000000000000000000002");
            play.Do("click ViewerButton/buttonViewer", "wait 6");
            Assert.Equal("2nd", Play.Shown(Hud + "rank"));
            Assert.Equal("44°30'00\"N - 009°15'00\"W", Play.Shown(Hud + "position"));
            Assert.Equal("3210.4 nm", Play.Shown(Hud + "distanceRemaining"));
            Assert.Equal("14.2", Play.Shown(Hud + "boatSpeed"));
            Assert.Equal("18.5", Play.Shown(Hud + "windSpeed"));
            Assert.Equal("-120°", Play.Shown(Hud + "windAngle"));
            Assert.Equal("16.5", Play.Shown(Hud + "temperature"));
            // the distance sailed from the start, 339.6 nm, goes on at the boat's 14.2 knots: a tenth more in 26 s
            Assert.Equal("339.6 nm", Play.Shown(Hud + "counter/distanceText"));
            play.Do("wait 26");
            Assert.Equal("339.7 nm", Play.Shown(Hud + "counter/distanceText"));
        }

        [Theory]
        [InlineData(0.001, 16.5, 0.65, 1)]
        [InlineData(0.5, 12.0, 0.9, 2)]
        [InlineData(0.2, -3.0, 0.1, 3)]
        [InlineData(0.001, 20.0, 0.1, 0)]
        public void ServerWeatherGivesTheViewerSky(double precip, double temperature, double cloud, int sky)
        {
            var json = new System.Collections.Generic.Dictionary<string, object>
            {
                { "rc", "ok" },
                { "weather", new System.Collections.Generic.Dictionary<string, object>
                    {
                        { "precipIntensity", new System.Collections.Generic.Dictionary<string, object> { { "time", 1L }, { "value", precip } } },
                        { "temperature", new System.Collections.Generic.Dictionary<string, object> { { "time", 1L }, { "value", temperature } } },
                        { "cloudCover", new System.Collections.Generic.Dictionary<string, object> { { "time", 1L }, { "value", cloud } } },
                    } },
            };
            DataWeather weather = new Services.GameSparks.ResponseGetWeather().FromJsonDict(json).weather;
            // as StateInViewer ranks them: snow over rain over clouds
            int got = weather.IsSnowy ? 3 : weather.IsRainy ? 2 : weather.IsCloudy ? 1 : 0;
            Assert.Equal(sky, got);
        }
    }
}

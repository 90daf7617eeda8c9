// The Unity project's content for the tutorial slides and race (the Tutorial scene), as the host registers it.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static void RegisterTutorial()
        {
            // the hour dots of the tutorial's wind prediction and the dots of its lines
            Engine.RegisterPrefab("Prefabs/Map/Prediction/PredictionDotTutorial", () => TutorialDot("PredictionDotTutorial"));
            Engine.RegisterPrefab("Prefabs/Map/Prediction/PredictionDotCircleTutorial", () => TutorialDot("PredictionDotCircleTutorial"));
            Engine.RegisterPrefab("Prefabs/Misc/DotTutorial", () => Obj("DotTutorial", null, typeof(SpriteRenderer)));
            // a wind arrow of the rules' wind slide
            Engine.RegisterPrefab("Prefabs/Tutorial/TutoWind", () => Obj("TutoWind", null, typeof(RectTransform), typeof(Image)));
            Engine.RegisterScene("Tutorial", TutorialScene);
        }

        static GameObject TutorialDot(string name)
        {
            GameObject dot = Obj(name, null, typeof(SpriteRenderer));
            Child(dot, "Label", null, typeof(TMPro.TextMeshPro));
            return dot;
        }

        static void TutorialScene()
        {
            Obj("Main Camera", "MainCamera", typeof(Camera));

            // the map: boat, checkpoints (start, two marks, finish), trajectories, wind
            GameObject map = Obj("Map", null);
            Singleton<TutorialBoat>(Child(map, "TutorialBoat", null));
            TutorialCheckpoints checkpoints = Singleton<TutorialCheckpoints>(Child(map, "TutorialCheckpoints", null));
            checkpoints.StartTarget.transform.position = new Vector3(-60f, -30f, 0f);
            checkpoints.FinishTarget.transform.position = new Vector3(60f, 30f, 0f);
            checkpoints.GameObjects = new List<GameObject>();
            for (int i = 0; i < 2; i++) { checkpoints.GameObjects.Add(Child(checkpoints.gameObject, "CP", null, typeof(Checkpoint), typeof(CheckpointArrows))); }
            // the first mark 138° from the start, the boat's start heading 135°: a few degrees to set on the compass
            Set(checkpoints, "m_positions", new[] { new Vector3(-26.54f, -77.16f, 0f), new Vector3(20f, 10f, 0f) });
            Singleton<TutorialTrajectory>(Child(map, "TutorialTrajectory", null));
            Singleton<TutorialRaceTrajectory>(Child(map, "TutorialRaceTrajectory", null));
            TutorialWind wind = Singleton<TutorialWind>(Child(map, "TutorialWind", null));
            // fake polars (boat speed / 2 by TWA): the jib upwind, the spinnaker downwind
            Set(wind, "m_fakeVppsFoc", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(45f, 3f), new Keyframe(90f, 4f), new Keyframe(135f, 3.5f), new Keyframe(180f, 2.5f)));
            Set(wind, "m_fakeVppsSpi", new AnimationCurve(new Keyframe(0f, 0f), new Keyframe(45f, 1.5f), new Keyframe(90f, 3.5f), new Keyframe(135f, 5f), new Keyframe(180f, 4f)));
            // its streams flowing on the map, blown from 190° (toward 10°: u east, v north)
            WindStreamDisplayTutorial streams = wind.gameObject.AddComponent<WindStreamDisplayTutorial>();
            Set(streams, "windMapMat", new Material((Shader)null));
            streams.u = 0.17f;
            streams.v = 0.98f;

            // the race screen: clock, compass, sail and help buttons, popups, menu
            GameObject canvas = Obj("Tutorial", null, typeof(Canvas), typeof(CanvasScaler));
            canvas.GetComponent<CanvasScaler>().referenceResolution = new Vector2(1920f, 1080f);
            Singleton<TutorialTime>(Child(canvas, "TutorialTime", null));
            TutorialCompassController compass = Singleton<TutorialCompassController>(Child(Child(canvas, "CompassContainer", null, typeof(CanvasGroup)), "Compass", null, typeof(Image)));
            var compassArt = new Texture2D(200, 200);
            compassArt.SetPixels(Array.ConvertAll(new Color[200 * 200], c => Color.white));
            compass.GetComponent<Image>().sprite = Sprite.Create(compassArt, new Rect(0f, 0f, 200f, 200f), new Vector2(0.5f, 0.5f));
            Set(compass, "m_isEnabled", true);
            // at the screen's bottom right
            compass.transform.position = new Vector3(1720f, 200f, 0f);
            GameObject cursor = Field<Transform>(compass, "m_cursorTransform").gameObject;
            Set(compass, "m_cursorHeadTransform", Child(cursor, "Head", null).transform);
            Field<Transform>(compass, "m_cursorHeadTransform").localPosition = new Vector3(0f, 100f, 0f);
            CompassSides(compass, 100f);
            Text sailLabel = Child(canvas, "SailName", null, typeof(Text)).GetComponent<Text>();
            Image sailIcon = Child(canvas, "SailIcon", null, typeof(Image)).GetComponent<Image>();
            GameObject btnSails = Child(canvas, "BtnSails", null, typeof(ButtonScaleOnMouse));
            GameObject btnHelp = Child(Child(canvas, "Help", null), "BtnHelp", null, typeof(ButtonScaleOnMouse));
            // the help button moves up and back to draw the eye
            MoveUIElementBackAndForth helpMove = btnHelp.AddComponent<MoveUIElementBackAndForth>();
            Set(helpMove, "m_isAutoPlay", true);
            Set(helpMove, "m_moveSettings", new MoveUIElementBackAndForth.MoveSettings(new Vector2(0f, 20f), Transitions.Type.easeOut, Transitions.Type.easeIn, 0.5f));
            GameObject btnMenu = Child(canvas, "BtnMenu", null, typeof(ButtonScaleOnMouse));
            TutorialPopup sailPopup = Child(canvas, "SailPopup", null, typeof(TutorialPopup)).GetComponent<TutorialPopup>();
            GameObject btnBestSail = Child(Field<GameObject>(sailPopup, "m_container"), "BtnBestSail", null, typeof(ButtonScaleOnMouse));
            TutorialPopup helpPopup = Child(canvas, "HelperPopup", null, typeof(TutorialPopup)).GetComponent<TutorialPopup>();
            GameObject helpContainer = Field<GameObject>(helpPopup, "m_container");
            TutorialPopup menu = Child(canvas, "Menu", null, typeof(TutorialPopup)).GetComponent<TutorialPopup>();
            OnTap(btnMenu, menu.Toggle);
            GameObject headingInfo = Child(canvas, "InfoHeading", null, typeof(FadeInOnEnable));
            GameObject headingBig = Child(canvas, "InfoHeadingBig", null, typeof(FadeInOnEnable));
            headingBig.SetActive(false);
            Image headingBigBackground = Child(headingBig, "Background", null, typeof(Image)).GetComponent<Image>();
            Set(compass, "m_labelHeadingBig", Child(headingBig, "Heading", null, typeof(Text)).GetComponent<Text>());
            GameObject hollowCursor = Child(cursor, "HollowCursor", null);

            // the steps, in their order
            TutorialController controller = Singleton<TutorialController>(Child(canvas, "TutorialController", null));
            GameObject steps = controller.gameObject;
            Set(controller, "m_stepsGameObjectsContainer", steps);
            T Step<T>(string name) where T : TutorialStepBase
            {
                T step = Child(steps, name, null, typeof(T)).GetComponent<T>();
                GameObject display = Field<GameObject>(step, "m_displayGameObject");
                display.name = "Display";
                display.AddComponent<FadeOutToDeactivate>();
                return step;
            }
            void NextOn(TutorialStepBase step) { OnTap(Child(Field<GameObject>(step, "m_displayGameObject"), "BtnContinue", null, typeof(ButtonScaleOnMouse)), step.Next); }
            void NextAfter(TutorialStepBase step, string anim) { Field<MoveUIElementTo>(step, anim).AddOnFinishedEventListener(step.Next); }

            TutorialStepStart start = Step<TutorialStepStart>("Start");
            Set(start, "m_labelSail", sailLabel);
            NextOn(start);

            TutorialStepHeading0 heading0 = Step<TutorialStepHeading0>("Heading0");
            Set(heading0, "m_hollowCursor", hollowCursor);
            Set(heading0, "m_infoHeadingBigBackgroundImage", headingBigBackground);
            Set(heading0, "m_infoHeadingContainer", headingInfo);
            Set(heading0, "m_infoHeadingBigContainer", headingBig);
            NextAfter(heading0, "m_endAnim");

            TutorialStepHeading1 heading1 = Step<TutorialStepHeading1>("Heading1");
            Set(heading1, "m_hollowCursorTransform", hollowCursor.transform);
            Set(heading1, "m_infoHeadingBigBackgroundImage", headingBigBackground);
            Set(heading1, "m_infoHeadingContainer", headingInfo);
            Set(heading1, "m_infoHeadingBigContainer", headingBig);
            Set(heading1, "m_colorCloseToTarget", Color.green);
            Set(heading1, "m_colorFarFromTarget", Color.red);

            void Mark(int index)
            {
                TutorialStepCheckpointValidation0 sail = Step<TutorialStepCheckpointValidation0>("Sailing" + index);
                Set(sail, "m_targetCheckPointIndex", index);
                Set(sail, "m_moveAnims", new[] { Child(Field<GameObject>(sail, "m_displayGameObject"), "TimeLapse", null, typeof(MoveUIElementTo)).GetComponent<MoveUIElementTo>() });
                Set(sail, "m_shouldEnablePrediction", true);
                NextOn(sail);
                Set(Step<TutorialStepCheckpointValidation1>("Validated" + index), "m_targetCheckPointIndex", index);
            }
            Mark(0);

            TutorialStepSail0 sail0 = Step<TutorialStepSail0>("Sails");
            Set(sail0, "m_buttonSails", btnSails.GetComponent<ButtonScaleOnMouse>());
            Set(sail0, "m_sailPopup", sailPopup);
            NextAfter(sail0, "m_endAnim");

            TutorialStepSail1 sail1 = Step<TutorialStepSail1>("BestSail");
            Set(sail1, "m_labelSail", sailLabel);
            Set(sail1, "m_iconSail", sailIcon);
            Set(sail1, "m_buttonBestSail", btnBestSail.GetComponent<ButtonScaleOnMouse>());
            Set(sail1, "m_sailPopup", sailPopup);
            Set(sail1, "m_labelCurrentSpeed", Child(Field<GameObject>(sailPopup, "m_container"), "CurrentSpeed", null, typeof(Text)).GetComponent<Text>());
            Set(sail1, "m_labelBestSpeed", Child(Field<GameObject>(sailPopup, "m_container"), "BestSpeed", null, typeof(Text)).GetComponent<Text>());

            TutorialStepHelper0 helper0 = Step<TutorialStepHelper0>("Helper");
            Set(helper0, "m_buttonHelp", btnHelp.GetComponent<ButtonScaleOnMouse>());
            Set(helper0, "m_popupHelper", helpPopup);
            NextAfter(helper0, "m_endAnim");

            TutorialStepHelper1 helper1 = Step<TutorialStepHelper1>("Suggestion");
            Set(helper1, "m_popupHelp", helpPopup);
            Set(helper1, "m_btnHelp", btnHelp.GetComponent<ButtonScaleOnMouse>());
            Set(helper1, "m_labelSail", sailLabel);
            Set(helper1, "m_iconSail", sailIcon);
            Set(helper1, "m_nextTargetTransform", checkpoints.GameObjects[1].transform);
            GameObject purchase = Child(helpContainer, "Purchase", null);
            GameObject suggestion = Child(helpContainer, "Suggestion", null);
            Set(helper1, "m_purchaseContainer", purchase);
            Set(helper1, "m_loadingContainer", Child(helpContainer, "Loading", null));
            Set(helper1, "m_suggestionContainer", suggestion);
            Set(helper1, "m_buttonPurchase", Child(purchase, "BtnPurchase", null, typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>());
            Set(helper1, "m_buttonValidate", Child(suggestion, "BtnValidate", null, typeof(ButtonScaleOnMouse)).GetComponent<ButtonScaleOnMouse>());
            foreach (string label in new[] { "m_labelSpeed", "m_labelHeading", "m_labelTwaAngle", "m_labelTwaSide" })
            {
                Set(helper1, label, Child(suggestion, label.Substring(7), null, typeof(Text)).GetComponent<Text>());
            }

            Mark(1);
            Mark(2);

            TutorialStepArrival arrival = Step<TutorialStepArrival>("Arrival");
            Set(arrival, "m_buttonMenu", btnMenu.GetComponent<ButtonScaleOnMouse>());
            Set(arrival, "m_menu", menu);
            OnTap(Child(Field<GameObject>(menu, "m_container"), "BtnQuit", null, typeof(ButtonScaleOnMouse)), controller.Quit);

            // the rules, as slides, opened from the menu with the "show next time" choice
            TutorialSlidesManager slides = TutorialSlides(canvas, btnSails, btnMenu);
            OnTap(Child(Field<GameObject>(menu, "m_container"), "BtnRules", null, typeof(ButtonScaleOnMouse)), () => slides.Play(false));
        }

        /// <summary>
        /// Three slides (wind, sails, finish), each with its localised title, its animated elements and its previous/next buttons; the
        /// last one stops, and hides the race's buttons under it while it shows.
        /// </summary>
        static TutorialSlidesManager TutorialSlides(GameObject canvas, params GameObject[] blocked)
        {
            TutorialSlidesManager manager = Singleton<TutorialSlidesManager>(Child(canvas, "Slides", null));
            // what the manager refers to stands on the last slide, not among the slides
            string[] names = { "Wind", "Sails", "Finish" };
            for (int i = 0; i < names.Length; i++)
            {
                GameObject slide = Child(manager.gameObject, names[i], null, typeof(TutorialSlide));
                // the slide's move stays for the next time it is shown
                Set(slide.GetComponent<MoveUIElementTo>(), "m_shouldRemoveComponentOnFinished", false);
                TutorialText(slide, "Title", "Slide" + names[i] + "Title");
                GameObject element = Child(slide, "Element", null, typeof(TutoBumpsAndMove));
                Child(element, "Bump", null, typeof(Bump));
                Set(Child(element, "BumpFromTo", null, typeof(BumpFromTo)).GetComponent<BumpFromTo>(), "m_origScale", Vector3.one);
                if (i == 0) { Set(element.AddComponent<RotateBackAndForth>(), "m_extentsRotation", new Vector3(0f, 0f, 15f)); }
                var loadables = new List<TutoSlideLoadable> { element.GetComponent<TutoBumpsAndMove>() };
                if (i == 0) { loadables.Add(TutoWinds(slide)); }
                if (i == 1) { loadables.AddRange(TutoBoat(slide)); }
                Set(slide.GetComponent<TutorialSlide>(), "m_loadables", loadables.ToArray());
                GameObject nav = Child(slide, "Navigation", null, typeof(TutorialSlideNavigationButtons));
                TutorialSlideNavigationButtons buttons = nav.GetComponent<TutorialSlideNavigationButtons>();
                UnityEngine.Object.DestroyImmediate(Field<MoveUIElementTo>(buttons, "m_slideRootAnim").gameObject);
                UnityEngine.Object.DestroyImmediate(Field<TutorialSlidesManager>(buttons, "m_slidesManager").gameObject);
                Set(buttons, "m_slideRootAnim", slide.GetComponent<MoveUIElementTo>());
                Set(buttons, "m_slidesManager", manager);
                OnTap(Field<ButtonScaleOnMouse>(buttons, "m_btnPrevious").gameObject, manager.Previous);
                OnTap(Field<ButtonScaleOnMouse>(buttons, "m_btnNext").gameObject, manager.Next);
                if (i == names.Length - 1)
                {
                    Set(slide.AddComponent<TutorialBlockingSlide>(), "blockedObjects", blocked);
                    OnTap(Field<ButtonScaleOnMouse>(buttons, "m_btnStop").gameObject, manager.Stop);
                    Field<BtnHelp>(manager, "m_btnHelp").transform.SetParent(Child(slide, "Help", null).transform, false);
                    Field<LocalizedTextEndTutorial>(manager, "m_endTutorialLocalizedTitle").transform.SetParent(slide.transform, false);
                    GameObject showNextTime = Field<GameObject>(manager, "m_showNextTimeContainerGo");
                    showNextTime.name = "ShowNextTime";
                    showNextTime.transform.SetParent(slide.transform, false);
                    ToggleTutorialShowNextTime toggle = Child(showNextTime, "Toggle", null, typeof(ToggleTutorialShowNextTime)).GetComponent<ToggleTutorialShowNextTime>();
                    UnityEngine.Object.DestroyImmediate(Field<ToggleScaleWithIcon>(toggle, "m_toggle").gameObject);
                    Set(toggle, "m_toggle", toggle.GetComponent<ToggleScaleWithIcon>());
                }
                else
                {
                    UnityEngine.Object.DestroyImmediate(Field<ButtonScaleOnMouse>(buttons, "m_btnStop").gameObject);
                }
            }
            return manager;
        }

        /// <summary>The wind slide's field of wind arrows, turning.</summary>
        static TutoSlideLoadable TutoWinds(GameObject slide)
        {
            TutoWindsContainer winds = Child(slide, "Winds", null, typeof(RectTransform), typeof(TutoWindsContainer)).GetComponent<TutoWindsContainer>();
            LobbyField(winds, "m_windPrefab", Resources.Load<GameObject>("Prefabs/Tutorial/TutoWind"));
            Set(winds, "m_numArrowsOnRadius", 6);
            Set(winds, "m_distBetweenArrows", 1200f);
            return winds;
        }

        /// <summary>
        /// The sails slide's boat sailing its course (its dots behind it, its mood at the end, then again), the cursor turning with it
        /// (its heading and sail labels while the boat waits) and the clock whose hands turn while the boat sails.
        /// </summary>
        static TutoSlideLoadable[] TutoBoat(GameObject slide)
        {
            GameObject course = Child(slide, "Course", null, typeof(RectTransform), typeof(TutoBoatAnim));
            TutoBoatAnim boat = course.GetComponent<TutoBoatAnim>();
            GameObject hull = Field<RectTransform>(boat, "m_boatTransform").gameObject;
            hull.name = "Boat";
            Under(hull, Field<Component>(boat, "m_defaultImage"), Field<Component>(boat, "m_brokenImage"));
            TutoBoatMood mood = Child(hull, "Mood", null, typeof(RectTransform), typeof(FadeUI), typeof(Bump), typeof(TutoBoatMood)).GetComponent<TutoBoatMood>();
            Own(mood, "m_bump", mood.GetComponent<Bump>());
            Own(mood, "m_fade", mood.GetComponent<FadeUI>());
            Own(boat, "m_mood", mood);
            LobbyField(boat, "m_dotPrefab", Child(Child(course, "Dots", null), "Dot", null, typeof(RectTransform), typeof(Image)));
            Vector2[] at = { new Vector2(-400f, -200f), new Vector2(0f, 100f), new Vector2(400f, 0f) };
            var waypoints = new RectTransform[at.Length];
            for (int w = 0; w < at.Length; w++)
            {
                waypoints[w] = Child(course, "Waypoint" + (w + 1), null, typeof(RectTransform)).GetComponent<RectTransform>();
                waypoints[w].anchoredPosition = at[w];
            }
            Set(boat, "m_waypointsTransforms", waypoints);
            Set(boat, "m_waitTimeS", 2f);

            TutoCursor cursor = Child(slide, "Cursor", null, typeof(RectTransform), typeof(TutoCursor)).GetComponent<TutoCursor>();
            Own(cursor, "m_boatAnim", boat);
            foreach (string label in new[] { "Heading", "Sail" })
            {
                GameObject go = TutorialText(cursor.gameObject, label, "Cursor" + label);
                LobbyField(cursor, "m_" + label.ToLower() + "LabelGo", go);
                LobbyField(cursor, "m_" + label.ToLower() + "Bump", go.AddComponent<Bump>());
            }

            TutoClock clock = Child(slide, "Clock", null, typeof(RectTransform), typeof(TutoClock)).GetComponent<TutoClock>();
            Own(clock, "m_boatAnim", boat);
            Field<RectTransform>(clock, "m_transformMinutes").name = "Minutes";
            Field<RectTransform>(clock, "m_transformHours").name = "Hours";
            return new TutoSlideLoadable[] { boat, cursor, clock };
        }

        /// <summary>A text of the tutorial showing its key's text in the interface's language (vro.app.tutorial.KEY).</summary>
        static GameObject TutorialText(GameObject parent, string name, string key)
        {
            GameObject go = Child(parent, name, null, typeof(RectTransform), typeof(Text), typeof(TutorialTextKey));
            Set(go.GetComponent<TutorialTextKey>(), "m_textKey", key);
            return go;
        }

        /// <summary>A ButtonScaleOnMouse's click, wired as the scene's persistent listener would be.</summary>
        static void OnTap(GameObject button, UnityEngine.Events.UnityAction action)
        {
            button.GetComponent<ButtonScaleOnMouse>().AddClickListener(action);
        }
    }
}

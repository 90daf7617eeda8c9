using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace GameTests
{
    /// <summary>What the game's scripts rely on from the engine, through first-commit components.</summary>
    public class EngineTests
    {
        public EngineTests() { Engine.Reset(); }

        [Fact]
        public void CoroutineWaitsItsSecondsThenDestroys()
        {
            var go = new GameObject("Doomed");
            go.SetActive(false);
            go.AddComponent<Killer>().killDelay = 2f;
            go.SetActive(true);
            Engine.Run(1.5f);
            Assert.True(go != null);
            Engine.Run(1f);
            Assert.True(go == null);
        }

        [Fact]
        public void FadeRunsToTransparentAndDeactivates()
        {
            var go = new GameObject("Fader");
            go.SetActive(false);
            var fade = go.AddComponent<LoadingFadeIn>();
            fade.startDelay = 0.5f;
            fade.fadeDelay = 1f;
            go.SetActive(true);
            Engine.Run(1f);
            Assert.True(go.activeSelf);
            Assert.InRange(fade.fadingImage.color.a, 0.3f, 0.7f);
            Engine.Run(1f);
            Assert.False(go.activeSelf);
            Assert.False(fade.fadingImage.enabled);
        }

        [Fact]
        public void ClickOnConfirmRunsTheActionAndHides()
        {
            var popup = new GameObject("Popup").AddComponent<PopupWindow>();
            Engine.Step();
            bool confirmed = false;
            popup.Show("Quit the race?", () => confirmed = true);
            Transform question = popup.transform.Find("questionText");
            Assert.Equal("Quit the race?", question.GetComponent<Text>().text);
            Assert.True(popup.transform.Find("popupGameObject").gameObject.activeSelf);

            Assert.True(Input.Click(popup.transform.Find("confirmButton").gameObject));
            Assert.True(confirmed);
            Assert.False(popup.transform.Find("popupGameObject").gameObject.activeSelf);
        }

        [Fact]
        public void ClickOnDisabledButtonDoesNothing()
        {
            var popup = new GameObject("Popup").AddComponent<PopupWindow>();
            Engine.Step();
            bool confirmed = false;
            popup.Show("Quit?", () => confirmed = true);
            GameObject confirm = popup.transform.Find("confirmButton").gameObject;
            confirm.GetComponent<Button>().interactable = false;
            Input.Click(confirm);
            Assert.False(confirmed);
        }

        [Fact]
        public void AnExceptionInATapIsLoggedAndTheLoopGoesOn()
        {
            var logged = new List<string>();
            Application.LogCallback log = (text, stack, type) => { if (type == LogType.Exception) { logged.Add(text); } };
            Application.logMessageReceived += log;
            try
            {
                var go = new GameObject("Doomed");
                go.SetActive(false);
                go.AddComponent<Killer>().killDelay = 1f;
                go.SetActive(true);
                var button = new GameObject("Emblem").AddComponent<Button>();
                button.onClick.AddListener(() => throw new System.ArgumentOutOfRangeException("index"));
                Assert.True(Input.Click(button.gameObject));
                Assert.Contains(logged, l => l.StartsWith("ArgumentOutOfRangeException") && l.Contains("EngineTests"));
                Engine.Run(1.5f);
                Assert.True(go == null);
            }
            finally { Application.logMessageReceived -= log; }
        }

        [Fact]
        public void ARayHitsTheNearerOfTwoCollidersOnTheLayersItsMaskAllows()
        {
            var camera = new GameObject("Camera").AddComponent<Camera>();
            camera.orthographic = true;
            camera.transform.SetPositionAndRotation(new Vector3(0f, 50f, 0f), Quaternion.Euler(90f, 0f, 0f));
            var low = new GameObject("Boat").AddComponent<BoxCollider>();
            var high = new GameObject("Probe").AddComponent<BoxCollider>();
            high.transform.position = new Vector3(0.2f, 20f, 0f);
            high.gameObject.layer = LayerMask.NameToLayer("MapGUITop");
            Ray ray = camera.ScreenPointToRay(camera.WorldToScreenPoint(Vector3.zero));
            RaycastHit hit;
            Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, -1));
            Assert.Same(high, hit.collider);
            Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, 1 << LayerMask.NameToLayer("Default")));
            Assert.Same(low, hit.collider);
            high.transform.position = new Vector3(5f, 20f, 0f);
            Assert.True(Physics.Raycast(ray, out hit, float.PositiveInfinity, -1));
            Assert.Same(low, hit.collider);
        }

        [Fact]
        public void InstantiateCopiesAComponentWithItsOwnChildren()
        {
            var original = new GameObject("Popup").AddComponent<PopupWindow>();
            PopupWindow copy = Object.Instantiate(original);
            Engine.Step();
            copy.Show("Copy only");
            Assert.Equal("Popup(Clone)", copy.name);
            Assert.Equal("Copy only", copy.transform.Find("questionText").GetComponent<Text>().text);
            Assert.Equal("", original.transform.Find("questionText").GetComponent<Text>().text ?? "");
        }
    }
}

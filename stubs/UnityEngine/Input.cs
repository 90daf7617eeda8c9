// Stand-in for UnityEngine.Input (Unity cannot run here): the host drives it. Keys and mouse
// buttons pressed by the host (PressKey, Click, Hold, Drag, Type) are seen by the game on the next frames.
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly HashSet<KeyCode> s_down = new HashSet<KeyCode>();
        static int s_downFrame = -1;

        public static bool GetKeyDown(KeyCode key) { return s_downFrame == Time.frameCount && s_down.Contains(key); }
        public static bool GetKeyUp(KeyCode key) { return false; }
        public static bool GetKey(KeyCode key) { return GetKeyDown(key); }

        /// <summary>Stand-in only: the host presses a key, seen by GetKeyDown during the next frame.</summary>
        public static void PressKey(KeyCode key)
        {
            s_down.Clear();
            s_down.Add(key);
            s_downFrame = Time.frameCount + 1;
            Engine.Step();
        }

        /// <summary>Stand-in only: a tap on an object, delivered as Unity's UI would; false when nothing there handles it.</summary>
        public static bool Click(GameObject go) { return UnityEngine.EventSystems.EventSystem.Tap(go); }
        /// <summary>Stand-in only: a finger held on an object for some simulated seconds; false when nothing there takes it.</summary>
        public static bool Hold(GameObject go, float seconds) { return UnityEngine.EventSystems.EventSystem.Gesture(go, Vector2.zero, seconds); }
        /// <summary>Stand-in only: a finger put on an object and dragged by some screen pixels; false when nothing there takes it.</summary>
        public static bool Drag(GameObject go, Vector2 move) { return UnityEngine.EventSystems.EventSystem.Gesture(go, move, 0f); }
        /// <summary>Stand-in only: typing into an input field and ending the edit; false when the object has none.</summary>
        public static bool Type(GameObject go, string text) { return UnityEngine.UI.InputField.Type(go, text); }
    }
}

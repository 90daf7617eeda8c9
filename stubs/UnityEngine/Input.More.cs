// Stand-in for the rest of UnityEngine.Input (Unity cannot run here): mouse, touches and axes, idle
// until the host or a test sets them with the stand-in-only setters below.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static partial class Input
    {
        static readonly bool[] s_mouseHeld = new bool[3];
        static readonly int[] s_mouseDownFrame = { -1, -1, -1 }, s_mouseUpFrame = { -1, -1, -1 };
        static Touch[] s_touches = new Touch[0];
        static readonly Dictionary<string, float> s_axes = new Dictionary<string, float>();

        /// <summary>A key by Unity's name for it ("a", "space", "escape"...); an unknown name is never down.</summary>
        public static bool GetKeyDown(string name) { return Enum.TryParse(name.Replace(" ", ""), true, out KeyCode key) && GetKeyDown(key); }

        public static Vector3 mousePosition { get; private set; }
        public static bool GetMouseButton(int button) { return s_mouseHeld[button]; }
        public static bool GetMouseButtonDown(int button) { return s_mouseDownFrame[button] == Time.frameCount; }
        public static bool GetMouseButtonUp(int button) { return s_mouseUpFrame[button] == Time.frameCount; }
        public static int touchCount { get { return s_touches.Length; } }
        public static Touch GetTouch(int index) { return s_touches[index]; }
        public static float GetAxis(string axisName) { return s_axes.TryGetValue(axisName, out float v) ? v : 0f; }

        /// <summary>Stand-in only: moves the mouse pointer (screen pixels).</summary>
        public static void MoveMouse(Vector3 position) { mousePosition = position; }
        /// <summary>Stand-in only: presses or releases a mouse button; GetMouseButtonDown/Up see it during the next frame.</summary>
        public static void SetMouseButton(int button, bool down)
        {
            if (s_mouseHeld[button] == down) { return; }
            s_mouseHeld[button] = down;
            if (down) { s_mouseDownFrame[button] = Time.frameCount + 1; } else { s_mouseUpFrame[button] = Time.frameCount + 1; }
        }
        /// <summary>Stand-in only: the fingers on the screen from now on (none: idle).</summary>
        public static void SetTouches(params Touch[] touches) { s_touches = touches ?? new Touch[0]; }
        /// <summary>Stand-in only: an axis' value (e.g. "Mouse ScrollWheel") until set again.</summary>
        public static void SetAxis(string axisName, float value) { s_axes[axisName] = value; }
    }

    public partial struct Touch
    {
        public int fingerId { get; set; }
        public Vector2 position { get; set; }
        public Vector2 deltaPosition { get; set; }
        public TouchPhase phase { get; set; }
    }

    public enum TouchPhase { Began = 0, Moved = 1, Stationary = 2, Ended = 3, Canceled = 4 }
}

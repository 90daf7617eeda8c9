// The host's typed commands: tree, click PATH, type PATH TEXT, wait SECONDS, quit, and what else a
// player's device does: hold PATH SECONDS, drag PATH DX DY, key NAME, network down|up, focus off|on,
// push session-end, push EXTCODE JSON (the server's pushes).
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace Host
{
    public class Commands
    {
        readonly TextWriter m_out;

        public Commands(TextWriter output) { m_out = output; }

        /// <summary>Runs one command line; false when it was quit.</summary>
        public bool Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) { return true; }
            string[] parts = line.Split(new[] { ' ' }, 2);
            string arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "quit": return false;
                case "tree": Tree(); break;
                case "wait":
                    float seconds;
                    if (!float.TryParse(arg, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds)) { m_out.WriteLine("! wait SECONDS"); break; }
                    Engine.Run(seconds);
                    break;
                case "click": Click(arg); break;
                case "type":
                    string[] pt = arg.Split(new[] { ' ' }, 2);
                    Type(pt[0], pt.Length > 1 ? pt[1] : "");
                    break;
                case "hold": Gesture(arg, 1, "hold PATH SECONDS", (go, n) => Input.Hold(go, n[0])); break;
                case "drag": Gesture(arg, 2, "drag PATH DX DY", (go, n) => Input.Drag(go, new Vector2(n[0], n[1]))); break;
                case "key":
                    KeyCode key;
                    if (!Enum.TryParse(arg, true, out key)) { m_out.WriteLine("! no key " + arg); break; }
                    Input.PressKey(key);
                    break;
                case "network":
                    if (arg != "up" && arg != "down") { m_out.WriteLine("! network down|up"); break; }
                    GameSparks.StandIn.Server.SetNetwork(arg == "up");
                    Engine.Step();
                    break;
                case "focus":
                    if (arg != "on" && arg != "off") { m_out.WriteLine("! focus off|on"); break; }
                    // as Unity tells the scripts when the app goes to the background and comes back
                    if (arg == "off") { Engine.SendApplicationMessage("OnApplicationFocus", false); Engine.SendApplicationMessage("OnApplicationPause", true); }
                    else { Engine.SendApplicationMessage("OnApplicationPause", false); Engine.SendApplicationMessage("OnApplicationFocus", true); }
                    Engine.Step();
                    break;
                case "push": Push(arg); break;
                default: m_out.WriteLine("! unknown command: " + parts[0]); break;
            }
            return true;
        }

        /// <summary>Prints the active objects, indented, with the text each shows.</summary>
        public void Tree()
        {
            foreach (GameObject root in Engine.Roots()) { if (root.activeSelf) { Print(root.transform, 0); } }
        }

        void Print(Transform t, int depth)
        {
            string shown = Shown(t.gameObject);
            m_out.WriteLine(new string(' ', depth * 2) + t.name + (shown.Length > 0 ? "  \"" + shown + "\"" : ""));
            foreach (Transform child in t) { if (child.gameObject.activeSelf) { Print(child, depth + 1); } }
        }

        /// <summary>The text an object shows: any component's text property that is set.</summary>
        public static string Shown(GameObject go)
        {
            foreach (Component c in go.GetComponents<Component>())
            {
                PropertyInfo p = c.GetType().GetProperty("text", BindingFlags.Instance | BindingFlags.Public);
                if (p != null && p.PropertyType == typeof(string) && p.GetIndexParameters().Length == 0)
                {
                    string s = p.GetValue(c) as string;
                    if (!string.IsNullOrEmpty(s)) { return s.Replace("\n", "\\n"); }
                }
            }
            return "";
        }

        /// <summary>Finds an active object by its path from a root (Root/Child/...); "Name#2" is the second active
        /// child of that name (copies of a prefab share their name).</summary>
        public static GameObject Resolve(string path)
        {
            Transform found = null;
            foreach (string part in path.Trim('/').Split('/'))
            {
                string name = part;
                int index = 1, hash = part.LastIndexOf('#');
                if (hash > 0 && int.TryParse(part.Substring(hash + 1), out index)) { name = part.Substring(0, hash); }
                int seen = 0;
                Transform next = null;
                IEnumerable candidates = found == null ? (IEnumerable)Engine.Roots().Select(g => g.transform) : found;
                foreach (Transform t in candidates)
                {
                    if (t.name == name && t.gameObject.activeSelf && ++seen == index) { next = t; break; }
                }
                if (next == null) { return null; }
                found = next;
            }
            return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
        }

        void Click(string path)
        {
            GameObject go = Resolve(path);
            if (go == null) { m_out.WriteLine("! no active object at " + path); return; }
            if (!Input.Click(go)) { m_out.WriteLine("! nothing to click at " + path); }
        }

        /// <summary>A gesture on an object: the path, then that many numbers at the end of the line.</summary>
        void Gesture(string arg, int count, string usage, Func<GameObject, float[], bool> gesture)
        {
            string[] words = arg.Split(' ');
            var numbers = new float[count];
            bool ok = words.Length > count;
            for (int i = 0; ok && i < count; i++) { ok = float.TryParse(words[words.Length - count + i], NumberStyles.Float, CultureInfo.InvariantCulture, out numbers[i]); }
            if (!ok) { m_out.WriteLine("! " + usage); return; }
            string path = string.Join(" ", words, 0, words.Length - count);
            GameObject go = Resolve(path);
            if (go == null) { m_out.WriteLine("! no active object at " + path); return; }
            if (!gesture(go, numbers)) { m_out.WriteLine("! nothing takes the pointer at " + path); }
        }

        /// <summary>The server's pushes: "session-end", or a script message's ext code and its data (JSON).</summary>
        void Push(string arg)
        {
            string[] pp = arg.Split(new[] { ' ' }, 2);
            if (pp[0] == "session-end") { GameSparks.StandIn.Server.PushSessionTerminated(); }
            else if (pp[0].Length > 0) { GameSparks.StandIn.Server.PushScriptMessage(pp[0], pp.Length > 1 ? pp[1] : "{}"); }
            else { m_out.WriteLine("! push session-end | push EXTCODE JSON"); return; }
            Engine.Step();
        }

        void Type(string path, string text)
        {
            GameObject go = Resolve(path);
            if (go == null) { m_out.WriteLine("! no active object at " + path); return; }
            if (!Input.Type(go, text)) { m_out.WriteLine("! no input field at " + path); }
        }
    }
}

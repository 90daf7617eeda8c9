// The host's typed commands: tree, click PATH, type PATH TEXT, wait SECONDS, quit.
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

        void Type(string path, string text)
        {
            GameObject go = Resolve(path);
            if (go == null) { m_out.WriteLine("! no active object at " + path); return; }
            if (!Input.Type(go, text)) { m_out.WriteLine("! no input field at " + path); }
        }
    }
}

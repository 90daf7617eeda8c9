// Stand-in for UnityEngine.ColorUtility (Unity cannot run here): colours to and from HTML hex strings.
using System;
using System.Globalization;

namespace UnityEngine
{
    public static partial class ColorUtility
    {
        /// <summary>"RRGGBB" in upper-case hex.</summary>
        public static string ToHtmlStringRGB(Color color)
        {
            Color32 c = color;
            return c.r.ToString("X2") + c.g.ToString("X2") + c.b.ToString("X2");
        }

        /// <summary>Reads "#RGB", "#RGBA", "#RRGGBB" or "#RRGGBBAA" (alpha 1 when left out); false for anything else.</summary>
        public static bool TryParseHtmlString(string htmlString, out Color color)
        {
            color = new Color(0f, 0f, 0f, 1f);
            if (string.IsNullOrEmpty(htmlString) || htmlString[0] != '#') { return false; }
            string hex = htmlString.Substring(1);
            if (hex.Length == 3 || hex.Length == 4)
            {
                string wide = "";
                foreach (char ch in hex) { wide += new string(ch, 2); }
                hex = wide;
            }
            if (hex.Length != 6 && hex.Length != 8) { return false; }
            if (!uint.TryParse(hex, NumberStyles.HexNumber, CultureInfo.InvariantCulture, out uint v)) { return false; }
            if (hex.Length == 6) { v = (v << 8) | 0xFF; }
            color = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
            return true;
        }
    }
}

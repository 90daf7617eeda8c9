// Stand-in for TMPro's TMP_Text, TextMeshPro and TextMeshProUGUI (TextMesh Pro cannot run here): the
// text shown, its colour and size, and the bounds it would take, estimated from its length.
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : Graphic
    {
        public string text { get; set; } = "";
        public float fontSize { get; set; } = 36f;

        /// <summary>About half an em per character and one em per line, centred on the object.</summary>
        public Bounds textBounds
        {
            get
            {
                string[] lines = (text ?? "").Split('\n');
                float width = lines.Max(l => l.Length) * fontSize * 0.5f;
                return new Bounds(Vector3.zero, new Vector3(width, lines.Length * fontSize, 0f));
            }
        }

        /// <summary>The bounds are worked out when read, so there is no mesh to bring up to date.</summary>
        public void ForceMeshUpdate() { }
    }

    public class TextMeshPro : TMP_Text { }
    public class TextMeshProUGUI : TMP_Text { }
}

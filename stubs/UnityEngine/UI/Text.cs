// Stand-in for UnityEngine.UI.Text and its layout enums (Unity cannot run here): the string shown and
// how it is laid out, held and read back.
namespace UnityEngine.UI
{
    public class Text : Graphic
    {
        public string text { get; set; } = "";
        public TextAnchor alignment { get; set; }
        public HorizontalWrapMode horizontalOverflow { get; set; }
    }
}

namespace UnityEngine
{
    public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
    public enum HorizontalWrapMode { Wrap, Overflow }
}

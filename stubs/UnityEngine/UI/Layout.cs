// Stand-in for UnityEngine.UI's layout components (Unity cannot run here): their settings are held and
// read back; no layout is computed, so the rebuild calls change nothing.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class LayoutElement : UIBehaviour
    {
        public float preferredHeight { get; set; } = -1f;
    }

    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, MinSize, PreferredSize }

        public FitMode horizontalFit { get; set; }
        public void SetLayoutVertical() { }
    }

    public class HorizontalLayoutGroup : UIBehaviour
    {
        public void SetLayoutHorizontal() { }
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
    }
}

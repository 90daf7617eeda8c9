// Stand-in for the rest of UnityEngine.RectTransform and for RectTransformUtility (Unity cannot run
// here): the rectangle follows from anchors, size and pivot; a screen point is a world point, as on an
// overlay canvas.
namespace UnityEngine
{
    public sealed partial class RectTransform
    {
        public enum Axis { Horizontal, Vertical }

        /// <summary>The parent's size times the anchors' spread, plus sizeDelta.</summary>
        Vector2 Size
        {
            get
            {
                Vector2 spread = anchorMax - anchorMin;
                Vector2 parentSize = parent is RectTransform p ? p.Size : Vector2.zero;
                return sizeDelta + Vector2.Scale(parentSize, spread);
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = Size;
                return new Rect(-pivot.x * size.x, -pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get { return anchoredPosition - Vector2.Scale(sizeDelta, pivot); }
            set
            {
                Vector2 shift = value - offsetMin;
                sizeDelta -= shift;
                anchoredPosition += Vector2.Scale(shift, Vector2.one - pivot);
            }
        }

        public Vector2 offsetMax
        {
            get { return anchoredPosition + Vector2.Scale(sizeDelta, Vector2.one - pivot); }
            set
            {
                Vector2 shift = value - offsetMax;
                sizeDelta += shift;
                anchoredPosition += Vector2.Scale(shift, pivot);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 d = sizeDelta;
            d[i] = size - (Size[i] - sizeDelta[i]);
            sizeDelta = d;
        }
    }

    public static class RectTransformUtility
    {
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint)
        {
            return rect.rect.Contains(rect.InverseTransformPoint(screenPoint));
        }

        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            localPoint = rect.InverseTransformPoint(screenPoint);
            return true;
        }
    }
}

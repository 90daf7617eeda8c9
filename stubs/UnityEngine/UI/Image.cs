// Stand-in for UnityEngine.UI.Image and RawImage (Unity cannot run here): the sprite or texture shown
// and how it fills, held and read back.
namespace UnityEngine.UI
{
    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        Sprite m_overrideSprite;
        float m_fillAmount = 1f;

        public Sprite sprite { get; set; }
        /// <summary>Shown instead of sprite while set; reads back the sprite shown.</summary>
        public Sprite overrideSprite { get { return m_overrideSprite ? m_overrideSprite : sprite; } set { m_overrideSprite = value; } }
        public Type type { get; set; }
        public float fillAmount { get { return m_fillAmount; } set { m_fillAmount = Mathf.Clamp01(value); } }
        public bool preserveAspect { get; set; }

        /// <summary>Sizes the image to the pixels of the sprite shown (the canvas' 100 pixels a unit), as Unity does.</summary>
        public void SetNativeSize()
        {
            Sprite shown = overrideSprite;
            if (shown == null) { return; }
            float scale = 100f / shown.pixelsPerUnit;
            rectTransform.anchorMax = rectTransform.anchorMin;
            rectTransform.sizeDelta = new Vector2(shown.rect.width * scale, shown.rect.height * scale);
        }
    }

    public class RawImage : Graphic
    {
        public Texture texture { get; set; }
    }
}

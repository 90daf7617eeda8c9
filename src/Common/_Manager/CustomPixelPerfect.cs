/*
 * An alpha-based hit test for a UI Image. It keeps a copy of the sprite texture's pixels and
 * reports whether a pointer or local point lands on a pixel at least as opaque as
 * m_alphaThreshold. Start caches the components and builds the pixel grid. CheckForPointer
 * converts a screen point into the image's local space, and CheckForLocalPosition maps that point
 * to a pixel.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

[RequireComponent(typeof(Image))]
public class CustomPixelPerfect : MonoBehaviour
{
      private Image m_image;

      private int m_width;
      private int m_height;
      private RectTransform m_imageRectTransform;

      [SerializeField] [Range(0,1)] private float m_alphaThreshold = 0.1f;
      private int m_alphaThreshold32 = 25;

      private Color32[,] m_colors = new Color32[0,0];

      void Start()
      {
            m_image = GetComponent<Image>();

            m_imageRectTransform = m_image.GetComponent<RectTransform>();

            // Converts the threshold to 0–255 byte units: 0.1 × 255 = 25.5, floored to 25.
            m_alphaThreshold32 = Mathf.FloorToInt(m_alphaThreshold * 255f);
            RefreshColors();
      }

      /// <summary>
      /// Copies the whole texture into an [x, y] grid. GetPixels32 needs a readable texture and
      /// lists rows from the bottom up, so y grows upward as in local space. Call this again after
      /// changing the sprite.
      /// </summary>
      public void RefreshColors()
      {
            Texture2D tex = m_image.sprite.texture;
            var pix32 = tex.GetPixels32();

            m_width = tex.width;
            m_height = tex.height;

            m_colors = new Color32[m_width, m_height];

            int i = 0;
            for (int y = 0; y < m_height; y++)
            {
                  for (int x = 0; x < m_width; x++)
                  {
                        m_colors[x, y] = pix32[i];
                        ++i;
                  }
            }
      }

      public bool CheckForPointer(PointerEventData eventData)
      {
            Vector2 localPosition;
            if (RectTransformUtility.ScreenPointToLocalPointInRectangle(
                  m_imageRectTransform, 
                  eventData.position,
                  eventData.pressEventCamera,
                  out localPosition) == false)
            {
                  return false;
            }

            return CheckForLocalPosition(localPosition);
      }
      
      public bool CheckForLocalPosition(Vector2 position)
      {
            // Shifts from pivot-relative to bottom-left coordinates, treating one local unit as
            // one texel: with width 100 and pivot 0.5, local x -50 gives 0, while 49.6 rounds to
            // 100 and falls outside.
            int x = Mathf.RoundToInt(position.x + m_width  * m_imageRectTransform.pivot.x);
            int y = Mathf.RoundToInt(position.y + m_height * m_imageRectTransform.pivot.y);
            
            if (x < 0 || x >= m_width)
                  return false;
            
            if (y < 0 || y >= m_height)
                  return false;

            Color32 color = m_colors[x, y];

            return color.a >= m_alphaThreshold32;
      }
}

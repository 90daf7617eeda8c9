/*
 * Extends the scaling button so that setting the label text or color updates the main label and
 * every non-null copy in m_labelsCopy, treating a null copy array as empty.
 */
using UnityEngine;
using UnityEngine.UI;

public class ButtonScaleWithLabel : ButtonScaleOnMouse
{
  [SerializeField]
  protected bool m_shouldClearOnStart;

  [SerializeField]
  protected Text[] m_labelsCopy;

  public override string Label
  {
    get{ return m_label != null ? m_label.text : null; }
    set
    {
      if (m_label != null)
        m_label.text = value;

      int textCount = m_labelsCopy != null ? m_labelsCopy.Length : 0;
      Text text;
      for (int i=0; i<textCount; i++)
      {
        if ((text = m_labelsCopy[i]) == null)
          continue;
        text.text = value;
      }
    }
  }

  public Color TextColor
  {
    get { return m_label != null ? m_label.color : Color.white; }
    set
    {
      if (m_label != null)
        m_label.color = value;

      int textCount = m_labelsCopy != null ? m_labelsCopy.Length : 0;
      Text text;
      for (int i=0; i<textCount; i++)
      {
        if ((text = m_labelsCopy[i]) == null)
          continue;
        text.color = value;
      }
    }
  }

  /// <summary>
  /// Fills m_label from this object or its children when unassigned, because these getters read
  /// m_label directly rather than the lazily looked-up Text.
  /// </summary>
  protected virtual void Start()
  {
    if (m_label == null)
      m_label = GetComponentInChildren<Text>();

    //Clear text for generated buttons
    if (m_shouldClearOnStart == true)
      Label = null;
  }
}

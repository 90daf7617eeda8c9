/*
 * Fits a three-part bubble (top, stretching center, bottom) to its text label, and optionally the
 * bubble's container too. Setting Text calls Refresh. If the component is not active and enabled,
 * the work is deferred through a flag and runs on the next OnEnable.
 */
using UnityEngine;
using UnityEngine.UI;

public class BubbleVerticalResizable : MonoBehaviour
{
    [SerializeField] RectTransform m_topImageTransform;
    [SerializeField] RectTransform m_centerImageTransform;
    [SerializeField] RectTransform m_botImageTransform;
    [SerializeField] Text m_label;
    [SerializeField] RectTransform m_containerTransform;
    [SerializeField] float m_containerMargin = 2f;

    /// <summary>
    /// Set when Refresh is called while inactive; OnEnable clears it and runs the pending refresh.
    /// </summary>
    private bool m_hasPushedRefresh;
    private string m_text;

    public string Text
    {
        get { return m_text; }
        set
        {
            m_text = value;
            Refresh();
        }
    }

    void OnEnable()
    {
        if (m_hasPushedRefresh)
        {
            m_hasPushedRefresh = false;
            Refresh();
        }
    }

    public void Refresh()
    {
        if (!isActiveAndEnabled)
        {
            m_hasPushedRefresh = true;
            return;
        }

        _Refresh();
    }

    private void _Refresh()
    {
        m_label.text = m_text;
        RectTransform labelTransform = m_label.GetComponent<RectTransform>();

        // Recomputes the label's layout now, so its sizeDelta reflects the new text before it is
        // read below.
        m_label.GetComponent<ContentSizeFitter>().SetLayoutVertical();
        LayoutRebuilder.ForceRebuildLayoutImmediate(labelTransform);

        // The center stretches to the label's height, and the bottom sits directly under it. For
        // example, a center at y=-20 with height 50 places the bottom at y=-70.
        m_centerImageTransform.sizeDelta = new Vector2(m_centerImageTransform.sizeDelta.x, labelTransform.sizeDelta.y);
        m_botImageTransform.anchoredPosition = new Vector2(m_botImageTransform.anchoredPosition.x, m_centerImageTransform.anchoredPosition.y - m_centerImageTransform.sizeDelta.y);

        if (m_containerTransform == null)
        {
            return;
        }

        // The container height adds all three pieces plus a margin on each side. For example,
        // 10+50+10 with a margin of 2 gives 74.
        m_containerTransform.sizeDelta = new Vector2(
            m_containerTransform.sizeDelta.x,
            m_topImageTransform.sizeDelta.y + m_centerImageTransform.sizeDelta.y + m_botImageTransform.sizeDelta.y + 2 * m_containerMargin
        );
    }
}

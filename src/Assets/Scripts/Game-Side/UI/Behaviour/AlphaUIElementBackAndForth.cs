using UnityEngine;
using UnityEngine.UI;

// Shows then hides a label, back and forth: two labels in opposite phase
// (race title / skippers count of a race card) take turns on one spot
[RequireComponent(typeof(Text))]
public class AlphaUIElementBackAndForth : MonoBehaviour
{
    [SerializeField] private float m_shownTimeS = 3f;
    [SerializeField] private float m_fadeTimeS = 0.5f;
    [SerializeField] private bool m_isShownFirst = true;   // false: opposite phase

    private Text m_label;
    private float m_timeS = 0f;

    private void Awake()
    {
        m_label = GetComponent<Text>();
    }

    private void Update()
    {
        m_timeS += Time.deltaTime;
        _ApplyAlpha();
    }

    // Restarts from the first phase, so labels started together stay in turn
    public void Init()
    {
        m_timeS = 0f;
        _ApplyAlpha();
    }

    private void _ApplyAlpha()
    {
        if (m_label == null)
        {
            return;
        }

        float halfPeriod = m_shownTimeS + m_fadeTimeS;
        float t = (m_timeS + (m_isShownFirst ? 0f : halfPeriod)) % (2f * halfPeriod);

        float alpha;
        if (t < m_shownTimeS)
        {
            alpha = 1f;
        }
        else if (t < halfPeriod)
        {
            alpha = 1f - (t - m_shownTimeS) / m_fadeTimeS;
        }
        else if (t < halfPeriod + m_shownTimeS)
        {
            alpha = 0f;
        }
        else
        {
            alpha = (t - halfPeriod - m_shownTimeS) / m_fadeTimeS;
        }

        Color color = m_label.color;
        color.a = Mathf.Clamp01(alpha);
        m_label.color = color;
    }
}

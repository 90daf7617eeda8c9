/*
 * Makes the bump's rest scale the serialized m_origScale rather than the object's current scale,
 * and re-applies it to the RectTransform on every later setup.
 */
using UnityEngine;

public class BumpFromTo : Bump
{
    [SerializeField]
    private Vector3 m_origScale;

    protected override bool _Setup()
    {
        if (!m_isSetup)
        {
            m_rectTransform = GetComponent<RectTransform>();
            m_initScale = m_origScale;
            m_isSetup = true;
            return true;
        }
        m_rectTransform.localScale = (m_initScale = m_origScale);
        return false;
    }
}

/*
 * Exposes the x of the panel's left edge: anchored x 500 minus width 140 gives 360.
 */
using UnityEngine;

public class RightMenu : MonoBehaviour
{
    [SerializeField]
    private RectTransform m_rectTransform;

    [SerializeField]
    private float m_width = 140.0f;

    public float LeftPosX { get { return m_rectTransform.anchoredPosition.x - m_width; }}

}

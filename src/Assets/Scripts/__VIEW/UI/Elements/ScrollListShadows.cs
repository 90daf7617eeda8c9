/*
 * Shows two shadow images at the ends of a ScrollRect only while content lies beyond that end. The
 * left or bottom image shows when the normalized position is above 0.01, and the right or top one
 * when it is below 0.99. OnScrollMove ignores its argument and reads the position from
 * m_scrollRect. Start calls it once, and it toggles either Image.enabled or the images'
 * GameObjects. Setting IsActivated to false applies one last update through Image.enabled, then
 * freezes the shadows.
 */
using UnityEngine;
using UnityEngine.UI;

public class ScrollListShadows : MonoBehaviour
{
	public bool IsVertical;
	public bool ShouldUseGameObjectActivation;
	[SerializeField]
	private ScrollRect m_scrollRect;
	[SerializeField]
	private Image m_leftOrBottom;
	[SerializeField]
	private Image m_rightOrTop;
	private bool m_isActivated = true;
	public bool IsActivated
	{
		get
		{
			return m_isActivated;
		}
		set
		{
			if (m_isActivated == value)
			{
				return;
			}
			m_isActivated = value;
			if (!value)
			{
				if (IsVertical)
				{
					// For example, at 1.0 only the bottom shadow is enabled, and at 0.5 both are.
					m_leftOrBottom.enabled = m_scrollRect.verticalNormalizedPosition > 0.01f;
					m_rightOrTop.enabled = m_scrollRect.verticalNormalizedPosition < 0.99f;
				}
				else
				{
					m_leftOrBottom.enabled = m_scrollRect.horizontalNormalizedPosition > 0.01f;
					m_rightOrTop.enabled = m_scrollRect.horizontalNormalizedPosition < 0.99f;
				}
			}
		}
	}
	private void Start()
	{
		OnScrollMove(Vector2.zero);
	}
	public void OnScrollMove(Vector2 pos)
	{
		// While deactivated the shadows keep whatever state they last had.
		if (!IsActivated)
		{
			return;
		}
		if (IsVertical)
		{
			// This path toggles whole GameObjects, so any children of the images are hidden too.
			if (ShouldUseGameObjectActivation)
			{
				m_leftOrBottom.gameObject.SetActive(m_scrollRect.verticalNormalizedPosition > 0.01f);
				m_rightOrTop.gameObject.SetActive(m_scrollRect.verticalNormalizedPosition < 0.99f);
			}
			else
			{
				m_leftOrBottom.enabled = m_scrollRect.verticalNormalizedPosition > 0.01f;
				m_rightOrTop.enabled = m_scrollRect.verticalNormalizedPosition < 0.99f;
			}
			return;
		}
		if (ShouldUseGameObjectActivation)
		{
			m_leftOrBottom.gameObject.SetActive(m_scrollRect.horizontalNormalizedPosition > 0.01f);
			m_rightOrTop.gameObject.SetActive(m_scrollRect.horizontalNormalizedPosition < 0.99f);
		}
		else
		{
			m_leftOrBottom.enabled = m_scrollRect.horizontalNormalizedPosition > 0.01f;
			m_rightOrTop.enabled = m_scrollRect.horizontalNormalizedPosition < 0.99f;
		}
	}
}

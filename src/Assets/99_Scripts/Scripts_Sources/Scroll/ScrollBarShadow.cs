/*
 * Moves a shadow image vertically to follow a slider value, optionally taking the travel height
 * from another RectTransform.
 */
using UnityEngine;

public class ScrollBarShadow : MonoBehaviour
{
	[SerializeField]
	private RectTransform m_shadowImageRectTransform;

	[SerializeField]
	private float m_heightCourse;

	[SerializeField]
	private RectTransform m_optionalRectTransformHeightCourseToFollow;

	[SerializeField]
	private float m_startPositionY;

	private void Awake()
	{
		m_startPositionY = 0f;
	}

	public void OnSlideValueChange(float value)
	{
		if (m_optionalRectTransformHeightCourseToFollow != null)
		{
			m_heightCourse = m_optionalRectTransformHeightCourseToFollow.rect.height;
		}
		// Works out y = start - (course + start) * (1 - value) and keeps x; with start 0 and
		// course 200, value 1 gives 0, value 0.25 gives -150 and value 0 gives -200.
		m_shadowImageRectTransform.anchoredPosition = new Vector2(m_shadowImageRectTransform.anchoredPosition.x, m_startPositionY - (m_heightCourse + m_startPositionY) * (1f - value));
	}
}

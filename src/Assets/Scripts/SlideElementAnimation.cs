/*
 * Slides a UI element in from one screen width off to the side each time it is enabled, easing
 * toward anchored position zero.
 */
using UnityEngine;

public class SlideElementAnimation : MonoBehaviour
{

	Vector2 m_startPosition;
	RectTransform m_rectTransform;

	[SerializeField] bool m_comesFromTheRight = true;
	[Range(0.1f, 30f)]
	[SerializeField] float m_speedFactor = 6f;

	void Start()
	{
		m_rectTransform = GetComponent<RectTransform>();
	}

	void Update () {
		Vector2 position = m_rectTransform.anchoredPosition;
		Vector2 target = new Vector2(0, 0);
		if(Mathf.Abs(position.x - target.x) < 1.5f)
		{
			m_rectTransform.anchoredPosition = target;
			return;
		}
		// Each frame covers a fraction deltaTime times m_speedFactor of the gap, for example 0.1
		// at 60 fps with a factor of 6; within 1.5 units it snaps into place.
		m_rectTransform.anchoredPosition = Vector2.Lerp(position, target, Time.deltaTime * m_speedFactor);
	}

	void OnEnable()
	{
		if(m_rectTransform == null)
		{
			m_rectTransform = GetComponent<RectTransform>();
		}

		if(m_comesFromTheRight)
		{
			m_rectTransform.anchoredPosition = new Vector2(Screen.width, 0);
		}
		else
		{
			m_rectTransform.anchoredPosition = new Vector2(-Screen.width, 0);
		}
	}
}

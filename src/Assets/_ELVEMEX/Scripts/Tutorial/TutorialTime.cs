/*
 * Drives the clock label from start values once ShouldRun is set, wrapping hours at 24 and minutes
 * at 60.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialTime : Singleton<TutorialTime>
{
	private const string format = "{0}:{1}";

	public bool ShouldRun;

	[SerializeField]
	private float m_startMinutes;

	[SerializeField]
	private Text m_label;

	[SerializeField]
	private float m_startHours = 10f;

	[SerializeField]
	private float m_speed = 10f;

	private float m_hours;

	private float m_minutes;

	protected override void OnAwake()
	{
		base.OnAwake();
		// The assignments inside the call seed both counters and the first label text in one step.
		m_label.text = string.Format("{0}:{1}", VRStringUtils.FloatToString(m_hours = m_startHours, 0u, 2u), VRStringUtils.FloatToString(m_minutes = m_startMinutes, 0u, 2u));
	}

	private void Update()
	{
		if (ShouldRun)
		{
			// m_speed is clock hours per real second. At the default of 10 and a 0.02 s frame,
			// hours gain 0.2 and minutes gain 12.
			float num = Time.deltaTime * m_speed;
			m_hours += num;
			m_minutes += num * 60f;
			// Each value wraps on its own. For example, 23.9 + 0.2 hours becomes 0.1, and 59 + 12
			// minutes becomes 11.
			m_hours %= 24f;
			m_minutes %= 60f;
			m_label.text = string.Format("{0}:{1}", VRStringUtils.FloatToString(m_hours, 0u, 2u), VRStringUtils.FloatToString(m_minutes, 0u, 2u));
		}
	}
}

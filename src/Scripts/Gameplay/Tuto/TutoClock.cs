using UnityEngine;

/// <summary>
/// TutoClock animates 2 hands, a minute hand and an hour hand.
/// </summary>
public class TutoClock : TutoSlideLoadable
{
	#region Serialized
	[SerializeField] private TutoBoatAnim m_boatAnim;					// Gives the waiting state of the boat.
	[SerializeField] private RectTransform m_transformMinutes; 			// Reference to the hand which represents the minutes. SHOULD BE THE FIRST CHILD.
	[SerializeField] private RectTransform m_transformHours; 			// Reference to the hand which represents the hours. SHOULD BE THE SECOND CHILD.

	[SerializeField] private float m_rotationSpeed = 20f; 				// Animation speed.
	#endregion
	#region System
	private bool m_wasWaiting; 											// Whether the boat was waiting in the previous update.
	private Vector3 m_eulerRotationMinutes = Vector3.zero; 				// Vector to store the minute's euler rotation.
	private Vector3 m_eulerRotationHours = Vector3.zero; 				// Vector to store the hour's euler rotation.
	#endregion
	#region Monobehaviour
	protected override void OnDisable()
	{
		_ResetRotation();
		base.OnDisable();
	}
	#endregion

	#region MonoBehaviour
	private void Update()
	{
		if (!m_isStarted) {
			return;
		}

		if (m_boatAnim.IsWaiting) {
			m_wasWaiting = true;
			return;
		}
		if (m_wasWaiting) {
			_ResetRotation();
		}
		m_wasWaiting = false;
		m_eulerRotationHours.z -= Time.deltaTime * m_rotationSpeed;
		m_eulerRotationMinutes.z -= Time.deltaTime * m_rotationSpeed * 60f;

		while (m_eulerRotationHours.z <= -360f) {
			m_eulerRotationHours.z += 360f;
		}
		while (m_eulerRotationMinutes.z <= -360f) {
			m_eulerRotationMinutes.z += 360f;
		}
		_TransformHours.localEulerAngles = m_eulerRotationHours;
		_TransformMinutes.localEulerAngles = m_eulerRotationMinutes;
	}
	#endregion

	#region TutoPart
	/// <summary>
	/// Play this instance.
	/// </summary>
	public override void Play()
	{
		m_wasWaiting = false;
		_ResetRotation();
		base.Play();
	}

	/// <summary>
	/// Stop this instance.
	/// </summary>
	public override void Stop()
	{
		m_wasWaiting = false;
		base.Stop();
	}
	#endregion

	#region Private methods
	private void _ResetRotation()
	{
		m_eulerRotationMinutes.z = m_eulerRotationHours.z = 0f;
		_TransformHours.localEulerAngles = m_eulerRotationHours;
		_TransformMinutes.localEulerAngles = m_eulerRotationMinutes;
	}
	private RectTransform _TransformMinutes
	{
		get
		{
			if (m_transformMinutes == null) {
				m_transformMinutes = transform.GetChild (0).GetComponent<RectTransform> ();
			}
			return m_transformMinutes;
		}
	}
	private RectTransform _TransformHours
	{
		get
		{
			if (m_transformHours == null) {
				m_transformHours = transform.GetChild (1).GetComponent<RectTransform> ();
			}
			return m_transformHours;
		}
	}
	#endregion
}

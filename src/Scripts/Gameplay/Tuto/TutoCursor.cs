using UnityEngine;
using System.Collections.Generic;
using System;

/// <summary>
/// Tuto cursor.
/// </summary>
public class TutoCursor : TutoSlideLoadable
{
	#region Serialized
	[SerializeField] private TutoBoatAnim m_boatAnim; 					
	[SerializeField] private GameObject m_headingLabelGo; 				
	[SerializeField] private GameObject m_sailLabelGo; 					
	[SerializeField] private Bump m_headingBump; 						
	[SerializeField] private Bump m_sailBump; 							
	#endregion
	[SerializeField] private float m_rotationSpeed = 10f; 				// Speed used to reach target rotation.

	#region System
	private RectTransform m_rectTransform; 								// Transform of the parent gameobject.
	private bool m_wasWaiting; 											// Whether the boat was waiting in the previous update.
	private Vector3 m_startEulerRotation = Vector3.zero;				// Initial euler rotation.
	private Vector3 m_eulerRotation = Vector3.zero; 					// Current euler rotation.
	#endregion
	#region Monobehaviour
	protected override void OnDisable()
	{
		StopCoroutine("_ShowLabels");
		m_headingLabelGo.SetActive(false);
		m_sailLabelGo.SetActive(false);
		m_sailBump.IsEnabled = false;
		m_headingBump.IsEnabled = false;
		base.OnDisable();
	}

	private void Start()
	{
		// The following is managed in update until the boat is waiting.
		m_rectTransform = GetComponent<RectTransform>();
		m_headingLabelGo.SetActive(false);
		m_sailLabelGo.SetActive(false);
		m_sailBump.IsEnabled = false;
		m_headingBump.IsEnabled = false;
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Stops the cursor.
	/// </summary>
	public override void Stop()
	{
		StopCoroutine("_ShowLabels");
		m_wasWaiting = false;
		base.Stop();
	}
	#endregion

	#region MonoBehaviour
	private void Update()
	{
		if (!m_isStarted) {
			return;
		}

		// Update euler angles
		if (m_eulerRotation.z != m_boatAnim.EulerRotation.z) {
			// Lerp from current rotation to new rotation.
			m_eulerRotation.z = Mathf.Lerp (m_eulerRotation.z, m_boatAnim.EulerRotation.z, Time.deltaTime * m_rotationSpeed);
			m_rectTransform.localEulerAngles = m_eulerRotation;
		}

		// Adapt labels' fading.
		if (m_boatAnim.IsWaiting) {
			if (!m_wasWaiting) {
				// Show the labels.
				StartCoroutine("_ShowLabels");
			}
			m_wasWaiting = true;
		} else {
			if (m_wasWaiting) {
				// Hide labels an reset rotation when no longer waiting.
				m_headingLabelGo.SetActive(false);
				m_sailLabelGo.SetActive(false);
				m_sailBump.IsEnabled = false;
				m_headingBump.IsEnabled = false;
				m_eulerRotation.z = m_startEulerRotation.z;
				m_rectTransform.localEulerAngles = m_eulerRotation;
			}
			m_wasWaiting = false;
		}
	}
	#endregion

	#region TutoAnim
	public override void Play()
	{
		StopCoroutine("_ShowLabels");
		m_headingLabelGo.SetActive(false);
		m_sailLabelGo.SetActive(false);
		m_sailBump.IsEnabled = false;
		m_headingBump.IsEnabled = false;
		m_wasWaiting = false;
		m_eulerRotation.z = m_startEulerRotation.z;
		m_rectTransform.localEulerAngles = m_eulerRotation;
		base.Play();
	}
	protected override System.Collections.IEnumerator _Load (System.Action callback)
	{
		yield return new WaitUntil( () => { return m_boatAnim.IsLoaded; });
		m_eulerRotation.z = m_startEulerRotation.z = m_boatAnim.EulerRotation.z;
		m_rectTransform.localEulerAngles = m_eulerRotation;
		yield return StartCoroutine(base._Load(callback));
	}
	#endregion

	#region Private methods
	private System.Collections.IEnumerator _ShowLabels()
	{
		m_headingLabelGo.SetActive(true);
		m_headingBump.IsEnabled = true;
		yield return new WaitForSeconds(0.5f);
		m_sailLabelGo.SetActive (true);
		m_sailBump.IsEnabled = true;
	}
	#endregion
}

/*
 * Spins a UI Image about its z axis every frame and can restore the rotation it had when last
 * enabled.
 */
using UnityEngine;
using UnityEngine.UI;

public class AutoRotateImage : MonoBehaviour
{
	public bool ShouldResetOnDisable = false;
	public float Speed = 120f;

	public Quaternion m_startRotation;
	
	[SerializeField] private Image m_image = null;

	private void OnEnable()
	{
		if (m_image == null)
		{
			m_image = GetComponent<Image>();
		}
		// This is captured on each enable, so a reset returns to the rotation from the latest
		// enable.
		m_startRotation = m_image.rectTransform.rotation;
	}

	private void OnDisable()
	{
		if (ShouldResetOnDisable)
		{
			m_image.rectTransform.rotation = m_startRotation;
		}
	}

	private void Update()
	{
		m_image.rectTransform.Rotate(Vector3.forward * Time.deltaTime * Speed);
	}
}

using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.UI;
using System;

/// <summary>
/// Generates random winds, with certain orientation constraints.
/// </summary>
public class TutoWindsContainer : TutoSlideLoadable
{
	#region Serialized
	[SerializeField] private GameObject m_windPrefab; 				// Reference to the wind prefab.
	[SerializeField] private float m_rotSpeed = 1f; 				// Speed of the animation.
	[SerializeField] private float m_distBetweenArrows = 120f; 		// Minimum distance between arrows.
	[SerializeField] private int m_numArrowsOnRadius = 50; 			// Number of arrows in width, should be twice the number of arrows in the height.
	#endregion

	#region System
	private List<Image> m_arrowsImages = new List<Image>(); 		// List of image arrows instantiated.
	private RectTransform m_transform; 								// Transform of the arrows container.
	private Vector2 m_refResolution; 								// Resolution from the design.
	private CanvasGroup m_canvasGroup; 								// Reference to the canvas group to handle the alpha.

	private Vector3 m_currentRotation = Vector3.zero; 				// Current rotation for the arrows container.
	private bool m_isLoading;										// Whether the window is loading or not.
	#endregion

	private CanvasGroup _CanvasGroup
	{
		get
		{
			if (m_canvasGroup == null) {
				m_canvasGroup = gameObject.GetOrAddComponent<CanvasGroup> ();
			}
			return m_canvasGroup;
		}
	}

	#region Monobehaviour
	private void Update()
	{
		if (!m_isStarted) {
			return;
		}

		// Dont do anything until the arrow are fully generated.
		if (!IsLoaded) {
			return;
		}
		float angleToAdd = m_rotSpeed * Time.deltaTime;
		m_currentRotation.z -= angleToAdd;

		while (m_currentRotation.z < -45f) {
			m_currentRotation.z += 45f;
		}
		m_transform.localEulerAngles = m_currentRotation;

		// Gives the fading to spread the 2 passes
		if (m_currentRotation.z > -5f) {
			_CanvasGroup.alpha = m_currentRotation.z * -0.2f;
		} else if (m_currentRotation.z < -40f) {
			_CanvasGroup.alpha = 1f + (m_currentRotation.z + 40f) * 0.2f;
		} else if (_CanvasGroup.alpha != 1f){ // fade Should only happen when over the threshold of 0.2f
			_CanvasGroup.alpha = 1f;
		}
	}
	#endregion

	#region Public methods
	/// <summary>
	/// Start the generation of the arrows. Calls a coroutine.
	/// </summary>
	/// <param name="callback">Action to execute when loaded.</param>
	public override void Load (Action callback = null)
	{
		if (!m_isLoading) {
			StartCoroutine (_Load(callback));
		}
	}
	/// <summary>
	/// Stop the loading and the animation of the arrows.
	/// </summary>
	public override void Stop()
	{
		m_isLoading = false;
		StopAllCoroutines();
		base.Stop();
	}
	#endregion

	#region Private methods
	/// <summary>
	/// Generates a certain amount of wind arrows.
	/// </summary>
	/// <param name="callback">Action to execute when loaded.</param>
	protected override IEnumerator _Load(Action callback = null)
	{
		_CanvasGroup.alpha = 0f;
		_CanvasGroup.blocksRaycasts = false;
		_CanvasGroup.interactable = false;
		m_currentRotation.z = 0f;
		if (m_transform == null) {
			m_transform = GetComponent<RectTransform> ();
		}
		m_transform.localEulerAngles = m_currentRotation;

		// Make sure we do not instantiate the arrow a second time.
		if (IsLoaded) {
			yield return null;
			if (callback != null) {
				callback ();
			}
			yield break;
		}

		m_isLoading = true;
		// We need to retrieve the resolution to match the radius and the width.
		m_refResolution = GetComponentInParent<CanvasScaler> ().referenceResolution;
		m_transform.anchoredPosition = new Vector2 (-m_refResolution.x * 0.5f, m_refResolution.magnitude * 2f);

		// We need to create concentric circles of wind. From the furthest to the closest.
		// We therefore iinitialize the furthest distance to the center
		float currRadius = m_refResolution.magnitude * 2f;
		float radiusStep = currRadius / m_numArrowsOnRadius;
		
		// We define the start angle to be -22.5 degrees.
		float startAngle = -22.5f * Mathf.Deg2Rad;
		float currAngle = startAngle;

		int numArrowsOnRadius = Mathf.FloorToInt(m_numArrowsOnRadius / 3f);

		// An in a for loop, we iterate through the 1/3 of the max limit of numArrowsOnPerimeter
		float distBetweenArrows = m_distBetweenArrows;
		float distStep = distBetweenArrows / numArrowsOnRadius;
		for (int i = 0; i < numArrowsOnRadius; i++)
		{
			// We calculate the number of arrows we can put on a perimeter
			// Knowing the width of the arrow and the distance between each arrow.
			int numArrows = Mathf.RoundToInt(currRadius * 2f * Mathf.PI / distBetweenArrows);
			
			// We de facto only need to calculate for a quarter of a disk.
			numArrows /= 4;

			// We calculate the angle step
			float angleStep = 90f / numArrows * Mathf.Deg2Rad;

			// We iterate through 90 degrees max by calculating the angle step.
			for (int j = 0; j < numArrows; j++)
			{
				// We can add some variations on the currRadius for better viusal cohesion.
				float modifiedRadius = currRadius - UnityEngine.Random.Range (0f, radiusStep * 0.5f);

				// We instantiate the arrow.
				GameObject windGo = Instantiate (m_windPrefab);
				RectTransform windTransform = windGo.GetComponent<RectTransform>();
				windTransform.SetParent(m_transform, false);
				windTransform.anchoredPosition =
					new Vector2(
						Mathf.Cos(currAngle) * modifiedRadius,
						Mathf.Sin(currAngle) * modifiedRadius
					);
				windTransform.localEulerAngles = new Vector3 (0f, 0f, currAngle * Mathf.Rad2Deg + 180f);
				var image = windGo.GetComponent<Image> ();
				image = windGo.GetComponent<Image> ();
				image.color = new Color (1f, 1f, 1f, UnityEngine.Random.Range (0.1f, 0.8f));
				m_arrowsImages.Add (image);

				// We iterate through the angles
				currAngle -= angleStep;
			}
			// We reset the angle
			currAngle = startAngle;

			// We iterate through the radius.
			currRadius -= radiusStep;
			distBetweenArrows -= distStep;

			yield return null;
		}
		yield return null;
		IsLoaded = true;
		m_isLoading = false;
		if (callback != null) {
			callback ();
		}
	}
	#endregion
}

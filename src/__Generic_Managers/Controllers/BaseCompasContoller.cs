/*
 * A generic singleton base for a circular heading dial. Pointer down, when it passes the
 * pixel-perfect check, enters Down and records the angle between the press and the cursor head.
 * Update switches to Drag once the pointer moves past the threshold, then turns the pointer's
 * angle around the cursor into a heading. A release without a drag nudges the heading one degree
 * toward the pressed side. The AngleDegrees setter stores the clamped angle, updates the label and
 * cursor rotation, and plays a rate-limited tap sound.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

[RequireComponent(typeof(CustomPixelPerfect))]
public class BaseCompasContoller<T> : Singleton<T>, IPointerDownHandler, IPointerUpHandler where T : Singleton<T>
{
	[SerializeField]
	protected Transform m_cursorTransform;
	[SerializeField]
	protected Transform m_cursorHeadTransform;
	[SerializeField]
	protected Text m_labelHeading;
	[SerializeField]
	protected FadeOutToDeactivate m_iconHeading;
	[SerializeField]
	protected FadeOutToDeactivate m_iconHeadingValidated;
	[SerializeField]
	protected float m_dragMoveThreshold = 0.1f;
	[SerializeField]
	protected CanvasGroup m_canvasGroup;
	[SerializeField]
	protected Transform m_leftArrowContainerTransform;
	[SerializeField]
	protected Transform m_rightArrowContainerTransform;
	[SerializeField]
	protected bool m_isEnabled;
	[SerializeField]
	protected bool m_shouldCheckAngleDegrees = true;
	[SerializeField]
	protected Vector3 m_arrowDownScale = new Vector3(0.9f, 0.9f, 1.0f);
	[SerializeField]
	protected float m_minDelayBetweenSoundS = 0.1f;
	/// <summary>
	/// A countdown. A sound may play only when it is at or below zero, each sound adds
	/// m_minDelayBetweenSoundS, and OnDisable resets it.
	/// </summary>
	private float m_remainingDelayBetweenSoundS;

	public virtual bool IsEnabled
	{
		get
		{
			return m_isEnabled;
		}
		set
		{
			bool prevVal = m_isEnabled;
			m_isEnabled = value;

			m_canvasGroup.alpha = value ? 1.0f : 0.5f;
			m_canvasGroup.blocksRaycasts = value;
			m_canvasGroup.interactable = value;

			// A real change cancels any press or drag and restores the arrow scale.
			if (prevVal != value)
			{
				m_currState = CompassState.Up;

				m_leftArrowContainerTransform.localScale = Vector3.one;
				m_rightArrowContainerTransform.localScale = Vector3.one;
			}
		}
	}

	protected CustomPixelPerfect m_pixelPerfectChecker;
	protected float m_angleDegrees;
	public virtual float AngleDegrees
	{
		get
		{
			return m_angleDegrees;
		}
		set
		{
			float newAngle = value;
			// Subclasses can turn this check off and do their own comparison.
			if (m_shouldCheckAngleDegrees && m_angleDegrees == value)
				return;

			// Compares truncated whole degrees. Moving from 12.3 to 12.9 plays nothing, while
			// moving from 12.9 to 13.1 plays the tap.
			if (m_remainingDelayBetweenSoundS <= 0.0f && (int)newAngle != (int)m_angleDegrees && SoundsManager.Instance != null)
			{
				SoundsManager.Instance.TryPlaySound(SoundAction.tap);
				m_remainingDelayBetweenSoundS += m_minDelayBetweenSoundS;
			}

			m_angleDegrees = MathsUtils.ClampAngle360(value);

			// The label and cursor use the raw value rather than the clamped one. The negative z
			// turns the cursor clockwise as the heading grows.
			m_labelHeading.text = string.Format("{0}°", VRStringUtils.FloatToString(newAngle, 0));
			m_angleDegreesOut.z = -newAngle;
			m_cursorTransform.eulerAngles = m_angleDegreesOut;
		}
	}
	protected float m_angleOffset;

	protected CompassState m_currState;
	protected Vector3 m_pointerStartDragPosition;
	protected bool m_hasSoundBeenPlayed;
	protected Vector3 m_angleDegreesOut = Vector3.zero;

	protected override void OnAwake()
	{
		if (m_canvasGroup == null)
		{
			// Falls back to the parent's CanvasGroup and adds one if there is none. IsEnabled is
			// applied again only to a newly added group.
			m_canvasGroup = transform.parent.GetComponent<CanvasGroup>();
			if (m_canvasGroup == null)
			{
				m_canvasGroup = transform.parent.gameObject.AddComponent<CanvasGroup>();

				IsEnabled = m_isEnabled;
			}
		}

		m_pixelPerfectChecker = GetComponent<CustomPixelPerfect>();
	}

	void OnDisable()
	{
		m_remainingDelayBetweenSoundS = 0;
	}

	public virtual void Update()
	{
		if(m_remainingDelayBetweenSoundS > 0.0f)
		{
			m_remainingDelayBetweenSoundS -= Time.deltaTime;
		}
		if (m_currState == CompassState.Up)
			return;

		if (m_currState == CompassState.Down)
		{
			Vector3 dragDelta = Input.mousePosition - m_pointerStartDragPosition;

			// Both axes must pass the threshold, so a purely horizontal or purely vertical move
			// stays in Down.
			if (Mathf.Abs(dragDelta.x) >= m_dragMoveThreshold && Mathf.Abs(dragDelta.y) >= m_dragMoveThreshold)
			{
				m_currState = CompassState.Drag;

				m_leftArrowContainerTransform.localScale = Vector3.one;
				m_rightArrowContainerTransform.localScale = Vector3.one;
			}
			else
			{
				return;
			}
		}

		Vector3 mouseDirection = Input.mousePosition - m_cursorTransform.position;
		// Takes the pointer's atan2 angle in whole degrees, subtracts 90 so that straight up is 0,
		// then subtracts the grab offset. With no offset, a pointer to the right gives -90, which
		// maps to heading 90, and a pointer to the left gives 90, which maps to 270.
		float angle = (Mathf.Round(Mathf.Atan2(mouseDirection.y, mouseDirection.x) * 180.0f / Mathf.PI) - 90.0f) - m_angleOffset;

		AngleDegrees = (-270.0f <= angle && angle <= 0.0f) ? -angle : 360.0f - angle;
	}

	public virtual void OnPointerDown(PointerEventData eventData)
	{
		if (!m_pixelPerfectChecker.CheckForPointer(eventData))
		{
			return;
		}

		m_pointerStartDragPosition = Input.mousePosition;
		m_currState = CompassState.Down;

		Vector3 posToCursor = Input.mousePosition - m_cursorTransform.position;
		// dist is the pointer angle minus the cursor-head angle. Because atan2 grows
		// counterclockwise, a positive value means the press is counterclockwise of the head,
		// which shrinks the left arrow.
		float dist = Mathf.Round(Mathf.Atan2(posToCursor.y, posToCursor.x) * 180.0f / Mathf.PI);
		posToCursor = m_cursorHeadTransform.position - m_cursorTransform.position;
		dist -= Mathf.Round(Mathf.Atan2(posToCursor.y, posToCursor.x) * 180.0f / Mathf.PI);
		if (dist != 0.0f)
		{
			dist = MathsUtils.ClampAngle180(dist);
			if (dist != 180.0f)
			{
				m_leftArrowContainerTransform.localScale = (dist > 0.0f) ? m_arrowDownScale : Vector3.one;
				m_rightArrowContainerTransform.localScale = (dist > 0.0f) ? Vector3.one : m_arrowDownScale;
			}
		}
		// Update subtracts this value so the heading does not jump when a drag starts. The pointer
		// angle minus the offset equals the head angle.
		m_angleOffset = dist;
	}

	public virtual void OnPointerUp(PointerEventData eventData)
	{
		m_leftArrowContainerTransform.localScale = Vector3.one;
		m_rightArrowContainerTransform.localScale = Vector3.one;
		m_angleOffset = 0.0f;

		CompassState prevState = m_currState;
		m_currState = CompassState.Up;

		// A drag has already set the heading, so no nudge is applied.
		if (prevState == CompassState.Drag)
			return;

		if (!m_isEnabled)
			return;

		Vector3 posToCursor = Input.mousePosition - m_cursorTransform.position;
		float dist = Mathf.Round(Mathf.Atan2(posToCursor.y, posToCursor.x) * 180.0f / Mathf.PI);

		posToCursor = m_cursorHeadTransform.position - m_cursorTransform.position;
		dist -= Mathf.Round(Mathf.Atan2(posToCursor.y, posToCursor.x) * 180.0f / Mathf.PI);

		if (dist == 0.0f)
			return;

		dist = MathsUtils.ClampAngle180(dist);
		if (dist == 180.0f)
			return;

		// A tap counterclockwise of the head lowers the heading by one, so 90 becomes 89. A tap on
		// the other side raises it.
		AngleDegrees += (dist > 0.0f) ? -1.0f : 1.0f;
	}
}

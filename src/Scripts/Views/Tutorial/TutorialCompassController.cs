/*
 * A tutorial version of the compass. It reuses the base dial input, but gates the pointer handlers
 * and per-frame update behind IsInteractable. Each angle change is sent to the TutorialBoat
 * singleton and copied into a larger label. Pointer down raises OnDown and sets IsDown, and
 * pointer up clears it.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class TutorialCompassController : BaseCompasContoller<TutorialCompassController>
{
    [SerializeField]
    private Text m_labelHeadingBig;

    public UnityEvent OnDown = new UnityEvent();

    public bool IsDown
    {
        get; private set;
    }

    private bool m_isInteractable = true;

    public bool IsInteractable
    {
        get { return m_isInteractable; }
        set
        {
            bool prevInteractable = m_isInteractable;
            m_isInteractable = value;

            // Dims unless both this flag and m_isEnabled are set. Unlike the base IsEnabled
            // setter, this leaves raycast blocking alone.
            m_canvasGroup.alpha = value && m_isEnabled ? 1.0f : 0.5f;

            // Only on an actual change does the dial drop to Up and reset the arrows, which
            // cancels any press or drag in progress.
            if (prevInteractable != value)
            {
                m_currState = CompassState.Up;

                m_leftArrowContainerTransform.localScale = Vector3.one;
                m_rightArrowContainerTransform.localScale = Vector3.one;
            }
        }
    }

    public override float AngleDegrees
    {
        get
        {
            return base.AngleDegrees;
        }
        set
        {
            base.AngleDegrees = value;

            if (Singleton<TutorialBoat>.Instance != null)
            {
                // The boat takes whole degrees, so 44.6 becomes 45.
                Singleton<TutorialBoat>.Instance.Heading = Mathf.RoundToInt(AngleDegrees);
            }
            // Copies the text after the base setter has formatted it.
            m_labelHeadingBig.text = m_labelHeading.text;
        }
    }

    public override void Update()
    {
        // Skipping the base Update also pauses the countdown of the tap-sound delay.
        if (!IsInteractable)
            return;

        base.Update();
    }

    public override void OnPointerDown(PointerEventData eventData)
    {
        if (!IsInteractable)
            return;

        base.OnPointerDown(eventData);

        OnDown.Invoke();
        IsDown = true;
    }

    public override void OnPointerUp(PointerEventData eventData)
    {
        if (!IsInteractable)
            return;

        base.OnPointerUp(eventData);
        IsDown = false;
    }

    protected override void OnAwake()
    {
        IsDown = false;
        base.OnAwake();
    }
}

/*
 * Swings the object's local rotation back and forth along a sine wave between start minus
 * m_extentsRotation and start plus it, once every 1/m_speed seconds. Changing IsEnabled snaps it
 * back to the rotation captured in Awake.
 */
using UnityEngine;

public class RotateBackAndForth : MonoBehaviour
{
    [SerializeField]
    private Vector3 m_extentsRotation;
    [SerializeField]
    private float m_speed = 1.0f;
    [SerializeField]
    private bool m_isEnabled = true;

    public bool IsEnabled
    {
        get { return m_isEnabled; }
        set
        {
            if (m_isEnabled == value)
                return;

            m_isEnabled = value;

            transform.localEulerAngles = m_startRotation;
            m_ratio = 0.0f;
        }
    }

    private Transform m_transform;
    private Vector3 m_startRotation;
    private Vector3 m_targetRotation;
    private float m_ratio;
    private float m_piMult2 = Mathf.PI * 2.0f;

    void Awake()
    {
        m_transform = GetComponent<Transform>();
        m_startRotation = m_transform.localEulerAngles;
    }

    void OnEnable()
    {
        // The target is recomputed on every enable. Because the sine runs from -1 to 1,
        // LerpUnclamped reaches both sides of the start rotation.
        m_targetRotation = m_startRotation + m_extentsRotation;
        transform.localEulerAngles = m_startRotation;
        m_ratio = 0.0f;
    }

    void Update()
    {
        if (!m_isEnabled)
            return;

        // The ratio wraps into [0,1). At speed 1 the period is one second, and at ratio 0.25 the
        // sine is 1, giving the full positive extent.
        m_ratio = (m_ratio + Time.deltaTime * m_speed) % 1.0f;

        m_transform.localEulerAngles = Vector3.LerpUnclamped(m_startRotation, m_targetRotation, Mathf.Sin(m_ratio * m_piMult2));
    }
}

/*
 * Sweeps a reflection image across a panel. Each pass tweens the object from m_startPosition to
 * the anchored position it had in Awake, while the image's alpha rises and falls with the tween's
 * progress. At the end of a pass it restarts if m_shouldLoop is set; otherwise the tween is
 * destroyed and the object goes back to the start.
 */
using UnityEngine;
using UnityEngine.UI;

public class PanelReflect : MonoBehaviour {
    
    [SerializeField]
    private Image m_reflectImage;

    [SerializeField]
    private Vector2 m_startPosition;
    [SerializeField]
    private float m_animationTimeS = 1.0f;
    [SerializeField]
    private float m_animationDelayTimeS = 0.5f;
    [SerializeField]
    private bool m_shouldSkipLoopDelayOnFirstIteration;
    [SerializeField]
    private float m_overrallAlpha = 0.8f;
    [SerializeField]
    private Transitions.Type m_transitionType = Transitions.Type.easeOutIn;

    [SerializeField]
    private bool m_shouldLoop = false;

    [SerializeField]
    private bool m_isEnabled = true;
    public bool IsEnabled {
        get { return m_isEnabled; }
        set {
            // Setting the same value does nothing, so an effect that is already running is not
            // restarted mid-pass.
            if (m_isEnabled == value) {
                return;
            }
            m_isEnabled = value;

            if (value) {
                // An inactive object is left alone here, because OnEnable starts the tween once it
                // becomes active.
                if (gameObject.activeInHierarchy) {
                    _resetTween();
                }
            }
            else {
                _Clear();
            }
        }
    }

    // Inner movements.
    [SerializeField]
    private Color m_color = new Color(1f, 1f, 1f, 0);
    private Tween m_tween;
    private RectTransform m_rectTransform;
    private Vector2 m_targetPosition;
    private bool firstIteration = true;

    void Awake() {
        // Initialize position
        m_rectTransform = GetComponent<RectTransform>();
        m_targetPosition = m_rectTransform.anchoredPosition;
    }

    void OnEnable() {
        firstIteration = true;
        if (m_isEnabled) {
            _resetTween();
        }
        else {
            _Clear();
        }
    }

    // Update is called once per frame
    void Update() {
        if (m_tween == null) {
            return;
        }

        // Update tween
        if (m_tween.Update()) {
            // Alpha is sin(progress × π) × m_overrallAlpha: with 0.8, progress 0 and 1 give 0 and
            // progress 0.5 gives 0.8.
            m_color.a = Mathf.Sin(m_tween.Percent * Mathf.PI) * m_overrallAlpha;
        }
        else {
            m_color.a = 0;

            if (m_shouldLoop) {
                _resetTween();
            }
            else {
                _Clear();
            }
        }

        m_reflectImage.color = m_color;
    }

    void _Clear() {
        if (m_tween != null) {
            m_tween.Destroy();
            m_tween = null;
        }

        if (m_rectTransform != null) {
            // m_rectTransform is only assigned in Awake, hence the check.
            m_rectTransform.anchoredPosition = m_startPosition;
        }
    }

    void _resetTween() {
        // Reset variables.
        m_color.a = 0;
        m_reflectImage.color = m_color;
        m_rectTransform.anchoredPosition = m_startPosition;

        // Launch tween.
        m_tween = new Tween(gameObject);
        // The delay is dropped only for the first pass after enabling, and only when
        // m_shouldSkipLoopDelayOnFirstIteration is set; later passes wait m_animationDelayTimeS.
        m_tween.TweenPos(m_targetPosition, m_transitionType, m_animationTimeS, (firstIteration && m_shouldSkipLoopDelayOnFirstIteration) ? 0 : m_animationDelayTimeS, true);
        firstIteration = false;
    }

}

/*
 * Loops a pulse: after a delay the object scales from zero to m_maxScale while the circle sprite's
 * alpha rises and falls, then restarts. The tween is destroyed while the circle is disabled and
 * recreated when it is enabled again. InitRadarAnimation instantiates the animator prefab as a
 * child once and activates it.
 */
using UnityEngine;

[RequireComponent(typeof(SpriteRenderer))]
public class BoatRadarEffect : MonoBehaviour {

    // PRIVATE MEMBERS :
    [SerializeField] private SpriteRenderer m_circle;

    [SerializeField] private float m_animationTimeS = 1.0f;

    [SerializeField] private GameObject radarAnimatorPrefab;

    [SerializeField] private float m_animationDelayS = 2.0f;
    [SerializeField] private float m_maxScale = 15.0f;



    private Tween m_tween = null;

    private Animator radarAnimator;

    private void Start() {
        _ResetTween();
    }

    private void Update() {
        if (m_tween == null) {
            if (m_circle.enabled) {
                _ResetTween();
            }
            return;
        }

        if (!m_circle.enabled) {
            m_tween.Destroy();
            m_tween = null;
            return;
        }

        if (m_tween.Update()) {
            Color color = m_circle.color;
            // With progress p the alpha is sin(p * PI) * 0.75: 0 at the start and end, 0.75 at p =
            // 0.5.
            color.a = Mathf.Sin(m_tween.Percent * Mathf.PI) * 0.75f;
            m_circle.color = color;

        } else {
            // When the tween reports it is finished, the alpha is zeroed before restarting so the
            // circle never stays visible between pulses.
            Color color = m_circle.color;
            color.a = 0;
            m_circle.color = color;
            _ResetTween();
        }
    }

    private void _ResetTween() {
        m_tween = new Tween(gameObject);
        // Scale is reset to zero so every pulse grows from nothing.
        transform.localScale = Vector3.zero;

        m_tween.TweenScale(Vector3.one * m_maxScale, Transitions.Type.easeOut, m_animationTimeS, m_animationDelayS);
    }

    internal void InitRadarAnimation() {
        Debug.LogWarning("InitRadarAnimation in effect");
        if (radarAnimatorPrefab == null){
            return;
        }

        // The prefab is instantiated only on the first call; later calls just reactivate the
        // existing child.
        if (radarAnimator == null)
        {
            GameObject radarAnimatorGo = Instantiate(radarAnimatorPrefab);
            radarAnimatorGo.transform.SetParent(this.transform);
            radarAnimator = radarAnimatorGo.GetComponent<Animator>();
        }
        if (radarAnimator != null)
        {
            Debug.LogWarning("Start animator");
            radarAnimator.gameObject.SetActive(true);
        }
    }
}

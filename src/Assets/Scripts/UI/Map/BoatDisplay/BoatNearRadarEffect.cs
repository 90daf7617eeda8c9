/*
 * Fades a sprite's alpha from m_maxAlpha to m_minAlpha with ease-out over FadeOutTimeS seconds.
 * OnEnable starts the fade, reusing one tween and caching the colour so only alpha changes. Update
 * reruns OnEnable when the tween reports false, unless looping is off.
 */
using UnityEngine;

public class BoatNearRadarEffect : MonoBehaviour {
    [SerializeField] private SpriteRenderer m_spriteRenderer;
    [SerializeField] private float m_minAlpha = 0.1f;
    [SerializeField] private float m_maxAlpha = 1f;
    public float FadeOutTimeS = 4f;
    [SerializeField] private bool m_shouldLoop = true;

    private Color m_color;
    private Tween m_tween;

    private void OnEnable() {
        if (m_tween == null) {
            m_tween = new Tween(m_spriteRenderer.gameObject);
        }

        m_color = m_spriteRenderer.color;
        _SetAlpha(m_maxAlpha);

        m_tween.TweenFunctionFloat(value => _SetAlpha(value), m_maxAlpha, m_minAlpha, Transitions.Type.easeOut, FadeOutTimeS);
    }

    private void Update() {
        if (!m_tween.Update()) {
            if (!m_shouldLoop) {
                return;
            }

            // Calling OnEnable resets alpha to the maximum and starts a new fade on the same
            // tween.
            OnEnable();
        }
    }

    private void _SetAlpha(float value) {
        m_color.a = value;
        m_spriteRenderer.color = m_color;
    }
}

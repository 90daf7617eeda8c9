/*
 * Animates a signal gauge by resizing a mask's height and colouring the gauge from a gradient. On
 * enable, a Tween lowers the base height from m_startGaugeHeight to m_baseGaugeHeight after a
 * delay. Each Update advances that tween, adds a sine sway and Perlin-noise jitter to the height,
 * and picks the colour from the height as a fraction of the parent height.
 */
using UnityEngine;
using UnityEngine.UI;

public class WifiIcon : MonoBehaviour {
    [SerializeField]
    private Image                   m_gaugeImage;
    [SerializeField]
    private RectTransform           m_maskTransform;
    [SerializeField]
    private Gradient                m_gradient;

    [Header("Vibrations")]
    [SerializeField]
    private float                   m_gaugeVibrationRange = 25f;
    [SerializeField]
    private float                   m_gaugeMoveRange = 25f;
    [SerializeField]
    private float                   m_vibrationSpeed = 5f;
    [SerializeField]
    private float                   m_gaugeSpeed = 1f;

    [Header("Drop")]
    [SerializeField]
    private float                   m_dropTimeS = .8f;
    [SerializeField]
    private float                   m_dropDelayS = 1f;
    [SerializeField]
    private float                   m_startGaugeHeight = 150f;
    [SerializeField]
    private float                   m_baseGaugeHeight = 50f;
    [SerializeField]
    private Transitions.Type        m_transitionType = Transitions.Type.easeOut;

    /// <summary>
    /// m_x and m_currY are random Perlin sample coordinates, so each enable starts a different
    /// noise pattern.
    /// </summary>
    private float                   m_x;
    private float                   m_currY;
    private float                   m_currAdv;
    private float                   m_currHeight;
    private float                   m_currentGaugeHeight;
    private Tween                   m_tween;
    private Vector2                 m_sizeDelta = Vector2.zero;
    private float                   m_parentHeight;

    private void OnEnable() {
        // The parent height is read only here, so later resizes of this RectTransform do not
        // affect the colour scale.
        m_parentHeight = GetComponent<RectTransform>().sizeDelta.y;
        m_currHeight = m_currentGaugeHeight = m_startGaugeHeight;
        m_x = Random.Range(0f, 1f);
        m_currY = Random.Range(0f, 1f);
        m_currAdv = 0f;
        m_sizeDelta = new Vector2(m_maskTransform.sizeDelta.x, m_currHeight);
        m_maskTransform.sizeDelta = m_sizeDelta;

        m_tween = new Tween(this);
        // The tween passes each interpolated height to _ConvergeGaugeToBaseHeight, which stores it
        // in m_currentGaugeHeight.
        m_tween.TweenFunctionFloat(_ConvergeGaugeToBaseHeight, m_startGaugeHeight, m_baseGaugeHeight,m_transitionType, m_dropTimeS, m_dropDelayS);    
    }

    private void Update() {
        m_tween.Update();

        // Subtracting 0.5 centres the noise on zero, so a range of 25 gives about ±12.5 units.
        // m_currY wraps at 1.
        m_sizeDelta.y = m_currHeight + m_gaugeVibrationRange * (Mathf.PerlinNoise(m_x, m_currY = (m_currY + Time.deltaTime * m_vibrationSpeed) % 1f) - .5f);
        m_maskTransform.sizeDelta = m_sizeDelta;

        // The height computed here is only drawn on the next frame. With m_gaugeSpeed 1 the sine
        // completes one cycle per second, swinging ±m_gaugeMoveRange.
        m_currHeight = m_currentGaugeHeight + Mathf.Sin((m_currAdv = m_currAdv + Time.deltaTime * m_gaugeSpeed) * 2f * Mathf.PI) * m_gaugeMoveRange;

        // Example: a drawn height of 100 in a parent of 200 gives 0.5, the middle of the gradient.
        // Results are clamped to 0..1.
        float gridColor = m_sizeDelta.y / m_parentHeight;
        if (gridColor > 1f) {
            gridColor = 1f;
        } else if (gridColor < 0f) {
            gridColor = 0f;
        }
        m_gaugeImage.color = m_gradient.Evaluate(gridColor);
    }
    

    private void _ConvergeGaugeToBaseHeight(float height) {
        m_currentGaugeHeight = height;
    }
}

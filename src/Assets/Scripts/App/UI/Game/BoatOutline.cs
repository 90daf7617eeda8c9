/*
 * Applies an outline color and width to the materials of a set of mesh renderers, touching only
 * materials whose shader has _OutlineColor or _Outline. The width comes from the object's x scale,
 * the grid's resolution multiplier, a base scale and an override scale. The alpha of m_color is
 * multiplied by an override alpha. Nothing is applied until Init supplies a MapDisplayGrid. After
 * that, Update reapplies when the grid zoom or resolution multiplier changes and on a periodic
 * timer, and the setters reapply as soon as their value changes.
 */
using UnityEngine;


/// <summary>
/// A component that drives the outline color and width of the materials of the given renderers.
/// </summary>
public class BoatOutline : MonoBehaviour {

    // PRIVATE MEMBERS :

    [SerializeField] private MeshRenderer[] m_outlinedRenderers;

    [SerializeField] private float m_width = 1.0f;

    [SerializeField] private float m_baseScale = 1.0f;

    [SerializeField] private Color m_color = new Color(1, 1, 1, 0.9f);

    // The time before the next refresh
    [SerializeField] private float m_refreshTimeS = 1.0f;
    /// <summary>
    /// Countdown to the next timed refresh; Awake sets it to m_refreshTimeS and Update decrements
    /// it.
    /// </summary>
    private float m_currenRefreshTimeS;

    private MapDisplayGrid m_grid;
    /// <summary>
    /// NaN never compares equal to anything, so the first Update after Init always refreshes.
    /// </summary>
    private float m_lastResolutionMultiplier = float.NaN;
    private float m_lastZoomLinear = float.NaN;
    private float m_lastWidth = float.NaN;
    /// <summary>
    /// Multipliers on the color's alpha and on the computed width; 1 leaves both unchanged.
    /// </summary>
    private float m_overrideAlpha = 1f;
    private float m_overrideScale = 1f;


    // PUBLIC ACCESSORS :

    public Color LineColor { set {
            // An unchanged value skips the material refresh.
            if (m_color == value) {
                return;
            }
            m_color = value;
            _Update();
        } }
    public float OverrideAlpha { set {
            if (m_overrideAlpha == value) {
                return;
            }
            m_overrideAlpha = value;
            _Update();
        } }
    public float OverrideScale { 
        get { return m_overrideScale; }
        set {
            if (m_overrideScale == value) {
                return;
            }
            m_overrideScale = value;
            _Update();
        } }


    // UNITY EVENTS :
    private void Awake() {
        m_currenRefreshTimeS = m_refreshTimeS;
    }

    /// <summary>
    /// Resets every listed renderer's outline to fully transparent black and width 0.
    /// </summary>
    private void OnDestroy() {
        int numMaterials = m_outlinedRenderers.Length;
        MeshRenderer renderer;
        Color black = new Color(0, 0, 0, 0);
        for (int i = 0; i < numMaterials; i++) {
            renderer = m_outlinedRenderers[i];

            // Shader-specific properties
            if (renderer.material.HasProperty("_OutlineColor")) {
                renderer.material.SetColor("_OutlineColor", black);
            }
            if (renderer.material.HasProperty("_Outline")) {
                renderer.material.SetFloat("_Outline", 0);
            }
        }
    }

    private void Update() {
        if (m_grid == null) {
            return;
        }

        m_currenRefreshTimeS -= Time.deltaTime;

        bool shouldRefresh = (m_currenRefreshTimeS <= 0);

        if (shouldRefresh 
            || m_lastZoomLinear != m_grid.ZoomLinear 
            || m_lastResolutionMultiplier != m_grid.ResolutionRatioMultiplier 
            || m_lastWidth != m_width) {
            _Update();

            if (shouldRefresh) {
                // Adding the period rather than resetting keeps the schedule from drifting: a
                // period of 1.0 with the timer at -0.02 leaves 0.98 until the next refresh.
                m_currenRefreshTimeS += m_refreshTimeS;
            }
        }
	}

    /// <summary>
    /// A null color keeps the serialized m_color; nothing is applied here, and the NaN trackers
    /// make the next Update apply it.
    /// </summary>
    public void Init(MapDisplayGrid grid, Color? color = null) {
        m_grid = grid;

        if (color != null) {
            m_color = (Color)color;
        }
    }

    public void ForceUpdate() {
        _Update();
    }

    // PRIVATE METHODS :
    private void _Update() {
        if (m_grid == null) {
            return;
        }

        m_lastResolutionMultiplier = m_grid.ResolutionRatioMultiplier;
        // This stores the width from before the recomputation below, so a width change makes
        // Update refresh once more on the next frame.
        m_lastWidth = m_width;
        m_lastZoomLinear = m_grid.ZoomLinear;

        // The x scale is squared: x scale 2, override 1, multiplier 1.5, base 1 gives 4 * 0.4 *
        // 1.5 = 2.4.
        m_width = (transform.localScale.x * transform.localScale.x) * 0.4f * m_overrideScale * m_lastResolutionMultiplier * m_baseScale;

        int numMaterials = m_outlinedRenderers.Length;
        MeshRenderer renderer;
        Color color = m_color;
        // For example, alpha 0.9 with an override of 0.5 becomes 0.45; m_color itself stays
        // unchanged.
        color.a *= m_overrideAlpha;
        for (int i = 0; i < numMaterials; i++) {
            renderer = m_outlinedRenderers[i];

            // Shader-specific properties
            if (renderer.material.HasProperty("_OutlineColor")) {
                renderer.material.SetColor("_OutlineColor", color);
            }
            if (renderer.material.HasProperty("_Outline")) {
                renderer.material.SetFloat("_Outline", m_width);
            }
        }

        return;
    }
}

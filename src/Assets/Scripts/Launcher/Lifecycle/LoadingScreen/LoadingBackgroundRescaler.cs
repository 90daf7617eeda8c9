/*
 * Sets a CanvasScaler to match height when the screen is narrower than the reference resolution's
 * aspect, and width otherwise. It rechecks whenever the screen size changes, and ExecuteInEditMode
 * makes it run in the editor too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
[RequireComponent(typeof(CanvasScaler))]
public class LoadingBackgroundRescaler : MonoBehaviour {
    private CanvasScaler m_canvasScaler;
    private Vector2Int m_previousScreenSize = Vector2Int.zero;

    private void Start() {
        m_canvasScaler = GetComponent<CanvasScaler>();
        _Refresh();
    }

    private void Update() {
        var width = Screen.width;
        var height = Screen.height;

        if (width != m_previousScreenSize.x || height != m_previousScreenSize.y) {
            _Refresh();
        }
    }

    private void _Refresh() {
        m_previousScreenSize.x = Screen.width;
        m_previousScreenSize.y = Screen.height;

        var originalRatio = m_canvasScaler.referenceResolution.x / m_canvasScaler.referenceResolution.y;
        var currentRatio = (float)m_previousScreenSize.x / (float)m_previousScreenSize.y;

        // Example: a 1920x1080 reference (1.78) and a 1080x1920 screen (0.56) give match 1,
        // meaning height. An equal or wider screen gives 0, meaning width.
        float match = (currentRatio < originalRatio) ? 1f : 0f;

        m_canvasScaler.matchWidthOrHeight = match;

        // Switching the scaler off and on makes it apply the new match value.
        m_canvasScaler.enabled = false;
        m_canvasScaler.enabled = true;
    }
}

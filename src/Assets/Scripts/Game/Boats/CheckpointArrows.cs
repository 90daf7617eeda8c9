/*
 * Spins the arrows quad around its local Y axis every frame, clockwise or counter-clockwise, and
 * flips the sign of its X scale to match the direction. SetEnabled turns the renderer off, and
 * Update returns early while it is off, so hidden arrows also stop rotating.
 */
using UnityEngine;

/// <summary>
/// Handles checkpoint arrows
/// @ingroup Game
/// </summary>
public class CheckpointArrows : MonoBehaviour
{
    [SerializeField]
    private Transform m_arrowsQuadTransform;

    [SerializeField]
    private MeshRenderer m_renderer;

    public float Speed = 50.0f;
    public bool IsClockwise = true;

    private bool m_areArrowsVisible = true;

    public GameObject TargetGameObject
    {
        get { return m_renderer.gameObject; }
    }

    /// <summary>
    /// Checkpoint arrow animation
    /// </summary>
    private void Update()
    {
        if (!m_renderer.enabled)
        {
            return;
        }

        // At Speed 50 and a 0.02 s frame, Y changes by 1 degree per frame, which is 50 degrees per
        // second.
        var dir = m_arrowsQuadTransform.localRotation.eulerAngles;
        var localScale = m_arrowsQuadTransform.localScale;

        if (IsClockwise)
        {
            dir.y += Time.deltaTime * Speed;
            if (localScale.x < 0)
            {
                // The scale is written only when its sign is wrong, so the flip happens once per
                // direction change.
                localScale.x = -localScale.x;
                m_arrowsQuadTransform.localScale = localScale;
            }

        }
        else
        {
            dir.y -= Time.deltaTime * Speed;
            if (localScale.x > 0)
            {
                localScale.x = -localScale.x;
                m_arrowsQuadTransform.localScale = localScale;
            }
        }

        m_arrowsQuadTransform.localEulerAngles = dir;
    }

    /// <summary>
    /// The cached flag skips redundant writes to the renderer.
    /// </summary>
    public void SetEnabled(bool value)
    {
        if (value == m_areArrowsVisible)
        {
            return;
        }

        m_areArrowsVisible = value;
        m_renderer.enabled = value;
    }
} // CheckpointArrows

/*
 * Keeps this orthographic camera's size matched to its parent camera's; if either camera is
 * missing or not orthographic, Awake disables this camera and the component.
 */
using UnityEngine;

[RequireComponent(typeof(Camera))]
public class OrthoCameraChild : MonoBehaviour
{
    private Camera m_currentCamera;

    private Camera m_parentCamera;

    private void Awake()
    {
        m_currentCamera = GetComponent<Camera>();

        m_parentCamera = transform.parent != null ? transform.parent.GetComponent<Camera>() : null;
        if (m_currentCamera == null || !m_currentCamera.orthographic || m_parentCamera == null || !m_parentCamera.orthographic)
        {
            if (m_currentCamera != null)
            {
                m_currentCamera.enabled = false;
            }

            enabled = false;
            return;
        }
    }

    private void Update()
    {
        // Writes the size only when the parent's value differs from this camera's.
        if (m_currentCamera.orthographicSize != m_parentCamera.orthographicSize)
        {
            m_currentCamera.orthographicSize = m_parentCamera.orthographicSize;
        }
    }
}

/*
 * Unity component that keeps an Inspector-assigned reference to an FXAA component.
 */
using UnityEngine;

public class CameraSetup : MonoBehaviour
{
    [SerializeField]
    private FXAA m_fxaa;

    private void Awake()
    {
    }
}

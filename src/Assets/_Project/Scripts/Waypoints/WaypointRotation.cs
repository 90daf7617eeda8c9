/*
 * Turns a model around its local y axis to the wind angle and keeps its x and z rotation. Setting
 * the same value again does nothing.
 */
using UnityEngine;

public class WaypointRotation : MonoBehaviour
{
    [SerializeField]
    private float m_windAngle;
    [SerializeField]
    private Transform m_modelTransform;

    public float WindAngle
    {
        get { return m_windAngle; }
        set
        {
            if (m_windAngle == value)
                return;

            m_windAngle = value;
            Vector3 angle = m_modelTransform.localRotation.eulerAngles;
            angle.y = value;
            m_modelTransform.localRotation = Quaternion.Euler(angle);
        }
    }
}

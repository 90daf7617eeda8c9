/*
 * Stores a wind angle and turns the sock transform's local yaw to match it whenever the angle
 * changes.
 */
using UnityEngine;

/// <summary>
/// Wind onboard indicator
/// </summary>
public class WindSock : MonoBehaviour {

    [SerializeField] private float m_windAngle;
    [SerializeField] private Transform m_sockTransform;

    //------------------------------------------
    //              PROPERTIES
    //------------------------------------------

    public float WindAngle
    {
        get
        {
            return m_windAngle;
        }
        set
        {
            // An equal value returns early, so the transform is not rewritten.
            if (m_windAngle == value)
            {
                return;
            }

            m_windAngle = value;

            // Only the Y Euler angle is replaced and X and Z tilt are kept, so setting 90 turns
            // (10,0,0) into (10,90,0).
            Vector3 curRotation = m_sockTransform.localRotation.eulerAngles;
            curRotation.y = value;
            m_sockTransform.localRotation = Quaternion.Euler(curRotation);
        }
    }
}

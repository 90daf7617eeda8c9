using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// The viewer's cameras: the active one is the first of them whose object is active
    /// </summary>
    public class CameraSystem : MonoBehaviour
    {
        [SerializeField] private GameObject[] m_cameras = new GameObject[0];

        public GameObject activeCamera
        {
            get
            {
                for (int i = 0; i < m_cameras.Length; i++)
                {
                    if (m_cameras[i] != null && m_cameras[i].activeInHierarchy)
                        return m_cameras[i];
                }
                return null;
            }
        }
    }
}

using UnityEngine;

namespace Controllers
{
    /// <summary>
    /// The viewer's cameras: the active one is the first of them whose object is active
    /// </summary>
    public class CameraSystem : MonoBehaviour
    {
        [SerializeField] private GameObject[] m_cameras = new GameObject[0];

        // Opened to prepare a race (boat options) rather than to watch a boat
        public bool inPrepCourse;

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

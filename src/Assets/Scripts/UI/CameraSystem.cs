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

        // Where the active camera goes for each view of the race preparation (indexed by CameraTargets.Type)
        [SerializeField] private Transform[] m_targets = new Transform[0];

        /// <summary>
        /// Moves the active camera to the view of the boat that the race preparation shows
        /// </summary>
        public void SetCamera(CameraTargets.Type target)
        {
            int index = (int)target;
            GameObject camera = activeCamera;
            if (camera == null || index >= m_targets.Length || m_targets[index] == null)
                return;

            camera.transform.position = m_targets[index].position;
            camera.transform.rotation = m_targets[index].rotation;
        }
    }
}

using UnityEngine;

namespace Helper
{
	/// <summary>
	/// The boat viewer scene's index: its boat, cameras, sky, ocean materials and quality manager, reachable from everywhere
	/// </summary>
	public class SceneIndex : MonoBehaviour
	{
		public static Transform boat;
		public static Controllers.CameraSystem cameraSystem;
		public static Rendering.MaterialManager materialManager;
		public static Controllers.PerfManager perfManager;
		public static AzureSky_Controller skyController;

		[SerializeField] private Transform m_boatRoot;
		[SerializeField] private Controllers.CameraSystem m_cameraSystem;
		[SerializeField] private AzureSky_Controller m_skyController;

		private void Awake()
		{
			cameraSystem = m_cameraSystem;
			skyController = m_skyController;
		}

		private void OnDestroy()
		{
			boat = null;
			cameraSystem = null;
			materialManager = null;
			perfManager = null;
			skyController = null;
		}

		/// <summary>
		/// Puts the loaded boat in the scene
		/// </summary>
		public void SetupScene(GameObject boatGameObject)
		{
			if (m_boatRoot != null)
				boatGameObject.transform.SetParent(m_boatRoot, false);
			boat = boatGameObject.transform;
		}

		// The sky now shown (Natural.Weather switches them)
		public static void SwitchSkyController(AzureSky_Controller sky)
		{
			skyController = sky;
		}
	}
}

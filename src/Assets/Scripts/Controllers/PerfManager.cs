using UnityEngine;

namespace Controllers
{
	[SerializeField]
	public class PerfManager : MonoBehaviour
	{
		#region ENUM
		public enum PLATEFORM
		{
			Android = 0, WebGL = 1, IOS = 2
		};
		#endregion

		public static PLATEFORM buildTarget;

		[SerializeField]
		private LevelData data;
		[System.Serializable]
		struct LevelData
		{
			public Material SD0;
			public PerfManager.PLATEFORM buildTarget;
		};
		public static Material Ocean_LOD0 { get; private set; }
		public static MeshRenderer mesh_LOD0;

		const float FPS_MIN = 20;
		const float FPS_MAX = 32;
		const float MIN_SCALE = 0.4f, MAX_SCALE = 1f;
		static private float screenScale, screenWidth, screenHeight;

		static float FPS_sum, frames;

		#region OnEnable
		public void OnEnable()
		{
			Ocean_LOD0 = data.SD0;
			buildTarget = data.buildTarget;
			mesh_LOD0 = GameObject.Find("Ocean_LOD0").GetComponent<MeshRenderer>();
			mesh_LOD0.material = Ocean_LOD0;
		}
		#endregion

		#region Awake
		private void Awake()
		{
			Helper.SceneIndex.perfManager = this;
			OnEnable();
			if (Game.Instance != null)
			{
				screenWidth = Game.Instance.ScreenData.Width;
				screenHeight = Game.Instance.ScreenData.Height;
			}
			else
			{
				screenWidth = Screen.currentResolution.width;
				screenHeight = Screen.currentResolution.height;
			}
			screenScale = 1;
			FPS_sum = 0;
			frames = 0;
		}
		#endregion

		public void MeshLoad()
		{
			Helper.SceneIndex.skyController.Sky_Material.EnableKeyword("OCT_ON");
			Helper.SceneIndex.skyController.Sky_Material.DisableKeyword("OCT_OFF");
		}

		#region Update
		private void Update()
		{
			if (Time.smoothDeltaTime != 0)
			{
				FPS_sum += 1 / Time.smoothDeltaTime;
				frames++;
			}
		}
		#endregion

		public void UpdateLevelData()
		{
			data.buildTarget = buildTarget;
			mesh_LOD0.material = Ocean_LOD0;
		}

		#region AdaptPerformances
		private void AdaptPerformances()
		{
			float fps = FPS_sum / frames;
			frames = 0;
			FPS_sum = 0;
			if (fps > 0)
			{
			}
		}

		public void DecreaseQuality()
		{
			screenScale = Mathf.Clamp(screenScale * 0.95f, MIN_SCALE, 1);
			Screen.SetResolution((int)(screenWidth * screenScale), (int)(screenHeight * screenScale), true);
		}

		public void IncreaseQuality()
		{
			screenScale = Mathf.Clamp(screenScale * 1.05f, MIN_SCALE, 1);
			Screen.SetResolution((int)(screenWidth * screenScale), (int)(screenHeight * screenScale), true);
		}
		#endregion

		#region FromHex
		public static byte[] FromHex(string hex)
		{
			hex = hex.Replace("-", string.Empty);
			byte[] raw = new byte[hex.Length / 2];
			for (int i = 0; i < raw.Length; i++)
				raw[i] = System.Convert.ToByte(hex.Substring(i * 2, 2), 16);
			return raw;
		}
		#endregion
	}
}

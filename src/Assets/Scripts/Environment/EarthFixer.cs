using UnityEngine;
using UnityEngine.UI;


namespace Helper
{
	public class EarthFixer : MonoBehaviour
	{

		public RenderTexture earthTexture;
		public Camera earthCamera;
		public RawImage destination;

		private void Awake()
		{
			earthCamera.targetTexture = earthTexture;
			destination.texture = earthTexture;
		}

	}

}

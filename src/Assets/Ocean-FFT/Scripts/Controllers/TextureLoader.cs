using System.Collections;
using UnityEngine;
using System.Collections.Generic;

using UnityEngine.UI;
using StringExtension = global::StringExtension;


namespace Controllers
{
	public class TextureLoader : MonoBehaviour
	{
		static string[] SLOT_NAME = { "_MainTex", "_BumpMap" };

		public bool loaded { get; private set; }
		public bool loading { get; private set; }
		public float progress { get; private set; }
		[SerializeField] private MaterialSlot materialSlot;
		[SerializeField]
		private string rootURL = string.Empty;
		private string textureURL = string.Empty;
		[SerializeField]
		private string textureURL_webGL = string.Empty;
		[SerializeField]
		private string textureURL_Android = string.Empty;
		[SerializeField]
		private string textureName = string.Empty;

		[SerializeField]
		private bool loadOnStart = true;

		Material mlt;
		// Use this for initialization
		private void Start()
		{
			// Retrieve materials
			MeshRenderer renderer = GetComponent<MeshRenderer>();
			SkinnedMeshRenderer renderer_2 = GetComponent<SkinnedMeshRenderer>();
			Helper.Editor.AssertDisable(renderer || renderer_2, gameObject, "This object has no MeshRenderer or SkinnedMeshRenderer.");
			if (renderer)
				mlt = renderer.material;
			else
				mlt = renderer_2.material;

			Helper.Editor.AssertDisable(mlt, gameObject, "This object has no material.");

			if (loadOnStart)
				LoadText();
		}

		void LoadText()
		{
			loading = true;
#if UNITY_WEBGL
			textureURL = textureURL_webGL;
#else
			textureURL = textureURL_Android;
#endif
			StartCoroutine("RequestURL");
		}
		static Dictionary<string, AssetBundle> loadedBundles = new Dictionary<string, AssetBundle>();
		IEnumerator RequestURL()
		{
			string bundleName = textureName;
			string url = rootURL + "/" + textureURL + "/" + bundleName;

			AssetBundle bundle;
			if (!loadedBundles.ContainsKey(bundleName))
			{
				// Start HTTP get request
				WWW request = new WWW(url);

				GUIHelper.Loading.Instance.setStep("Loading Texture");

				// Progress state
				while (!request.isDone)
				{
					progress = request.progress * 0.9f;
					GUIHelper.Loading.Instance.setPercent(progress * 100);
					yield return null;
				}
				if (!string.IsNullOrEmpty(request.error))
				{
					Debug.LogError("Unable to download the texture at : " + url);
					loading = false;

					GUIHelper.Loading.Instance.setStep("Error");
					GUIHelper.Loading.Instance.Finish();
					yield break;
				}

				if (loadedBundles.ContainsKey(bundleName))
				{
					bundle = loadedBundles[bundleName];
				}
				else
				{
					bundle = AssetBundle.LoadFromMemory(request.bytes);
					if (!bundle)
					{
						loading = false;
						GUIHelper.Loading.Instance.Finish();
						yield break;
					}
					loadedBundles.Add(bundleName, bundle);
				}
			}
			else
			{
				bundle = loadedBundles[bundleName];
			}
			AssetBundleRequest bundleRequest = bundle.LoadAssetAsync<Texture2D>(textureName);

			GUIHelper.Loading.Instance.setStep("Application Texture");
			while (!bundleRequest.isDone)
			{
				progress = 0.9f + bundleRequest.progress * 0.1f;
				GUIHelper.Loading.Instance.setPercent(progress * 100);
				yield return null;
			}

			Texture2D textureHD = (Texture2D)bundleRequest.asset;

			if (textureHD != null)
			{
				mlt.SetTexture(SLOT_NAME[(int)materialSlot], textureHD);

				loading = false;
				loaded = true;

				GUIHelper.Loading.Instance.setPercent(100);
				GUIHelper.Loading.Instance.Finish();
			}
			else
			{
				loading = false;
				GUIHelper.Loading.Instance.Finish();
			}

		}

		public void LoadTexture(string name)
		{
			textureName = name;
			LoadText();
		}
	}
}

using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Share canvas (Prefabs/GUI/Misc/ShareCanvas): takes a screenshot of the screen without the given
/// objects, shows it, and on "share" saves it as a PNG and hands it to the device (its share sheet).
/// </summary>
public class ShareManager : MonoBehaviour
{
	private const string ScreenshotFileName = "share_screenshot.png";

	[SerializeField]
	private GameObject m_container = null;
	[SerializeField]
	private RawImage m_preview = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonShare = null;
	[SerializeField]
	private ButtonScaleOnMouse m_buttonClose = null;

	private Texture2D m_screenshot = null;

	private string _ScreenshotPath { get { return Path.Combine(Application.persistentDataPath, ScreenshotFileName); } }

	private void Awake()
	{
		m_buttonShare.AddClickListener(_OnShare);
		m_buttonClose.AddClickListener(_OnClose);
	}

	/// <summary> Takes the screenshot at the end of the frame, the given objects hidden meanwhile, then shows it </summary>
	public void Screenshot(GameObject[] toHide)
	{
		StopAllCoroutines();
		StartCoroutine(_Screenshot(toHide));
	}

	private IEnumerator _Screenshot(GameObject[] toHide)
	{
		m_container.SetActive(false);

		int numToHide = toHide != null ? toHide.Length : 0;
		bool[] wasActive = new bool[numToHide];
		for (int i = 0; i < numToHide; i++)
		{
			wasActive[i] = toHide[i] != null && toHide[i].activeSelf;
			if (wasActive[i]) toHide[i].SetActive(false);
		}

		yield return new WaitForEndOfFrame();

		m_screenshot = new Texture2D(Screen.width, Screen.height, TextureFormat.RGB24, false);
		m_screenshot.ReadPixels(new Rect(0, 0, Screen.width, Screen.height), 0, 0);
		m_screenshot.Apply();

		for (int i = 0; i < numToHide; i++)
		{
			if (wasActive[i]) toHide[i].SetActive(true);
		}

		m_preview.texture = m_screenshot;
		m_container.SetActive(true);
	}

	private void _OnShare()
	{
		if (m_screenshot == null)
		{
			return;
		}

		string path = _ScreenshotPath;
		File.WriteAllBytes(path, m_screenshot.EncodeToPNG());
		Debug.LogFormat("[ShareManager] Screenshot saved to {0}", path);
		Application.OpenURL("file://" + path);
		_OnClose();
	}

	private void _OnClose()
	{
		m_container.SetActive(false);
		gameObject.SetActive(false);
	}
}

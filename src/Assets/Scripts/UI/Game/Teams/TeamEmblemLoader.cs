/*
 * Shows a team emblem fetched from the CDN. Load turns a tag and size type into a PNG URL and
 * starts ImageUtils.LoadImage as a coroutine. _OnImageLoaded then puts the texture, or the default
 * sprite when none arrives, into the emblem image. m_loadingState and m_currentUrl let a repeat
 * request for the same URL skip the download. m_hasPushLoad holds work asked for while the
 * component is inactive until OnEnable replays it through Reload, and the optional callback runs
 * one frame after the emblem appears.
 */
using System;
using System.Collections;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

public class TeamEmblemLoader : MonoBehaviour
{
	private static readonly string URL_FORMAT_BIG = Constants.CDN_BASE_URL + "/images/emblems/big/{0}.png";
	private static readonly string URL_FORMAT_THUMBNAILS = Constants.CDN_BASE_URL + "/images/emblems/thumbnails/{0}_SD.png";

	public enum SizeType
	{
		Thumbnail,
		Big,
	}

	public enum LoadingState
	{
		Idle,
		Loading,
		Loaded
	}

	public float LoadingIconShowDelayS
	{
		get
		{
			return m_loadingAnim.DelayS;
		}
		set
		{
			m_loadingAnim.DelayS = value;
		}
	}

	public UnityEngine.Events.UnityAction<string> ClickListener;

	[SerializeField]
	private Image m_loadingIcon = null;
	[SerializeField]
	private Image m_emblemIcon = null;
	[SerializeField]
	private Sprite m_defaultEmblemSprite = null;
	[SerializeField]
	private SizeType m_sizeType = SizeType.Thumbnail;
	[SerializeField]
	private FadeInOnEnable m_loadingAnim = null;
	[SerializeField]
	private GameObject m_selectionBackground = null;
	[SerializeField]
	private ButtonScaleOnMouse m_button = null;

	private LoadingState m_loadingState = LoadingState.Idle;
	/// <summary>
	/// Set when a load, or its completion, arrives while the component is inactive; OnEnable clears
	/// it and calls Reload.
	/// </summary>
	private bool m_hasPushLoad = false;

	private string m_currentUrl;
	private string m_currentTag;
	private Action m_loadCallback;
	private bool m_isSelected = false;

	public bool IsSelected
	{
		get
		{
			return m_isSelected;
		}
		set
		{
			m_isSelected = value;
			if (m_selectionBackground != null)
			{
				m_selectionBackground.SetActive(value);
			}
		}
	}

	public string CurrentTag
	{
		get
		{
			return m_currentTag;
		}
	}

	public SizeType CurrentSizeType
	{
		get
		{
			return m_sizeType;
		}
	}

	// Use this for initialization
	private void Start()
	{
		if (m_button != null)
		{
			m_button.AddClickListener(_OnClick);
		}
	}

	private void OnEnable()
	{
		if (m_hasPushLoad)
		{
			m_hasPushLoad = false;
			Reload();
		}
	}

	/// <summary>
	/// A finished emblem keeps its URL and its Loaded state, so showing the same tag again needs no
	/// download. An unfinished or idle one is fully cleared, so the next Load starts over.
	/// </summary>
	private void OnDisable()
	{
		if (m_loadingState == LoadingState.Loaded)
		{
			Reinit();
		}
		else
		{
			Clear();
		}
	}

	public void Reload()
	{
		if (!string.IsNullOrEmpty(m_currentTag))
		{
			Load(m_currentTag, m_loadCallback);
		}
	}

	public void Load(string tag, System.Action callback = null)
	{
		// An empty tag shows the default sprite at once and marks the loader Loaded with no URL,
		// leaving m_currentTag as it was.
		if (string.IsNullOrEmpty(tag))
		{
			m_currentUrl = null;
			_OnImageLoaded(null);

			m_emblemIcon.gameObject.SetActive(true);
			if (m_loadingIcon != null)
			{
				m_loadingIcon.gameObject.SetActive(false);
			}

			return;
		}

		m_currentTag = tag;

		// The callback is replaced before the URL check, so a repeat Load during a download in
		// flight swaps in the newer callback for the pending result.
		m_loadCallback = callback;
		string url = _FormatUrl(tag, m_sizeType);

		if (m_currentUrl == url)
		{
			if (m_loadingState == LoadingState.Loaded)
			{
				_OnLoaded();
				return;
			}
			else if (m_loadingState == LoadingState.Loading)
			{
				return;
			}
		}

		m_currentUrl = url;

		// Coroutines can't start on an inactive object, so the request is recorded here and
		// replayed by OnEnable.
		if (!this.isActiveAndEnabled)
		{
			m_hasPushLoad = true;
			return;
		}

		// Stops an earlier download and any pending callback, so a result for a previous URL can't
		// overwrite this one.
		StopAllCoroutines();

		m_loadingState = LoadingState.Loading;

		m_emblemIcon.gameObject.SetActive(false);
		if (m_loadingIcon != null)
		{
			m_loadingIcon.gameObject.SetActive(true);
		}

		StartCoroutine(ImageUtils.LoadImage(url, _OnImageLoaded));
	}

	public void Reinit()
	{
		if (m_emblemIcon != null)
		{
			m_emblemIcon.gameObject.SetActive(false);
		}

		if (m_loadingIcon != null)
		{
			m_loadingIcon.gameObject.SetActive(true);
		}

		m_loadCallback = null;

		StopAllCoroutines();

		IsSelected = false;
	}

	public void Clear()
	{
		Reinit();

		m_currentUrl = null;

		m_loadingState = LoadingState.Idle;

		m_emblemIcon.sprite = null;
	}

	private void _OnImageLoaded(Texture2D texture)
	{
		if (texture == null)
		{
			m_emblemIcon.sprite = m_defaultEmblemSprite;
		}
		else
		{
			ImageUtils.SetTextureToImage(texture, m_emblemIcon);
		}

		_OnLoaded();
	}

	private void _OnLoaded()
	{
		m_loadingState = LoadingState.Loaded;

		if (!this.isActiveAndEnabled)
		{
			m_hasPushLoad = true;
			return;
		}

		m_emblemIcon.gameObject.SetActive(true);
		if (m_loadingIcon != null)
		{
			m_loadingIcon.gameObject.SetActive(false);
		}

		if (m_loadCallback == null)
		{
			return;
		}

		// Started as a coroutine so the callback runs a frame later; Reinit or a new Load cancels
		// it through StopAllCoroutines.
		StartCoroutine("_CallLoadCallback");
	}

	private IEnumerator _CallLoadCallback()
	{
		yield return null;

		m_loadCallback();
		m_loadCallback = null;
	}

	/// <summary>
	/// Example: tag "abc" with SizeType.Thumbnail gives CDN_BASE_URL +
	/// "/images/emblems/thumbnails/abc_SD.png"; Big uses the big folder without the _SD suffix. An
	/// empty tag yields null.
	/// </summary>
	public static string _FormatUrl(string tag, SizeType sizeType = SizeType.Thumbnail)
	{
		if (string.IsNullOrEmpty(tag))
		{
			return null;
		}

		if (sizeType == SizeType.Big)
		{
			return new StringBuilder().AppendFormat(URL_FORMAT_BIG, tag).ToString();
		}
		else
		{
			return new StringBuilder().AppendFormat(URL_FORMAT_THUMBNAILS, tag).ToString();
		}
	}

	private void _OnClick()
	{
		if (ClickListener != null)
		{
			ClickListener(m_currentTag);
		}
	}
}

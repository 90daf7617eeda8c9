/*
 * Downloads localized texts and serves them by tags of the form section.text, stored by language,
 * then section id, then text id. A load is identified by a language and a numeric id. Callbacks
 * wait in m_loadHelpers while only one download runs at a time. _OnDone records the finished pair,
 * runs the matching callbacks, raises OnLocalizationLoaded and starts the next queued request.
 * Responses are parsed as XML or JSON according to m_locaFormatSelected and merged into existing
 * sections. A failed parse is retried while the attempt counter is below MAX_REQUEST_TRIES.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using UnityEngine;
using UnityEngine.Networking;

public class Localizator : MonoBehaviour
{
	#region internal types
	public enum LocaFormat
	{
		XML,
		JSON
	}

	/// <summary>
	/// A pending load request. Two helpers are equal only when language, id and callback delegate
	/// all match, which lets Load avoid queuing the same callback twice.
	/// </summary>
	public struct LocalizationLoadHelper
	{
		public string Language;
		public int MIID;
		public Action Callback;

		public LocalizationLoadHelper(string language, int MIID, Action callback = null)
		{
			Language = language;
			this.MIID = MIID;
			Callback = callback;
		}

		public override bool Equals(object obj) { return Equals((LocalizationLoadHelper)obj); }

		public bool Equals(LocalizationLoadHelper llh) { return llh.Language == Language && llh.MIID == MIID && llh.Callback == Callback; }

		public override int GetHashCode()
		{
			int i = (Language != null ? Language.GetHashCode() : 0);
			int j = (Callback != null ? Callback.GetHashCode() : 0);
			return base.GetHashCode() ^ i ^ MIID.GetHashCode() ^ j;
		}
	}
	#endregion


	public static Action OnLocalizationLoaded;
	private const int MAX_REQUEST_TRIES = 3;

	/// <summary>
	/// Parsers merge into the inner dictionaries, so loading another id for a language adds
	/// sections to it rather than replacing them.
	/// </summary>
	public Dictionary<string, Dictionary<string, Dictionary<string, string>>> m_texts = new Dictionary<string, Dictionary<string, Dictionary<string, string>>>();
	public string CurrentLanguage { get { return m_currLanguage; } }
	public bool IsLoading { get { return m_isLoading; } }
	public bool IsCurrentLanguageLoaded
	{
		get
		{
			List<int> mii;
			// A language counts as loaded once at least one id has finished successfully for it.
			if (m_loadedMIIDs.TryGetValue(CurrentLanguage, out mii))
			{
				return mii.Count > 0;
			}
			return false;
		}
	}
	bool m_isLoading;
	string m_currLanguage = Languages.Default;

	/// <summary>
	/// Ids loaded successfully per language; only _OnDone adds to it, and only on success.
	/// </summary>
	private Dictionary<string, List<int>> m_loadedMIIDs = new Dictionary<string, List<int>>();
	private List<LocalizationLoadHelper> m_loadHelpers = new List<LocalizationLoadHelper>();
	private LocaFormat m_locaFormatSelected = LocaFormat.JSON;

	/// <summary>
	/// Counts download attempts across all loads and is compared with MAX_REQUEST_TRIES after a
	/// failed parse.
	/// </summary>
	private int tries = 0;

	/// <summary>
	/// Reaches the localizer through Game.Instance; without a game or localizer it returns
	/// defaultValue.
	/// </summary>
	public static string Get(string tag, string defaultValue = "")
	{
		Game game = Game.Instance;
		Localizator loca = (game != null ? game.Localizator : null);
		if (loca == null)
		{
			return defaultValue;
		}

		return loca.GetLoc(tag, defaultValue); 
	}

	/// <summary>
	/// Only switches the current language and saves it; no texts are loaded, so GetLoc returns
	/// defaults until that language is loaded.
	/// </summary>
	public bool SwitchLanguage(string language)
	{
		if (!Languages.isApproved(language))
		{
			return false;
		}
		//设置选择的语言
		PlayerPrefs.SetString("InterfaceLanguage", language);
		Game.Instance.Preferences.Language = language;
		Game.Instance.Preferences.UpdatePreferences(Game.Instance.Preferences, true);
		
		m_currLanguage = language;
		return true;
	}

	public static string GetSystemLanguage()
	{
		if (Application.systemLanguage == SystemLanguage.Unknown)
		{
			Debug.LogWarning("The system language of this application is Unknown, Defaulting to english");
			return Languages.Default;
		}
		string systemLanguage = Application.systemLanguage.ToString();
		// Matches the enum name, e.g. French, against each culture's English name and returns the
		// first match's name, such as fr.
		CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
		for (int i = 0; i < cultures.Length; i++)
		{
			if (cultures[i].EnglishName == systemLanguage)
			{
				return cultures[i].Name;
			}
		}
		Debug.LogError("LanguageManager.cs: A system language of this application could not be found!");
		return null;
	}

	public bool IsLoaded(string language)
	{
		List<int> mii;
		return language != null && m_loadedMIIDs.TryGetValue(language, out mii) && mii.Count > 0;
	}

	public bool IsLoaded(string language, int MIId)
	{
		List<int> mii;
		if (!m_loadedMIIDs.TryGetValue(language, out mii))
		{
			return false;
		}
		return mii.Contains(MIId);
	}

	/// <summary>
	/// Reads the id and language from a file name ending in .xml, e.g. loca/12_EN.xml gives id 12
	/// and language EN, then loads with the URL as override. A URL of any other shape runs the
	/// callback at once without loading; a null URL does nothing.
	/// </summary>
	public void Load(string url, Action callback = null)
	{
		if (url == null)
		{
			return;
		}

		int extIndex = url.IndexOf(".xml");
		if (extIndex < 0)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}

		string name = url.Substring(0, extIndex);
		int slashIndex = name.LastIndexOf("/");
		if (slashIndex < 0)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		++slashIndex;

		// Takes the text between the last slash and the extension, e.g. 12_EN.
		name = url.Substring(slashIndex, extIndex - slashIndex);
		int underscoreIndex = name.IndexOf("_");
		if (underscoreIndex < 0)
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}


		string xmlMIIDStr = name.Substring(0, underscoreIndex);
		int xmlMIID;
		if (!Int32.TryParse(xmlMIIDStr, out xmlMIID))
		{
			if (callback != null)
			{
				callback();
			}
			return;
		}
		++underscoreIndex;

		// Everything after the first underscore, so 12_pt_BR gives pt_BR.
		string xmlLanguage = name.Substring(underscoreIndex);
		Load(xmlLanguage, xmlMIID, callback, url);
	}

	/// <summary>
	/// Queues the callback, then answers at once if the pair is already loaded, otherwise builds
	/// the URL and starts the download. While a download runs, it only queues, and _OnDone picks up
	/// the queued requests later.
	/// </summary>
	public void Load(string language, int MIId, Action callback = null, string overrideUrl = null, bool shouldHoldInPreferences = true)
	{
		//处理多语言相关操作
		if (shouldHoldInPreferences && Languages.isApproved(language))
		{
			// Preferences and the current language change before the loading check, so the switch
			// happens even when this call only queues.
			Game game = Game.Instance;
			if (game != null && game.Preferences != null)
			{
				game.Preferences.Language = language;
				game.Preferences.UpdatePreferences(game.Preferences, true);
			}
			m_currLanguage = language;
		}
		//调用加载资源按照指定MIId和语言类型
		LocalizationLoadHelper helper = new LocalizationLoadHelper(language, MIId, callback);
        // A request without a callback is not queued, so while a download runs nothing remembers
        // it.
        if (callback != null && !m_loadHelpers.Contains(helper))
        {
            m_loadHelpers.Add(helper);
        }

        if (IsLoading) return;

        // Already loaded pairs are answered directly without downloading, and OnLocalizationLoaded
        // fires here as well.
        if (IsLoaded(language, MIId))
        {
            if (callback != null)
			{
				callback();
			}
            if (OnLocalizationLoaded != null)
            {
                OnLocalizationLoaded();
            }
			return;
		}

		string url = overrideUrl;
		if (url == null)
		{
			if (m_locaFormatSelected == LocaFormat.XML)
			{
				url = Constants.DEFAULT_LOCA_URL_XML;
			}
			else
			{
				url = Constants.DEFAULT_LOCA_URL_JSON;
			}
			// Fills the placeholders, e.g. id 7 and language en give 7 and EN, then appends the
			// app version and the stored localisationVersion as query values.
			url = url.Replace("%version%", MIId.ToString());
			url = url.Replace("%language%", language.ToUpper());
			string storageVersion = PlayerPrefs.GetString("localisationVersion");
			url = url + "?av=" + Application.version + "&lv=" + storageVersion;
		}
		
        // Set before the coroutine starts, so Load calls made meanwhile queue instead of starting
        // parallel downloads.
        m_isLoading = true;

		StartCoroutine(_LoadLocalization_XML_JSON(url, MIId, language));
	}

	/// <summary>
	/// Looks only in the current language and splits at the last dot, so menu.main.title finds text
	/// title in section menu.main. A tag with no dot, or one that starts with a dot, gives
	/// defaultValue.
	/// </summary>
	public string GetLoc(string tag, string defaultValue = "")
	{
		Dictionary<string, Dictionary<string, string>> sections;
		if (m_texts == null || tag == null || !m_texts.TryGetValue(m_currLanguage, out sections))
		{
			return defaultValue;
		}

		int dotIndex = tag.LastIndexOf(".");
		if (dotIndex <= 0)
		{
			return defaultValue;
		}

		string sectionId = tag.Substring(0, dotIndex);
		string textId = tag.Substring(dotIndex + 1);

		Dictionary<string, string> texts;
		if (!sections.TryGetValue(sectionId, out texts))
		{
			return defaultValue;
		}

		string text;
		if (!texts.TryGetValue(textId, out text))
		{
			return defaultValue;
		}

		return text;
	}

	IEnumerator _LoadLocalization_XML_JSON(string url, int MIID, string language)
	{
        tries++;
		WWW www = new UnityEngine.WWW(url);
		yield return www;

		// Cleared as soon as the response arrives, so a retry or a queued load started from here
		// can begin a new download.
		m_isLoading = false;
		
		try
		{
            string text = www.text;
            bool success;
            if (m_locaFormatSelected == LocaFormat.XML)
            {
                success = _ParseXMLResponse(text, MIID, language);
            }
            else
            {
                success = _ParseJSONResponse(text, MIID, language);
            }

			if (success)
            {
				_OnDone(MIID, language, true);
            }
			else
            {
				Debug.LogWarning("Localization loading failed");
				if (tries < MAX_REQUEST_TRIES)
				{
					// The retry goes through Load with no callback and the default URL; the queued
					// callbacks wait in m_loadHelpers for its outcome.
					Load(language, MIID);
				}
				else
				{
					_OnDone(MIID, language, false);
				}
			}
        }
        catch (Exception e)
        {
			// Any exception in the try block, from parsing or from callbacks run by _OnDone, ends
			// the request as failed without a retry.
			if (e != null)
			{
				Debug.LogError("Error loading localization : " + e.Message);
			} else
			{
				Debug.LogError("Error loading localization : unknown");
			}

			_OnDone(MIID, language, false);
        }
    }

	/// <summary>
	/// Deserializes a localisation root of part elements holding txt elements and copies each text
	/// into the language's sections, overwriting equal ids. It returns true once that finishes;
	/// exceptions reach the coroutine's catch.
	/// </summary>
	bool _ParseXMLResponse(string xml, int MIID, string language)
	{
		if (xml == null || xml == string.Empty)
		{
			return false;
		}

		bool hasLocalization = false;
		string sectionId;
		string textId;
		Dictionary<string, string> section;

		using (StringReader sr = new StringReader(xml))
		{
			XmlReaderSettings xmlSettings = new XmlReaderSettings();
			xmlSettings.ProhibitDtd = false;
			xmlSettings.ValidationType = ValidationType.None;
			xmlSettings.XmlResolver = null;

			using (XmlReader xr = XmlReader.Create(sr, xmlSettings))
			{
				XmlSerializer ser = new XmlSerializer(typeof(LocalizationHelper));
				using (LocalizationHelper xmlData = ser.Deserialize(xr) as LocalizationHelper)
				{
					Dictionary<string, Dictionary<string, string>> sections;
					if (!m_texts.TryGetValue(language, out sections))
					{
						sections = new Dictionary<string, Dictionary<string, string>>();
						m_texts.Add(language, sections);
					}

					foreach (LocalizationPart part in xmlData.Parts)
					{
						sectionId = part.Id;
						if (!sections.TryGetValue(sectionId, out section))
						{
							sections[sectionId] = section = new Dictionary<string, string>();
						}

						foreach (LocalizationPartText partText in part.Texts)
						{
							textId = partText.Id;
							section[textId] = partText.Text;
						}
					}

					m_texts[language] = sections;
				}
				hasLocalization = true;
			}
		}
		return hasLocalization;
	}

	/// <summary>
	/// Expects a root object whose sections value maps section ids to objects of text id to string.
	/// Only string values are stored, and the result is true only if at least one was stored. The
	/// language entry is created either way.
	/// </summary>
	bool _ParseJSONResponse(string json, int MIID, string language)
	{
		if (json == null || json == string.Empty)
		{
			return false;
		}

		bool hasLocalization = false;
		string sectionId;
		string textId;
		object obj;
		Dictionary<string, object> sections;
		Dictionary<string, object> texts;
		Dictionary<string, string> section;
		
		Dictionary<string, object> localizationRoot = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		if (localizationRoot != null)
		{
			Dictionary<string, Dictionary<string, string>> locSections;
			if (!m_texts.TryGetValue(language, out locSections))
			{
				locSections = new Dictionary<string, Dictionary<string, string>>();
				m_texts.Add(language, locSections);
			}

			if (localizationRoot.TryGetValue("sections", out obj) && obj != null && obj is Dictionary<string, object>)
			{
				sections = obj as Dictionary<string, object>;

				List<string> keys = new List<string>(sections.Keys);
				foreach (string sectionKey in keys)
				{
					sectionId = sectionKey;
					if (!locSections.TryGetValue(sectionId, out section))
					{
						// The section entry is added even when its value turns out not to be an
						// object.
						locSections[sectionId] = section = new Dictionary<string, string>();
					}

					if (sections.TryGetValue(sectionKey, out obj) && obj != null && obj is Dictionary<string, object>)
					{
						texts = sections[sectionId] as Dictionary<string, object>;
						List<string> textKeys = new List<string>(texts.Keys);
						foreach (string textKey in textKeys)
						{
							if (texts.TryGetValue(textKey, out obj) && obj != null && obj is string)
							{
								textId = textKey;
								section[textId] = obj as string;
								hasLocalization = true;
							}
						}
					}
				}
			}
		}

		return hasLocalization;
	}

	/// <summary>
	/// Completes every queued request for this id and language. On success the id is recorded as
	/// loaded; callbacks run on failure too.
	/// </summary>
	private void _OnDone(int MIID, string language, bool success)
	{
		int n = m_loadHelpers.Count;
		for (int i = 0; i < n; ++i)
		{
			var helper = m_loadHelpers[i];
			if (helper.MIID == MIID && helper.Language == language)
			{
				if (success)
				{
					if (!m_loadedMIIDs.ContainsKey(language))
					{
						m_loadedMIIDs.Add(language, new List<int>());
					}
					if (!m_loadedMIIDs[language].Contains(MIID))
					{
						m_loadedMIIDs[language].Add(MIID);
					}
				}
	
				if (helper.Callback != null)
				{
					helper.Callback();
				}
					
				// Stepping the index and count back keeps the element that shifts into slot i from
				// being skipped.
				m_loadHelpers.RemoveAt(i);
				--i;
				--n;
			}
		}
		// Raised after every completion, successful or not.
		if (OnLocalizationLoaded != null)
		{
			OnLocalizationLoaded();
		}
		// Starts the next queued request when no download runs. A pair already loaded completes at
		// once by recursion. Any other pair loads without touching preferences and without a
		// callback, so its helper is not queued twice.
		if (!m_isLoading && m_loadHelpers.Count > 0)
		{
			LocalizationLoadHelper next = m_loadHelpers[0];
			if (IsLoaded(next.Language, next.MIID))
			{
				_OnDone(next.MIID, next.Language, true);
			}
			else
			{
				Load(next.Language, next.MIID, null, null, false);
			}
		}
	}
}

/// <summary>
/// XML shape read by _ParseXMLResponse: a localisation root with an application attribute and
/// repeated part elements.
/// </summary>
[XmlRoot("localisation")]
public class LocalizationHelper : IDisposable
{
	[XmlAttribute("application")]
	public string Application;

	[XmlElement("part")]
	public LocalizationPart[] Parts;

	/// <summary>
	/// Clears fields down through parts and texts; the parser calls it at the end of its using
	/// block.
	/// </summary>
	public void Dispose()
	{
		if (Parts != null)
		{
			foreach (LocalizationPart part in Parts)
			{
				part.Dispose();
			}
			Parts = null;
		}
		Application = null;
	}
}

/// <summary>
/// A part element whose id becomes a section id and whose txt children become its texts.
/// </summary>
public class LocalizationPart : IDisposable
{
	[XmlAttribute("id")]
	public string Id;
	[XmlElement("txt")]
	public LocalizationPartText[] Texts;
	
	public void Dispose()
	{
		if (Texts != null)
		{
			foreach (LocalizationPartText dt in Texts)
			{
				dt.Dispose();
			}
			Texts = null;
		}
		Id = null;
	}
}

/// <summary>
/// A txt element: the id attribute is the text id and the element's inner text is the translation.
/// </summary>
public class LocalizationPartText : IDisposable
{
	[XmlAttribute("id")]
	public string Id;
	[XmlText]
	public string Text;
	
	public void Dispose()
	{
		Id = null;
		Text = null;
	}
}

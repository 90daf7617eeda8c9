using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Services.GameSparks;

/// <summary>
/// News popup: the news of the player's language, newest first. The newest one feeds the lobby's
/// news ticker (NewsBannerAnim) and the news button's badge counts those not read yet; opening the popup reads them.
/// </summary>
public class OverlayPopupNews : OverlayPopupBase
{
	private const string PlayerPrefKeyFormatReadTS = "vri.{0}.newsReadTS";

	[Serializable]
	public class NewsRow
	{
		public GameObject Root;
		public Text Title;
		public Text Message;
		public Text Date;
	}

	[SerializeField]
	private BtnNotif m_buttonNews = null;
	[SerializeField]
	private List<NewsRow> m_rows = new List<NewsRow>();

	private List<SocialNewsStruct> m_news = new List<SocialNewsStruct>();
	private bool m_isRetrieved = false;

	/// <summary> Unread news badge of the news button </summary>
	public BtnNotif GetButtonNews { get { return m_buttonNews; } }

	protected override void Start()
	{
		base.Start();
		_RetrieveNews();
	}

	protected override IEnumerator _Setup(object data = null)
	{
		yield return base._Setup(data);

		_RetrieveNews();
		yield return new WaitUntil(() => m_isRetrieved);

		_UpdateRows();
		_MarkAsRead();
	}

	private void _RetrieveNews()
	{
		Game game = Game.Instance;
		if (game == null || game.GameSparksManager == null || game.Localizator == null || string.IsNullOrEmpty(game.Localizator.CurrentLanguage))
		{
			m_isRetrieved = true;
			return;
		}

		m_isRetrieved = false;
		game.GameSparksManager.NewsGetList(_OnNewsRetrieved, game.Localizator.CurrentLanguage, _OnNewsRetrieved, _OnNewsRetrieved);
	}

	private void _OnNewsRetrieved(ResponseNewsGetList response)
	{
		m_news = new List<SocialNewsStruct>();
		if (response != null && response.IsValid && response.res != null)
		{
			m_news.AddRange(response.res);
			m_news.Sort((a, b) => b.ts.CompareTo(a.ts));
		}

		NewsBannerAnim.NewsText = m_news.Count > 0 ? m_news[0].msg : null;
		if (m_buttonNews != null)
		{
			m_buttonNews.Value = _NumUnread();
		}
		m_isRetrieved = true;
	}

	/// <summary> Fills the rows with the newest news (as many as there are rows) </summary>
	private void _UpdateRows()
	{
		int numShown = Mathf.Min(m_news.Count, m_rows.Count);
		for (int i = 0; i < m_rows.Count; i++)
		{
			NewsRow row = m_rows[i];
			row.Root.SetActive(i < numShown);
			if (i >= numShown)
			{
				continue;
			}

			SocialNewsStruct news = m_news[i];
			row.Title.text = news.title;
			row.Title.color = news.color;
			row.Message.text = news.msg;
			row.Date.text = TimeUtils.TimeStampToDateTimeString(news.ts, "d");
		}
	}

	private string _ReadTSKey
	{
		get
		{
			string playerId = GameSparks.Core.GS.GSPlatform != null ? GameSparks.Core.GS.GSPlatform.UserId : null;
			return string.IsNullOrEmpty(playerId) ? null : string.Format(PlayerPrefKeyFormatReadTS, playerId);
		}
	}

	private int _NumUnread()
	{
		string key = _ReadTSKey;
		long readTS = key != null ? PlayerPrefs.GetInt(key, 0) : 0;
		int count = 0;
		foreach (SocialNewsStruct news in m_news)
		{
			if (news.ts > readTS) ++count;
		}
		return count;
	}

	private void _MarkAsRead()
	{
		string key = _ReadTSKey;
		if (key != null && m_news.Count > 0)
		{
			PlayerPrefs.SetInt(key, (int)m_news[0].ts);
			PlayerPrefs.Save();
		}
		if (m_buttonNews != null)
		{
			m_buttonNews.Value = 0;
		}
	}
}

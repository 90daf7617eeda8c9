using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using HubServices;
using Services.GameSparks;

/// <summary>
/// Social popup (tag "PopupSocial"): the players the player follows, his followers and the players he
/// blocked, one tab each, and the players found by name; a player opens his card (follow, chat, invite...).
/// Also keeps the followed players (FriendsIdsList) for the rankings' friends partition.
/// </summary>
public class OverlayPopupSocial : OverlayPopupBase
{
	/// <summary> Opening data: a player whose card to open, or a name to search </summary>
	public class SocialPopupInit
	{
		public string id;
		public string name;
	}

	public enum ListType
	{
		Followed = 0,
		Followers = 1,
		Blocked = 2,
		Search = 3,
	}

	// Social_GetPlayers list types, indexed as ListType
	private static readonly string[] ListRequestTypes = { "followed", "followers", "blocked" };
	private const int PageSize = 100;
	private const int SearchMinLength = 3;

	[SerializeField]
	private TogglesGroup m_tabs = null;
	[SerializeField]
	private SocialButtonSearchField m_searchField = null;
	[SerializeField]
	private ChatButtonSelectUser m_rowTemplate = null;
	[SerializeField]
	private GameObject m_textNoPlayers = null;
	[SerializeField]
	private GameObject m_loading = null;
	[SerializeField]
	private PlayerInfosPopupManager m_playerInfosPopupPrefab = null;

	private List<SocialInfoPlayer> m_followees = new List<SocialInfoPlayer>();
	private List<SocialInfoPlayer> m_shownPlayers = new List<SocialInfoPlayer>();
	private List<ChatButtonSelectUser> m_rows = new List<ChatButtonSelectUser>();
	private ListType m_currentList = ListType.Followed;
	private int m_listRequest = 0;
	private PlayerInfosPopupManager m_playerInfosPopup = null;

	public bool AreFolloweesRetrieved { get; private set; }

	public bool HasCachedFollowees { get { return AreFolloweesRetrieved && m_followees.Count > 0; } }

	public List<string> FriendsIdsList { get { return m_followees.ConvertAll(player => player._id); } }

	private void Awake()
	{
		m_tabs.RemoveAndAddListener(_OnTabSelected);
		m_searchField.OnClickEventString += _Search;
		m_rowTemplate.gameObject.SetActive(false);
		m_rows.Add(m_rowTemplate);
		m_playerInfosPopup = PlayerInfosPopupManager.Init(m_playerInfosPopupPrefab, transform, true);
	}

	public bool IsInFriendList(string id)
	{
		return m_followees.Exists(player => player._id == id);
	}

	/// <summary> Asks the followed players again (AreFolloweesRetrieved until the answer) </summary>
	public void ForceGetFriendsList()
	{
		AreFolloweesRetrieved = false;
		if (Game.Instance == null || Game.Instance.GameSparksManager == null)
		{
			AreFolloweesRetrieved = true;
			return;
		}
		Game.Instance.GameSparksManager.SocialGetPlayersList(_OnFolloweesRetrieved, ListRequestTypes[(int)ListType.Followed], 1, PageSize, _OnFolloweesRetrieved, _OnFolloweesRetrieved);
	}

	/// <summary> A player was followed or unfollowed (from his card) </summary>
	public void RefreshScrollViewFriendModif(SocialInfoPlayer player, bool addFriend)
	{
		m_followees.RemoveAll(followee => followee._id == player._id);
		if (addFriend)
		{
			m_followees.Add(player);
		}

		// the list is shown again only when the popup is (the rankings ask the followees of a hidden popup)
		if (IsShown && m_currentList == ListType.Followed)
		{
			_ShowPlayers(m_followees);
		}
	}

	/// <summary> A player sent a message: his row shows it unread </summary>
	public void ChatViewportOtherTalk(string id, string text, SystemMessage systemMessage)
	{
		for (int i = 0; i < m_shownPlayers.Count; i++)
		{
			if (m_shownPlayers[i]._id != id)
			{
				continue;
			}
			SocialInfoPlayer player = m_shownPlayers[i];
			player.unreadNb++;
			m_shownPlayers[i] = player;
			m_rows[i].UnreadGameobject.SetActive(true);
		}
	}

	public override void Hide(bool shouldForce)
	{
		if (m_playerInfosPopup != null)
		{
			m_playerInfosPopup.Close();
		}
		base.Hide(shouldForce);
	}

	protected override IEnumerator _Setup(object data = null)
	{
		yield return base._Setup(data);

		SocialPopupInit init = data as SocialPopupInit;
		m_searchField.ClearField();

		if (init != null && !string.IsNullOrEmpty(init.name))
		{
			_Search(init.name);
		}
		else
		{
			m_tabs.ForceSelection((int)ListType.Followed);
		}

		if (init != null && !string.IsNullOrEmpty(init.id))
		{
			_OpenPlayerCard(init.id);
		}
	}

	private void _OnTabSelected(int index)
	{
		m_currentList = (ListType)index;
		int request = ++m_listRequest;
		_ShowLoading(true);
		if (m_currentList == ListType.Followed)
		{
			ForceGetFriendsList();
		}
		else
		{
			System.Action<ResponseSocialGetPlayers> onList = r => _OnListRetrieved(r, request);
			Game.Instance.GameSparksManager.SocialGetPlayersList(onList, ListRequestTypes[index], 1, PageSize, onList, onList);
		}
	}

	private void _Search(string text)
	{
		m_currentList = ListType.Search;
		int request = ++m_listRequest;
		text = text != null ? text.Trim() : string.Empty;
		if (text.Length < SearchMinLength)
		{
			_ShowPlayers(new List<SocialInfoPlayer>());
			return;
		}

		_ShowLoading(true);
		System.Action<ResponseSocialGetPlayers> onList = r => _OnListRetrieved(r, request);
		Game.Instance.GameSparksManager.SocialSearchUser(onList, text.Sanitize(), onList, onList);
	}

	private void _OnFolloweesRetrieved(ResponseSocialGetPlayers response)
	{
		m_followees = response != null && response.IsValid ? response.res : new List<SocialInfoPlayer>();
		AreFolloweesRetrieved = true;

		// the list is shown again only when the popup is (the rankings ask the followees of a hidden popup)
		if (IsShown && m_currentList == ListType.Followed)
		{
			_ShowPlayers(m_followees);
		}
	}

	private void _OnListRetrieved(ResponseSocialGetPlayers response, int request)
	{
		if (request == m_listRequest)
		{
			_OnListRetrieved(response);
		}
	}

	private void _OnListRetrieved(ResponseSocialGetPlayers response)
	{
		_ShowPlayers(response != null && response.IsValid ? response.res : new List<SocialInfoPlayer>());
	}

	private void _ShowPlayers(List<SocialInfoPlayer> players)
	{
		_ShowLoading(false);
		m_shownPlayers = new List<SocialInfoPlayer>(players);
		m_textNoPlayers.SetActive(m_shownPlayers.Count == 0);

		int numPlayers = m_shownPlayers.Count;
		for (int i = 0; i < numPlayers; i++)
		{
			if (i >= m_rows.Count)
			{
				ChatButtonSelectUser newRow = Instantiate(m_rowTemplate);
				newRow.transform.SetParent(m_rowTemplate.transform.parent, false);
				m_rows.Add(newRow);
			}

			SocialInfoPlayer player = m_shownPlayers[i];
			ChatButtonSelectUser row = m_rows[i];
			row.gameObject.SetActive(true);
			row.SetUserId(player._id, player.displayName ?? string.Empty);
			row.OnClickEvent = _OnPlayerClicked;
			row.UnreadGameobject.SetActive(player.unreadNb > 0);

			AvatarMarker avatar = row.GetComponentInChildren<AvatarMarker>(true);
			if (avatar != null)
			{
				avatar.DisplayAvatarWithSocialInfo(player);
			}
		}

		for (int i = numPlayers; i < m_rows.Count; i++)
		{
			m_rows[i].gameObject.SetActive(false);
		}
	}

	private void _OnPlayerClicked(string id, string name)
	{
		_OpenPlayerCard(id);
	}

	private void _OpenPlayerCard(string id)
	{
		if (m_playerInfosPopup == null)
		{
			return;
		}

		// in a race, the card shows the player in this race
		StateInGame state = Game.Instance.FSM != null ? Game.Instance.FSM.CurrState as StateInGame : null;
		EnterRaceData raceData = state != null ? state.EnterRaceData : null;
		m_playerInfosPopup.OpenOrShow(null, new PlayerCardArg(id, raceData != null ? raceData.RaceId : 0, raceData != null ? raceData.LegNum : 0, null));
	}

	private void _ShowLoading(bool value)
	{
		m_loading.SetActive(value);
	}
}

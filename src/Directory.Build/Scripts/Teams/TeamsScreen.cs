using System.Collections;
using UnityEngine;

/// <summary>
/// Teams screen: tabs for the team search, the hall of fame and the player's team
/// (its page, or the creation panel when the player has none); the create panel also modifies a team (edit mode).
/// Also told by MessagesManager of the team notices pushed by the server.
/// </summary>
public class TeamsScreen : Singleton<TeamsScreen>
{
	public enum Tab
	{
		Search = 0,
		HallOfFame = 1,
		Team = 2,
	}

	/// <summary> Team last opened from the search </summary>
	public class LastSearch
	{
		public string Id;
		public string Name;
	}

	[Header("Tabs (indexed as Tab)")]
	[SerializeField]
	private ToggleScaleWithIcon[] m_tabs = null;

	[Header("Panels")]
	[SerializeField]
	private TeamsScreenPanelSearch m_panelSearch = null;
	[SerializeField]
	private TeamsScreenPanelHallOfFame m_panelHallOfFame = null;
	[SerializeField]
	private TeamsScreenPanelTeam m_panelTeam = null;
	[SerializeField]
	private TeamsScreenPanelCreate m_panelCreate = null;

	[Header("Misc")]
	[SerializeField]
	private GameObject m_loading = null;
	[SerializeField]
	private float m_animationTimeS = 0.3f;

	private Tab m_currentTab = Tab.Search;
	private bool m_editMode = false;

	public float AnimationTimeS { get { return m_animationTimeS; } }

	/// <summary> On: the player's team is being modified in the create panel; off: back to the team's page </summary>
	public bool EditMode
	{
		get
		{
			return m_editMode;
		}
		set
		{
			m_editMode = value;
			if (value)
			{
				_ShowPanel(m_panelCreate, _PlayerTeamId);
			}
			else
			{
				_ShowPanel(m_panelTeam, m_panelTeam.TeamId);
			}
		}
	}

	private string _PlayerTeamId
	{
		get
		{
			DataPlayerDetails details = Game.Instance != null ? Game.Instance.PlayerDetails : null;
			return details != null && details.team != null ? details.team.Id : null;
		}
	}

	protected override void OnAwake()
	{
		int numTabs = m_tabs != null ? m_tabs.Length : 0;
		for (int i = 0; i < numTabs; i++)
		{
			int index = i;
			m_tabs[i].IsAutoToggle = false;
			m_tabs[i].AddClickListener(() => _OnTabClicked(index));
		}
	}

	private void OnEnable()
	{
		ForceSelection((int)(_PlayerTeamId != null ? Tab.Team : Tab.Search));
	}

	/// <summary> Selects a tab and shows its panel again, even when it is the current one </summary>
	public void ForceSelection(int index)
	{
		m_currentTab = (Tab)index;
		m_editMode = false;

		int numTabs = m_tabs != null ? m_tabs.Length : 0;
		for (int i = 0; i < numTabs; i++)
		{
			m_tabs[i].SetPhase(i == index ? TogglePhase.Phase1 : TogglePhase.Idle);
		}

		switch (m_currentTab)
		{
			case Tab.HallOfFame:
				_ShowPanel(m_panelHallOfFame, null);
				break;
			case Tab.Team:
				_ShowPanel(m_panelTeam, _PlayerTeamId);
				break;
			default:
				_ShowPanel(m_panelSearch, null);
				break;
		}
	}

	public void ShowLoading()
	{
		m_loading.SetActive(true);
	}

	public void HideLoading()
	{
		m_loading.SetActive(false);
	}

	/// <summary> Opens a team found by the search </summary>
	public void OnTeamSearched(LastSearch search, bool shouldShow)
	{
		if (search == null || string.IsNullOrEmpty(search.Id) || !shouldShow)
		{
			return;
		}
		_ShowPanel(m_panelTeam, search.Id);
	}

	public void OnTeamCreated(TeamBasicData team)
	{
		_SetPlayerTeam(team);
		ForceSelection((int)Tab.Team);
	}

	public void OnTeamJoined(TeamBasicData team)
	{
		_SetPlayerTeam(team);
		ForceSelection((int)Tab.Team);
	}

	public void OnTeamLeft()
	{
		_OnTeamLost();
	}

	public void OnTeamDropped()
	{
		_OnTeamLost();
	}

	#region Server notices
	public void OnMemberBannedMessage(string playerId)
	{
		if (_IsMe(playerId))
		{
			_OnTeamLost();
			return;
		}
		_RefreshPlayerTeam();
	}

	public void OnTeamDisbandMessage()
	{
		_OnTeamLost();
	}

	public void OnMemberJoinMessage(string playerId)
	{
		_RefreshPlayerTeam();
	}

	public void OnMemberLeaveMessage(string playerId)
	{
		_RefreshPlayerTeam();
	}

	public void OnMemberPromotedMessage(string playerId)
	{
		_RefreshPlayerTeam();
	}

	public void OnTeamUpdateMessage(string playerId)
	{
		_RefreshPlayerTeam();
	}
	#endregion

	private void _OnTabClicked(int index)
	{
		if ((int)m_currentTab == index && !m_editMode)
		{
			return;
		}
		ForceSelection(index);
	}

	private void _ShowPanel(TeamScreenPanel panel, string teamId)
	{
		StopAllCoroutines();
		if (!isActiveAndEnabled)
		{
			return;
		}
		StartCoroutine(_ShowPanelRoutine(panel, teamId));
	}

	private IEnumerator _ShowPanelRoutine(TeamScreenPanel panel, string teamId)
	{
		TeamScreenPanel[] panels = { m_panelSearch, m_panelHallOfFame, m_panelTeam, m_panelCreate };
		foreach (TeamScreenPanel other in panels)
		{
			if (other != panel)
			{
				other.gameObject.SetActive(false);
			}
		}

		// each panel shows its own loading while it waits for the server
		bool isShown = false;
		System.Action<bool> onShown = result => isShown = result;
		yield return teamId != null ? panel.Show(teamId, onShown) : panel.Show(onShown);

		// no team to show: the player may create one
		if (!isShown && panel == m_panelTeam && teamId == null && _PlayerTeamId == null)
		{
			panel.gameObject.SetActive(false);
			m_panelCreate.Reset();
			yield return m_panelCreate.Show();
		}
	}

	private bool _IsMe(string playerId)
	{
		DataPlayerDetails details = Game.Instance != null ? Game.Instance.PlayerDetails : null;
		return details != null && details.Id == playerId;
	}

	private void _SetPlayerTeam(TeamBasicData team)
	{
		DataPlayerDetails details = Game.Instance != null ? Game.Instance.PlayerDetails : null;
		if (details != null)
		{
			details.team = team;
		}
	}

	private void _OnTeamLost()
	{
		_SetPlayerTeam(null);
		m_panelSearch.RefreshCurrentSearch();
		if (isActiveAndEnabled)
		{
			ForceSelection((int)Tab.Search);
		}
	}

	/// <summary> Shows the player's team again if its page is the one shown </summary>
	private void _RefreshPlayerTeam()
	{
		if (isActiveAndEnabled && !m_editMode && m_panelTeam.gameObject.activeSelf && m_panelTeam.TeamId == _PlayerTeamId)
		{
			_ShowPanel(m_panelTeam, m_panelTeam.TeamId);
		}
	}
}

using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// One team in the team search results: emblem, name, members, access type, VSR minimum, country and rank.
/// A click gives the team's id and name to the listener.
/// </summary>
public class TeamDisplayer : MonoBehaviour
{
	[SerializeField]
	private ButtonScaleOnMouse m_button = null;
	[SerializeField]
	private TeamEmblemLoader m_emblem = null;
	[SerializeField]
	private Text m_labelName = null;
	[SerializeField]
	private Text m_labelNumMembers = null;
	[SerializeField]
	private Text m_labelAccessType = null;
	[SerializeField]
	private Text m_labelVSRMinLevel = null;
	[SerializeField]
	private Text m_labelRank = null;
	[SerializeField]
	private FlagDisplayer m_flag = null;

	private TeamBasicDefinition m_definition = null;
	private Action<string, string> m_clickListener = null;

	private void Awake()
	{
		m_button.AddClickListener(_OnClick);
	}

	public void Load(TeamSemiExtendedData data, Action callback = null)
	{
		m_definition = data != null ? data.Definition : null;
		if (m_definition == null)
		{
			Clear();
			if (callback != null) callback();
			return;
		}

		gameObject.SetActive(true);

		m_labelName.text = m_definition.Name;
		m_labelNumMembers.text = TeamUtils.FormatNumMembers(data.NumMembers, Game.ServerSettings.maxNumTeamMembers);
		m_labelAccessType.text = TeamUtils.AccessTypeToString(m_definition.AccessType);
		m_labelVSRMinLevel.text = m_definition.VSRMinLevel > 0 ? m_definition.VSRMinLevel.ToString() : "-";
		m_labelRank.text = m_definition.Rank > 0 ? m_definition.Rank.ToString() : "-";

		m_flag.gameObject.SetActive(!string.IsNullOrEmpty(m_definition.Country));
		if (!string.IsNullOrEmpty(m_definition.Country))
		{
			m_flag.Load(m_definition.Country);
		}

		// the displayer is loaded once its emblem is
		m_emblem.Load(m_definition.BadgeId, callback);
		if (string.IsNullOrEmpty(m_definition.BadgeId) && callback != null)
		{
			callback();
		}
	}

	public void Clear()
	{
		m_definition = null;
		m_labelName.text = null;
		m_labelNumMembers.text = null;
		m_labelAccessType.text = null;
		m_labelVSRMinLevel.text = null;
		m_labelRank.text = null;
		m_emblem.Clear();
	}

	public void SetClickListener(Action<string, string> listener)
	{
		m_clickListener = listener;
	}

	public void RemoveAllClickListeners()
	{
		m_clickListener = null;
	}

	private void _OnClick()
	{
		if (m_clickListener != null && m_definition != null)
		{
			m_clickListener(m_definition.Id, m_definition.Name);
		}
	}
}

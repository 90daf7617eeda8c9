using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Popup of the team emblems (escutcheons) to choose from: one emblem loader per tag,
/// the chosen tag goes back to the caller and the popup closes.
/// </summary>
public class TeamPopupEscutcheon : MonoBehaviour
{
	/// <summary> JSON list of the big emblem images' urls, from which the tags are taken </summary>
	public static readonly string UrlEmblemsImagesBig = Constants.CDN_BASE_URL + "/images/emblems/big/index.json";

	/// <summary> Emblem tags known (null until loaded, see TeamsScreenPanelCreate.FillEmblemsTagsCollection) </summary>
	public static List<string> Tags = null;

	[SerializeField]
	private GameObject m_container = null;
	[SerializeField]
	private List<TeamEmblemLoader> m_emblems = new List<TeamEmblemLoader>();
	[SerializeField]
	private ButtonScaleOnMouse m_buttonClose = null;

	private Action<string> m_onSelected = null;

	private void Awake()
	{
		m_buttonClose.AddClickListener(Hide);
	}

	public void Show(Action<string> onSelected, string selectedTag = null)
	{
		m_onSelected = onSelected;
		m_container.SetActive(true);

		int numTags = Tags != null ? Tags.Count : 0;
		for (int i = 0; i < numTags; i++)
		{
			TeamEmblemLoader emblem;
			if (i < m_emblems.Count)
			{
				emblem = m_emblems[i];
			}
			else
			{
				emblem = Instantiate(m_emblems[0]);
				emblem.transform.SetParent(m_emblems[0].transform.parent, false);
				m_emblems.Add(emblem);
			}

			emblem.gameObject.SetActive(true);
			emblem.ClickListener = _OnEmblemClicked;
			emblem.Load(Tags[i]);
			emblem.IsSelected = Tags[i] == selectedTag;
		}

		for (int i = numTags; i < m_emblems.Count; i++)
		{
			m_emblems[i].Clear();
			m_emblems[i].gameObject.SetActive(false);
		}
	}

	public void Hide()
	{
		m_onSelected = null;
		m_container.SetActive(false);
	}

	private void _OnEmblemClicked(string tag)
	{
		Action<string> onSelected = m_onSelected;
		Hide();
		if (onSelected != null)
		{
			onSelected(tag);
		}
	}
}

/*
 * Keeps the selected ranking filter in step with its checkboxes and shows the filter's localized
 * name. It starts at the enum default and resyncs on enable.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingFilterManager : MonoBehaviour 
{
	[SerializeField]
	RankingFilterCheckbox[]		m_checkboxes;

	[SerializeField]
	Text						m_labelFilter;

	Constants.RankingFilterType	m_rankingFilter;

	public Constants.RankingFilterType RankingFilter
	{
		get{
			return m_rankingFilter;
		}
	}

	private void OnEnable()
	{
		_Update();
	}


	public void OnCheckBox(RankingFilterCheckbox checkbox)
	{
		// IsSelected is read before _Update changes it: clicking an unselected box picks its type,
		// and clicking the selected one reverts to General.
		m_rankingFilter = !checkbox.IsSelected ? checkbox.Type : Constants.RankingFilterType.General;
		_Update();
	}


	void _Update()
	{
		foreach (RankingFilterCheckbox checkbox in m_checkboxes)
		{
			checkbox.IsSelected = checkbox.Type == m_rankingFilter;
		}

		m_labelFilter.text = Constants.GetLocalizedRankFilterType(m_rankingFilter, Game.Instance.Localizator);
	}


}

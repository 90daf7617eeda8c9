/*
 * Checkbox tagged with a ranking filter type, whose check image follows IsSelected; OnEnable
 * reapplies the stored state to the image.
 */
using UnityEngine;
using UnityEngine.UI;

public class RankingFilterCheckbox : MonoBehaviour 
{
	public Constants.RankingFilterType Type;


	[SerializeField]
	Image	m_checkImage;

	bool	m_isSelected;

	public bool IsSelected
	{
		get{return m_isSelected;}
		set
		{
			m_isSelected = value;
			m_checkImage.enabled = m_isSelected;
		}
	}

	private void OnEnable()
	{
		IsSelected = m_isSelected;
	}

}

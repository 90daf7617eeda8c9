/*
 * Numbered dot in a program list that switches between selected and unselected visuals, enables
 * its collider only while interactable, and pulses the selected sprite's color. Setting Index
 * relabels the dot and takes its selection from ProgramControlManager and its interactability from
 * whether the programs popup is open.
 */
using TMPro;
using UnityEngine;

public class ProgDot : MonoBehaviour
{
	[SerializeField] private TextMeshPro m_textMesh = null;
	[SerializeField] private GameObject m_circle = null;

	//MATERIAL
	[SerializeField] private GameObject m_dotRendererSelected = null;
	[SerializeField] private GameObject m_dotRendererUnselected = null;

	//COLLIDER
	[SerializeField] private SphereCollider m_collider = null;

	//COLORS
	[SerializeField] private Color m_dotAndTextUnselectedColor;

	[SerializeField] private Color m_dotSelectedColor;
	[SerializeField] private Color m_textSelectedColor;

	private bool m_isSelected = false;
	private bool m_isInteractable = false;
	private int m_index = 0;

	void Awake()
	{
		// The fields are first set to the opposite value so that the setters, which skip equal
		// values, still apply the unselected, non-interactive visuals.
		m_isSelected = true;
		IsSelected = false;
		m_isInteractable = true;
		IsInteractable = false;
	}

	public int Index
	{
		get{return m_index;}
		set 
		{
			m_index = value;
			// The index is shown one-based; for example, index 0 reads 1.
			m_textMesh.text = (value + 1).ToString();

			ProgramControlManager pcm = ProgramControlManager.Instance;
			if (pcm != null)
			{
				IsSelected = pcm.SelectionIndex == value;
			}

			ProgramControlListManager plm = ProgramControlListManager.Instance;
			if (plm != null)
			{
				IsInteractable = plm.m_popupPrograms.IsOpen;
			}
		}
	}

	public bool IsSelected
	{
		get{return m_isSelected;}
		set 
		{
			if (m_isSelected == value)
			{
				return;
			}

			m_isSelected = value;
			if (value)
			{
				m_circle.SetActive(true);
				m_textMesh.color = m_textSelectedColor;
				m_dotRendererSelected.SetActive(true);
				m_dotRendererUnselected.SetActive(false);
			}
			else
			{
				m_circle.SetActive(false);
				m_textMesh.color = m_dotAndTextUnselectedColor;
				m_dotRendererSelected.SetActive(false);
				m_dotRendererUnselected.SetActive(true);
			}
		}
	}

	public bool IsInteractable
	{
		get{return m_isInteractable;}
		set 
		{
			if (m_isInteractable == value)
			{
				return;
			}

			m_isInteractable = value;
			m_collider.enabled = value;
		}
	}

	void Update()
	{
		if (m_isSelected && m_dotRendererSelected.GetComponent<SpriteRenderer>() != null)
		{
			// The lerp factor (cos(5t)+1)/2 cycles from 0 to 1 about every 1.26 s, darkening the
			// color toward black and back.
			float lerp = (Mathf.Cos(Time.time * 5.0f) + 1.0f) * 0.5f;
			var col = Color.Lerp(m_dotSelectedColor, Color.black, lerp);
			m_dotRendererSelected.GetComponent<SpriteRenderer>().color = col;
		}
	}
}

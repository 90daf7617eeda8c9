/*
 * Marks one entry in the settings list by its settings type, with a selection highlight and an
 * interactable flag.
 */
using UnityEngine;
using UnityEngine.UI;

public class SettingsListButton : MonoBehaviour
{
    public Constants.InGameSettingsType Type = Constants.InGameSettingsType.None;

    [SerializeField]
    private GameObject m_selectionGameObject = null;

    private Button m_btn = null;

    private bool m_isSelected = false;

	void Awake() {
		m_btn = GetComponent<Button>();
	}

    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }

        set
        {
            m_isSelected = value;
            // The highlight object follows the flag, so it must be assigned before IsSelected is
            // set.
            m_selectionGameObject.SetActive(value);
        }
    }

    public bool IsEnabled
    {
        get
        {
            // Before Awake finds a Button, or when none is attached, the entry reports itself
            // disabled and ignores writes.
            return m_btn != null ? m_btn.interactable : false;
        }

        set
        {
            if (m_btn != null)
                m_btn.interactable = value;
        }
    }
        
}

/*
 * Turns the wind display on and off from one button, keeping a toggle object's visibility and the
 * icon's tint in step with that state.
 */
using UnityEngine;
using UnityEngine.UI;

public class WindButton : MonoBehaviour
{
    [SerializeField]
    private GameObject m_btnWindsToggle;

    [SerializeField]
    private WindsDisplay m_windDisplay;

    [SerializeField]
    private Image m_icon;

    [SerializeField]
    private Color m_iconColorDisabled = new Color(1, 1, 1, 0.5f);

    [SerializeField]
    private Color m_iconColorEnabled = Color.white;

    private bool m_isToggled = true;
    public bool IsToggled
    {
        get
        {
            return m_isToggled;
        }
        set
        {
            // Because unchanged values return early, assigning true at start does nothing; the
            // first ToggleWinds sets false, hiding the toggle object, dimming the icon and
            // disabling the wind display.
            if(m_isToggled == value)
            {
                return;
            }

            m_isToggled = value;

            m_btnWindsToggle.SetActive(value);
            m_icon.color = value ? m_iconColorEnabled : m_iconColorDisabled;


            m_windDisplay.SetWindDisplayActive(value);

        }
    }
   
    public void ToggleWinds()
    {
        IsToggled = !m_isToggled;
    }
}

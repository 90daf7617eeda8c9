/*
 * Represents one forecast-time entry in a winds list, showing a label and a colour that reflects
 * selection and availability. UpdateLabel rewrites the text from the entry's PrevisionTime and
 * then reassigns IsSelected so the colour is recomputed.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

public class WindsListElement : MonoBehaviour
{
    public Constants.PrevisionTime PrevisionTime;
    public Text Label;

    private bool m_isSelected;
    public bool available { get; private set; }
    public bool IsSelected
    {
        get
        {
            return m_isSelected;
        }
        set
        {
            m_isSelected = value;

            //Update color
            Color newValue = m_colorAvailable;


            // Unavailable entries keep the unavailable colour whether selected or not; only an
            // entry that is both selected and available gets the selected colour.
            if (m_isSelected)
            {

                if(available)
                {
                    newValue = m_colorSelected;
                }
                else
                {
                    newValue = m_colorUnAvailable;
                }
            }
            else if(available)
            {
                newValue = m_colorAvailable;
            }
            else
            {
                newValue = m_colorUnAvailable;
            }

            Label.color = newValue;
        }
    }

    [SerializeField]
    private Color m_colorSelected;
    [SerializeField]
    private Color m_colorAvailable;
    [SerializeField]
    private Color m_colorUnAvailable;

    public void UpdateLabel(bool isAvailable = false)
    {
        available = true;
        if (isAvailable)
        {
            available = true;
        }

        if(Label != null)
        {
            Label.text = Constants.GetLabelTextFromPrevTime(PrevisionTime, true);
        }

        // Reassigning the same value reruns the setter, refreshing the label colour after
        // availability changes.
        IsSelected = m_isSelected;
    }
}

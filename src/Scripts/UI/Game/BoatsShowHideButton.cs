using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Script to be attached to the button that toggles the visibility of the other boats on the map
/// </summary>
public class BoatsShowHideButton : MonoBehaviour {

    public enum Mode {
        All,
        MeAndFriends,
        MeOnly,
        Total
    }
    
    // PRIVATE MEMBERS :

    [SerializeField]
    private GameObject m_otherBoatsContainer;

    [SerializeField]
    private GameObject m_myBoatContainer;

    [SerializeField]
    private GameObject m_friendsBoatContainer;

    [SerializeField]
    private Image m_buttonIcon;

    [SerializeField]
    private Texture2D m_boatsAllShownTexture;

    [SerializeField]
    private Texture2D m_boatsMeAndFriendsTexture;

    [SerializeField]
    private Texture2D m_boatsMeOnlyTexture;

    [SerializeField]
    private Mode m_currentMode;


    // PUBLIC METHODS :


    /// <summary>
    /// Function to bind to the click of the button
    /// </summary>
    public void ToggleOtherBoatsVisibility() {
        int modeInt = (int)m_currentMode + 1;
        if (modeInt >= (int)Mode.Total) {
            modeInt = (int)Mode.All;
        }

        m_currentMode = (Mode)modeInt;

        Texture2D iconToUse = (m_currentMode == Mode.All) ? m_boatsAllShownTexture : (m_currentMode == Mode.MeAndFriends) ? m_boatsMeAndFriendsTexture : m_boatsMeOnlyTexture;
        m_buttonIcon.sprite = Sprite.Create(iconToUse, new Rect(0, 0, iconToUse.width, iconToUse.height), new Vector2(0.5f, 0.5f));

        if (m_otherBoatsContainer != null) {
            bool show = modeInt == (int)Mode.All;
            m_otherBoatsContainer.SetActive(show);
        }

        if (m_friendsBoatContainer != null) {
            bool show = modeInt < (int)Mode.MeOnly;
            m_friendsBoatContainer.SetActive(show);
        }
    }
}

/*
 * Activates the radar button container only when the email saved in PlayerPrefs ends, from its
 * last '@' and ignoring case, with one fixed domain; a missing or empty email keeps it hidden.
 */
using UnityEngine;

public class BtnNearFleetVisibility : MonoBehaviour 
{
    [SerializeField]
    private GameObject m_buttonRadarContainer;

    private void OnEnable()
    {
        bool isStaffAccount = false;
        string email = PlayerPrefs.GetString(GSPlayerPrefKeys.GameSparksEmailKey, null);
        if (!string.IsNullOrEmpty(email))
        {
            int atIndex = email.LastIndexOf("@");
            if (atIndex > 0 && email.Substring(atIndex).ToLower() == "@sailstudio.example")
            {
                isStaffAccount = true;
            }
        }

        m_buttonRadarContainer.SetActive(isStaffAccount);
    }
}

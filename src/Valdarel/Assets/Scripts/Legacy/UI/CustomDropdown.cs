/*
 * Opens and closes a drop menu from a button, and points an arrow icon by making one of its scale
 * axes negative while the menu is open. The menu is closed when the component is disabled.
 */
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;


public class CustomDropdown : MonoBehaviour
{
    [SerializeField]
    private Button m_button;
    
    [SerializeField]
    private GameObject m_dropMenuGameObject;
    
    [SerializeField]
    private Image m_arrowIcon;
    
    
    public bool IsOpened
    {
        get
        {
            return m_dropMenuGameObject != null && m_dropMenuGameObject.activeSelf;
        }
    }
    
    void Start()
    {
        if (m_button != null)
            m_button.onClick.AddListener(Toggle);
    }

    /// <summary>
    /// Closing goes through Toggle so the arrow is restored along with the menu.
    /// </summary>
    private void OnDisable()
    {
        if (m_dropMenuGameObject != null && m_dropMenuGameObject.activeSelf)
        {
            Toggle();
        }
    }

    public void Toggle()
    {
        if (m_dropMenuGameObject != null)
        {            
            var active = !m_dropMenuGameObject.activeSelf;
            m_dropMenuGameObject.SetActive(active);

            if (m_arrowIcon != null)
            {
                var sc = m_arrowIcon.rectTransform.localScale;
                var rot = m_arrowIcon.rectTransform.localEulerAngles;
                
                // Brings negative angles into the 0 to 360 range before the exact 270 check.
                while (rot.z < 0) { rot.z += 360; }

                // An arrow rotated to exactly 270 is flipped on x, any other on y. Open forces the
                // axis negative and closed forces it positive, so the arrow stays right even if
                // its scale was already flipped; for example y 1 becomes -1 on open and back to 1
                // on close.
                if (rot.z == 270)
                {
                    if (active)
                    {
                        if (sc.x > 0)
                            sc.x = -sc.x;
                    }
                    else
                    {
                        if (sc.x < 0)
                            sc.x = -sc.x;
                    }    
                }
                else
                {
                    if (active)
                    {
                        if (sc.y > 0)
                            sc.y = -sc.y;
                    }
                    else
                    {
                        if (sc.y < 0)
                            sc.y = -sc.y;
                    }          
                }

                m_arrowIcon.rectTransform.localScale = sc;
            }
        }
    }
}

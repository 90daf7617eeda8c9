/*
 * Opens and closes a container object while keeping an IsOpen flag that other code polls; Awake
 * forces it closed.
 */
using UnityEngine;

public class TutorialPopup : MonoBehaviour
{
    [SerializeField] GameObject m_container;

    bool m_isOpen;
    public bool IsOpen
    {
        get { return m_isOpen; }
    }

    void Awake()
    {
        m_container.SetActive(false);
        m_isOpen = false;
    }

    public void Toggle()
    {
        // Flips the stored flag rather than reading the container's activeSelf.
        m_isOpen = !m_isOpen;

        m_container.SetActive(m_isOpen);
    }

    public void Show()
    {
        m_isOpen = true;

        m_container.SetActive(true);
    }

    public void Hide()
    {
        m_isOpen = false;

        m_container.SetActive(false);
    }
}

/*
 * Mirrors the singleton's own enabled state onto an optional background object, switching it on in
 * OnEnable and off in OnDisable.
 */
using UnityEngine;

public class LoadingScreen : Singleton<LoadingScreen> {
    [SerializeField]
    private GameObject m_background;

    private void OnEnable() {
        if(m_background != null) {
            m_background.SetActive(true);
        }
    }

    private void OnDisable() {
        if (m_background != null) {
            m_background.SetActive(false);
        }
    }
}

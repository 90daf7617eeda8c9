/*
 * Shows a blocking background at once and hides it through a FadeOutToDeactivate fade. IsActive is
 * false when the object is inactive or while the fade is running.
 */
using UnityEngine;
using UnityEngine.UI;

public class LoadingBlocker : MonoBehaviour {
    [SerializeField]
    private FadeOutToDeactivate m_fadeOut;
    [SerializeField]
    private Image m_background;
    [SerializeField]
    private bool m_shouldBlockRaycasts = true;

    public bool IsActive {
        get { 
            if (!gameObject.activeSelf) {
                return false;
            }

            return !m_fadeOut.IsDeactivating; 
        }
    }

    private void Awake() {
        m_background.raycastTarget = m_shouldBlockRaycasts;
    }

    public void SetActive(bool value, System.Action callback = null) {
        if (value) {
            // Deactivating first makes the enable callbacks run again, even if the object was
            // already active.
            gameObject.SetActive(false);
            gameObject.SetActive(true);
            if(callback != null) {
                callback();
            }
            return;
        }

        // When hiding, the callback is passed to the fade component rather than called here.
        m_fadeOut.Deactivate(callback);
    }
}

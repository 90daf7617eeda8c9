/*
 * Opens the overlay popup named by popupTag when clicked. It listens both to a Button on this
 * object and to a ButtonScaleOnMouse in its children, so either one can trigger it. Listeners are
 * added in Awake and removed in OnDestroy, and subclasses override OnButtonClicked to change the
 * call.
 */
using UnityEngine;
using UnityEngine.UI;

public class BtnOpenOverlayPopup : MonoBehaviour {

    [SerializeField]
    protected string popupTag;

    protected Button openingButton;
    protected ButtonScaleOnMouse m_openingButtonScale;

    protected virtual void Awake() {
        openingButton = GetComponent<Button>();
		m_openingButtonScale = GetComponentInChildren<ButtonScaleOnMouse>();

        if (openingButton != null) {
            openingButton.onClick.AddListener(OnButtonClicked);
        }

		if (m_openingButtonScale != null) {
			m_openingButtonScale.AddClickListener(OnButtonClicked);
		}
    }

    protected virtual void OnButtonClicked() {
        // Any exception thrown while opening the popup is caught and logged as a warning, so a
        // missing popup does not break the click.
        try {
			Singleton<LobbyPopupManager>.Instance.OpenPopupByTag(popupTag);
        }
        catch (System.Exception e) {
            Debug.LogWarningFormat("Can't find overlay popup: {0}", e.Message);
        }
    }

    protected void OnDestroy() {
        if (openingButton != null) {
            openingButton.onClick.RemoveListener(OnButtonClicked);
        }

        if (m_openingButtonScale != null) {
            m_openingButtonScale.RemoveClickListener(OnButtonClicked);
        }
    }

}

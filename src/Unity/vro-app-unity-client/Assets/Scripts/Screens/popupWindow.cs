/*
 * Shows one modal question with confirm, cancel and background buttons, reached through a lazily
 * cached static instance. Show rewires each button and sets the text before activating the panel,
 * and every button closes it.
 */
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine;
using UnityEngine.SceneManagement;

public class PopupWindow : MonoBehaviour 
{
	[SerializeField]
	Text questionText;
	[SerializeField]
	Button confirmButton;
	[SerializeField]
	Button cancelButton;
	[SerializeField]
	Button backgroundImageButton;
	[SerializeField]
	GameObject popupGameObject;
	
	static PopupWindow modalPanel;
	
	public static PopupWindow Instance
	{
		get
		{
			// A failed search leaves the field null, so every later access searches the scene
			// again.
			if (!modalPanel) {
				modalPanel = FindObjectOfType(typeof (PopupWindow)) as PopupWindow;
			}
			
			return modalPanel;
		}
	}

	public void Start ()
	{
		// ensuring that the popup isn't shown until needed.
		HidePopup ();
	}

	public void Show(string question, UnityAction validateAction = null)
	{
		if (confirmButton != null) {
			// Clearing the listeners first stops the actions from earlier Show calls from piling
			// up. The listeners run in the order they were added, so validateAction runs before
			// the panel hides.
			confirmButton.onClick.RemoveAllListeners();
			if (validateAction != null)
				confirmButton.onClick.AddListener(validateAction);
			confirmButton.onClick.AddListener(HidePopup);
		}

		if (cancelButton != null) {
			cancelButton.gameObject.SetActive(true);
			cancelButton.onClick.RemoveAllListeners();
			cancelButton.onClick.AddListener(HidePopup);
		}
		
		if (backgroundImageButton != null) {
			backgroundImageButton.onClick.RemoveAllListeners();
			backgroundImageButton.onClick.AddListener(HidePopup);
		}

		if (questionText != null)
			questionText.text = question;

		ShowPopup();
	}
	
	void HidePopup ()
	{
		if (popupGameObject.activeSelf)
		{
			popupGameObject.SetActive(false);
		}
	}
	
	void ShowPopup ()
	{
		if (!popupGameObject.activeSelf)
		{
			popupGameObject.SetActive(true);
		}
	}
}

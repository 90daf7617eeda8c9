using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class FormNavigation : MonoBehaviour {
    
    EventSystem system;
    [SerializeField] private bool m_shouldForceClickOnInputfields;
    [SerializeField] private bool m_shouldMoveCaretToEnd;
    [SerializeField] private bool m_trySelectionFromEventSystem;

    private void Start() {
        system = EventSystem.current;
    }

    private void Update() {
        if (Input.GetKeyDown(KeyCode.Tab)) {
            this.StopAndStartCoroutine("_HandleTab");
        }
    }

    private IEnumerator _HandleTab() {
        yield return null;

        GameObject currentSelection = system.currentSelectedGameObject;
        Selectable next = null;
        
        //No input is selected, start looking for the next item.
        if (currentSelection == null) {
            next = gameObject.GetComponentInChildren<Selectable>();
        }
        else {
            next = currentSelection.GetComponent<Selectable>().FindSelectableOnDown();

             //No item is to be found, wrap the list around.
            if (next == null) {
                next = gameObject.GetComponentInChildren<Selectable>();
            }
        }

        if (next != null) {
            InputField inputfield = next.GetComponent<InputField>();

            if (inputfield != null) {
                inputfield.ActivateInputField();    //Activate right away
            }

            if (m_trySelectionFromEventSystem) {
                system.SetSelectedGameObject(next.gameObject, new BaseEventData(system));
            }
            else {
                next.Select();
            }

            if (inputfield != null && m_shouldMoveCaretToEnd) {
                yield return null;
                inputfield.MoveTextEnd(false);  //Go to the end of the input field.
            }

            yield return null;  //Wait a single frame

            if (inputfield != null && m_shouldForceClickOnInputfields) {
                inputfield.OnPointerClick(new PointerEventData(system));  //Allow us to scroll an inputfield.
            }
        }
    }
}

// Stand-in for UnityEngine.UI.Button (Unity cannot run here): a click invokes onClick when the button
// is active and interactable. onClick keeps the listeners set as the editor sets them, which
// Instantiate copies onto the copies, as Unity does.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Button : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ButtonClickedEvent : UnityEvent { }

        ButtonClickedEvent m_onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_onClick; } set { m_onClick = value; } }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) { onClick.Invoke(); }
        }
    }
}

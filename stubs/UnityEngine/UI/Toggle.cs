// Stand-in for UnityEngine.UI.Toggle (Unity cannot run here): isOn, whose changes fire onValueChanged;
// a click flips it when the toggle is active and interactable.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class ToggleEvent : UnityEvent<bool> { }

        bool m_isOn;

        public ToggleEvent onValueChanged { get; } = new ToggleEvent();

        public bool isOn
        {
            get { return m_isOn; }
            set
            {
                if (m_isOn == value) { return; }
                m_isOn = value;
                onValueChanged.Invoke(value);
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) { isOn = !isOn; }
        }
    }
}

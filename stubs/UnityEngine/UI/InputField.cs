// Stand-in for UnityEngine.UI.InputField (Unity cannot run here): its text, whose changes fire
// onValueChanged and show in its textComponent, its focus while edited, and the host's typing (Input.Type).
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class InputField : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OnChangeEvent : UnityEvent<string> { }

        string m_text = "";
        bool m_editing;

        public OnChangeEvent onValueChanged { get; } = new OnChangeEvent();

        /// <summary>The Text that shows the field's text (kept equal to it).</summary>
        public Text textComponent;

        public string text
        {
            get { return m_text; }
            set
            {
                value = value ?? "";
                if (m_text == value) { return; }
                m_text = value;
                if (textComponent != null) { textComponent.text = value; }
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>True while the field is being edited and still selected.</summary>
        public bool isFocused { get { return m_editing && EventSystem.current.currentSelectedGameObject == gameObject; } }

        public override void Select()
        {
            base.Select();
            m_editing = true;
        }

        public void ActivateInputField() { Select(); }
        /// <summary>No caret is kept here: the text is always typed at its end.</summary>
        public void MoveTextEnd(bool shift) { }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) { ActivateInputField(); }
        }

        /// <summary>The host types into the field on an object, a character at a time over the whole text
        /// (selected when the field is activated), then ends the edit; false when there is no field to type in.</summary>
        internal static bool Type(GameObject go, string typed)
        {
            InputField field = go == null ? null : go.GetComponent<InputField>();
            if (field == null || !field.isActiveAndEnabled || !field.IsInteractable()) { return false; }
            field.ActivateInputField();
            if (typed.Length == 0) { EventSystem.Execute(() => field.text = ""); }
            for (int i = 1; i <= typed.Length; i++) { string shown = typed.Substring(0, i); EventSystem.Execute(() => field.text = shown); }
            field.m_editing = false;
            return true;
        }
    }
}

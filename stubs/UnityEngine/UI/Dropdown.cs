// Stand-in for UnityEngine.UI.Dropdown (Unity cannot run here): its options and the chosen index, whose
// changes fire onValueChanged; its caption shows the chosen option's text. A click shows the options as
// a list of children (one toggle per option, named by its text, or its index when it has none); a click
// on one chooses it and hides the list, as a player does in Unity.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable, IPointerClickHandler
    {
        [Serializable]
        public class OptionData
        {
            public OptionData(string text) { this.text = text; }
            public string text { get; }
            public Sprite image { get; set; }
        }

        [Serializable]
        public class DropdownEvent : UnityEvent<int> { }

        int m_value;
        Text m_captionText;
        GameObject m_list;

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>The text that shows the chosen option: the dropdown's "Label" child.</summary>
        public Text captionText
        {
            get
            {
                if (m_captionText == null) { m_captionText = new GameObject("Label").AddComponent<Text>(); m_captionText.transform.SetParent(transform, false); }
                return m_captionText;
            }
            set { m_captionText = value; }
        }

        /// <summary>The chosen option's index, kept within the options.</summary>
        public int value
        {
            get { return m_value; }
            set
            {
                if (options.Count > 0) { value = Mathf.Clamp(value, 0, options.Count - 1); }
                if (m_value == value) { return; }
                m_value = value;
                RefreshShownValue();
                onValueChanged.Invoke(value);
            }
        }

        public void RefreshShownValue() { captionText.text = m_value < options.Count ? options[m_value].text : ""; }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) { options.Add(new OptionData(t)); }
            RefreshShownValue();
        }

        public void ClearOptions()
        {
            options.Clear();
            m_value = 0;
            RefreshShownValue();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (isActiveAndEnabled && IsInteractable()) { Show(); }
        }

        /// <summary>Shows the options' list under the dropdown.</summary>
        public void Show()
        {
            Hide();
            m_list = new GameObject("DropdownList");
            m_list.transform.SetParent(transform, false);
            for (int i = 0; i < options.Count; i++)
            {
                int index = i;
                Toggle item = new GameObject(string.IsNullOrEmpty(options[i].text) ? i.ToString() : options[i].text).AddComponent<Toggle>();
                item.transform.SetParent(m_list.transform, false);
                item.isOn = i == m_value;
                item.onValueChanged.AddListener(on => { Hide(); value = index; });
            }
        }

        public void Hide()
        {
            if (m_list != null) { DestroyImmediate(m_list); }
            m_list = null;
        }
    }
}

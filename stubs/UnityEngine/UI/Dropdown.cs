// Stand-in for UnityEngine.UI.Dropdown (Unity cannot run here): its options and the chosen index, whose
// changes fire onValueChanged.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Dropdown : Selectable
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

        public List<OptionData> options { get; set; } = new List<OptionData>();
        public DropdownEvent onValueChanged { get; } = new DropdownEvent();

        /// <summary>The chosen option's index, kept within the options.</summary>
        public int value
        {
            get { return m_value; }
            set
            {
                if (options.Count > 0) { value = Mathf.Clamp(value, 0, options.Count - 1); }
                if (m_value == value) { return; }
                m_value = value;
                onValueChanged.Invoke(value);
            }
        }

        public void AddOptions(List<string> texts)
        {
            foreach (string t in texts) { options.Add(new OptionData(t)); }
        }

        public void ClearOptions()
        {
            options.Clear();
            m_value = 0;
        }
    }
}

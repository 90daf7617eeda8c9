// Stand-in for UnityEngine.UI.Slider (Unity cannot run here): a value kept between minValue and
// maxValue, whose changes fire onValueChanged.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float> { }

        float m_value;
        float m_minValue;
        float m_maxValue = 1f;

        public SliderEvent onValueChanged { get; } = new SliderEvent();

        public float minValue { get { return m_minValue; } set { m_minValue = value; this.value = m_value; } }
        public float maxValue { get { return m_maxValue; } set { m_maxValue = value; this.value = m_value; } }

        public float value
        {
            get { return m_value; }
            set
            {
                value = Mathf.Clamp(value, m_minValue, m_maxValue);
                if (m_value == value) { return; }
                m_value = value;
                onValueChanged.Invoke(value);
            }
        }

        /// <summary>The value as a fraction of the range from minValue to maxValue.</summary>
        public float normalizedValue
        {
            get { return m_maxValue == m_minValue ? 0f : (m_value - m_minValue) / (m_maxValue - m_minValue); }
            set { this.value = Mathf.Lerp(m_minValue, m_maxValue, value); }
        }
    }
}

// Stand-in for Unity UI's Slider: keeps its value between minValue and maxValue (rounded for whole numbers) and
// raises onValueChanged when the value changes; SetValueWithoutNotify does not raise it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Keeps its value in range and raises the change event as Unity's Slider does, but it draws no
    /// fill or handle and has no direction or normalizedValue.
    /// </summary>
    public class Slider : Selectable
    {
        [Serializable]
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float _minValue;
        private float _maxValue = 1f;
        /// <summary>
        /// Nothing sets this field, so the rounding never applies, while Unity's Slider exposes
        /// wholeNumbers as a public property.
        /// </summary>
        private bool _wholeNumbers;
        protected float m_Value;
        private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float minValue
        {
            get => _minValue;
            set
            {
                if (_minValue != value)
                {
                    _minValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public float maxValue
        {
            get => _maxValue;
            set
            {
                if (_maxValue != value)
                {
                    _maxValue = value;
                    Set(m_Value, true);
                }
            }
        }

        public virtual float value
        {
            get => _wholeNumbers ? Mathf.Round(m_Value) : m_Value;
            set => Set(value, true);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        private float ClampValue(float input)
        {
            float newValue = Mathf.Clamp(input, _minValue, _maxValue);
            return _wholeNumbers ? Mathf.Round(newValue) : newValue;
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = ClampValue(input);
            if (m_Value == newValue)
            {
                return;
            }
            m_Value = newValue;
            if (sendCallback)
            {
                _onValueChanged.Invoke(newValue);
            }
        }
    }
}

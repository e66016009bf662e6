// Stand-in for Unity UI's Scrollbar: keeps its value and handle size between 0 and 1 and raises onValueChanged
// when the value changes; SetValueWithoutNotify does not raise it.
using System;
using UnityEngine.Events;

namespace UnityEngine.UI
{
    /// <summary>
    /// Unlike Unity's Scrollbar, it has no handle, direction or numberOfSteps, so the value is
    /// never rounded to steps and nothing is redrawn.
    /// </summary>
    public class Scrollbar : Selectable
    {
        [Serializable]
        public class ScrollEvent : UnityEvent<float>
        {
        }

        private float _value;
        private float _size = 0.2f;
        private ScrollEvent _onValueChanged = new ScrollEvent();

        public ScrollEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public float value
        {
            get => _value;
            set => Set(value, true);
        }

        public float size
        {
            get => _size;
            set => _size = Mathf.Clamp01(value);
        }

        public virtual void SetValueWithoutNotify(float input)
        {
            Set(input, false);
        }

        protected virtual void Set(float input, bool sendCallback = true)
        {
            float newValue = Mathf.Clamp01(input);
            if (_value == newValue)
            {
                return;
            }
            _value = newValue;
            if (sendCallback)
            {
                _onValueChanged.Invoke(newValue);
            }
        }
    }
}

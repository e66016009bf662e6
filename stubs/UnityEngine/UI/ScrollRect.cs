// Stand-in for Unity UI's ScrollRect: the normalized scroll position moves the content inside the viewport (and
// is read back from where the content is); after a change it updates the vertical scrollbar and raises
// onValueChanged in LateUpdate, as the engine does. There is no dragging or inertia.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class ScrollRect : UIBehaviour
    {
        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        private RectTransform _content;
        private RectTransform _viewport;
        private Scrollbar _verticalScrollbar;
        private Vector2 _normalizedPosition = Vector2.up;
        private ScrollRectEvent _onValueChanged = new ScrollRectEvent();
        [NonSerialized] private Vector2? _prevPosition;
        [NonSerialized] private Scrollbar _listenedScrollbar;

        public RectTransform content
        {
            get => _content;
            set => _content = value;
        }

        public RectTransform viewport
        {
            get => _viewport;
            set => _viewport = value;
        }

        public Scrollbar verticalScrollbar
        {
            get => _verticalScrollbar;
            set
            {
                _verticalScrollbar = value;
                ListenToScrollbar(isActiveAndEnabled ? value : null);
            }
        }

        public ScrollRectEvent onValueChanged
        {
            get => _onValueChanged;
            set => _onValueChanged = value;
        }

        public Vector2 normalizedPosition
        {
            get => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);
            set
            {
                SetNormalizedPosition(value.x, 0);
                SetNormalizedPosition(value.y, 1);
            }
        }

        public float horizontalNormalizedPosition
        {
            get => GetNormalizedPosition(0);
            set => SetNormalizedPosition(value, 0);
        }

        public float verticalNormalizedPosition
        {
            get => GetNormalizedPosition(1);
            set => SetNormalizedPosition(value, 1);
        }

        private RectTransform ViewRect => _viewport != null ? _viewport : transform as RectTransform;

        /// <summary>How far the content reaches past the view on an axis, and where their lower edges are.</summary>
        private bool Measure(int axis, out float hidden, out float viewMin, out float contentMin)
        {
            hidden = viewMin = contentMin = 0f;
            RectTransform view = ViewRect;
            if (_content == null || view == null)
            {
                return false;
            }
            // The content's local position plus its rect is compared with the view's own rect,
            // which lines up only when the content sits directly in the view unscaled; Unity
            // compares bounds in the view's space.
            Rect viewRect = view.rect;
            Rect contentRect = _content.rect;
            hidden = axis == 0 ? contentRect.width - viewRect.width : contentRect.height - viewRect.height;
            viewMin = axis == 0 ? viewRect.xMin : viewRect.yMin;
            Vector3 local = _content.localPosition;
            contentMin = axis == 0 ? local.x + contentRect.xMin : local.y + contentRect.yMin;
            return hidden > 0f;
        }

        private float GetNormalizedPosition(int axis)
        {
            if (Measure(axis, out float hidden, out float viewMin, out float contentMin))
            {
                return (viewMin - contentMin) / hidden;
            }
            // When the content doesn't reach past the view, this returns the last value set; Unity
            // instead gives 1 or 0, depending on whether the view's lower edge is above the
            // content's.
            return axis == 0 ? _normalizedPosition.x : _normalizedPosition.y;
        }

        /// <summary>
        /// A value outside 0 to 1 is applied as it is and the content stays past its edge; Unity's
        /// default elastic movement pulls it back in LateUpdate.
        /// </summary>
        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (axis == 0)
            {
                _normalizedPosition.x = value;
            }
            else
            {
                _normalizedPosition.y = value;
            }
            if (Measure(axis, out float hidden, out float viewMin, out float contentMin))
            {
                float shift = viewMin - value * hidden - contentMin;
                Vector3 local = _content.localPosition;
                _content.localPosition = axis == 0 ? new Vector3(local.x + shift, local.y, local.z) : new Vector3(local.x, local.y + shift, local.z);
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            _prevPosition = null;
            ListenToScrollbar(_verticalScrollbar);
        }

        protected override void OnDisable()
        {
            ListenToScrollbar(null);
            base.OnDisable();
        }

        private void ListenToScrollbar(Scrollbar scrollbar)
        {
            if (_listenedScrollbar != null)
            {
                _listenedScrollbar.onValueChanged.RemoveListener(SetVerticalNormalizedPosition);
            }
            _listenedScrollbar = scrollbar;
            if (scrollbar != null)
            {
                scrollbar.onValueChanged.AddListener(SetVerticalNormalizedPosition);
            }
        }

        private void SetVerticalNormalizedPosition(float value)
        {
            SetNormalizedPosition(value, 1);
        }

        protected virtual void LateUpdate()
        {
            Vector2 position = normalizedPosition;
            if (_prevPosition == position)
            {
                return;
            }
            _prevPosition = position;
            if (_verticalScrollbar != null)
            {
                RectTransform view = ViewRect;
                float contentHeight = _content != null ? _content.rect.height : 0f;
                _verticalScrollbar.size = contentHeight > 0f && view != null ? Mathf.Clamp01(view.rect.height / contentHeight) : 1f;
                _verticalScrollbar.SetValueWithoutNotify(position.y);
            }
            _onValueChanged.Invoke(position);
        }
    }
}

// Stand-in for Unity's RectTransform: the transform of a UI element, with anchors, pivot and size. The local
// position stays the transform's own; anchoredPosition and rect are worked out from it as the engine does.
using System;

namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        private Vector2 _anchorMin = new Vector2(0.5f, 0.5f);
        private Vector2 _anchorMax = new Vector2(0.5f, 0.5f);
        private Vector2 _sizeDelta = new Vector2(100f, 100f);
        private Vector2 _pivot = new Vector2(0.5f, 0.5f);

        public Vector2 pivot
        {
            get => _pivot;
            set
            {
                Vector2 anchored = anchoredPosition;
                _pivot = value;
                anchoredPosition = anchored;
            }
        }

        public Vector2 sizeDelta
        {
            get => _sizeDelta;
            set => _sizeDelta = value;
        }

        /// <summary>The pivot's position relative to the anchor reference point in the parent.</summary>
        public Vector2 anchoredPosition
        {
            get
            {
                Vector2 reference = AnchorReference();
                Vector3 local = localPosition;
                return new Vector2(local.x - reference.x, local.y - reference.y);
            }
            set
            {
                Vector2 reference = AnchorReference();
                localPosition = new Vector3(value.x + reference.x, value.y + reference.y, localPosition.z);
            }
        }

        /// <summary>The rectangle in local space: its size is sizeDelta plus the anchors' share of the parent's size.</summary>
        public Rect rect
        {
            get
            {
                Vector2 size = _sizeDelta + Vector2.Scale(_anchorMax - _anchorMin, ParentSize());
                return new Rect(-_pivot.x * size.x, -_pivot.y * size.y, size.x, size.y);
            }
        }

        private Vector2 ParentSize()
        {
            return parent is RectTransform p ? p.rect.size : Vector2.zero;
        }

        private Vector2 AnchorReference()
        {
            if (!(parent is RectTransform p))
            {
                return Vector2.zero;
            }
            Rect parentRect = p.rect;
            var anchor = new Vector2(Mathf.Lerp(_anchorMin.x, _anchorMax.x, _pivot.x), Mathf.Lerp(_anchorMin.y, _anchorMax.y, _pivot.y));
            return parentRect.position + Vector2.Scale(anchor, parentRect.size);
        }
    }
}

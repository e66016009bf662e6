/*
 * Extension helpers for Transform ancestry and Rect containment.
 */
using UnityEngine;

namespace PeglinUtils
{
	/// <summary>
	/// An object containing utility functions related to the Object (Unity Behaviours)
	/// </summary>
    public static class ObjectUtils
    {
        /// <summary>
        /// Walks up one parent per call, so it matches at any depth; a transform never counts as
        /// its own child.
        /// </summary>
        public static bool IsTransformAChildOfTransformRecursive(this Transform child, Transform parent)
        {
            if (child.parent == null)
                return false;

            if (child.parent == parent)
                return true;

            return IsTransformAChildOfTransformRecursive(child.parent, parent);
        }

        public static bool Contains(this Rect rect, Rect targetRect)
        {
            // Checking the two corners is enough for axis-aligned Rects; Rect.Contains excludes
            // the max edges, so a target that touches them fails.
            return rect.Contains(targetRect.max) && rect.Contains(targetRect.min);
        }
    }
}

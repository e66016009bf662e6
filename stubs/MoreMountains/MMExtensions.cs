// Stand-in for MoreMountains.Tools: the MM extension methods that src calls (MMDestroyAllChildren, MMShuffle,
// MMRotate, MMHasParameterOfType), each doing its work on the engine stand-in.
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Tools
{
    public static class MMTransformExtensions
    {
        /// <summary>Destroys every child of the transform (at the end of the frame, as Destroy does).</summary>
        public static void MMDestroyAllChildren(this Transform transform)
        {
            for (int i = transform.childCount - 1; i >= 0; i--)
            {
                Object.Destroy(transform.GetChild(i).gameObject);
            }
        }
    }

    public static class MMListExtensions
    {
        /// <summary>Shuffles the list in place (Fisher-Yates) with UnityEngine.Random, so a seeded state repeats.</summary>
        public static void MMShuffle<T>(this IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[j];
                list[j] = list[i];
                list[i] = tmp;
            }
        }
    }

    public static class MMVectorExtensions
    {
        /// <summary>The vector rotated counter-clockwise by the angle in degrees.</summary>
        public static Vector2 MMRotate(this Vector2 vector, float angleInDegrees)
        {
            float sin = Mathf.Sin(angleInDegrees * Mathf.Deg2Rad);
            float cos = Mathf.Cos(angleInDegrees * Mathf.Deg2Rad);
            return new Vector2(cos * vector.x - sin * vector.y, sin * vector.x + cos * vector.y);
        }
    }

    public static class MMAnimatorExtensions
    {
        /// <summary>Whether the animator's controller declares a parameter of that name and type.</summary>
        public static bool MMHasParameterOfType(this Animator self, string name, AnimatorControllerParameterType type)
        {
            if (string.IsNullOrEmpty(name))
            {
                return false;
            }
            foreach (AnimatorControllerParameter parameter in self.parameters)
            {
                if (parameter.type == type && parameter.name == name)
                {
                    return true;
                }
            }
            return false;
        }
    }
}

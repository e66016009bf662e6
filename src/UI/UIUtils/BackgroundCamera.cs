/*
 * Empty marker component that adds no behaviour of its own.
 */
using UnityEngine;

namespace UI.UIUtils
{
    public class BackgroundCamera : MonoBehaviour
    {
    }
}

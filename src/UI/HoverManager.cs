/*
 * Switches every ButtonHandleHover on this object and its active children on or off together.
 */
using PeglinUI;
using UnityEngine;

namespace UI
{
    public class HoverManager : MonoBehaviour
    {
        public void SetHover(bool status)
        {
            var buttons = GetComponentsInChildren<ButtonHandleHover>();
            foreach (var b in buttons)
            {
                b.enabled = status;
            }
        }
    }
}

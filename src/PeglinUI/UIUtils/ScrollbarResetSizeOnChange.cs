using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.UIUtils
{
    /// <summary>
    /// Thanks Unity, needed since setting the parent transform to a vertical layout group can set the size of the scrollbar to 1. :)
    /// </summary>
    [RequireComponent(typeof(Scrollbar))]
    public class ScrollbarResetSizeOnChange : MonoBehaviour
    {
        private Scrollbar scrollbar;
        private void Awake()
        {
            scrollbar = GetComponent<Scrollbar>();
        }

        /// <summary>
        /// Meant to be wired to a layout change event, so the scrollbar size does not stay stuck at
        /// 1.
        /// </summary>
        public void ResetSizeToZero()
        {
            scrollbar.size = 0;
        }
    }
}

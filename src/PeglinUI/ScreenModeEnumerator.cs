using PeglinUI.ControllerSupport;
using UnityEngine;

namespace PeglinUI
{
    public class ScreenModeEnumerator : MonoBehaviour
    {
        public ResolutionModeEnumerator ResolutionModeEnumerator;

        private void OnEnable()
        {

        }
        /// <summary>
        /// returns true if fsm is the current screen mode, otherwise returns false
        /// </summary>
        /// <param name="fsm"></param>
        /// <returns></returns>
        public bool GetScreenModeStatus(int fsm)
        {
            // fsm is the integer value of a FullScreenMode, which allows binding from UI events
            // that pass an int.
            return ((int)SettingsManager.Instance.ScreenMode == fsm);
        }
        /// <summary>
        /// sets the screen mode to fsm, fsm corresponds to the respective FullScreenMode enum value
        /// </summary>
        /// <param name="fsm"></param>
        public void SetScreenModeStatus(int fsm)
        {
            // Cast is not range-checked; the resolution list is then rebuilt for the new mode.
            SettingsManager.Instance.ScreenMode = (FullScreenMode)fsm;
            ResolutionModeEnumerator.SetAvailableResolutionOptions(SettingsManager.Instance.ScreenMode);
        }
    }
}

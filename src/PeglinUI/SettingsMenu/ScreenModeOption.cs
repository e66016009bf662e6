/*
 * Settings option that maps each choice index to a full-screen mode and writes the chosen mode to
 * the settings manager.
 */
using UnityEngine;

namespace PeglinUI.SettingsMenu
{
    [CreateAssetMenu(fileName = "ScreenModeOptions", menuName = "Options/Screen Mode")]
    public class ScreenModeOption : Option
    {
        public FullScreenMode[] screenModes;

        private void OnValidate()
        {
            // Editor-time check: screenModes and locStrings are parallel arrays, so index i must
            // mean the same choice in both.
            if (screenModes.Length != locStrings.Length)
            {
                Debug.LogError("Uneven length in locstrings and options in ScreenModeOptions");
            }
        }

        public override void ApplyOption(int i)
        {
            // The index must be within screenModes, or the array access throws.
            SettingsManager.Instance.ScreenMode = screenModes[i];
        }
    }
}

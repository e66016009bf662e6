/*
 * Option asset that writes click-to-aim to the settings manager, false for index 0 and true for
 * any other index.
 */
using UnityEngine;

namespace PeglinUI.SettingsMenu.Options
{
    [CreateAssetMenu(fileName = "ControlModeOption", menuName = "Options/Control Mode Option")]
    public class ControlModeOption : Option
    {
        public override void ApplyOption (int index)
        {
            bool val = index == 0 ? false : true;
            SettingsManager.Instance.ClickToAim = val;
        }
    }
}

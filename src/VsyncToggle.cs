/*
 * Shows the stored Vsync flag on enable and writes the toggle state back on change; it takes
 * effect when ApplySettings runs.
 */
using UnityEngine;
using UnityEngine.UI;

public class VsyncToggle : MonoBehaviour
{
    Toggle vsyncToggle;

    void OnEnable()
    {
        if (vsyncToggle == null) { vsyncToggle = GetComponent<Toggle>(); }

        vsyncToggle.isOn = SettingsManager.Instance.Vsync;
    }

    public void ToggleVsync()
    {
        SettingsManager.Instance.Vsync = vsyncToggle.isOn;
    }
}

/*
 * Ties a Toggle to one speedup mode. On enable it checks the toggle when SpeedupToggle matches,
 * and SetSpeedupMode stores that value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedupModeToggle : MonoBehaviour
{
    public bool Toggle = true;

    void OnEnable()
    {
        if (SettingsManager.Instance.SpeedupToggle == Toggle)
        {
            GetComponent<Toggle>().isOn = true;
        }
    }

    public void SetSpeedupMode()
    {
        SettingsManager.Instance.SpeedupToggle = Toggle;
    }
}

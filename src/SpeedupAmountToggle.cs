/*
 * Ties a Toggle to one speedup amount. On enable it checks the toggle when the stored level equals
 * Value exactly, and SetSpeedupAmount stores Value.
 */
using UnityEngine;
using UnityEngine.UI;

public class SpeedupAmountToggle : MonoBehaviour
{
    public float Value = 1.0f;

    void OnEnable()
    {
        if (SettingsManager.Instance.SpeedupLevel == Value)
        {
            GetComponent<Toggle>().isOn = true;
        }
    }

    public void SetSpeedupAmount()
    {
        SettingsManager.Instance.SpeedupLevel = Value;
    }
}

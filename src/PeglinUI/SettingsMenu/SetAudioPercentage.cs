/*
 * Shows a volume slider value as a percentage label. The value is rescaled from a 0.001 floor, so
 * 0.001 reads 0 and 1 reads 100 before multiplier is applied.
 */
using I2.Loc;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;

namespace PeglinUI.SettingsMenu
{
    [RequireComponent(typeof(TextMeshProUGUI))]
    public class SetAudioPercentage : MonoBehaviour
    {
        public int multiplier = 2;
        private TextMeshProUGUI _text;
        
        private void OnEnable()
        {
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }
        }

        public void SetPercentageText(float value)
        {
            if (_text == null)
            {
                _text = GetComponent<TextMeshProUGUI>();
            }
            
            // Example: 0.5 gives 0.499 / 0.999 * 100 ≈ 49.95, which rounds to 50, and times the
            // default multiplier of 2 gives 100%.
            var newValue = Mathf.RoundToInt((value - 0.001f) / (1f - 0.001f) * 100) * multiplier;
            
            _text.text = string.Format("{0}%", newValue);
        }
    }
}

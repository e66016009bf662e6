using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    public class SpeedupIndicator : MonoBehaviour
    {
        public Sprite SpeedupNotPressed;
        public Sprite SpeedupPressed;

        public TextMeshProUGUI Text;
        //represents if the speedup has been activated yet, aka has the text been displayed
        private bool speedupState;
        private Image _img;

        private void Start() {
            if(_img == null) {
                _img = GetComponent<Image>();
            }
            // Label is filled before being hidden so it is ready when the speedup starts.
            UpdateText();
            Text.enabled = false;
        }

        private void OnEnable()
        {
            // The subscription is made in OnEnable and removed in OnDisable, so it is restored
            // after the object is re-enabled.
            SettingsManager.OnSettingsChangedEvent += UpdateText;
            UpdateText();
        }

        private void OnDisable()
        {
            SettingsManager.OnSettingsChangedEvent -= UpdateText;
        }

        void Update()
        {
            if (Time.timeScale > 1 && !speedupState)
            {
                speedupState = true;
                _img.sprite = SpeedupPressed;
                Text.enabled = true;
            }
            else if (Time.timeScale <= 1 && speedupState)
            {
                speedupState = false;
                _img.sprite = SpeedupNotPressed;
                Text.enabled = false;
            }
        }

        private void UpdateText(){
            // Events may arrive before the settings instance exists; in that case the label is
            // left as it is.
            if(SettingsManager.Instance != null){
                Text.text = $"x{SettingsManager.Instance.SpeedupLevel}";
            }
        }

        public void ToggleSpeedup(){
            TimescaleManager.Instance.ManualSpeedupToggle();
        }
    }
}

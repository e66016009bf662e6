/*
 * Shows a message only after a run with a cruciball victory when a higher level is still
 * available, filling the CRUCIBALL_LEVEL parameter with the next level and hiding the restart
 * button; otherwise, or when achievements are off, the object deactivates itself on enable.
 */
using Cruciball;
using I2.Loc;
using Peglin.Achievements;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI {
    public class CruciballWinText : MonoBehaviour {
        public Cruciball.CruciballManager cruciballManager;

        public Button restartButton;

        private LocalizationParamsManager _locParams;

        private void OnEnable() {
            if (!AchievementManager.AchievementsOn) {
                base.gameObject.SetActive(value: false);
                return;
            }
            _locParams = GetComponent<LocalizationParamsManager>();
            if (cruciballManager.CruciballVictoryThisRun && !cruciballManager.AtMaxCruciballLevel()) {
                _locParams.SetParameterValue("CRUCIBALL_LEVEL", (cruciballManager.currentCruciballLevel + 1).ToString());
                restartButton.gameObject.SetActive(value: false);
            } else {
                base.gameObject.SetActive(value: false);
            }
        }
    }
}

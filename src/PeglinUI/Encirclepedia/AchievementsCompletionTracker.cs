/*
 * Shows an "unlocked/total" count from the achievement database each time the object is enabled or
 * UpdateInfo is called. The background stays grayscale until every achievement is unlocked.
 */
using Coffee.UIEffects;
using Achievements;
using TMPro;
using UnityEngine;

namespace PeglinUI.Encirclepedia
{
    public class AchievementsCompletionTracker : MonoBehaviour
    {
        public AchievementDatabase database;
        public UIEffect backgroundGrayscale;

        private TextMeshProUGUI text;

        private void OnEnable()
        {
            UpdateInfo();
        }

        public void UpdateInfo()
        {
            // The text component is looked up once and cached.
            if(text == null) text = GetComponent<TextMeshProUGUI>();
            var info = database.GetProgression();
            text.text = $"{info.unlocked}/{info.total}";
            
            // For example, 12 of 40 keeps grayscale on, and 40 of 40 turns it off.
            backgroundGrayscale.enabled = info.unlocked < info.total;
        }
    }
}

/*
 * Drives the large detail panel for a single achievement. While the panel is enabled the main
 * close button mapping is turned off, and on disable it is turned back on. Initialize fills in the
 * name, description, image, grayscale and check mark, and stores the object to return focus to.
 * OnDisable later uses that stored object, so Initialize must run first for focus to be restored.
 */
using Coffee.UIEffects;
using UnityEngine;
using UnityEngine.EventSystems;
using Peglin.Achievements;
using PeglinUI.ControllerSupport;
using TMPro;
using UnityEngine.UI;

namespace PeglinUI.Encirclepedia
{
    public class AchievementIconBig : MonoBehaviour
    {
        [HeaderAttribute("Scene Refs")]
        public TextMeshProUGUI nameText;
        public TextMeshProUGUI descriptionText;
        
        public Image image;
        public UIEffect achievementGrayscale;
        public UIEffect frameGrayscale;
        public UIEffect titleGrayscale;
        public MapButtonToInput mainCloseButton;
        public Image checkMark;

        private GameObject _previouslySelected;

        private void OnEnable()
        {
            // Disabling the mapped close button keeps its input from acting while this panel is
            // open.
            mainCloseButton.enabled = false;
        }

        private void OnDisable()
        {
            // Only controller or keyboard navigation needs selection restored. If Initialize never
            // ran, _previouslySelected is null and the current selection is cleared.
            if (!ControllerInputManager.IsPointerBased)
            {
                EventSystem.current.SetSelectedGameObject(_previouslySelected);
            }
            
            mainCloseButton.enabled = true;
        }

        public void Initialize(Achievement achievement, GameObject previouslySelected)
        {
            nameText.text = achievement.Name;
            descriptionText.text = achievement.Description;

            image.sprite = achievement.UnlockedImage;

            _previouslySelected = previouslySelected;
            
            // Locked achievements gray the image, frame and title together, and the check mark is
            // shown only when unlocked.
            frameGrayscale.enabled = achievementGrayscale.enabled = titleGrayscale.enabled = !achievement.Unlocked;
            checkMark.enabled = achievement.Unlocked;
        }
    }
}

/*
 * Fills the class info panel from the character currently picked in character select. It
 * subscribes to selection changes on enable and refreshes at once, then unsubscribes on disable,
 * so it updates only while active. An unlocked class shows its localized name, description,
 * starting relic name and parameter-filled relic description, relic icon and name scroll. A locked
 * class hides those panels and shows the unlock method text. It also shows the idle sprite tinted
 * black as a silhouette.
 */
using I2.Loc;
using Peglin.ClassSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI.MainMenu
{
    public class UpdateCharacterInfo : MonoBehaviour {
        [Header ("Scene Refs")]
        public TextMeshProUGUI classNameText;
        public TextMeshProUGUI classDescriptionText;

        public TextMeshProUGUI classRelicNameText;
        public TextMeshProUGUI classRelicDescriptonText;

        public TextMeshProUGUI classLockedDescriptionText;

        public Image classRelicIcon;

        public Image classSilhouette;

        public Image classNameScroll;

        public CharacterSelectController characterSelectController;
        
        public GameObject unlockedDetails;
        public GameObject lockedDetails;
        
        public GameObject startingRelicPanel;

        private void OnEnable()
        {
            characterSelectController.OnSelectedClassChanged += UpdateInfo;
            // The event fires only on later changes, so the current selection is shown right away.
            UpdateInfo(characterSelectController.currentlySelectedInstance);
        }

        private void OnDisable()
        {
            characterSelectController.OnSelectedClassChanged -= UpdateInfo;
        }

        private void UpdateInfo(SelectableCharacter character)
        {
            if (character.IsUnlocked)
            {
                unlockedDetails.SetActive(true);
                lockedDetails.SetActive(false);
                
                startingRelicPanel.SetActive(true);

                classNameText.text = LocalizationManager.GetTranslation(character.classNameLocKey);
                classDescriptionText.text = LocalizationManager.GetTranslation(character.classDescriptionLocKey);
            
                classRelicNameText.text = LocalizationManager.GetTranslation(character.classRelicNameLocKey);
                var translation = LocalizationManager.GetTranslation(character.classRelicDescriptionLocKey);
                // Fills parameter placeholders in the relic text before it is displayed.
                LocalizationManager.ApplyLocalizationParams(ref translation);
                classRelicDescriptonText.text = translation;

                classRelicIcon.sprite = character.classRelicIcon;
                
                classNameScroll.sprite = character.nameScrollImage;
            }
            else
            {
                unlockedDetails.SetActive(false);
                lockedDetails.SetActive(true);
                
                startingRelicPanel.SetActive(false);

                classLockedDescriptionText.text = LocalizationManager.GetTranslation(character.classUnlockMethodLocKey);

                classSilhouette.sprite = character.GetSprite();
                // Image color multiplies the sprite, so black turns the idle sprite into a
                // silhouette.
                classSilhouette.color = Color.black;

                // The name scroll is set in both branches, so it always matches the selected
                // class.
                classNameScroll.sprite = character.nameScrollImage;
            }
        }
    }
}

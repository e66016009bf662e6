/*
 * Shows one achievement as a small clickable icon in a grid. Initialize sets the sprite and name,
 * grays out the image and frame while the achievement is locked, and wires the child Button so a
 * click asks the manager to view this achievement. Hovering shows the name ribbon and leaving
 * hides it, and OnDestroy removes the click wiring.
 */
using Coffee.UIEffects;
using PeglinUI.LoadoutManager;
using UnityEngine;
using UnityEngine.EventSystems;
using Peglin.Achievements;
using PeglinUI.MainMenu;
using TMPro;
using UnityEngine.UI;

namespace PeglinUI.Encirclepedia
{
    public class AchievementIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
    {
        [HeaderAttribute("Scene Refs")]
        public Image image;
        public GameObject nameRibbon;
        public TextMeshProUGUI nameText;
        public UIEffect achievementGrayscale;
        public UIEffect frameGrayscale;
        private Achievement _achievement;

        public void Initialize(Achievement achievement, EncirclepediaAchievementsManager manager)
        {
            _achievement = achievement;
            image.sprite = achievement.UnlockedImage;
            nameText.text = achievement.Name;
            
            // Chained assignment gives both effects the same value, so a locked achievement turns
            // grayscale on for both and an unlocked one turns it off.
            frameGrayscale.enabled = achievementGrayscale.enabled = !achievement.Unlocked;
            
            // The lambda reads the _achievement field when the click happens, not when it is
            // wired. GetComponentInChildren also searches this GameObject itself.
            GetComponentInChildren<Button>().onClick.AddListener(() => manager.ViewAchievement(_achievement));
        }

        private void OnDestroy()
        {
            // Clears every listener on that button, including any not added by Initialize.
            GetComponentInChildren<Button>().onClick.RemoveAllListeners();
        }
        
        public void OnPointerEnter(PointerEventData eventData)
        {
            nameRibbon.SetActive(true);
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            nameRibbon.SetActive(false);
        }
    }
}

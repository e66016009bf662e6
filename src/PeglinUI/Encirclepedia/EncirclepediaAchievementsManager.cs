/*
 * Fills the achievements pages with one icon per database achievement and passes the icons to the
 * carousel on this component. As in the bestiary, icons fill the left and right containers half a
 * page at a time. ViewAchievement opens the large overlay for the chosen achievement, hands it the
 * currently selected object, and then clears the selection.
 */
using Achievements;
using Peglin.Achievements;
using PeglinUI.Encirclepedia;
using PeglinUI.LoadoutManager;
using UnityEngine;
using UnityEngine.Serialization;
using Object = UnityEngine.Object;

namespace PeglinUI.Encirclepedia
{
    public class EncirclepediaAchievementsManager : MonoBehaviour
    {
        [Header("Scene Refs")] 
        public GameObject leftPageContainer;
        public GameObject rightPageContainer;
        
        [FormerlySerializedAs("achievementIcon")]
        [Header("External references")]
        public GameObject achievementIconPrefab;
        public AchievementDatabase achDb;
        public AchievementIconBig viewAchievementOverlay;
        
        private bool _initialized;
        private ImageCarousel _achievementsCarousel;

        private void OnEnable()
        {
            Initialize();
        }

        private void Initialize()
        {
            _achievementsCarousel = GetComponent<ImageCarousel>();
            var icons = new System.Collections.Generic.List<GameObject>();
            for (int i = 0; i < achDb.achievementList.Count; i++)
            {
                GameObject page = i / (_achievementsCarousel.objectsPerPage / 2) % 2 == 0 ? leftPageContainer : rightPageContainer;
                var icon = Object.Instantiate(achievementIconPrefab, page.transform).GetComponent<AchievementIcon>();
                // Each entry is looked up by its Id, so the icon gets the database's achievement
                // object.
                icon.Initialize(achDb.GetAchievement(achDb.achievementList[i].Id), this);
                icons.Add(icon.gameObject);
            }
            
            _achievementsCarousel.Initialize(icons, true);
        }

        public void ViewAchievement(Achievement achievement)
        {
            viewAchievementOverlay.Initialize(achievement, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            viewAchievementOverlay.gameObject.SetActive(true);
            // Selection is cleared only after the overlay has received the previously selected
            // object.
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(null);
        }
    }
}

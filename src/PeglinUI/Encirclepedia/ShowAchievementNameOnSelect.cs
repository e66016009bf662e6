/*
 * Shows the achievement's name ribbon only while this object holds UI selection, turning it on in
 * OnSelect and off in OnDeselect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace PeglinUI.Encirclepedia
{
    public class ShowAchievementNameOnSelect : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public GameObject nameRibbon;
        
        public void OnSelect(BaseEventData eventData)
        {
            nameRibbon.SetActive(true);
        }

        public void OnDeselect(BaseEventData eventData)
        {
            nameRibbon.SetActive(false);
        }
    }
}

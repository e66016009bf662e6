/*
 * Sets up one icon in a route strip, picking a sprite for a map room type or for a specific boss.
 * Initialize maps room types to shared node sprites. InitializeBoss indexes bossSprites by boss
 * type, falls back to the generic boss sprite and resets the icon colour. Both hide the trailing
 * arrow when told the item is the last.
 */
using Stats;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.RunSummary
{
    public class RouteItem : MonoBehaviour
    {
        // Sprites
        public Sprite battleNodeSprite;
        public Sprite eliteNodeSprite;
        public Sprite bossNodeSprite;
        public Sprite qMarkSprite;
        public Sprite shopSprite;
        public Sprite treasureChestSprite;
        public Sprite[] bossSprites;

        [Header("Scene References")]
        public Image icon;
        public Image arrow;

        public void Initialize(Worldmap.RoomType roomType, bool isLast)
        {
            // Several room types share the question mark sprite. A type not listed here leaves the
            // icon's current sprite in place.
            switch (roomType)
            {
                case Worldmap.RoomType.NONE:
                case Worldmap.RoomType.SCENARIO:
                case Worldmap.RoomType.UNKNOWN:
                case Worldmap.RoomType.PEG_MINIGAME:
                    icon.sprite = qMarkSprite;
                    break;
                case Worldmap.RoomType.STORE:
                    icon.sprite = shopSprite;
                    break;
                case Worldmap.RoomType.TREASURE:
                    icon.sprite = treasureChestSprite;
                    break;
                case Worldmap.RoomType.BATTLE:
                    icon.sprite = battleNodeSprite;
                    break;
                case Worldmap.RoomType.MINI_BOSS:
                    icon.sprite = eliteNodeSprite;
                    break;
                case Worldmap.RoomType.BOSS:
                    icon.sprite = bossNodeSprite;
                    break;
                default:
                    break;
            }

            // Only the last item hides its arrow. Other items leave the arrow in whatever state it
            // already has.
            if (isLast)
            {
                arrow.gameObject.SetActive(false);
            }
        }

        public void InitializeBoss(RunStats.BossType bossType, bool isLast)
        {
            // Boss types are offset by one into bossSprites, so enum value 1 uses index 0. Value 0
            // gives -1 and takes the fallback. With 3 sprites, value 4 gives index 3, which also
            // fails the bounds check.
            var bossTypeIndex = (int)bossType - 1;
            if((bossSprites.Length - 1 < bossTypeIndex) || bossTypeIndex < 0)
            {
                Debug.LogWarning ("Did not find boss sprite!");
                icon.sprite = bossNodeSprite;
            }
            else
            {
                icon.sprite = bossSprites [bossTypeIndex];
            }
            // The colour is set to white here, while Initialize leaves the icon colour untouched.
            icon.color = Color.white;

            if(isLast)
            {
                arrow.gameObject.SetActive (false);
            }
        }
    }
}

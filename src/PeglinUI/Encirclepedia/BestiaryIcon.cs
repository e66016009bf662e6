/*
 * Shows one enemy tile in the bestiary grid and opens its detail page through the manager when
 * clicked. Initialize styles the tile by what the player has met. Unseen enemies stay grayscale,
 * tinted and shaded, show "???" as their name and get no click listener. Seen ones get a click
 * handler, a card frame if a card dropped, and an area background once research is complete. Hover
 * and selection show or hide the name ribbon, and UpdateNewIcon is called again after the detail
 * page closes.
 */
using System.Collections;
using Coffee.UIEffects;
using TMPro;
using UnityEngine.UI;
using UnityEngine;
using Sirenix.Serialization;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;

namespace PeglinUI.Encirclepedia
{
    public class BestiaryIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        [Header("Scene Refs")]
        public Image image;
        public GameObject nameRibbon;
        public TextMeshProUGUI nameText;
        public Image newIcon;
        public Image frame;
        public Image background;

        public UIEffect frameGrayscale;
        [FormerlySerializedAs("iconGrayscale")] public UIEffect unknownEnemyEffect;

        public GameObject shade;

        [Header("Params")]
        public Color unseenColor;
        public Sprite cardObtainedFrame;
        public Sprite forestBackground;
        public Sprite castleBackground;
        public Sprite minesBackground;

        private Battle.Enemies.EnemyData _enemy;
        private Button _button;

        /// <summary>
        /// The ribbon starts hidden each time the tile becomes active.
        /// </summary>
        private void OnEnable()
        {
            nameRibbon.SetActive(false);
        }

        public void Initialize(Battle.Enemies.EnemyData enemy, BestiaryManager manager)
        {
            _enemy = enemy;
            image.sprite = enemy.encirclepediaSprite;
            nameText.text = enemy.Seen ? enemy.NameLocalized : "???";

            frameGrayscale.enabled = !enemy.Seen;
            unknownEnemyEffect.enabled = !enemy.Seen;
            // The child button is cached for every enemy, because selection handling reselects it
            // even for unseen ones.
            _button = GetComponentInChildren<Button>();
            if (enemy.Seen)
            {
                // The new marker shows for enemies met in play but not yet opened in the bestiary.
                newIcon.enabled = !enemy.SeenInBestiary;
                _button = GetComponentInChildren<Button>();
                // Opening the entry hides the ribbon, because the manager hides the page grid
                // behind the overlay.
                _button.onClick.AddListener(() =>
                {
                    manager.ViewEnemy(_enemy, _button.gameObject);
                    nameRibbon.SetActive(false);
                });

                if (enemy.CardDrop > 0)
                {
                    frame.sprite = cardObtainedFrame;
                }

                // The area background appears only once research is complete; other locations keep
                // the current background sprite.
                if (enemy.ResearchProgress >= enemy.ResearchPointTotal)
                {
                    background.sprite = enemy.location switch
                    {
                        Battle.Enemies.EnemyData.LocationTypes.FOREST => forestBackground,
                        Battle.Enemies.EnemyData.LocationTypes.CASTLE => castleBackground,
                        Battle.Enemies.EnemyData.LocationTypes.MINES => minesBackground,
                        _ => background.sprite
                    };
                }
            }
            else
            {
                // Unseen enemies never get a click listener, so their button does nothing.
                unknownEnemyEffect.enabled = true;
                image.color = unseenColor;
                newIcon.enabled = false;
                shade.SetActive(true);
            }
        }

        public void UpdateNewIcon()
        {
            // Checked again after the overlay closes, because opening the detail page marks the
            // enemy as seen in the bestiary.
            newIcon.enabled = !_enemy.SeenInBestiary && _enemy.Seen;
        }
        
        private void OnDestroy()
        {
            // Removes the click listener added in Initialize.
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

        public void OnSelect(BaseEventData eventData)
        {
            //Necessary to overwrite the weird behaviour of the invisible button
            StartCoroutine(SelectButtonNextFrame());
        }

        /// <summary>
        /// Waits until the end of the frame, then moves selection from this object to its child
        /// button and shows the ribbon.
        /// </summary>
        IEnumerator SelectButtonNextFrame()
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            EventSystem.current.SetSelectedGameObject(_button.gameObject);
            nameRibbon.SetActive(true);
        }
        
        public void OnDeselect(BaseEventData eventData)
        {
            nameRibbon.SetActive(false);
        }
    }
}

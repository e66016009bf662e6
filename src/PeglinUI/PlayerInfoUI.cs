/*
 * Keeps the HUD's gold, floor, cruciball and map-title texts in step with currency and map events.
 * Non-silent gold changes add into a running total shown on a floating label, tinted green or red,
 * that fades to white. EndOfTurnGoldAdd settles the total: it slides the label onto the gold
 * counter, fades it out, and counts the counter up from the pre-change amount. Settlement is
 * triggered by ball destruction, by an explicit request, or automatically after a removal's colour
 * fade. Every event subscription made in OnEnable is removed in OnDisable.
 */
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UnityEngine.Serialization;
using Map;
using Map.MinimapView;
using Currency;

namespace PeglinUI
{
    public class PlayerInfoUI : MonoBehaviour
    {
        [Header("Scene Refs")]
        public TextMeshProUGUI goldText;
        public TextMeshProUGUI floorText;
        public TextMeshProUGUI cruciballText;
        public TextMeshProUGUI mapTitleText;
        public TextMeshProUGUI goldChangeText;
        public GameObject mapTitle;
        
        [Header("Params")]
        public Color addGoldColor = Color.green;
        public Color removeGoldColor = Color.red;
        
        private Tween goldChangeTween = default;
        /// <summary>
        /// Created once with auto-kill off, so later changes can restart or rewind it instead of
        /// building a new tween.
        /// </summary>
        private Tween goldColorChangeTween;

        /// <summary>
        /// Gates only the add path. The removal path checks whether the label is active instead.
        /// </summary>
        private bool goldChangeTriggered = false;
        private int currentGoldChange = 0;
        private float goldChangeInitialPosY;
        private RectTransform goldChangeRectTransform;

        private void OnEnable()
        {
            goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
            CurrencyManager.OnGoldAdded += ChangeGoldTextAdd;
            CurrencyManager.OnGoldRemoved += ChangeGoldTextRemove;
            CurrencyManager.OnUpdateGoldTextRequest += UpdateGoldAddedTextRequest;
            GetComponent<Canvas>().worldCamera = Camera.main;
            MapController.OnNodeSelectionEvent += ChangeFloorText;
            MapPreviewOpenClose.onMapPreviewToggled += ShowMapTitle;
            PachinkoBall.OnPachinkoBallDestroyed += HandlePachinkoBallDestroyed;
            goldChangeRectTransform = goldChangeText.GetComponent<RectTransform>();
            // Recorded so EndOfTurnGoldAdd can put the label back after sliding it.
            goldChangeInitialPosY = goldChangeRectTransform.anchoredPosition.y;
        }

        private void OnDisable()
        {
            CleanupGoldText();
            CurrencyManager.OnGoldAdded -= ChangeGoldTextAdd;
            CurrencyManager.OnGoldRemoved -= ChangeGoldTextRemove;
            CurrencyManager.OnUpdateGoldTextRequest -= UpdateGoldAddedTextRequest;
            MapController.OnNodeSelectionEvent -= ChangeFloorText;
            MapPreviewOpenClose.onMapPreviewToggled -= ShowMapTitle;
            PachinkoBall.OnPachinkoBallDestroyed -= HandlePachinkoBallDestroyed;    
            goldColorChangeTween.Kill(false);
            goldColorChangeTween = null;
        }
        
        private void ChangeGoldTextAdd(int original, int amountChange, bool silent)
        {
            // A silent change updates the counter directly, with no label and no running total.
            if (silent) {
                goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
                return;
            }
            
            // The first add since the last settle zeroes the total and shows the label.
            if ( !goldChangeTriggered ) 
            {
                goldChangeTriggered = true;
                goldChangeText.gameObject.SetActive( true );
                currentGoldChange = 0;
            }

            DoGoldTextChange( amountChange, addGoldColor );
        }

        private void ChangeGoldTextRemove( int original, int amountChange, bool silent)
        {
            if (silent) {
                goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
                return;
            }
            
            // The total is reset only when the label is hidden, so a removal following an add nets
            // out. For example, +10 then -4 shows "+6".
            if( !goldChangeText.gameObject.activeInHierarchy )
            {
                currentGoldChange = 0;
                goldChangeText.gameObject.SetActive( true );
            }
            
            DoGoldTextChange( amountChange, removeGoldColor, true );
        }
        

        private void DoGoldTextChange( int amountChange, Color color, bool proceedToEnd = false )
        {
            // Zero and positive totals get a plus sign: -4 shows "-4", and 0 shows "+0".
            currentGoldChange += amountChange;
            
            if( currentGoldChange >= 0 )
            {
                goldChangeText.text = $"+{currentGoldChange}";
            }
            else
            {
                goldChangeText.text = $"{currentGoldChange}";
            }
            
            goldChangeText.color = color;

            if( goldColorChangeTween == null )
            {
                // Fades the label from the given colour to white over one second.
                goldColorChangeTween = goldChangeText.DOColor( Color.white, 1f).From( color).SetAutoKill( false );
                
                // Removals pass proceedToEnd, so they settle the total when the fade finishes.
                if( proceedToEnd )
                    goldColorChangeTween.Play().onComplete += EndOfTurnGoldAdd;
                else
                    goldColorChangeTween.Play();
            }
            else
            {
                if ( goldColorChangeTween.IsPlaying() )
                {
                    // A running fade restarts from the start and keeps whatever completion
                    // callback it already has.
                    goldColorChangeTween.Restart( true );
                }
                else
                {
                    // A finished fade is rewound and its old callback dropped, so an earlier
                    // removal's settle does not fire again.
                    goldColorChangeTween.Rewind(true);
                    goldColorChangeTween.onComplete = null;
                    if( proceedToEnd )
                        goldColorChangeTween.Play().onComplete += EndOfTurnGoldAdd;
                    else
                        goldColorChangeTween.Play();
                }

            }
        }

        private void CleanupGoldText()
        {
            if (goldChangeTween != null)
            {
                if (goldChangeTween.active)
                {
                    goldChangeTween.Kill(false);
                    goldText.text = CurrencyManager.Instance.GoldAmount.ToString();
                }
            }
        }
        
        private void ChangeFloorText(string mapName, int floor, int cruciballLevel)
        {
            if(cruciballText != null)
            {
                // The cruciball row is shown only for levels above 0.
                cruciballText.transform.parent.gameObject.SetActive(cruciballLevel > 0);
                cruciballText.text = string.Format("{0} {1}",LocalizationManager.GetTranslation("Menu/play_cruciball"),cruciballLevel);
            }
            
            floorText.text = string.Format("{0} - {1} {2}", mapName, LocalizationManager.GetTranslation("Menu/floor_label"), floor);
            // The map title copies the floor text. ShowMapTitle switches which of the two is
            // visible.
            mapTitleText.text = floorText.text;
        }
        
        private void ShowMapTitle( bool open )
        {
            floorText.enabled = !open;
            if (cruciballText != null)
                cruciballText.enabled = !open;
            mapTitle.SetActive( open );
        }
        
        void UpdateGoldAddedTextRequest()
        {
            EndOfTurnGoldAdd();
        }
        
        #region Gold Add/Subtract Animations

        private void HandlePachinkoBallDestroyed(PachinkoBall pBall)
        {
            EndOfTurnGoldAdd();
        }

        private void EndOfTurnGoldAdd()
        {
            // Both motions take 0.5 seconds. On completion, the label is hidden, returned to its
            // saved position and made opaque again.
            goldChangeRectTransform.DOMoveY( goldText.transform.position.y, 0.5f );
            goldChangeText.DOFade( 0, 0.5f ).onComplete += () =>
            {
                goldChangeText.gameObject.SetActive( false );
                goldChangeRectTransform.anchoredPosition = new Vector3(0f, goldChangeInitialPosY);
                goldChangeText.DOFade( 1, 0 );
            };
            
            // The counter starts from the gold before the change. With 50 gold and a total of +6,
            // it counts from 44 to 50.
            int originalGold = CurrencyManager.Instance.GoldAmount - currentGoldChange;
            goldText.DOCounter(originalGold, CurrencyManager.Instance.GoldAmount, 0.5f);
            
            // Clearing the total and the flag makes the next change start a fresh label.
            currentGoldChange = 0;
            goldChangeTriggered = false;
        }

        #endregion
    }
}

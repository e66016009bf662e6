/*
 * Shows a price on a TMP text and colours it red when the player's gold cannot cover it,
 * rechecking whenever CurrencyManager raises a gold event. SetGold sets the price and hides the
 * parent object for a price of zero. AttemptUnaffordablePurchase shakes the parent and plays an
 * invalid-selection sound.
 */
using System.Collections;
using System.Globalization;
using TMPro;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;
using PeglinUI;

namespace Currency
{
    public class SimpleCostText : MonoBehaviour
    {
        public Color _unaffordableColor = Color.red;
        
        private int goldAmount;
        private TMP_Text goldText;

        private Color _defaultColor;

        private Vector3 _initialParentPos;
        
        private void Awake()
        {
            goldText = GetComponent<TMP_Text>();
            _defaultColor = goldText.color;
        }

        private void OnEnable()
        {
            CurrencyManager.OnGoldAdded += HandleCurrencyChange;
            CurrencyManager.OnGoldRemoved += HandleCurrencyChange;
            // Rechecked on enable because gold may have changed while the component was disabled
            // and received no events.
            CheckForAffordability();
        }

        private void OnDisable()
        {
            CurrencyManager.OnGoldAdded -= HandleCurrencyChange;
            CurrencyManager.OnGoldRemoved -= HandleCurrencyChange;
        }

        private IEnumerator Start()
        {
            yield return null;
        }

        private void HandleCurrencyChange(int originalAmount, int currencyChange, bool silent)
        {
            CheckForAffordability();
        }

        public void SetGold(int newGoldText)
        {
            goldAmount = newGoldText;

            if (goldAmount == 0)
            {
                // A zero price hides the whole parent and leaves the text and colour untouched.
                transform.parent.gameObject.SetActive(false);
                return;
            }
            
            transform.parent.gameObject.SetActive(true);
            goldText.text = goldAmount.ToString(CultureInfo.InvariantCulture);
            CheckForAffordability();
        }

        private void CheckForAffordability()
        {
            // Equal gold counts as affordable: 40 gold against a price of 40 keeps the default
            // colour.
            bool canAfford = CurrencyManager.Instance.GoldAmount >= goldAmount;

            goldText.color = canAfford ? _defaultColor : _unaffordableColor;
        }

        public void AttemptUnaffordablePurchase()
        {
            var parent = transform.parent;
            parent.DOKill();

            // The first call stores the resting position, and later calls snap back to it after
            // DOKill, so repeated punches start from the same spot instead of drifting.
            if (_initialParentPos == Vector3.zero)
            {
                _initialParentPos = parent.position;
            }
            else
            {
                parent.position = _initialParentPos;
            }
            // Punches horizontally by a tenth of the parent's width, for example 20 units for a
            // rect 200 wide, over 0.08 seconds with 10 vibrations.
            parent.DOPunchPosition(new Vector3(parent.GetComponent<RectTransform>().rect.width / 10,0,0), 0.08f, 10);
            UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
        }
    }
}

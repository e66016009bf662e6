/*
 * Shop button that lets the player pay gold to remove an orb. Initialize stores the shop and the
 * cost, shows the price, and re-checks affordability whenever gold is added or removed. When the
 * cost is affordable, the texts are recolored and the child click dispatcher is enabled. A click
 * either plays an invalid-selection sound or opens the inventory in orb-removal mode. OrbRemoved
 * completes the purchase: it notifies the shop, marks the button used, fades it out, disables it
 * and takes the gold. Initialize has to run before any click, because it sets the shop and
 * inventory references.
 */
using Currency;
using IngameDebugConsole;
using Relics;
using DG.Tweening;
using Scenarios.Shop;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace PeglinUI
{
    [RequireComponent(typeof(Button))]
    public class RemoveOrbButton : MonoBehaviour
    {
        [HideInInspector]
        public Selectable selectable;
        [Header("Scene Refs")]
        public TextMeshProUGUI removeOrbText = null;
        public Color removeOrbTextUnaffordableColor;
        public Color removeOrbTextAffordableColor;
        public TextMeshProUGUI removeOrbCostText = null;
        public Image goldImage = null;
        public GameObject removeOrbContainer = null;

        private int _removeOrbCost;
        private Button _button = null;
        private InventoryViewController _inventoryViewController = null;
        private ShopManager _shopManager = null;
        /// <summary>
        /// Once OrbRemoved sets this, affordability checks no longer change colors or the enabled
        /// state.
        /// </summary>
        private bool _used = false;
        /// <summary>
        /// Read by ShowOrbRemoval. It is set from affordability and cleared by DisablePurchase.
        /// </summary>
        private bool _enabled;

        private void OnEnable()
        {
            if(_button == null) {
                _button = GetComponent<Button>();
            }
            _button.onClick.AddListener(ShowOrbRemoval);
            
        }


        private void OnDisable()
        {
            _button.onClick.RemoveListener(ShowOrbRemoval);
            // The gold subscriptions are added in Initialize, not OnEnable, so re-enabling the
            // button does not restore them; only a new Initialize call does.
            CurrencyManager.OnGoldAdded -= ValidateButtonActiveOnCurrencyChange;
            CurrencyManager.OnGoldRemoved -= ValidateButtonActiveOnCurrencyChange;
        }

        public void Initialize(ShopManager shopManager, int removeOrbCost)
        {
            if (_button == null) {
                _button = GetComponent<Button>();
            }
            selectable = _button;
            _shopManager = shopManager;
            _removeOrbCost = removeOrbCost;
            removeOrbCostText.text = removeOrbCost.ToString();
            ValidateButtonActive();
            CurrencyManager.OnGoldAdded += ValidateButtonActiveOnCurrencyChange;
            CurrencyManager.OnGoldRemoved += ValidateButtonActiveOnCurrencyChange;
            
            if(_inventoryViewController == null) {
                _inventoryViewController = FindObjectOfType<InventoryViewController>();
            }
        }

        /// <summary>
        /// Blocks purchase whatever the gold amount, but any later gold change re-runs
        /// ValidateButtonActive, which can enable it again.
        /// </summary>
        public void DisablePurchase(){
            _enabled = false;
            GetComponentInChildren<UIButtonClickEventDispatcher>().enabled = false;
        }

        private void ValidateButtonActiveOnCurrencyChange(int originalamount, int currencychange, bool silent)
        {
            ValidateButtonActive();
        }

        private void ValidateButtonActive()
        {
            if (_used)
            {
                return;
            }
            // Example: with 40 gold and a cost of 50, the label takes the unaffordable color, the
            // cost turns red and clicks are refused.
            bool affordable = CurrencyManager.Instance.GoldAmount >= _removeOrbCost;
            removeOrbText.color = affordable ? removeOrbTextAffordableColor : removeOrbTextUnaffordableColor;
            removeOrbCostText.color = affordable ? Color.white : Color.red;
            _enabled = affordable;
            GetComponentInChildren<UIButtonClickEventDispatcher>().enabled = _enabled;
        }

        private void ShowOrbRemoval(){
            if(!_enabled){
                UIAudioManager.InvalidSelectionSfxRequested.Invoke();
                return;
            }
            _inventoryViewController.ShowInventoryForOrbRemovalShop();
        }

        public void OrbRemoved(){
                _shopManager.OrbRemoved();
                _used = true;
                // Each of these fades runs from fully opaque to transparent over half a second.
                _button.image.DOFade(0, .5f).From(1f);
                removeOrbText.DOFade(0, .5f).From(1f);
                removeOrbCostText.DOFade(0, .5f).From(1f);
                goldImage.DOFade(0, .5f).From(1f);
                _button.interactable = false;
                // Gold is removed after _used is set, so the OnGoldRemoved callback this triggers
                // leaves the faded button unchanged.
                CurrencyManager.Instance.RemoveGold(_removeOrbCost, false, true);
        }
    } 
 }

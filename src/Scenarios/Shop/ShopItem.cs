/*
 * Drives one slot of the shop's stock. ShopManager calls Initialize with an IPurchasableItem,
 * which fills the image, price and new-reward icon, tilts the background, checks affordability and
 * wires the hover, selection and tooltip callbacks. Hovering also raises the static
 * OnShopItemHover that the preview listens to. Gold add and remove events keep the price colour
 * and grayscale effect in step with the player's gold. A purchase can come directly through
 * PurchaseItem or through the details panel opened by ShowUpgradeInformation, and it hands the
 * item to ShopManager once, after which the slot stays marked as purchased.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using DG.Tweening;
using Currency;
using System.Globalization;
using Battle.Attacks;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using PeglinUI.UIUtils;
using TMPro;
using UI;
using Coffee.UIEffects;

namespace Scenarios.Shop
{
    public class ShopItem : MonoBehaviour
    {
        public delegate void ShopItemHoverEvent(IPurchasableItem item);
        /// <summary>
        /// Static, so all shop slots share one hover event and subscribers such as the preview need
        /// no reference to any single slot.
        /// </summary>
        public static ShopItemHoverEvent OnShopItemHover;
        public static InventoryViewController.InventoryViewToggle OnShopItemViewToggle;
        [HideInInspector] public Selectable selectable;
        [Header("Parameters")]
        public Color affordableColor = Color.white;
        [FormerlySerializedAs("unaffodableColor")] public Color unaffordableColor = Color.red;
        [Header("Scene Refs")]
        public Image itemImage;
        public GameObject itemObject;
        public GameObject itemBackground;
        public float itemBackgroundAngleRange;
        public TextMeshProUGUI goldText;
        public GameObject outOfStockOverlay;
        public GameObject priceDisplay;
        public Button button;
        public GameObject newRewardIcon;
        public AudioClip purchaseSfx;
        private IPurchasableItem _item;
        private Button _button;
        private ShopManager _sm;
        private bool _purchased;
        private bool _affordable;
        private UIEffect _grayscaleEffect;
        private UIShadow _shadowEffect;
        private UIFlip _flipEffect;
        
        
        void OnEnable()
        {
            CurrencyManager.OnGoldAdded += CheckItemOnCurrencyChange;
            CurrencyManager.OnGoldRemoved += CheckItemOnCurrencyChange;
        }

        void OnDisable()
        {
            CurrencyManager.OnGoldAdded -= CheckItemOnCurrencyChange;
            CurrencyManager.OnGoldRemoved -= CheckItemOnCurrencyChange;
        }

        private void CheckItemOnCurrencyChange(int originalAmount, int currencyChange, bool silent)
        {
            // Gold can change before Initialize has run. This check skips that case, in which
            // there is no item to price and the grayscale effect has not yet been looked up.
            if (_item == null) return;
            ValidateItemIsAffordable();
        }

        private void ValidateItemIsAffordable()
        {
            // Once bought, the slot's colours and affordability flag are left as they are.
            if (_purchased) return;
            var cost = _item.GetCost();
            // With 40 gold, an item costing 40 is affordable and one costing 41 is not. The stored
            // flag is what PurchaseItem checks.
            var af = CurrencyManager.Instance.GoldAmount >= cost;
            goldText.color = af ? affordableColor : unaffordableColor;
            _grayscaleEffect.enabled = !af;
            _affordable = af;
        }

        public void Initialize(IPurchasableItem item, ShopManager sm)
        {
            // Effects are looked up once, including on inactive children, and kept because
            // ValidateItemIsAffordable toggles the grayscale effect later.
            if (_grayscaleEffect == null) _grayscaleEffect = GetComponentInChildren<UIEffect>(true);
            if (_flipEffect == null) _flipEffect = GetComponentInChildren<UIFlip>(true);
            _item = item;
            itemImage.sprite = item.GetPurchasableImage();
            itemImage.rectTransform.localScale = item.GetSpriteLocalScale();
            itemImage.rectTransform.pivot = OrbUIUtils.GetSpritePivotPointRelative(itemImage.sprite);
            // The badge appears only for items that are neither unlocked nor queued for unlock.
            newRewardIcon.SetActive(!_item.GetUnlocked());

            // Random.value lies between 0 and 1, so a range of 20 turns the background by -10 to
            // 10 degrees, added to its current rotation.
            float newAngle = UnityEngine.Random.value * itemBackgroundAngleRange - itemBackgroundAngleRange / 2;
            itemBackground.GetComponent<RectTransform>().Rotate(0, 0, newAngle, Space.Self);
            var cost = item.GetCost();
            // Invariant culture keeps the price text free of locale-specific formatting.
            goldText.text = cost.ToString(CultureInfo.InvariantCulture);
            _button = GetComponentInChildren<Button>();
            _sm = sm;
            MouseOverDetectorPointerHandler mossmd = GetComponent<MouseOverDetectorPointerHandler>();
            SelectionEventListener mossm = GetComponentInChildren<SelectionEventListener>(true);
            selectable = _button;
            ValidateItemIsAffordable();
            // A pointer hover announces the item and shows a tooltip that follows the mouse,
            // offset a quarter unit further right. Purchased items show nothing.
            mossmd.OnPointerEntered += _ =>
            {
                if (!_purchased)
                {
                    OnShopItemHover?.Invoke(_item);
                    item.ShowTooltip(transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET + new Vector2(0.25f, 0),
                        true);
                }
            };
            mossmd.OnPointerExited += _ =>
            {
                TooltipManager.Instance.HideTooltip();
            };
            // Controller or keyboard selection does the same without mouse-following. It is
            // ignored when input is pointer based, which leaves that case to the pointer handlers
            // above.
            mossm.OnSelectionEvent += () =>
            {
                if (!ControllerInputManager.IsPointerBased)
                {
                    if (!_purchased)
                    {
                        OnShopItemHover?.Invoke(_item);
                        item.ShowTooltip(transform.position, TooltipManager.TOOLTIP_DEFAULT_OFFSET);
                    }
                }
            };
            mossm.OnDeselectionEvent += () =>
            {
                TooltipManager.Instance.HideTooltip();
            };
        }

        public void ShowUpgradeInformation()
        {
            if (_purchased) return;
            // Tells view-toggle listeners that a details view is opening; RemoveUpgradeCallback
            // sends false when it closes.
            OnShopItemViewToggle(true);
            if (_item is PurchasableOrb)
            {
                // The panel gets this slot's button as its setActiveOnReturn target before it is
                // shown and filled with the item and its cost.
                _sm.upgradeConfirmationOrbInspect.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = selectable.gameObject;
                _sm.upgradeConfirmationOrbInspect.gameObject.SetActive(true);
                (_item as PurchasableOrb).ShowUpgradeDetailsPanel(_sm.upgradeConfirmationOrbInspect);
            }
            else if(_item is PurchasableRelic)
            {
                _sm.upgradeConfirmationRelic.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = selectable.gameObject;
                _sm.upgradeConfirmationRelic.gameObject.SetActive(true);
                (_item as PurchasableRelic).ShowUpgradeDetailsPanel(_sm.upgradeConfirmationRelic);
            }
            // While the panel is open, any upgrade option click buys this item, and a close press
            // removes both subscriptions again. PurchaseItem also removes them.
            UpgradeOption.OnUpgradeOptionClicked += OnUpgradeOptionClicked;
            UIControlsSelf.OnClosePressed += RemoveUpgradeCallback;
        }

        private void RemoveUpgradeCallback()
        {
            OnShopItemViewToggle(false);
            UpgradeOption.OnUpgradeOptionClicked -= OnUpgradeOptionClicked;
            UIControlsSelf.OnClosePressed -= RemoveUpgradeCallback;
            _sm.upgradeConfirmationOrbInspect.gameObject.SetActive(false);
            _sm.upgradeConfirmationRelic.gameObject.SetActive(false);
        }

        private void OnUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedbutton, GameObject chosen)
        {
            PurchaseItem();
        }

        public void PurchaseItem()
        {
            // A second purchase, or one the player cannot afford, only plays the invalid-selection
            // sound, leaving callbacks and panels as they are.
            if (_purchased || !_affordable)
            {
                UIAudioManager.InvalidSelectionSfxRequested?.Invoke();
                return;
            }
            UIControlsSelf.OnClosePressed -= RemoveUpgradeCallback;
            UpgradeOption.OnUpgradeOptionClicked -= OnUpgradeOptionClicked;
            _sm.upgradeConfirmationOrbInspect.gameObject.SetActive(false);
            _sm.upgradeConfirmationRelic.gameObject.SetActive(false);
            // ShopManager carries out the transaction. The flag is set right after, so later
            // clicks, hovers and gold changes treat the slot as sold.
            _sm.PurchaseItem(_item);
            _purchased = true;
            UIButtonClickEventDispatcher.OnUIButtonCustomSfx.Invoke(purchaseSfx);
            TooltipManager.Instance.HideTooltip();
            GetComponentInChildren<ButtonHandleHover>().enabled = false;
            DoPurchaseAnimation();
            priceDisplay.SetActive(false);
            newRewardIcon.SetActive(false);
        }

        private void DoPurchaseAnimation()
        {
            // The image rises one unit above the slot and fades from opaque to clear over half a
            // second.
            itemImage.transform.DOMoveY(transform.position.y + 1, .5f).SetEase(Ease.OutSine);
            itemImage.DOFade(0, .5f).From(1).SetEase(Ease.OutCubic);
        }

        public void SetInteractable(bool value)
        {
            // _button is only found in Initialize, so calls before that do nothing.
            if (_button != null)
            {
                _button.enabled = value;
            }
        }
    }
}

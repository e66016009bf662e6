/*
 * Drives one loadout icon that shows either an orb or a relic, tinting it as locked or unlocked
 * from persistent player data, and wiring its button to raise a click delegate only when it is
 * unlocked. One of the Initialize methods must run first, because it caches the attack or relic
 * that the tooltip handlers read later. Pointer and controller selection events move the image
 * between a start position and an offset position, both captured on the first event. The _selected
 * flag stops pointer exits from undoing a controller selection. Tooltips are wired separately
 * through the SetupTooltipEvents methods, which subscribe to sibling components.
 */
using System;
using Battle.Attacks;
using PeglinUI.ControllerSupport;
using PeglinUI.UIUtils;
using Relics;
using Saving;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutIcon : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        /// <summary>
        /// _selected is set only by controller selection, and _positionCalculated makes the
        /// position capture happen once, on whichever of the four events comes first.
        /// </summary>
        private bool _selected, _positionCalculated;
        private Vector3 _imageStartPos, _imageOffsetPos;
        public OrbIconClicked OnOrbIconClicked;
        public RelicIconClicked OnRelicIconClicked;

        public TextMeshProUGUI text;
        public Button button;
        public Image image;
        public Image dropShadow;
        public Image backgroundImage;
        public bool isUnlocked;
        public Color lockedColor = Color.black;
        public bool isSelectable = true;
        /// <summary>
        /// The same anchor is passed to every tooltip call this icon makes.
        /// </summary>
        private Vector2 _anchorPoint = new(1.0f, -1.0f);
        private RectTransform _iconRect;
        private Attack _attack;
        private Relic _relic;
        /// <summary>
        /// Read from the image during initialization and null-checked before each use, so an image
        /// without the effect still works.
        /// </summary>
        private Coffee.UIEffects.UIEffect _imageFillEffect;

        private void OnEnable()
        {
            _iconRect = GetComponent<RectTransform>();
        }

        public void InitializeOrb(GameObject orbPrefab, int amount)
        {
            _attack = orbPrefab.GetComponent<Attack>();

            var orbVisuals = OrbUIUtils.GetOrbVisuals(orbPrefab);
            // Orbs are unlocked by the attack's locNameString, while relics are unlocked by their
            // effect.
            isUnlocked = PersistentPlayerData.Instance.UnlockedOrbs.Contains(orbPrefab.GetComponent<Attack>().locNameString);

            _imageFillEffect = image.GetComponent<Coffee.UIEffects.UIEffect>();
            image.sprite = orbVisuals.sprite;
            // The visual scale multiplies the existing scale rather than replacing it; a local
            // scale of 1 and a visual scale of 0.8 give 0.8.
            image.rectTransform.localScale = image.rectTransform.localScale * orbVisuals.scale;
            image.rectTransform.pivot = orbVisuals.pivot;
            image.color = isUnlocked ? orbVisuals.color : lockedColor;
            if (_imageFillEffect != null)
            {
                // Locked icons get a full fill factor of 1 and unlocked icons get 0, which matches
                // the tint chosen above.
                _imageFillEffect.colorFactor = isUnlocked ? 0 : 1;
            }

            if (dropShadow != null)
            {
                dropShadow.sprite = orbVisuals.sprite;
                dropShadow.rectTransform.localScale = dropShadow.rectTransform.localScale * orbVisuals.scale;
                dropShadow.rectTransform.pivot = orbVisuals.pivot;
            }

            // Locked icons get no listener. RemoveAllListeners keeps a re-initialized icon from
            // firing several handlers per click.
            if (button != null && isUnlocked)
            {
                button.onClick.RemoveAllListeners();
                // The delegate field is read at click time, so subscribers added after
                // initialization still receive the prefab.
                button.onClick.AddListener(() => OnOrbIconClicked?.Invoke(orbPrefab));
            }

            SetAmount(amount);
        }

        public void InitializeAssemball(GameObject orbPrefab, Battle.Pachinko.BallBehaviours.AssemballType types, int amount)
        {
            // The full orb setup runs first, and only the main image's sprite is then replaced, so
            // the drop shadow keeps the plain orb sprite.
            InitializeOrb(orbPrefab, amount);
            image.sprite = orbPrefab.GetComponent<Battle.Pachinko.BallBehaviours.AssemballParent>().BuildSprite(types);
        }

        public void CalculatePositions()
        {
            _imageStartPos = image.rectTransform.localPosition;
            // The offset position is half a unit left of and above the start position, in the
            // image's local space.
            _imageOffsetPos = _imageStartPos + new Vector3(-0.5f, 0.5f);
        }

        public void InitializeRelic(Relic r)
        {
            // A null relic leaves the icon exactly as it was.
            if (r == null)
            {
                return;
            }
            _relic = r;

            isUnlocked = PersistentPlayerData.Instance.UnlockedRelics.Contains(r.effect);
            image.sprite = r.sprite;
            if (dropShadow != null)
            {
                dropShadow.sprite = r.sprite;
            }
            image.color = isUnlocked ? Color.white : lockedColor;
            
            _imageFillEffect = image.GetComponent<Coffee.UIEffects.UIEffect>();
            if (_imageFillEffect != null)
            {
                _imageFillEffect.colorFactor = isUnlocked ? 0 : 1;
            }

            if (button != null && isUnlocked)
            {
                button.onClick.RemoveAllListeners();
                button.onClick.AddListener(() => OnRelicIconClicked?.Invoke(r));
            }

            // Relic icons never show a count; passing 0 blanks the text.
            SetAmount(0);
        }

        public void SetUsed(bool on)
        {
            // "Used" reuses the locked tint with a half fill. Turning it off restores white, not
            // the orb's visual color.
            image.color = on ? lockedColor : Color.white;
            if (_imageFillEffect != null)
            {
                _imageFillEffect.colorFactor = on ? 0.5f : 0;
            }
        }

        private void SetAmount(int amt)
        {
            if (text != null)
            {
                // Zero or a negative amount shows an empty label; an amount of 3 shows "x3".
                text.text = amt <= 0 ? "" : text.text = $"x{amt}";
            }
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (!isUnlocked)
            {
                return;
            }

            // Positions are captured lazily, so the image must already be at its resting layout
            // when the first event arrives.
            if (!_positionCalculated)
            {
                _positionCalculated = true;
                CalculatePositions();
            }

            // While a controller selection holds the image offset, hover does not move it.
            if (_selected)
            {
                return;
            }

            // Only selectable icons lift on hover, but the exit handler resets the position
            // whatever isSelectable is.
            if (dropShadow != null && isSelectable)
            {
                image.rectTransform.localPosition = _imageOffsetPos;
            }
        }

        public void OnPointerExit(PointerEventData eventData)
        {
            if (!isUnlocked)
            {
                return;
            }

            if (!_positionCalculated)
            {
                _positionCalculated = true;
                CalculatePositions();
            }

            if (_selected)
            {
                return;
            }

            if (dropShadow != null)
            {
                image.rectTransform.localPosition = _imageStartPos;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            if (!isUnlocked)
            {
                return;
            }

            if (!_positionCalculated)
            {
                _positionCalculated = true;
                CalculatePositions();
            }

            // In pointer mode, selection changes are ignored and hover alone moves the image.
            if (ControllerInputManager.IsPointerBased)
            {
                return;
            }

            _selected = true;

            if (dropShadow != null)
            {
                image.rectTransform.localPosition = _imageOffsetPos;
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            if (!isUnlocked)
            {
                return;
            }

            if (!_positionCalculated)
            {
                _positionCalculated = true;
                CalculatePositions();
            }

            if (ControllerInputManager.IsPointerBased)
            {
                return;
            }

            _selected = false;

            if (dropShadow != null)
            {
                image.rectTransform.localPosition = _imageStartPos;
            }
        }

        public void SetupTooltipEventsOrb()
        {
            // Both listener components are fetched from this same GameObject, and their events are
            // subscribed additively, so each call to this method adds another set of handlers.
            var pointable = GetComponent<MouseOverDetectorPointerHandler>();
            pointable.OnPointerEntered += OnOrbTooltip;
            pointable.OnPointerExited += OnOrbTooltipHide;

            var selectable = GetComponent<SelectionEventListener>();
            // A controller deselection hides the tooltip directly, without checking the input
            // mode.
            selectable.OnSelectionEvent += OnOrbTooltipController;
            selectable.OnDeselectionEvent += HideTooltip;
        }

        public void SetupTooltipEventsRelic()
        {
            var pointable = GetComponent<MouseOverDetectorPointerHandler>();
            pointable.OnPointerEntered += OnRelicTooltip;
            pointable.OnPointerExited += OnRelicTooltipHide;

            var selectable = GetComponent<SelectionEventListener>();
            selectable.OnSelectionEvent += OnRelicTooltipController;
            selectable.OnDeselectionEvent += HideTooltip;
        }

        private void OnOrbTooltip(GameObject o) => ShowTooltipOrb(true);

        private void OnOrbTooltipHide(GameObject o) => HideTooltip();

        /// <summary>
        /// The tooltip is shown for controller selection only outside pointer mode, which avoids
        /// showing it twice alongside the hover path.
        /// </summary>
        private void OnOrbTooltipController()
        {
            if (!ControllerInputManager.IsPointerBased)
            {
                ShowTooltipOrb(false);
            }
        }

        /// <summary>
        /// followMouse is true for pointer hover and false for controller selection.
        /// </summary>
        private void ShowTooltipOrb(bool followMouse)
        {
            // Battle parameters are refreshed before the attack is shown. _attack comes from
            // InitializeOrb, which must have run first.
            _attack.UpdateBattleParameters();
            if (isUnlocked)
            {
                TooltipManager.Instance.ShowTooltipOrb(_attack, transform.position, _anchorPoint, followMouse);
            }
            else
            {
                TooltipManager.Instance.ShowTooltipOrbLocked(_attack, transform.position, _anchorPoint, followMouse);
            }
        }

        private void OnRelicTooltip(GameObject o) => ShowTooltipRelic(true);

        private void OnRelicTooltipHide(GameObject o) => HideTooltip();

        private void OnRelicTooltipController()
        {
            if (!ControllerInputManager.IsPointerBased)
            {
                ShowTooltipRelic(false);
            }
        }

        /// <summary>
        /// This relies on _relic having been set by InitializeRelic.
        /// </summary>
        private void ShowTooltipRelic(bool followMouse)
        {
            if (isUnlocked)
            {
                TooltipManager.Instance.ShowTooltipRelic(_relic, transform.position, _anchorPoint, followMouse);
            }
            else
            {
                TooltipManager.Instance.ShowTooltipRelicLocked(_relic, transform.position, _anchorPoint, followMouse);
            }
        }

        private void HideTooltip()
        {
            TooltipManager.Instance.HideTooltip();
        }
        
        /// <summary>
        /// Delegates for the click events that InitializeOrb and InitializeRelic bind to the
        /// button.
        /// </summary>
        public delegate void OrbIconClicked(GameObject prefab);
        public delegate void RelicIconClicked(Relic r);
    }
}

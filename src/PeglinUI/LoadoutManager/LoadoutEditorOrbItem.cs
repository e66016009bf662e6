/*
 * Shows one orb entry of a loadout, with its sprite, name and amount taken from a LoadoutOrbData,
 * and edits that amount. Initialize must run first: it caches player 0 and subscribes SetAmount to
 * the data's OnAmountChanged, and OnDestroy removes that subscription. While the item is selected
 * under controller input, Update maps the catalog add, remove and delete actions to AddOne,
 * DeleteOne and a deferred delete. Removing the item is left to whoever handles
 * OnDeleteButtonClicked.
 */
using System.Collections;
using System.Collections.Generic;
using PeglinUI.ControllerSupport;
using PeglinUI.UIUtils;
using PeglinUtils;
using Rewired;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace PeglinUI.LoadoutManager
{
    public class LoadoutEditorOrbItem : MonoBehaviour, ISelectHandler, IDeselectHandler
    {
        public Image iconImage;
        [FormerlySerializedAs("orbNameText")] public TextMeshProUGUI nameText;
        public TextMeshProUGUI amountText;
        public GameObject[] contextButtons;

        private LoadoutOrbData _orbData;
        private Player _player;
        /// <summary>
        /// True only from a controller-input OnSelect until the next OnDeselect.
        /// </summary>
        private bool _listeningForControllerInput;
        
        public LoadoutOrbData OrbData
        {
            get => _orbData;
        }
        
        public delegate void DeleteButtonClicked(LoadoutEditorOrbItem item);
        /// <summary>
        /// Raised with this item by DeleteOrb directly, and by the controller delete action after
        /// the end-of-frame wait.
        /// </summary>
        public DeleteButtonClicked OnDeleteButtonClicked;
        
        public delegate void OrbItemSelected(LoadoutEditorOrbItem item);
        public OrbItemSelected OnOrbItemSelected;

        public void Initialize(LoadoutOrbData data)
        {
            _orbData = data;
            _player = ReInput.players.GetPlayer(0);
            var visual = OrbUIUtils.GetOrbVisuals(data.orbPrefab);
            iconImage.sprite = visual.sprite;
            var spriteRectTransform = iconImage.rectTransform;
            // The visual's scale multiplies the current localScale rather than replacing it.
            spriteRectTransform.localScale *= visual.scale;
            iconImage.rectTransform.pivot = visual.pivot;
            iconImage.color = visual.color;
            nameText.text = data.orbPrefab.GetComponent<Battle.Attacks.Attack>().Name;
            //Set the actual amount
            SetAmount(data.Amount);
            // Keeps the label in step with later amount changes.
            _orbData.OnAmountChanged += SetAmount;
        }

        private void OnEnable()
        {
            ControllerInputManager.OnInputTypeChanged += OnInputTypeChange;
        }

        private void Update()
        {
            // Because of the else-if chain, at most one action runs per frame.
            if (_listeningForControllerInput)
            {
                if (_player.GetButtonDown("CatalogAddOrb"))
                {
                    AddOne();
                }

                else if (_player.GetButtonDown("CatalogRemoveOrb"))
                {
                    DeleteOne();
                }

                else if (_player.GetButtonDown("CatalogDeleteOrb"))
                {
                    StartCoroutine(DeleteOrbNextFrame());
                }
            }
        }

        private void SetAmount(int amt)
        {
            amountText.text = $"x{amt}";
        }

        public void AddOne()
        {
            // Keeps the amount within 0..99; the label is not set here but by SetAmount through
            // the subscription made in Initialize.
            _orbData.Amount = Mathf.Clamp(_orbData.Amount + 1, 0, 99);
        }

        public void DeleteOne()
        {
            _orbData.Amount = Mathf.Clamp(_orbData.Amount - 1, 0, 99);
        }

        private void OnDisable()
        {
            ControllerInputManager.OnInputTypeChanged -= OnInputTypeChange;
        }

        private void OnDestroy()
        {
            _orbData.OnAmountChanged -= SetAmount;
        }

        public void DeleteOrb()
        {
            OnDeleteButtonClicked?.Invoke(this);
        }

        //Just to make sure that the input is properly propagated to entity this element gets added to
        private IEnumerator DeleteOrbNextFrame()
        {
            yield return WaitObjectAllocator.waitForEndOfFrame;
            OnDeleteButtonClicked?.Invoke(this);
        }

        public void OnSelect(BaseEventData eventData)
        {
            // Pointer input does not turn on the shortcuts or context buttons, and a null
            // contextButtons array also skips the OnOrbItemSelected notification.
            if (!ControllerInputManager.IsPointerBased)
            {
                if (contextButtons != null)
                {
                    _listeningForControllerInput = true;
                    foreach (var buttonObj in contextButtons)
                    {
                        buttonObj.SetActive(true);
                    }

                    OnOrbItemSelected?.Invoke(this);
                }
            }
        }

        public void OnDeselect(BaseEventData eventData)
        {
            // The flag is cleared under any input type, but the buttons are hidden only under
            // controller input.
            _listeningForControllerInput = false;
            if (!ControllerInputManager.IsPointerBased)
            {
                if (contextButtons != null)
                {
                    foreach (var buttonObj in contextButtons)
                    {
                        buttonObj.SetActive(false);
                    }
                }
            }
        }

        private void OnInputTypeChange()
        {
            // Switching to pointer input hides the context buttons but leaves
            // _listeningForControllerInput unchanged.
            if (ControllerInputManager.IsPointerBased)
            {
                if (contextButtons != null)
                {
                    foreach (var buttonObj in contextButtons)
                    {
                        buttonObj.SetActive(false);
                    }
                }
            }
        }
    }
}

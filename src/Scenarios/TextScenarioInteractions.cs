/*
 * Runs the relic-offering step of a text scenario. While enabled, it hides the scenario's main
 * text, sets the static isOpen flag and listens for upgrade option clicks. The Offer methods fill
 * the relic panel's icons, hide unused slots and select the first button a frame later. Inspecting
 * a relic opens the confirmation panel and stages that relic. Accepting adds the staged relic
 * through the relic manager. Accepting or skipping raises OnInteractionComplete, disables this
 * object and brings the main text back.
 */
using System.Collections;
using PeglinUI;
using UnityEngine;
using UnityEngine.UI;
using Relics;
using System;
using System.Collections.Generic;
using PeglinUI.PostBattle;
using PeglinUI.ControllerSupport;
using UI;

namespace Scenarios
{
    public class TextScenarioInteractions : MonoBehaviour
    {
        public static Action OnInteractionComplete = () => { };
        public RelicManager relicManager;
        public GameObject mainText;
        public GameObject relicPanel;
        public Button skipRelicButton;
        public GameObject orbListPanel;
        public UpgradeConfirmationRelic upgradeConfirmationRelic;
        /// <summary>
        /// Static, so other code can tell that a relic offer is showing. It is set on enable and
        /// cleared on disable.
        /// </summary>
        public static bool isOpen = false;

        Rewired.Integration.UnityUI.RewiredEventSystem _eventSystem;
        Relic _stagedRelic;

        void Awake()
        {
            _eventSystem = GameObject.FindWithTag("InputSystem").GetComponent<Rewired.Integration.UnityUI.RewiredEventSystem>();
        }

        void OnEnable()
        {
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            mainText.SetActive(false);
            isOpen = true;
        }

        void OnDisable()
        {
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
            // Restores the main text only when it still exists and this handler had marked itself
            // open.
            if(mainText != null && isOpen)
            {
                mainText.SetActive(true);
                isOpen = false;
            }
        }

        public void OfferRelic(RelicRarity rarity, int numChoices = 1)
        {
            relicPanel.SetActive(true);
            RelicIcon[] numbers = relicPanel.GetComponentsInChildren<RelicIcon>();
            // Relics are drawn from the manager's queue, then passed to
            // CheckAndUpdateSeededRelicOffers, which may replace them, with one rarity per choice.
            // For numChoices 3, the rarity array is three copies of the requested rarity.
            Relic[] offers = relicManager.GetMultipleRelicsOffOfQueue(numChoices, rarity);
            List<RelicRarity> rarityList = new List<RelicRarity>();
            for(int i = 0; i < numChoices; i++)
            {
                rarityList.Add(rarity);
            }
            offers = relicManager.CheckAndUpdateSeededRelicOffers(offers, rarityList.ToArray(), true);
            int c = 0;
            // Icons are filled in order. With two offers and three icons, the third icon's parent
            // slot is deactivated.
            foreach (RelicIcon n in numbers)
            {
                if(c < offers.Length)
                {
                    n.SetRelic(offers[c]);
                }
                else
                {
                    n.transform.parent.gameObject.SetActive(false);
                }
                c++;
            }

            // The first slot's button gets focus through a coroutine that waits one frame.
            Button b = numbers[0].GetComponentInParent<Button>();
            StartCoroutine(SetSelectedButton(b.gameObject));
            skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelic(Relic relic)
        {
            relicPanel.SetActive(true);
            RelicIcon[] numbers = relicPanel.GetComponentsInChildren<RelicIcon>();
            int c = 0;
            foreach (RelicIcon n in numbers)
            {
                // Only the first icon shows the given relic and receives focus; every other slot's
                // parent is hidden.
                if (c == 0)
                {
                    n.SetRelic(relic);
                    Button b = n.GetComponentInParent<Button>();
                    StartCoroutine(SetSelectedButton(b.gameObject));
                }
                else
                {
                    numbers[c].transform.parent.gameObject.SetActive(false);
                }
                c++;
            }
            skipRelicButton.gameObject.SetActive(true);
        }

        public void OfferSpecificRelicNonSkippable(Relic relic)
        {
            // Hides the main text, then turns off the skip button that OfferSpecificRelic has just
            // shown.
            mainText.gameObject.SetActive(false);
            OfferSpecificRelic(relic);
            skipRelicButton.gameObject.SetActive(false);
        }

        public void ShowRelicDetails(GameObject clickedButton, Relic relic)
        {
            upgradeConfirmationRelic.gameObject.SetActive(true);
            // Shown with a cost of 0. The relic is staged so that a later ACCEPT_RELIC adds the
            // one being inspected.
            upgradeConfirmationRelic.Populate(relic, 0);
            upgradeConfirmationRelic.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = clickedButton;
            _stagedRelic = relic;
        }

        public IEnumerator SetSelectedButton(GameObject button)
        {
            // Selection is put off by one frame, until after the panel activated in the same call
            // has been enabled.
            yield return null;
            _eventSystem.SetSelectedGameObject(button);
        }

        private void HandleUpgradeOptionClicked(UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // Clicks are ignored while the game is paused or the inventory view is open.
            if (PauseMenu.Paused || InventoryViewController.isOpen) return;
            switch (type)
            {
                case UpgradeOption.UpgradeType.INSPECT_RELIC:
                    RelicIcon.HideTooltip?.Invoke(false);
                    ShowRelicDetails(clickedButton, clickedButton.GetComponentInChildren<RelicIcon>().relic);
                    break;
                case UpgradeOption.UpgradeType.ACCEPT_RELIC:
                    RelicIcon.HideTooltip?.Invoke(false);
                    UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke(ButtonSfx.AddRelic);
                    upgradeConfirmationRelic.gameObject.SetActive(false);
                    // Adds the relic staged by the last INSPECT_RELIC.
                    relicManager.AddRelic(_stagedRelic);
                    EndInteraction();
                    break;
                case UpgradeOption.UpgradeType.SKIP:
                    EndInteraction();
                    break;
            }
        }

        private void EndInteraction()
        {
            OnInteractionComplete?.Invoke();
            // Disabling runs OnDisable, which unsubscribes from clicks, restores the main text and
            // clears isOpen before the next line sets the text active again.
            gameObject.SetActive(false);
            mainText.SetActive(true);
        }
    }
}

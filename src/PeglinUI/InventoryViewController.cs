/*
 * Runs the orb inventory panel in one of several modes: plain viewing, upgrading, removing,
 * duplicating, or removing for the shop. The Show* entry points set the mode and the grid filters
 * before calling ShowInventory. An orb click from UpgradeOption opens the matching confirmation
 * panel and, for modes that change the deck, subscribes ConfirmationButtonClicked for the next
 * click. That handler applies the change through deckManager and calls OrbSelected. For
 * dialogue-driven modes, OrbSelected and HideInventory pass the result back through Lua variables
 * and a "MenuClosed" sequencer message. The static isOpen and wasOpenThisFrame flags let other
 * code check whether the panel is showing.
 */
using System.Collections.Generic;
using Battle;
using Battle.Attacks;
using Battle.Pachinko;
using Battle.Pachinko.BallBehaviours;
using DG.Tweening;
using Map;
using Saving;
using PeglinUI.PostBattle;
using LORVENEX.Scenarios;
using UI;
using UnityEngine;
using Rewired;
using Rewired.Integration.UnityUI;
using PeglinUI.ControllerSupport;
using PixelCrushers.DialogueSystem;
using UnityEngine.UI;

#region

#endregion

namespace PeglinUI
{
    /// <summary>
    /// Events and methods are used by Dialogue System, don't change
    /// </summary>
    public class InventoryViewController : MonoBehaviour
    {
        public DeckManager deckManager;
        public Cruciball.CruciballManager cruciballManager;
        public Relics.RelicManager relicManager;

        [Header("Internal References")]
        [SerializeField] private GameObject _mainContainer;
        public InventoryGridPopulator inventoryGridPopulator;
        /// <summary>
        /// Holds the mouse detector's active state from just before the panel opened, so Close can
        /// restore it. SetCurtainInactive forces it to true.
        /// </summary>
        private bool _wasPlayfieldDetectorActive = true;
        
        public UpgradeConfirmationOrbInspect upgradeConfirmationPanelInspect;
        public UpgradeConfirmationOrbUpgrade upgradeConfirmationOrbUpgrade;
        public Button backButton;

        [Header("External References")]
        public GameObject playfieldMouseDetector;

        // Used for displaying inventory during a battle, and access to remove/upgrade orb
        public delegate void InventoryViewToggle( bool open );
        /// <summary>
        /// Starts as an empty lambda, so ShowInventory and Close can invoke it without a null
        /// check.
        /// </summary>
        public static InventoryViewToggle onInventoryViewToggled = ( open ) => { };
        public static bool isOpen = false;
        /// <summary>
        /// Set true on open and cleared only at the end of the frame in which Close runs. Input
        /// handled later in that same frame still sees the panel as open.
        /// </summary>
        public static bool wasOpenThisFrame = false;
        /// <summary>
        /// When false, HideInventory refuses to close the panel. Any confirmation response sets it
        /// back to true.
        /// </summary>
        private bool _skippable = true;

        private RewiredEventSystem _rewiredEventSystem;
        private GameObject _previouslySelected;
        
        enum InventoryViewState
        {
            Viewing,
            Upgrading,
            Removing,
            Duplicating,
            RemovingShop
        }

        /// <summary>
        /// Chooses which confirmation panel an orb click opens, and whether closing reports back to
        /// the dialogue system.
        /// </summary>
        private InventoryViewState _state;
        
        private void Awake()
        {
            _state = InventoryViewState.Viewing;
        }

        void OnEnable()
        {
            DialogueSystemScenario.DialogueCurtainRemoved += SetCurtainInactive;
            UpgradeOption.OnUpgradeOptionClicked += HandleUpgradeOptionClicked;
            // Init runs on every enable, not just the first.
            upgradeConfirmationPanelInspect.Init(deckManager, relicManager, cruciballManager);
        }

        private void OnDisable()
        {
            // Clears the static flags so they do not stay true if this object is disabled while
            // the panel is open.
            isOpen = false;
            wasOpenThisFrame = false;
            DialogueSystemScenario.DialogueCurtainRemoved -= SetCurtainInactive;
            UpgradeOption.OnUpgradeOptionClicked -= HandleUpgradeOptionClicked;
        }

        private void HandleUpgradeOptionClicked( UpgradeOption.UpgradeType type, GameObject clickedButton = null, GameObject chosen = null)
        {
            // The click event is static, so clicks from upgrade options arrive here even while the
            // panel is closed. They are ignored until it opens.
            if ( !isOpen ) return;
            
            if ( type == UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE )
            {
                // This local shadows the backButton field. It is the control to reselect when the
                // sub-menu returns. It falls back to the grid's first object when ShowInventory
                // has not yet cached the event system.
                GameObject backButton = _rewiredEventSystem != null ? _rewiredEventSystem.currentSelectedGameObject : inventoryGridPopulator.firstObject;
                MonoBehaviour toSet;

                switch( _state )
                {

                    case InventoryViewState.Viewing:
                        
                        upgradeConfirmationPanelInspect.gameObject.SetActive( true );
                        upgradeConfirmationPanelInspect.PopulateForInspectOrb( chosen );
                        toSet = upgradeConfirmationPanelInspect;
                        toSet.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = backButton;
                        break;

                    case InventoryViewState.Upgrading:

                        upgradeConfirmationOrbUpgrade.gameObject.SetActive( true );
                        upgradeConfirmationOrbUpgrade.Populate( chosen, 0 );
                        toSet = upgradeConfirmationOrbUpgrade;
                        toSet.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = backButton;
                        // The confirmation handler is attached only in modes that change the deck.
                        // It removes itself the first time it runs.
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                    
                    case InventoryViewState.Removing:
                    case InventoryViewState.RemovingShop:
                        
                        upgradeConfirmationPanelInspect.gameObject.SetActive( true );
                        upgradeConfirmationPanelInspect.PopulateForRemoveOrb( chosen, 0 );
                        toSet = upgradeConfirmationPanelInspect;
                        toSet.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = backButton;
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;

                    case InventoryViewState.Duplicating:
                        
                        upgradeConfirmationPanelInspect.gameObject.SetActive( true );
                        upgradeConfirmationPanelInspect.PopulateForDuplicateOrb( chosen, 0 );
                        toSet = upgradeConfirmationPanelInspect;
                        toSet.GetComponent<SubMenuControllerConnection>().setActiveOnReturn = backButton;
                        UpgradeOption.OnUpgradeOptionClicked += ConfirmationButtonClicked;
                        break;
                }
            }
        }

        /// <summary>
        /// Handles the next UpgradeOption click after a confirmation panel opens. Any click type
        /// other than the three confirmations only restores closability and the back button.
        /// </summary>
        private void ConfirmationButtonClicked( UpgradeOption.UpgradeType type, GameObject clickedButton, GameObject chosen  )
        {
            // Unsubscribing first means one opened panel produces at most one deck change.
            UpgradeOption.OnUpgradeOptionClicked -= ConfirmationButtonClicked;
            
            _skippable = true;
            ToggleBackButton( true );
            switch( type )
            {
                case UpgradeOption.UpgradeType.UPGRADE_CONFIRMED:

                    upgradeConfirmationOrbUpgrade.gameObject.SetActive( false );
                    GameObject upgradedOrb = deckManager.UpgradeSpecificOrb(chosen);
                    var unlimitedUpgrades = chosen.GetComponent<UnlimitedUpgrades>();
                    if (unlimitedUpgrades != null)
                    {
                        var chosenAttack = chosen.GetComponent<Attack>();
                        // For orbs with UnlimitedUpgrades, the reported name uses level Level +
                        // timesUpgraded - 1. For example, Level 2 with timesUpgraded 3 is named at
                        // level 4.
                        var chosenName = chosenAttack.GetNameWithCustomLevel(chosenAttack.Level + unlimitedUpgrades.timesUpgraded - 1);
                        // The second argument becomes the "upgradedOrb" Lua variable.
                        OrbSelected(chosenName, upgradedOrb.GetComponent<Attack>()?.GetNameWithLevel());
                    }
                    else
                    {
                        OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel(), upgradedOrb.GetComponent<Attack>()?.GetNameWithLevel());
                    }
                    UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke( ButtonSfx.UpgradeOrb );
                    break;
                case UpgradeOption.UpgradeType.REMOVE_ORB_CONFIRMED:
                    
                    upgradeConfirmationPanelInspect.gameObject.SetActive( false );
                    deckManager.RemoveSpecifiedOrbFromDeck(chosen);
                    // OrbSelected also closes the panel and resets the mode to Viewing.
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke( ButtonSfx.RemoveOrb );
                    break;
                case UpgradeOption.UpgradeType.DUPLICATE_ORB_CONFIRMED:

                    upgradeConfirmationPanelInspect.gameObject.SetActive( false );
                    deckManager.AddOrbToDeck(chosen);
                    OrbSelected(chosen.GetComponent<Attack>()?.GetNameWithLevel());
                    UIButtonClickEventDispatcher.OnUIButtonClicked?.Invoke( ButtonSfx.AddOrb );
                    break;
            }
        }

        public void DeckButtonPressed()
        {
            // The deck button does nothing while the pause menu is up or blocked.
            if( PauseMenu.Paused || PauseMenu.PauseBlock)
            {
                return;
            }
            
            if ( isOpen )
            {
                // The deck button toggles the panel: it closes it if open, and otherwise opens it,
                // unless a game-blocking window is showing.
                HideInventory();
            }
            else if(!GameBlockingWindow.windowOpen)
            {
                inventoryGridPopulator.onlyShowUpgrades = false;
                ShowInventory();
            }
        }

        public void ShowAllInventory()
        {
            inventoryGridPopulator.onlyShowUpgrades = false;
            ShowInventory();
            
        }
        
        public void ShowInventoryUpgradeOnly()
        {
            inventoryGridPopulator.onlyShowUpgrades = true;
            ShowInventory();
        }

        public void ShowInventory()
        {
            // Looks up the tagged event system on every open. It remembers the current selection
            // so Close can restore it, then clears the selection.
            var eventSystem = GameObject.FindGameObjectWithTag("InputSystem");
            _rewiredEventSystem = eventSystem.GetComponent<RewiredEventSystem>();
            _previouslySelected = _rewiredEventSystem.currentSelectedGameObject;
            _rewiredEventSystem.SetSelectedGameObject( null );
            
            // Hide the mouse detector.
            if( playfieldMouseDetector != null )
            {
                // Records the detector's state before hiding it, so Close restores it rather than
                // forcing it on.
                _wasPlayfieldDetectorActive = playfieldMouseDetector.activeSelf;
                playfieldMouseDetector.SetActive( false );
            }
            
            isOpen = true;
            wasOpenThisFrame = true;
            onInventoryViewToggled( true );

            _mainContainer.SetActive( true );
            // The confirmation panels always start hidden when the view opens.
            upgradeConfirmationPanelInspect.gameObject.SetActive( false );
            upgradeConfirmationOrbUpgrade.gameObject.SetActive( false );
        }

        public void HideInventory()
        {
            // Closing is refused while either confirmation panel is visible or the current mode is
            // not skippable.
            if (upgradeConfirmationPanelInspect.gameObject.activeInHierarchy 
                || upgradeConfirmationOrbUpgrade.gameObject.activeInHierarchy 
                || !_skippable )
            {
                return;
            }

            // In Upgrading, Removing and Duplicating modes, closing without a choice sets
            // chosenOrb to the string "nil" and sends MenuClosed, so the waiting dialogue can
            // continue.
            if (_state != InventoryViewState.Viewing && _state != InventoryViewState.RemovingShop)
            {
                DialogueLua.SetVariable("chosenOrb", "nil");
                DialogueManager.UpdateResponses();
                Sequencer.Message("MenuClosed");
            }

            _state = InventoryViewState.Viewing;
            Close();
        }

        /// <summary>
        /// Reports a completed choice. upgradedOrb is empty except after an upgrade.
        /// </summary>
        public void OrbSelected(string chosenOrb, string upgradedOrb = "")
        {
            if (_state != InventoryViewState.Viewing && _state != InventoryViewState.RemovingShop)
            {
                DialogueLua.SetVariable("chosenOrb", chosenOrb);
                DialogueLua.SetVariable("upgradedOrb", upgradedOrb);
                DialogueManager.UpdateResponses();
                Sequencer.Message("MenuClosed");
            }

            // Shop removals notify the scene's RemoveOrbButton instead of the dialogue system. If
            // no button is found, an error is logged.
            if (_state == InventoryViewState.RemovingShop)
            {
                var removeOrbButton = FindObjectOfType<RemoveOrbButton>();
                if (removeOrbButton == null)
                {
                    Debug.LogError("Cannot find RemoveOrbButton!");
                }
                else
                {
                    removeOrbButton.OrbRemoved();
                }
            }

            _state = InventoryViewState.Viewing;
            Close();
        }

        /// <summary>
        /// Shared by both closing paths. isOpen drops at once, while wasOpenThisFrame waits for the
        /// coroutine.
        /// </summary>
        private void Close()
        {
            isOpen = false;

            // Update the static global variable at the end of this frame        
            StartCoroutine( MarkClosedAtEndOfFrame() );
            onInventoryViewToggled( false );
            if( _mainContainer != null )
            {
                _mainContainer.SetActive( false );    
            }
            
            upgradeConfirmationOrbUpgrade.gameObject.SetActive( false );
            upgradeConfirmationPanelInspect.gameObject.SetActive( false );

            // Unhide the mouse detector.
            if( playfieldMouseDetector != null )
            {
                // Restores the detector to the state recorded in ShowInventory.
                playfieldMouseDetector.SetActive( _wasPlayfieldDetectorActive );
            }
            
            // Reselects the control that had focus before the panel opened.
            if ( _previouslySelected != null )
            {
                _rewiredEventSystem.SetSelectedGameObject( _previouslySelected );
            }
        }
        
        private System.Collections.IEnumerator MarkClosedAtEndOfFrame()
        {
            // Waiting until the end of the frame lets everything else in the closing frame still
            // see wasOpenThisFrame as true.
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            wasOpenThisFrame = false;
        }

        public void ShowInventoryForOrbRemoval( bool skippable = true)
        {
            _state = InventoryViewState.Removing;
            inventoryGridPopulator.onlyShowUpgrades = false;
            inventoryGridPopulator.isRemoving = true;
            // The skippable flag both gates HideInventory and decides whether the back button is
            // shown.
            _skippable = skippable;
            ShowInventory();
            ToggleBackButton(skippable);
        }
        
        public void ShowInventoryForOrbRemovalShop()
        {
            // Shop removal leaves _skippable as it is and always shows the back button.
            _state = InventoryViewState.RemovingShop;
            inventoryGridPopulator.onlyShowUpgrades = false;
            inventoryGridPopulator.isRemoving = true;
            ShowInventory();
            ToggleBackButton(true);
        }

        public void ShowInventoryForOrbUpgrade( bool skippable = true)
        {
            _state = InventoryViewState.Upgrading;
            // Upgrade mode shows only orbs marked for upgrades (onlyShowUpgrades).
            inventoryGridPopulator.onlyShowUpgrades = true;
            _skippable = skippable;
            ShowInventory();
            ToggleBackButton(skippable);
        }
        
        public void ShowInventoryForOrbDuplication( bool skippable = true)
        {
            _state = InventoryViewState.Duplicating;
            inventoryGridPopulator.onlyShowUpgrades = false;
            _skippable = skippable;
            ShowInventory();
            ToggleBackButton(skippable);
        }

        public void ToggleBackButton(bool showButton)
        {
            if ( backButton != null)
            {
                backButton.gameObject.SetActive(showButton);
            }
        }

        private void SetCurtainInactive()
        {
            // Once the dialogue curtain is removed, Close reactivates the playfield detector
            // whatever its state was when the panel opened.
            _wasPlayfieldDetectorActive = true;
        }
    }
}

/*
 * Each time it is enabled, fills its own transform with one upgrade-option button per orb in the
 * complete deck, then wires explicit grid navigation and selects the first button. Orbs without an
 * Attack are always skipped. onlyShowUpgrades keeps only orbs that have an upgrade, and isRemoving
 * leaves out orbs marked CannotBeRemoved. Callers set isRemoving before enabling, and a full build
 * clears it at the end. Each button also gets a hover note offset that sweeps up and down between
 * -8 and 10.
 */
using Battle.Attacks;
using Cruciball;
using MoreMountains.Tools;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using Relics;
using System.Collections.Generic;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class InventoryGridPopulator : MonoBehaviour
{
    public CruciballManager cruciballManager;

    public DeckManager deckManager;

    public RelicManager relicManager;

    public GameObject upgradeOptionPrefab;

    private GameObject _firstButton;

    public GameObject firstObject => _firstButton;

    public int numPerRow = 5;

    private Rewired.Integration.UnityUI.RewiredEventSystem _rewiredEventSystem;

    private ControllerMenuHookup _controllerMenuHookup;

    public bool onlyShowUpgrades;

    public bool isRemoving;

    private void OnEnable()
    {
        // Old buttons are destroyed so each enable rebuilds from the current deck.
        transform.MMDestroyAllChildren();
        _firstButton = null;

        Canvas.ForceUpdateCanvases();

        // Offset should be relatively simple for how many orbs are. No relics will be passed. 
        int minOffset = -8;
        int maxOffset = 10;
        // Offsets go -8, -6 … 10. At 10, 12 exceeds maxOffset, so the next is 8, and the sweep
        // descends to -8. Then -10 is below minOffset, so it climbs again from -6.
        int currentOffset = -8;
        bool isAscending = true;


        // With no deck, nothing is built, and navigation, selection and isRemoving are left
        // untouched.
        if (DeckManager.completeDeck == null)
        {
            return;
        }

        List<Button> buttonList = new List<Button>();

        foreach (GameObject refAttackable in DeckManager.completeDeck)
        {
            Attack refAttack = refAttackable.GetComponent<Attack>();
            if(refAttack == null)
            {
                // It's a kind of orb that can't be upgraded, and this is currently the only way of limiting 
                // what's shown in the deck
                continue;
            }
            else if (refAttack.HasUpgrade || !onlyShowUpgrades)
            {
                if (isRemoving && refAttackable.GetComponent<CannotBeRemoved>() != null) continue;
                refAttack.SoftInit(deckManager, relicManager, cruciballManager);
                GameObject gameObject = Object.Instantiate(upgradeOptionPrefab);
                gameObject.transform.SetParent(base.transform);
                // SetParent keeps the world transform, so local scale is reset to one afterwards.
                gameObject.transform.localScale = Vector3.one;
                UpgradeOption component = gameObject.GetComponent<UpgradeOption>();
                component.SpecifiedOrb = refAttackable;
                component.upgradeType = UpgradeOption.UpgradeType.INSPECT_ORB_FOR_UPGRADE;
                
                // Apply offset
                gameObject.GetComponent<ButtonHandleHover>().noteOffset = currentOffset;
                
                // Update offset
                if (isAscending && (currentOffset + 2 > maxOffset))
                {
                    isAscending = false;
                    currentOffset -= 2;
                }
                else if (!isAscending && (currentOffset - 2 < minOffset))
                {
                    isAscending = true;
                    currentOffset += 2;
                }
                else
                    currentOffset += isAscending ? 2 : -2;

                // The first button shown becomes the initial selection.
                if (_firstButton == null)
                {
                    _firstButton = gameObject;
                }
                buttonList.Add(component.GetComponent<Button>());
            }
        }

        // Needs an object tagged InputSystem that carries a RewiredEventSystem.
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<Rewired.Integration.UnityUI.RewiredEventSystem>();
        _controllerMenuHookup = _rewiredEventSystem.GetComponent<ControllerMenuHookup>();
        SetActiveButton();
        SetupNavigation(buttonList, numPerRow);
        // Cleared so the next enable shows removable orbs again unless a caller sets it.
        isRemoving = false;
    }

    /// <summary>
    /// Links the buttons as a row-major grid: left/right chain across rows, up/down jump by
    /// iconsPerRow. With 7 buttons and 5 per row, buttons 0 and 1 go down to 5 and 6, buttons 5 and
    /// 6 go up to 0 and 1, and button 4 goes right to 5.
    /// </summary>
    public static void SetupNavigation(List<Button> buttons, int iconsPerRow)
    {
        for (var refButtonIterator = 0; refButtonIterator < buttons.Count; refButtonIterator++)
        {
            Navigation nav = new()
            {
                mode = Navigation.Mode.Explicit
            };

            if (buttons.Count > refButtonIterator + 1)
            {
                nav.selectOnRight = buttons[refButtonIterator + 1];
            }

            if (refButtonIterator > 0)
            {
                nav.selectOnLeft = buttons[refButtonIterator - 1];
            }

            if (buttons.Count > iconsPerRow && refButtonIterator < (buttons.Count - iconsPerRow))
            {
                var possibleNextOption = Mathf.Clamp( refButtonIterator + iconsPerRow, refButtonIterator, buttons.Count - 1);

                nav.selectOnDown = buttons[possibleNextOption];
            }

            if (refButtonIterator >= iconsPerRow)
            {
                nav.selectOnUp = buttons[refButtonIterator - iconsPerRow];
            }

            buttons[refButtonIterator].navigation = nav;
        }
    }

    /// <summary>
    /// Records the first button as last selected on the menu hookup. The event system's selection
    /// is moved only for non-pointer input.
    /// </summary>
    private void SetActiveButton()
    {
        if (_firstButton != null)
        {
            _controllerMenuHookup.LastSelected = _firstButton;
            _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = _firstButton;
            if (!ControllerInputManager.IsPointerBased)
            {
                _rewiredEventSystem.SetSelectedGameObject(_firstButton);
            }
        }
    }
}

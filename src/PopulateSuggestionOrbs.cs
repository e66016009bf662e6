/*
 * Sets up the "add orb" choices shown after a battle and prices them. Initialize caches the event
 * system, then GenerateAddableOrbs and UpdateOrbAdditionCosts run in that order.
 * GenerateAddableOrbs decides how many buttons to show, links their controller navigation, and
 * picks the orbs. The orbs come either from seeded battle data or from random rarity pools, each
 * with a chance of upgrade. It sets SpecifiedOrb on each button, and the cost pass reads it.
 * DisableAddButton later retires a bought option, moves focus to a neighbour, and relinks the
 * navigation around the gap.
 */
using System.Collections.Generic;
using System.Linq;
using Battle.Attacks;
using Cruciball;
using Currency;
using Map;
using PeglinUI;
using PeglinUI.ControllerSupport;
using PeglinUI.PostBattle;
using Rewired.Integration.UnityUI;
using UI;
using UnityEngine;
using UnityEngine.UI;

public class PopulateSuggestionOrbs : MonoBehaviour
{
    /// <summary>
    /// Must hold at least three entries. Only the first totalAddables are shown, and array order is
    /// the left-to-right navigation order.
    /// </summary>
    public UpgradeOption[] addOrbButtons;
    /// <summary>
    /// The first of these active in the hierarchy becomes the down-navigation target of every shown
    /// add button.
    /// </summary>
    public Button[] potentialDownButtons;
    public Button continueButton;

    public CruciballManager cruciballManager;
    public DeckManager deckManager;
    public Relics.RelicManager relicManager;

    /// <summary>
    /// Set only in Initialize, and used later by DisableAddButton and AssignButtonActive, so
    /// Initialize has to run before either of them.
    /// </summary>
    private RewiredEventSystem _rewiredEventSystem;

    /// <summary>
    /// Orbs are generated before costs are set because UpdateOrbAdditionCosts reads each button's
    /// SpecifiedOrb to add its cost modifier. initialAddCost is the base price for every button.
    /// </summary>
    public void Initialize(int initialAddCost, SeededBattleNodeData seededBattleData)
    {
        _rewiredEventSystem = GameObject.FindGameObjectWithTag("InputSystem").GetComponent<RewiredEventSystem>();

        // With fewer than three buttons it logs an error and returns before any orb or cost is
        // set.
        if (addOrbButtons.Length < 3)
        {
            Debug.LogError($"PopulateSuggestionOrbs::CreateNewOrbOptions(): addOrbButtons wasn't populated with enough objects");
            return;
        }

        GenerateAddableOrbs(seededBattleData);
        UpdateOrbAdditionCosts(initialAddCost);
    }
    
    private void GenerateAddableOrbs(SeededBattleNodeData seededBattleData)
    {
        //Always show Add buttons for 3 random orbs + 1 more for each of 2 UpgradeOption Relics that is active
        var totalAddables = 3;

        if (relicManager.AttemptUseRelic(Relics.RelicEffect.ADDITIONAL_ORB_RELIC_OPTIONS))
            totalAddables++;

        if (relicManager.AttemptUseRelic(Relics.RelicEffect.ADDITIONAL_PEGLIN_CHOICES))
            totalAddables++;

        totalAddables = Mathf.Min(totalAddables, addOrbButtons.Length);

        //Find the first active downbutton
        Button firstPotential = null;
        // If no down button is active, firstPotential stays null and the shown buttons get no down
        // link.
        foreach (var butt in potentialDownButtons)
        {
            if (butt.gameObject.activeInHierarchy)
            {
                firstPotential = butt;
                break;
            }
        }

        //Turn on and initialize as many buttons as we need
        for (var i = 0; i < addOrbButtons.Length; i++)
        {
            var needAButton = i < totalAddables;

            //don't need to test if we went past totalAdds here yet because we want to count past cost possibilities as well
            var totalAddsRemains = i + 1 < totalAddables;
            
            addOrbButtons[i].gameObject.SetActive(needAButton);

            if (needAButton)
            {
                var butt = addOrbButtons[i].GetComponent<Button>();
                var nav = butt.navigation;

                if (i > 0)
                    nav.selectOnLeft = addOrbButtons[i - 1].GetComponent<Button>();

                if (totalAddsRemains && i < addOrbButtons.Length - 1)
                    nav.selectOnRight = addOrbButtons[i + 1].GetComponent<Button>();

                nav.selectOnDown = firstPotential;
                nav.selectOnUp = continueButton;

                butt.navigation = nav;                
            }
        }//for (int i = 0...
        
        //Create the orbs.

        //If we have a seededData try to re-create the seeds
        var addableOrbs = new List<GameObject>();
        // The seeded path replays stored offers and stored rolls so that a reloaded battle
        // reproduces the same choices.
        if (seededBattleData != null)
        {
            //gameplayrng was used to seed orb random offer orbs
            addableOrbs = new List<GameObject>(deckManager.CheckAndUpdateSeededOrbOffers(seededBattleData.postBattleOrbs).Take(totalAddables));
            
            //Repeat the exact same roll procedures here that we use below
            for (var i = 0; i < addableOrbs.Count; i++)
            {
                //first roll uses added
                if (seededBattleData.orbUpgradeRolls[i*2] < (StaticGameData.totalFloorCount - 5) / 100f)
                {
                    var attack = addableOrbs[i].GetComponent<Attack>();
                    if (attack && attack.NextLevelPrefab)
                    {
                        addableOrbs[i] = attack.NextLevelPrefab;

                        // second roll uses extra rolling
                        if (seededBattleData.orbUpgradeRolls[i * 2 + 1] < (StaticGameData.totalFloorCount - 5) / 200f)
                        {
                            attack = addableOrbs[i].GetComponent<Attack>();
                            if (attack && attack.NextLevelPrefab)
                            {
                                addableOrbs[i] = attack.NextLevelPrefab;
                            }
                        }
                    }
                }
            }
        }//If we didn't have a seeded save, do normal seedless generation
        else
        {
            // One pass per option: roll a rarity pool, then an orb from that pool, then its
            // upgrades.
            for (var i = 0; i < totalAddables; i++)
            {
                //Roll for raritycategory
                var orbPool = GetRandomOrbPool();

                //Roll for orb itself
                var orbIndex = Random.Range(0, orbPool.Count);
                // The chosen pool must be non-empty, because Random.Range(0, Count) picks an index
                // from 0 to Count-1.
                var chosenOrb = orbPool[orbIndex];

                //avoid duplicates
                var dupAtt = 0;
                // Re-rolls while the orb is already offered. After 21 re-rolls it logs a warning
                // and keeps the last pick even if it repeats an earlier one.
                while (addableOrbs.Contains(chosenOrb))
                {
                    orbIndex = Random.Range(0, orbPool.Count);
                    chosenOrb = orbPool[orbIndex];

                    dupAtt++;
                    if (dupAtt > 20)
                    {
                        Debug.LogWarning(
                            "While Loop hit max count while trying to avoid duplicate orbs.Possible Orb pool misconfiguration for " +
                            orbPool);
                        break;
                    }
                }

                //Resolve "+"
                if (Random.value < (StaticGameData.totalFloorCount - 5)/100f)
                {
                    var attack = chosenOrb.GetComponent<Attack>();
                    if (attack && attack.NextLevelPrefab)
                    {
                        chosenOrb = attack.NextLevelPrefab;
                        
                        if (Random.value < (StaticGameData.totalFloorCount - 5) / 200f)
                        {
                            attack = chosenOrb.GetComponent<Attack>();
                            if (attack && attack.NextLevelPrefab)
                            {
                                chosenOrb = attack.NextLevelPrefab;
                            }
                        }
                    }
                }                
                
                addableOrbs.Add(chosenOrb);
            }            
        }

        //Initialize orb buttons
        for (var i = 0; i < addableOrbs.Count; i++)
        {
            var chosen = addableOrbs[i];
            // addableOrbs[i] belongs to addOrbButtons[i]. If the seeded list holds fewer offers
            // than buttons, only that many buttons are filled here.
            chosen.GetComponent<Attack>().SoftInit(deckManager, relicManager, cruciballManager, true);
            
            var choiceRef = addOrbButtons[i];
            choiceRef.SpecifiedOrb = chosen;
            choiceRef.upgradeType = UpgradeOption.UpgradeType.INSPECT_NEW_ORB;
        }

        //set initial selected
        if (ControllerInputManager.IsPointerBased)
            _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = addOrbButtons[0].gameObject;
        else
            _rewiredEventSystem.SetSelectedGameObject(addOrbButtons[0].gameObject);
    }
    
    /// <summary>
    /// Random.value lies in [0, 1]. Values of 0.6 or less give the common pool (about 60%), values
    /// up to 0.9 give uncommon (about 30%), and the rest give rare (about 10%).
    /// </summary>
    private List<GameObject> GetRandomOrbPool()
    {
        var roll = Random.value;

        if (roll <= 0.6f) return deckManager.CommonOrbPool;
        if (roll <= 0.9f) return deckManager.UncommonOrbPool;

        return deckManager.RareOrbPool;
    }

    /// <summary>
    /// Each button's price is baseCost plus its orb's PostBattleAddLevelCostMod, and the modifier
    /// is added again under DOUBLE_COINS_AND_PRICES. For example, base 20 with modifier 5 gives 25,
    /// or 30 with the relic; baseCost itself is not doubled here. Buttons with no orb show
    /// baseCost, and null entries or buttons without SimpleCostText are skipped.
    /// </summary>
    public void UpdateOrbAdditionCosts(int baseCost)
    {
        foreach (var button in addOrbButtons)
        {
            if (button)
            {
                var simpleCost = button.GetComponentInChildren<SimpleCostText>();
                if (simpleCost)
                {
                    var totalCost = baseCost;
                    if (button.SpecifiedOrb)
                    {
                        var attack = button.SpecifiedOrb.GetComponent<Attack>();
                        totalCost += attack.PostBattleAddLevelCostMod;

                        if (relicManager.RelicEffectActive(Relics.RelicEffect.DOUBLE_COINS_AND_PRICES))
                        {
                            totalCost += attack.PostBattleAddLevelCostMod;
                        }
                    }

                    simpleCost.SetGold(totalCost);
                }
            }
        }
    }

    /// <summary>
    /// Matches buttons by SpecifiedOrb, so every button offering forOrb is retired. Focus goes to
    /// the left neighbour if it is active, else the right, else the down target; the down target
    /// must be non-null when neither neighbour is active.
    /// </summary>
    public void DisableAddButton(GameObject forOrb)
    {
        foreach (var button in addOrbButtons)
        {
            if (button.gameObject && button.SpecifiedOrb == forOrb)
            {
                //Stash references to navigation for reassignment
                var nav = button.GetComponent<Button>().navigation;

                button.SetOptionInactive();

                var left = nav.selectOnLeft;
                var right = nav.selectOnRight;

                if (left != null && left.gameObject.activeInHierarchy)
                    AssignButtonActive(nav.selectOnLeft.gameObject);
                else if (right != null && right.gameObject.activeInHierarchy)
                    AssignButtonActive(nav.selectOnRight.gameObject);
                else
                    AssignButtonActive(nav.selectOnDown.gameObject);

                // Links the two neighbours to each other so left/right movement skips the retired
                // button. For buttons A, B, C, retiring B links A right to C and C left to A.
                if (left != null && right != null)
                {
                    var leftNav = left.navigation;
                    leftNav.selectOnRight = right;
                    left.navigation = leftNav;
                    
                    var rightNav = right.navigation;
                    rightNav.selectOnLeft = left;
                    right.navigation = rightNav;
                }   

                // Hides every child under the cost text's parent, the cost text included.
                foreach (Transform child in button.GetComponentInChildren<SimpleCostText>().transform.parent)
                {
                    child.gameObject.SetActive(false);
                }
            }
        }
    }

    /// <summary>
    /// Always records the button as LastSelected. Under controller input it also selects the button
    /// and calls Highlight on its ButtonHandleHover, if it has one.
    /// </summary>
    private void AssignButtonActive(GameObject button)
    {
        _rewiredEventSystem.GetComponent<ControllerMenuHookup>().LastSelected = button;

        if (ControllerInputManager.IsPointerBased == false)
        {
            _rewiredEventSystem.SetSelectedGameObject(button);

            var buttonHover = button.GetComponent<ButtonHandleHover>();

            if (buttonHover != null)
                buttonHover.Highlight();
        }
    }
}

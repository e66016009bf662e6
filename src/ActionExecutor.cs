/*
 * Applies a list of state-changing action assets in order, dispatching on each one's reported
 * ActionType and casting it to the matching subclass. Stat changes go straight to the action's
 * FloatVariable. Every deck change goes through the shared DeckManager reference, which must be
 * assigned on this asset before ExecuteActions is called.
 */
using System.Collections.Generic;
using Battle.Attacks;
using UnityEngine;

[CreateAssetMenu(fileName = "ActionExecutor", menuName = "Managers/ActionExecutor")]
public class ActionExecutor : ScriptableObject
{
    /// <summary>
    /// Assigned in the inspector; every deck-related branch below dereferences it.
    /// </summary>
    public DeckManager deckManager;
    public void ExecuteActions(List<ModifyStateAction> actions)
    {
        foreach (ModifyStateAction action in actions)
        {
            switch (action.GetActionType())
            {
                case (ModifyStateAction.ActionType.CHANGE_STAT):
                    // The cast relies on each subclass reporting its own type; an action whose
                    // class does not match yields null and the next line throws.
                    ChangeStatAction changeStatAction = action as ChangeStatAction;
                    changeStatAction.variableToAffect.Add(changeStatAction.amount);
                    break;
                case (ModifyStateAction.ActionType.ADD_BALL):
                    AddBallAction addBall = action as AddBallAction;
                    deckManager.AddOrbToDeck(addBall.ballToAdd);
                    break;
                case (ModifyStateAction.ActionType.REMOVE_BALL):
                    RemoveOrbAction removeOrbAction = action as RemoveOrbAction;
                    // Falls back to random removal whenever no orb is set, so random = false with
                    // a null orbToRemove still removes a random orb.
                    if (removeOrbAction.random || removeOrbAction.orbToRemove == null)
                    {
                        deckManager.RemoveRandomOrbFromDeck();
                    } else
                    {
                        deckManager.RemoveSpecifiedOrbFromDeck(removeOrbAction.orbToRemove);
                    }
                    break;
                case (ModifyStateAction.ActionType.UPGRADE_BALL):
                    UpgradeBallAction upgradeOrb = action as UpgradeBallAction;
                    if (upgradeOrb.BallToUpgrade == null)
                    {
                        deckManager.UpgradeRandomOrb(-1);
                    } else
                    {
                        Attack attack = upgradeOrb.BallToUpgrade.GetComponent<Attack>();
                        
                    }
                    break;
                case (ModifyStateAction.ActionType.OFFER_ORB):
                    OfferOrbAction offerOrbAction = action as OfferOrbAction;
                    // The upgrade happens before the removal; both orbs come from runtime-only
                    // fields, so they must be set on the action before it runs.
                    deckManager.UpgradeSpecificOrb(offerOrbAction.orbToUpgrade);
                    deckManager.RemoveSpecifiedOrbFromDeck(offerOrbAction.orbToRemove);
                    break;
                default:
                    Debug.LogWarning("ACTION TYPE " + action.GetActionType().ToString() + " NOT YET IMPLEMENTED.");
                    break;
            }
        }
    }
    
}

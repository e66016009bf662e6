/*
 * Action asset that removes an orb from the deck; a random orb is removed unless random is false
 * and an orb is set.
 */
using UnityEngine;
	
[CreateAssetMenu(fileName = "New Action", menuName = "Actions/RemoveOrbAction")]
public class RemoveOrbAction : ModifyStateAction
{
    public GameObject orbToRemove;

    public bool random = true;

    public override ActionType GetActionType()
    {
        return ActionType.REMOVE_BALL;
    }
}

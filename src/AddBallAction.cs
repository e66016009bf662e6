/*
 * Action asset that, when executed, adds the referenced ball prefab to the deck through the
 * executor's ADD_BALL branch.
 */
using UnityEngine;
	
[CreateAssetMenu(fileName = "New Action", menuName = "Actions/AddBallAction")]
public class AddBallAction : ModifyStateAction
{
    public GameObject ballToAdd;
    public override ActionType GetActionType()
    {
        return ActionType.ADD_BALL;
    }
}

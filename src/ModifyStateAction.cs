/*
 * Abstract ScriptableObject base for state-changing actions; each subclass reports its kind
 * through GetActionType.
 */
using UnityEngine;
	
public abstract class ModifyStateAction : ScriptableObject
{
    public enum ActionType
    {
        CHANGE_STAT, 
        ADD_BALL, 
        REMOVE_BALL, 
        UPGRADE_BALL,
        OFFER_ORB,
        ADD_RELIC,
    }

    public abstract ActionType GetActionType();
}

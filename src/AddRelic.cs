using Relics;
using UnityEngine;
	
[CreateAssetMenu(fileName = "New Action", menuName = "Actions/AddRelicAction")]
public class AddRelic : ModifyStateAction
{
    /// <summary>
    /// The executor never reads this field or rarity.
    /// </summary>
    [Tooltip("If null, we'll roll one with the given options.")]
    public Relic relic;
    
    [Header("Random Parameters")]
    public RelicRarity rarity;
    /// <summary>
    /// The executor has no case for ADD_RELIC: it warns and goes on with the next action.
    /// </summary>
    public override ActionType GetActionType()
    {
        return ActionType.ADD_RELIC;
    }
}

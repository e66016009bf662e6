using UnityEngine;
using StatusEffect = Battle.StatusEffects.StatusEffect;

namespace Battle.Enemies.Behaviours
{
    /// <summary>  
    /// Applies a set amount of extra attack on every turn equal to its member variable <c>buffInterval</c> as long as there are a set amount of other enemies equal to <c>numAlliesRequired</c>, repeating every <c>buffInterval</c> amount of turns.
    /// </summary>
    public class BuffAlliesBehaviour : MonoBehaviour
    {
        public StatusEffect[] additionalStatuses;

        public int buffAmount = 1;
        public int numAlliesRequired = 2;
        public int buffInterval = 1;
        public bool buffAfterMeleeAttack;
        public int turnsSinceBuff = 0;

        public string animOverride;

        public bool CheckForBuff()
        {
            // Same counter pattern: with buffInterval 1 the buff fires every other check.
            if (turnsSinceBuff >= buffInterval)
            {
                turnsSinceBuff = 0;
                return true;
            }
            else
            {
                turnsSinceBuff += 1;
                return false;
            }
        }
    }
}

/*
 * Grants the enemy Ballwark in proportion to the shield pegs on the board. References are cached
 * in Start.
 */
using Battle.Enemies;
using Battle.StatusEffects;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class GainBallwarkBasedOnShieldPegs : MonoBehaviour
    {
        public int pegToBallwarkMod = 5;
        
        private Enemy _enemy;
        private PegManager _pegManager;
        // Start is called before the first frame update
        void Start()
        {
            _enemy = GetComponent<Enemy>();
            _pegManager = FindObjectOfType<BattleController>().pegManager;
        }

        /// <summary>
        /// References are looked up here too if still unset, so a call before Start works. Example:
        /// 4 shield pegs times 5 gives 20 Ballwark.
        /// </summary>
        public void ApplyBallwarkBasedOnShieldPegs()
        {
            if (_enemy == null)
            {
                _enemy = GetComponent<Enemy>();
            }
            if (_pegManager == null)
            {
                _pegManager = FindObjectOfType<BattleController>().pegManager;
            }
            
            _enemy.ApplyStatusEffect(new StatusEffect(StatusEffectType.Ballwark, _pegManager.CountShieldPegsOnBoard().Item1 * pegToBallwarkMod), true, false);
        }
    }
}

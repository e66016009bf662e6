/*
 * Cycles an enemy through its stances at the end of every turn, starting from initialStanceIndex.
 * On each change it also flips every peg layout alternator in the scene, inactive ones included.
 */
using Battle.Enemies.Behaviours.EnemyStances;
using Battle.PegBehaviour;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class StanceAlternatingBehaviour : MonoBehaviour
    {
        public EnemyStance[] enemyStances;
        public int initialStanceIndex;

        private Enemy _enemy;
        private int _currentStanceIndex;

        private PegLayoutAlternator[] _layoutAlternators;

        private void OnEnable()
        {
            BattleController.OnTurnComplete += ChangeStance;
        }
        
        private void OnDisable()
        {
            BattleController.OnTurnComplete -= ChangeStance;
        }

        void Start()
        {
            _enemy = GetComponent<Enemy>();
            _currentStanceIndex = initialStanceIndex;
            // The first stance is applied with initial set, which skips its change animation.
            enemyStances[initialStanceIndex].ApplyStanceToEnemy(_enemy, initial: true);
            
            _layoutAlternators = FindObjectsOfType<PegLayoutAlternator>(includeInactive:true);
        }

        public void ChangeStance()
        {
            enemyStances[_currentStanceIndex].RemoveStanceOnEnemy(_enemy);
            _currentStanceIndex ++;
            // Wraps back to the first stance, e.g. with two stances the index goes 0, 1, 0.
            if(_currentStanceIndex >= enemyStances.Length) _currentStanceIndex = 0;
            enemyStances[_currentStanceIndex].ApplyStanceToEnemy(_enemy);
            if(_layoutAlternators != null && _layoutAlternators.Length > 0) foreach (var pla in _layoutAlternators) pla.AlternateLayouts();
        }
        
        
    }
}

/*
 * Switches an enemy between stances in reaction to what hit it: a melee stance, one for projectile
 * attacks and one for targeted attacks. Each switch queues a STANCE_CHANGE entry and waits until
 * it is at the front and the enemy is idle. Only then does it swap stances and flip one peg layout
 * alternator. StanceAnimationIsFinished ends the change by clearing CurrentlyActing and removing
 * the front entry. A hit by the attack type whose stance is already active adds bonus pegs
 * instead.
 */
using System.Collections;
using Battle.Enemies.Behaviours.EnemyStances;
using Battle.PegBehaviour;
using PeglinUtils;
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    public class StanceChangingReactiveBehaviour : MonoBehaviour
    {
        [SerializeField] private EnemyStance initialStance;
        [SerializeField] private EnemyStance meleeStance;
        [SerializeField] private EnemyStance hitByProjectileAttackStance;
        [SerializeField] private EnemyStance hitByTargetedAttackStance;

        private BattleController _battleController;
        private Enemy _enemy;
        private EnemyStance _currentStance;
        private PegLayoutAlternator _layoutAlternator;

        void Start()
        {
            _battleController = FindObjectOfType<BattleController>();
            _enemy = GetComponent<Enemy>();

            // Starts in initialStance without the change animation.
            _currentStance = initialStance;
            _currentStance.ApplyStanceToEnemy(_enemy, initial: true);
            // Only one alternator is kept, found even if inactive; it may be absent.
            _layoutAlternator = FindObjectOfType<PegLayoutAlternator>(includeInactive:true);
        }

        public bool ShouldApplyMeleeStance()
        {
            return false;
        }

        public IEnumerator ApplyMeleeStance()
        {
            if (_currentStance != meleeStance)
            {
                // Enqueued first so the wait below can tell when this entry reaches the front.
                _enemy.queuedAnimations.Enqueue(Enemy.AnimationTypes.STANCE_CHANGE);
                float timer = 0;
                // Waits frame by frame until this animation is at the front and the enemy is idle,
                // or the wait times out.
                if (timer <= 300)
                {
                    // Timer counts seconds of frame time, so after 300 s the wait gives up and the
                    // switch goes ahead anyway.
                    while (timer <= 300 && (_enemy.CurrentlyActing || _enemy.queuedAnimations.Peek() != Enemy.AnimationTypes.STANCE_CHANGE))
                    {
                        timer += Time.deltaTime;
                        yield return WaitObjectAllocator.waitForEndOfFrame;
                        if(timer > 300) Debug.LogWarning("State change animation wait timed out");
                    }
                }
                // The old stance is removed before the new one is applied, so stances that write
                // back saved values do so first.
                _currentStance.RemoveStanceOnEnemy(_enemy);
                _currentStance = meleeStance;
                _currentStance.ApplyStanceToEnemy(_enemy);
                // Unlike the hit reactions, the melee switch neither skips the next action nor
                // sets CurrentlyActing.
                if (_layoutAlternator != null) _layoutAlternator.AlternateLayouts();
            }
        }

        public IEnumerator HitByProjectileAttack()
        {
            if (_currentStance != hitByProjectileAttackStance)
            {
                _enemy.queuedAnimations.Enqueue(Enemy.AnimationTypes.STANCE_CHANGE);
                float timer = 0;
                if (timer <= 300)
                {
                    while (timer <= 300 && (_enemy.CurrentlyActing || _enemy.queuedAnimations.Peek() != Enemy.AnimationTypes.STANCE_CHANGE))
                    {
                        timer += Time.deltaTime;
                        yield return WaitObjectAllocator.waitForEndOfFrame;
                        if(timer > 300) Debug.LogWarning("State change animation wait timed out");
                    }
                }
                _currentStance.RemoveStanceOnEnemy(_enemy);
                _currentStance = hitByProjectileAttackStance;
                _currentStance.ApplyStanceToEnemy(_enemy);
                if (_layoutAlternator) _layoutAlternator.AlternateLayouts();
                // After the switch, the enemy loses its next action and stays marked as acting
                // until StanceAnimationIsFinished clears it.
                _enemy.SkipNextAction();
                _enemy.CurrentlyActing = true;
            }
            else
            {
                // Already in this stance: one bonus reset peg and one bonus crit peg are added
                // instead of a switch.
                _battleController.pegManager.CreateBonusSpecialPegs(Peg.PegType.RESET, 1);
                _battleController.pegManager.CreateBonusSpecialPegs(Peg.PegType.CRIT, 1);
            }
        }
        
        public IEnumerator HitByTargetedAttack()
        {
            if (_currentStance != hitByTargetedAttackStance)
            {
                _enemy.queuedAnimations.Enqueue(Enemy.AnimationTypes.STANCE_CHANGE);
                float timer = 0;
                if (timer <= 300)
                {
                    while (timer <= 300 && (_enemy.CurrentlyActing || _enemy.queuedAnimations.Peek() != Enemy.AnimationTypes.STANCE_CHANGE))
                    {
                        timer += Time.deltaTime;
                        yield return WaitObjectAllocator.waitForEndOfFrame;
                        if(timer > 300) Debug.LogWarning("State change animation wait timed out");
                    }
                }
                _currentStance.RemoveStanceOnEnemy(_enemy);
                // Same flow as HitByProjectileAttack, using the targeted stance.
                _currentStance = hitByTargetedAttackStance;
                _currentStance.ApplyStanceToEnemy(_enemy);
                if (_layoutAlternator) _layoutAlternator.AlternateLayouts();
                _enemy.SkipNextAction();
                _enemy.CurrentlyActing = true;
            }
            else
            {
                _battleController.pegManager.CreateBonusSpecialPegs(Peg.PegType.RESET, 1);
                _battleController.pegManager.CreateBonusSpecialPegs(Peg.PegType.CRIT, 1);
            }
        }

        /// <summary>
        /// Pairs with the Enqueue in each switch; with nothing queued it only clears
        /// CurrentlyActing and logs a warning.
        /// </summary>
        public void StanceAnimationIsFinished()
        {
            if (_enemy != null)
            {
                _enemy.CurrentlyActing = false;

                if (_enemy.queuedAnimations.Count > 0)
                {
                    _enemy.queuedAnimations.Dequeue(); //Mark current animation as complete.
                }
                else
                {
                    Debug.LogWarning("Found no animation to dequeue from stance change end");
                }
            }
        }
    }
}

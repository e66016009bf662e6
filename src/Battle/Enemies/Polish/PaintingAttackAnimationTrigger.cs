/*
 * While enabled, listens to the static Enemy.OnEnemyAttack event and fires endAttackTrigger on
 * this object's Animator, but only when the attacker is the Enemy on this same GameObject.
 * Subscribing in OnEnable and unsubscribing in OnDisable keeps the static event from calling a
 * disabled component.
 */
using UnityEngine;

namespace Battle.Enemies.Polish
{
    public class PaintingAttackAnimationTrigger : MonoBehaviour
    {
        private Enemy _painting;
        private Animator _anim;

        public string endAttackTrigger = "end_absorb";

        private void Awake()
        {
            _painting = GetComponent<Enemy>();
            _anim = GetComponent<Animator>();
        }

        void OnEnable()
        {
            Enemy.OnEnemyAttack += TriggerPaintingAttackEnd;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyAttack -= TriggerPaintingAttackEnd;
        }

        void TriggerPaintingAttackEnd(float _damage, bool _melee = true, Enemy enemy = null,
            PlayerHealthController.DamageSource source = PlayerHealthController.DamageSource.UNSPECIFIED)
        {
            if (enemy == _painting)
            {
                _anim.SetTrigger(endAttackTrigger);
            }
        }
    }
}

/*
 * Damages its Enemy by a fixed amount each time any peg of any type activates. It subscribes to
 * the static peg event only while enabled, so a disabled or destroyed component stops receiving
 * it.
 */
using UnityEngine;

namespace Battle.Enemies.Behaviours
{
    [RequireComponent(typeof(Enemy))]
    public class EnemyTakesDamageOnPegActivated : MonoBehaviour
    {
        public float damage = 1f;

        private Enemy _enemy;

        void Awake()
        {
            _enemy = GetComponent<Enemy>();
        }

        private void OnEnable()
        {
            Peg.OnPegActivated += HandlePegActivated;
        }

        private void OnDisable()
        {
            Peg.OnPegActivated -= HandlePegActivated;
        }

        private void HandlePegActivated(Peg.PegType pegtype, Peg peg)
        {
            _enemy.Damage(damage, false, 1f, 1f, false, Enemy.EnemyDamageSource.Unspecified, true);
        }
    }
}

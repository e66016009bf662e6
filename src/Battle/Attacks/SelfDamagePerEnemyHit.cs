/*
 * Hurts the player by selfDamage for each enemy hit reported by the ShotBehavior on the same
 * object, using the first PlayerHealthController found.
 */
using Battle.Enemies;
using UnityEngine;

namespace Battle.Attacks
{
    public class SelfDamagePerEnemyHit : MonoBehaviour
    {
        public int selfDamage;
        private ShotBehavior _shot;
        private PlayerHealthController _healthController;

        private void OnEnable()
        {
            if (_shot == null)
                _shot = GetComponent<ShotBehavior>();
            if (_healthController == null)
                _healthController = FindObjectOfType<PlayerHealthController>();

            // Subscribed on enable and removed on disable, so each enable cycle keeps a single
            // subscription.
            _shot.OnShotHit += DealSelfDamage;
        }

        private void OnDisable()
        {
            _shot.OnShotHit -= DealSelfDamage;
        }

        private void DealSelfDamage(Enemy enemy, ShotBehavior behavior, bool attackfinished)
        {
            // Hits reported with no enemy cost the player nothing.
            if (enemy != null)
            {
                _healthController.DealSelfDamage(selfDamage, true, PlayerHealthController.DamageSource.ORB_SELF);
            }
        }
    }
}

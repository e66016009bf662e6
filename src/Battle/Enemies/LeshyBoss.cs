/*
 * Stationary boss that calls SimpleDamage for damageFromDestroyedVine each time the static
 * bramball-vine event reports a destroyed vine. It listens only between OnEnable and OnDisable, so
 * a disabled boss takes no vine damage.
 */
using Battle.Pachinko.Obstacles;
using UnityEngine;

namespace Battle.Enemies
{
    public class LeshyBoss : StationaryEnemy
    {
        public float damageFromDestroyedVine = 10f;

        protected override void OnEnable()
        {
            base.OnEnable();
            PegBoardBramballVine.OnBramballVineDestroyed += HandleVineDestroyed;
        }

        protected override void OnDisable()
        {
            base.OnDisable();
            // Unsubscribing matters because a static event keeps a reference to this handler until
            // it is removed.
            PegBoardBramballVine.OnBramballVineDestroyed -= HandleVineDestroyed;
        }

        private void HandleVineDestroyed(PegBoardBramballVine vine)
        {
            SimpleDamage(damageFromDestroyedVine);
        }
    }
}

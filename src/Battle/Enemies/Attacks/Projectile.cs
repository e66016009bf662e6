/*
 * Base enemy projectile holding damage and status-effect data; subclasses override Fire to move
 * it. HasHitDestination starts true and subclasses clear it when firing. A projectile that is
 * inactive with the flag set is destroyed from Update or OnDisable, so deactivating one still in
 * flight leaves it alive.
 */
using UnityEngine;
using DG.Tweening;
using Battle.StatusEffects;

namespace Battle.Enemies.Attacks
{
    public class Projectile : MonoBehaviour
    {
        [Tooltip("Used for things like slime goop where it should match the slime.")]
        public bool applyEnemyColour;
        public StatusEffect[] appliedStatusEffects;
        public float statusEffectScaleByTurn;
        public float sfxStartDelay;
        [HideInInspector] public float damage;

        public bool HasHitDestination { get; protected set; } = true;

        public virtual void Fire(Vector3 target, Vector3 projectileStartOffset)
        {
            Debug.LogWarning("Projectile::Fire(): Instantiated base projectile class, only subclasses should be created");
        }

        private void Update()
        {
            if (!gameObject.activeSelf && HasHitDestination)
            {
                Destroy(gameObject);
            }
        }

        private void OnDisable()
        {
            if (!gameObject.activeSelf && HasHitDestination)
            {
                Destroy(gameObject);
            }
        }

        public void CheckForStatusScaling(int numTurns)
        {
            // Adds ceil(statusEffectScaleByTurn * numTurns) to each effect's current intensity,
            // e.g. 0.5 over 3 turns adds 2. Repeated calls keep adding onto the same effect
            // objects.
            if (statusEffectScaleByTurn > 0 && appliedStatusEffects.Length > 0)
            {
                foreach (var s in appliedStatusEffects)
                {
                    s.Intensity += Mathf.CeilToInt(statusEffectScaleByTurn * numTurns);
                }
            }
        }
    }
}

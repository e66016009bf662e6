/*
 * Describes an asset that changes orb GameObjects, with a flags field choosing which changes
 * apply. ApplyStatModificationsToOrb handles only the damage flag. ApplyOtherModificationsToOrb
 * tests the other four independently, so any combination stacks. The rubber fallback and the
 * attack-all change take their material and shot prefab from the baseData asset.
 */
using System;
using System.Collections.Generic;
using Battle.Pachinko.BallBehaviours;
using UnityEngine;

namespace Battle.Attacks.AttackModifications
{
    [CreateAssetMenu(menuName = "Battle/Attack Modifier")]
    public class AttackModifier : ScriptableObject
    {
        /// <summary>
        /// Values are powers of two, so several types combine in one field and each is tested with
        /// HasFlag.
        /// </summary>
        [Flags]
        [Serializable]
        public enum AttackModifierTypes
        {
            NONE = 0x0,
            ADD_STATS = 0x1,
            ADD_RUBBER = 0x2,
            ADD_ATTACK_ALL = 0x4,
            ADD_START_WITH_CRIT = 0x8,
            ADD_MULTIBALL_ON_PREV_FIRED_PATH = 0x10
        }

        [Flags]
        [Serializable]
        public enum AttackModifierPhase
        {
            NONE = 0x0,
            ON_ATTACK = 0x1,
            ON_DISCARD = 0x2
        }

        private const float MAX_BOUNCINESS = 0.99f;
    
        public bool onlyApplyToNextOrbDrawn;
    
        [Header("Modifiers")]
        public AttackModifierTypes modifierTypes;
        public AttackModifierPhase modifierPhase;

        [Header("Modifier Data")]
        public float baseDamageModification;
        public float critDamageModification;
        public List<float> multiballFiredForceMultipliers;

        [Header("BaseData")]
        public BaseAttackModifierData baseData;

        public void ApplyStatModificationsToOrb(GameObject orb)
        {
            if (modifierTypes.HasFlag(AttackModifierTypes.ADD_STATS))
            {
                var attack = orb.GetComponent<Attack>();
                if (attack != null)
                {
                    attack.AddPreviousOrbDamageModifier(baseDamageModification, critDamageModification);
                }
            }
        }

        public void ApplyOtherModificationsToOrb(GameObject orb)
        {
            if (modifierTypes.HasFlag(AttackModifierTypes.ADD_RUBBER))
            {
                ApplyRubberModificationToOrb(orb);    
            }

            if (modifierTypes.HasFlag(AttackModifierTypes.ADD_ATTACK_ALL))
            {
                ApplyAttackAll(orb);
            }

            if (modifierTypes.HasFlag(AttackModifierTypes.ADD_START_WITH_CRIT))
            {
                ApplyStartWithCrit(orb);
            }

            if (modifierTypes.HasFlag(AttackModifierTypes.ADD_MULTIBALL_ON_PREV_FIRED_PATH))
            {
                ApplyMultiballOnPrevPathFired(orb);
            }
        }

        private void ApplyRubberModificationToOrb(GameObject orb)
        {
            var rg = orb.GetComponent<Rigidbody2D>();
            if (rg == null)
            {
                return;
            }

            var mat = rg.sharedMaterial;
            if (mat == null)
            {
                // With no material to build on, the preset rubber material is assigned as is.
                rg.sharedMaterial = baseData.rubberMaterial;
                return;
            }

            // A fresh material is built instead of editing mat, which is shared and would change
            // every other body using it. The boost is 0.05 per started 15 points of missing
            // bounciness: 0.5 gives ceil(50 / 15) = 4 steps, so 0.7, and 0.9 gives 1 step, so
            // 0.95; the cap keeps results at 0.99 or below.
            var newMat = new PhysicsMaterial2D();
            newMat.friction = mat.friction;
            var bouncinessModAmt = Mathf.CeilToInt(((1f - mat.bounciness) * 100f) / 15f) * 0.05f;
            newMat.bounciness = (mat.bounciness + bouncinessModAmt);
            newMat.bounciness = Mathf.Min(newMat.bounciness, MAX_BOUNCINESS);
            
            rg.sharedMaterial = newMat;
        }

        private void ApplyAttackAll(GameObject orb)
        {
            var projAttack = orb.GetComponent<ProjectileAttack>();
            var targAttack = orb.GetComponent<TargetedAttack>();
            // A projectile attack takes precedence, and both of its shot prefabs become the
            // attack-all shot.
            if (projAttack != null)
            {
                projAttack.SetShotPrefab(baseData.attackAllShot, baseData.attackAllShot);
            }
            else if (targAttack != null)
            {
                // A targeted attack is replaced by a side-type AoE with range 99. Its settings are
                // copied before the targeted component is destroyed, and DestroyImmediate removes
                // it at once rather than at frame end. The new component then goes to the attack
                // manager's SwapAttack.
                var aoeAttack = orb.AddComponent<AoeAttack>();
                aoeAttack.aoeType = AoeAttack.AoeType.SIDE;
                aoeAttack.range = 99;
                
                aoeAttack.CopyFromTargetedAttack(targAttack);
                DestroyImmediate(targAttack);
                FindObjectOfType<AttackManager>().SwapAttack(aoeAttack);
            }
        }

        private void ApplyStartWithCrit(GameObject orb)
        {
            orb.AddComponent<ActivateCritOnDraw>();
        }

        private void ApplyMultiballOnPrevPathFired(GameObject orb)
        {
            var multiball = orb.AddComponent<MultiballOnPrevFiredPath>();
            multiball.multiballFireForceMultipliers = multiballFiredForceMultipliers;
        }
    }
}

/*
 * Fires a spell prefab at an enemy and deals the damage computed at fire time when the spell's
 * animation reports a hit. Fire computes damage and picks the normal or crit prefab. SpawnSpell
 * retargets if needed, positions the spell and subscribes to its hit and end delegates.
 * HandleSpellHit applies damage to one target, a column, a splash range or all enemies depending
 * on relics and column flags. Post-attack operations run once per fire, either when the spell ends
 * or when this component is disabled, whichever comes first.
 */
using System;
using Battle;
using Battle.Attacks;
using Battle.Attacks.AttackBehaviours;
using Battle.Attacks.DamageModifiers;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using Relics;
using I2.Loc;
using UnityEngine;
using UnityEngine.Serialization;
using Battle.StatusEffects;

public class TargetedAttack : Attack
{
    [SerializeField] protected GameObject _thunderPrefab;

    [SerializeField] protected GameObject _criticalThunderPrefab;

    [Tooltip("Should we aim at the bottom of the enemy, instead of its center?")]
    public bool verticalAttack;
    [Tooltip("Does this attack hit all enemies in a column?")]
    public bool targetColumn;
    public bool targetColumnOnCrit;
    public GameObject SpellPrefab => _thunderPrefab;
    public GameObject CritPrefab => _criticalThunderPrefab;

    public Vector3 offset = Vector3.zero;

    /// <summary>
    /// Set in Fire and read later by HandleSpellHit. These fields hold the state of the most recent
    /// fire.
    /// </summary>
    protected float _hitDamage;
    protected Battle.Enemies.Enemy _target;
    protected SpellBehavior _spell;
    protected SpellBehavior _critSpell;
    /// <summary>
    /// Drives AttackTargetsVertically, so targetColumnOnCrit only widens the hit after a crit fire.
    /// </summary>
    private bool _lastAttackCrit;
    protected int _critCount;

    /// <summary>
    /// Armed by each Fire and consumed by the first CheckForPostAttackOperations call. This is what
    /// keeps post-attack operations from running twice.
    /// </summary>
    private bool _checkForPostAttackOperations;

    public override void Initialize(Vector2 playerPosition, AttackManager attackManager, RelicManager relicManager, DeckManager deckManager, Cruciball.CruciballManager cruciballManager, PlayerHealthController healthController, Battle.StatusEffects.PlayerStatusEffectController playerStatusEffectController)
    {
        base.Initialize(playerPosition, attackManager, relicManager, deckManager, cruciballManager, healthController, playerStatusEffectController);
    }

    public override void Fire(AttackManager attackManager, Battle.Enemies.Enemy target, float[] dmgValues, float dmgMult, int dmgBonus, int critCount = 0)
    {
        _critCount = critCount;

        _target = target;
        _hitDamage = GetDamage(attackManager, dmgValues, dmgMult, dmgBonus, critCount);
        
        SpellBehavior spell;

        // The crit prefab is used only when the fire both crits and deals positive damage. A crit
        // with 0 damage gets the normal spell.
        if (critCount > 0 && _hitDamage > 0)
        {
            spell =  Instantiate(_criticalThunderPrefab).GetComponent<SpellBehavior>();
            spell.Initialize(attackManager.SfxAudioSource);
            // The spell is kept inactive until SpawnSpell has positioned it, so it does not
            // animate at the prefab's default spot.
            spell.gameObject.SetActive(false);
        }
        else
        {
            spell =  Instantiate(_thunderPrefab).GetComponent<SpellBehavior>();
            spell.Initialize(attackManager.SfxAudioSource);
            spell.gameObject.SetActive(false);
        }

        _checkForPostAttackOperations = true;
        _lastAttackCrit = critCount > 0;

        SpawnSpell(spell, target, critCount);
    }

    protected virtual void SpawnSpell(SpellBehavior spell, Battle.Enemies.Enemy target, int critCount)
    {
        if (_target != null && !_target.gameObject.activeSelf && target != null && !target.gameObject.activeSelf)
        {
            _target = target;
        }
        // If the target is gone or inactive, the TargetingManager picks a new one. If none exists,
        // the attack ends at once. The spell then stays inactive, and the armed flag leaves
        // post-attack operations to OnDisable.
        if (_target == null || !_target.gameObject.activeSelf)
        {
            TargetingManager tm = FindObjectOfType<TargetingManager>();
            if (tm == null)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }
            tm.AutoSelect();
            if (tm.currentTarget == null)
            {
                _attackManager.AttackAnimationEnded();
                return;
            }
            target = tm.currentTarget;
            _target = target;
        }

        // && binds tighter than ||, so column targeting applies when targetColumn is set, or when
        // targetColumnOnCrit is set and this fire crits.
        if (targetColumn || targetColumnOnCrit && critCount > 0)
        {
            Battle.Enemies.TargetingUI tarUI = target.GetComponentInChildren<Battle.Enemies.TargetingUI>();
            if (tarUI != null)
            {
                Vector2 startOffset = tarUI.transform.position;
                
                // Casts up to 5 units down from the targeting UI onto the Obstacles layer. The
                // spell sits at the hit point, or at the enemy's own y if nothing is hit.
                RaycastHit2D hitResult = Physics2D.Raycast(startOffset, Vector2.down, 5f, LayerMask.GetMask("Obstacles"));
                startOffset.y = hitResult.collider == null ? target.transform.position.y : hitResult.point.y;

                spell.gameObject.transform.position = startOffset;
            }
            else
            {
                Debug.LogWarning("Targeting UI null for enemy: " + target.name);
            }
        }
        else if (verticalAttack)
        {
            Battle.Enemies.TargetingUI tarUI = target.GetComponentInChildren<Battle.Enemies.TargetingUI>();
            if (tarUI != null)
            {
                Vector2 startOffset = tarUI.transform.position;
                startOffset.y = target.transform.position.y;

                spell.gameObject.transform.position = startOffset;
            }
            else
            {
                Debug.LogWarning("Targeting UI null for enemy: " + target.name);
            }
        }
        else
        {
            // The search includes inactive children here, unlike the other branches, and this
            // branch has no null check.
            spell.gameObject.transform.position = target.GetComponentInChildren<Battle.Enemies.TargetingUI>(true).transform.position;
        }

        // The configured offset is added after every placement branch.
        spell.gameObject.transform.position += offset;

        spell.gameObject.SetActive(true);

        // The handlers are attached on every spawn. Each spell is destroyed when it ends, so
        // subscriptions do not pile up.
        spell.OnSpellHit += HandleSpellHit;
        spell.OnSpellEnded += HandleSpellEnded;
    }

    private void HandleSpellHit()
    {
        // The hit is ignored if the target died or was deactivated after the spell was launched.
        if (_target == null || !_target.gameObject.activeSelf)
            return;

        // If the hit-all relic is used, the splash relic is not attempted, because ||
        // short-circuits.
        bool allAffected = _relicManager.AttemptUseRelic(RelicEffect.TARGETED_ATTACKS_HIT_ALL);

        if (allAffected || _relicManager.AttemptUseRelic(RelicEffect.SPLASH_EFFECT_ON_TARGETED_ATTACKS))
        {
            var slot = _attackManager.enemyManager.GetSlotForEnemy(_target);

            // Ground and stationary slots are treated as one row for splash.
            if (slot is EnemyManager.SlotType.GROUND or EnemyManager.SlotType.STATIONARY)
                slot |= EnemyManager.SlotType.GROUND | EnemyManager.SlotType.STATIONARY;

            // A vertical attack also splashes into the other row: ground reaches flying, and
            // flying reaches ground and stationary.
            if (AttackTargetsVertically() && slot.HasFlag(EnemyManager.SlotType.GROUND))
                slot |= EnemyManager.SlotType.FLYING;
            else if (AttackTargetsVertically() && slot.HasFlag(EnemyManager.SlotType.FLYING))
                slot |= EnemyManager.SlotType.GROUND | EnemyManager.SlotType.STATIONARY;

            // Hit-all asks for unlimited splash targets across every slot type. A plain splash
            // reaches 1 target.
            int numberOfSplashTargets = allAffected ? Int32.MaxValue : 1;
            slot = allAffected ? EnemyManager.SlotType.GROUND | EnemyManager.SlotType.FLYING | EnemyManager.SlotType.STATIONARY : slot;

            foreach (var enemy in _attackManager.enemyManager.GetSplashRangeEnemies(_target, numberOfSplashTargets, AoeAttack.AoeType.SIDE, slot))
            {
                if (enemy != null)
                {
                    DealHitDamageToEnemy(enemy, _critCount);
                }
            }
        }
        else
        {
            // Without relics, a vertical attack also hits every other enemy whose x is within 0.4
            // of the target's.
            if (AttackTargetsVertically())
            {
                foreach (var enemy in _attackManager.enemyManager.Enemies)
                {
                    if (enemy != _target && Mathf.Abs(enemy.transform.position.x - _target.transform.position.x) < .4f)
                    {
                        DealHitDamageToEnemy(enemy, _critCount);
                    }
                }
            }
            DealHitDamageToEnemy(_target, _critCount);
        }
    }

    private void OnDisable()
    {
        CheckForPostAttackOperations();
    }

    /// <summary>
    /// Called from both HandleSpellEnded and OnDisable. The flag makes the first call the only one
    /// that runs the operations.
    /// </summary>
    private void CheckForPostAttackOperations()
    {
        if (_checkForPostAttackOperations)
        {
            _checkForPostAttackOperations = false;
            CallPostAttackOperations();
        }
    }

    private void CallPostAttackOperations()
    {
        // Every PostAttackOperation on this GameObject is notified, in the order GetComponents
        // returns them.
        PostAttackOperation[] postAttackOps = GetComponents<PostAttackOperation>();

        if (postAttackOps != null && postAttackOps.Length != 0)
        {
            foreach (PostAttackOperation postAttackOp in postAttackOps)
            {
                postAttackOp.HandleAttackFinished(_playerStatusEffectController);
            }
        }
    }

    public bool AttackTargetsVertically()
    {
        return targetColumn || (targetColumnOnCrit && _lastAttackCrit);
    }

    private void DealHitDamageToEnemy(Battle.Enemies.Enemy enemy, int critCount)
    {
        // Each enemy's own spell damage modifier is applied on top of the damage computed at fire
        // time.
        var dmgMod = GetDamageMod(enemy.spellAttackDamageMod);
        
        enemy.DealTargetedAttackDamage(_hitDamage, dmgMod, critCount);

        IAffectEnemyOnHit[] affectEnemyOnHits = GetComponents<IAffectEnemyOnHit>();
        if (affectEnemyOnHits != null && affectEnemyOnHits.Length != 0)
        {
            foreach (IAffectEnemyOnHit behaviour in affectEnemyOnHits)
            {
                behaviour.AffectEnemy(enemy, _relicManager, _critCount);
            }
        }

        foreach (StatusEffect effect in GetStatusEffects(_critCount))
        {
            // Effects of type None are skipped, so placeholder entries apply nothing.
            if(effect.EffectType != StatusEffectType.None)
            {
                enemy.ApplyStatusEffect(effect, true, false);
            }
        }

        // Called once per damaged enemy, so a splash or column hit waits on each victim's
        // animation.
        _attackManager.WaitForEnemyDamageAnimationToEnd(enemy);
    }

    private void HandleSpellEnded()
    {
        // Post-attack operations run before the attack manager is told the animation ended.
        CheckForPostAttackOperations();
        _attackManager.AttackAnimationEnded();
    }
}

/*
 * Tracks which enemy the player is aiming at. Targets come from clicks on enemies or their info
 * icons, from left/right input that cycles by screen position, and from AutoSelect, which picks
 * the enemy nearest the player on X. Initialize must supply the enemy and relic managers before
 * Start reads the enemy list. Relic effects on peg hits and healing, plus the static damage
 * request, hit the current target. They auto-select a new target when it is missing or dead.
 * Firing a shot turns off manual targeting until SetTargetingStatus turns it back on.
 */
using System.Collections.Generic;
using Battle.Enemies;
using Rewired;
using Relics;
using UnityEngine;

namespace Battle{
public class TargetingManager : MonoBehaviour{
    public delegate void DamageTargetedEnemyRequest(float damage);
    public delegate void TargetsSet(List<Battle.Enemies.Enemy> targets);

    public static TargetsSet OnTargetsSet;
    /// <summary>
    /// Static entry point that other code uses to damage the current target while this manager is
    /// enabled.
    /// </summary>
    public static DamageTargetedEnemyRequest OnDamageTargetedEnemy;

    // Public
    public Enemy currentTarget => _target;

    public bool canTarget => _canTarget;

    // Private
    private bool _canTarget;
    private Enemy _target;
    private Vector2 _playerPosition;
    private TargetingType _targetingType;
    private EnemyManager _enemyManager;
    private RelicManager _relicManager;
    private Player _player;
    
    void OnEnable(){
        Battle.Enemies.Enemy.OnEnemyClicked += AttemptSetEnemyAsTarget;
        EnemyInfoElement.OnEnemyInfoElementClicked += AttemptSetEnemyAsTarget;
        PachinkoBall.OnShotFired += StopTargetingOnFire;
        Peg.OnPegActivated += HandlePegActivated;
        PlayerHealthController.OnPlayerHealed += HandlePlayerHealed;

        OnDamageTargetedEnemy += ExternalDamageTargetedRequest;
    }

    void OnDisable(){
        Battle.Enemies.Enemy.OnEnemyClicked -= AttemptSetEnemyAsTarget;
        EnemyInfoElement.OnEnemyInfoElementClicked -= AttemptSetEnemyAsTarget;
        PachinkoBall.OnShotFired -= StopTargetingOnFire;
        Peg.OnPegActivated -= HandlePegActivated;
        PlayerHealthController.OnPlayerHealed -= HandlePlayerHealed;

        OnDamageTargetedEnemy -= ExternalDamageTargetedRequest;
    }

    void Start(){
        // Removing a handler before adding it again means it is never attached twice, even though
        // OnEnable already added it.
        EnemyInfoElement.OnEnemyInfoElementClicked -= AttemptSetEnemyAsTarget;
        Battle.Enemies.Enemy.OnEnemyClicked -= AttemptSetEnemyAsTarget;
        PachinkoBall.OnShotFired -= StopTargetingOnFire;
        EnemyInfoElement.OnEnemyInfoElementClicked += AttemptSetEnemyAsTarget;
        Battle.Enemies.Enemy.OnEnemyClicked += AttemptSetEnemyAsTarget;
        PachinkoBall.OnShotFired += StopTargetingOnFire;

        _player = ReInput.players.GetPlayer(0);

        // The first target-locked enemy in list order ends the search as the target. Before that,
        // each targetByDefault enemy replaces the previous one.
        foreach(Enemy enemy in _enemyManager.Enemies){
            if(enemy.targetLock){
                SetEnemyAsTarget(enemy, true);
                return;
            }
            if(enemy.targetByDefault){
                SetEnemyAsTarget(enemy, true);
            }
        }
    }

    public void Initialize(EnemyManager enemyManager, RelicManager relicManager, Vector3 playerPosition){
        _enemyManager = enemyManager;
        _relicManager = relicManager;
        _playerPosition = playerPosition;
    }

    void Update(){
        if(!canTarget){
            return;
        }

        if(_player.GetButtonDown("TargetLeft")){
            // With no target, either direction starts at the enemy nearest the player.
            Enemy newTarget = _target == null ? GetClosestEnemy() : GetNextEnemy(_target, false);
            if(newTarget != null){
                SetEnemyAsTarget(newTarget);
            }
        } else if(_player.GetButtonDown("TargetRight")){
            Enemy newTarget = _target == null ? GetClosestEnemy() : GetNextEnemy(_target);
            if(newTarget != null){
                SetEnemyAsTarget(newTarget);
            }
        }
    }

    void HandlePegActivated(Peg.PegType pegType, Peg peg){
        // Each relic is tried on its own, so with both a single peg hit deals 1 damage twice.
        if(_relicManager.AttemptUseRelic(RelicEffect.DAMAGE_TARGETED_PEG_HITS)){
            AttemptDamageTargetedEnemy(1f);
        }
        if(_relicManager.AttemptUseRelic(RelicEffect.LIFESTEAL_PEG_HITS)){
            if(AttemptDamageTargetedEnemy(1)){
                PlayerHealthController.OnExternalHealRequested?.Invoke(1);
            }
        }
    }

    void HandlePlayerHealed(float healAmount){
        if(healAmount > 0 && _relicManager.AttemptUseRelic(RelicEffect.DAMAGE_TARGETED_ON_HEAL)){
            // For example, a heal of 2.5 requests 7.5, which is floored to 7.
            AttemptDamageTargetedEnemy(healAmount * 3);
        }
    }

    void ExternalDamageTargetedRequest(float damage){
        AttemptDamageTargetedEnemy(damage);
    }

    bool AttemptDamageTargetedEnemy(float damage){
        // Fractions are dropped, so 0.9 becomes 0.
        damage = Mathf.FloorToInt(damage);
        if(_target == null){
            // Tries to replace a missing or dead target and gives up if the target is still null
            // afterwards.
            AutoSelect();
            if(_target == null){
                return false;
            }
        }
        if(_target.CurrentHealth <= 0){
            AutoSelect();
            if(_target == null){
                return false;
            }
        }

        _target.Damage(damage, false, 0.25f, 1f, false);
        // Only health of exactly zero clears the target here.
        if(_target.CurrentHealth == 0){
            ClearTarget();
        }
        return true;
    }

    void ClearTarget(){
        if(_target != null){
            _target.ToggleTargetedUI(false);
            _target = null;
        }
    }

    public void AutoSelect(){
        // With no target, spell mode or a board with only flying enemies picks the nearest enemy.
        // With a target in those same cases, it is replaced only if its object is inactive.
        // Otherwise a missing or dead target is replaced. Selection is forced, so it runs even
        // while manual targeting is off. If no enemy qualifies, the target becomes null.
        if(_targetingType == TargetingType.SPELL && _target == null || _target == null && _enemyManager.FlyingEnemyCount > 0 && _enemyManager.GroundEnemyCount == 0){
                SetEnemyAsTarget(GetClosestEnemy(), true);
        } else if((_target != null && _targetingType == TargetingType.SPELL) || (_target != null && _enemyManager.FlyingEnemyCount > 0 && _enemyManager.GroundEnemyCount == 0)){
            if(_target == null || !currentTarget.gameObject.activeSelf){
                ClearTarget();
                SetEnemyAsTarget(GetClosestEnemy(), true);
            }
        } else if(_target == null || _target.CurrentHealth <= 0){
            SetEnemyAsTarget(GetClosestEnemy(), true);
        }
    }

    public void SetTargetingStatus(bool canTarget, TargetingType targetingType){
        _canTarget = canTarget;
        _targetingType = targetingType;
        AutoSelect();
    }

    public void AttemptSetEnemyAsTarget(Battle.Enemies.Enemy enemy){
        SetEnemyAsTarget(enemy);
    }

    public void SetEnemyAsTarget(Battle.Enemies.Enemy enemy, bool force = false){
        // force lets code choose a target while player input is off.
        if(!canTarget && !force){
            return;
        }
        // Not even force replaces a locked target; its lock marker shakes instead. Passing null
        // clears an unlocked target.
        if(_target != null && _target.targetLock){
            _target.ShakeLockedTargetUI();
            return;
        }
        ClearTarget();
        if(enemy != null){
            _target = enemy;
            enemy.ToggleTargetedUI(true);
        }
    }

    void StopTargetingOnFire(Vector2 vector){
        _canTarget = false;
    }

    /// <summary>
    /// Ranks enemies by horizontal distance from the player in three passes. First come living,
    /// targetable, auto-targetable enemies that have targetLock, then any such enemy. Only when
    /// every enemy ignores auto-targeting does it take any living, targetable one. Ties keep the
    /// earlier enemy. Example: player at x=0 with enemies at 3 and -2 gives -2.
    /// </summary>
    Battle.Enemies.Enemy GetClosestEnemy(){
        Battle.Enemies.Enemy target = null;

        // Find target of first priority
        foreach(Battle.Enemies.Enemy enemy in _enemyManager.Enemies){
            if(enemy.CurrentHealth <= 0 || enemy.untargetable || enemy.ignoreAutoTarget || !enemy.targetLock) continue;

            if(target == null || Mathf.Abs(enemy.transform.position.x - _playerPosition.x) < Mathf.Abs(target.transform.position.x - _playerPosition.x)){
                target = enemy;
            }
        }
        if(target != null) return target;

        // Find target of second priority
        foreach(Battle.Enemies.Enemy enemy in _enemyManager.Enemies){
            if(enemy.CurrentHealth <= 0 || enemy.untargetable || enemy.ignoreAutoTarget) continue;

            if(target == null || Mathf.Abs(enemy.transform.position.x - _playerPosition.x) < Mathf.Abs(target.transform.position.x - _playerPosition.x)){
                target = enemy;
            }
        }
        if(target != null) return target;

        // Only hit ignoreAutotarget enemies when there is no enemy available
        bool hasOnlyIgnoreTargetEnemies = true;
        // An empty list also leaves the flag true, and the last loop then returns null.
        foreach(Battle.Enemies.Enemy enemy in _enemyManager.Enemies){
            if(!enemy.ignoreAutoTarget){
                hasOnlyIgnoreTargetEnemies = false;
                break;
            }
        }

        if(hasOnlyIgnoreTargetEnemies){
            foreach(Battle.Enemies.Enemy enemy in _enemyManager.Enemies){
                if(enemy.CurrentHealth <= 0 || enemy.untargetable) continue;

                if(target == null || Mathf.Abs(enemy.transform.position.x - _playerPosition.x) < Mathf.Abs(target.transform.position.x - _playerPosition.x)){
                    target = enemy;
                }
            }
        }

        return target;
    }

    Battle.Enemies.Enemy GetNextEnemy(Battle.Enemies.Enemy targetEnemy, bool toTheRight = true){
        Battle.Enemies.Enemy target = null;
        foreach(Battle.Enemies.Enemy enemy in _enemyManager.Enemies){
            // Only the current target and untargetable enemies are skipped; health is not checked.
            if(enemy == targetEnemy || enemy.untargetable) continue;

            if(target == null){
                target = enemy;
                continue;
            }

            // Keeps whichever comes sooner in the sweep, so after the loop this is the next enemy
            // in wrap-around order.
            target = CompareEnemiesForPosition(targetEnemy, enemy, target, toTheRight);
        }
        return target;
    }

    /// <summary>
    /// Returns whichever of a and b comes first when sweeping from target in one direction and
    /// wrapping around. Positions already passed are pushed a full lap of 20 further along X.
    /// Example going right from x=0: a at 3 stays 3, b at -2 becomes 18, so a is returned.
    /// </summary>
    Battle.Enemies.Enemy CompareEnemiesForPosition(Battle.Enemies.Enemy target, Battle.Enemies.Enemy a, Battle.Enemies.Enemy b, bool toTheRight = true){
        float basePosX = target.transform.position.x;
        float basePosY = target.transform.position.y;
        
        float aPosX = a.transform.position.x;
        float aPosY = a.transform.position.y;
        
        float bPosX = b.transform.position.x;
        float bPosY = b.transform.position.y;

        // Wrapped positions rank after unwrapped ones only while enemies lie within 20 units of
        // target on X.
        float fullnessValue = 20;

        if(toTheRight){
            // Shift the X positions
            if(aPosX < basePosX){
                aPosX += fullnessValue;
            } else if(Mathf.Approximately(aPosX, basePosX)){
                // At the same X, going right, a higher enemy counts as already passed, so the
                // sweep goes down a column before moving right.
                if(aPosY > basePosY){
                    aPosX += fullnessValue;
                }
            }
            if(bPosX < basePosX){
                bPosX += fullnessValue;
            } else if(Mathf.Approximately(bPosX, basePosX)){
                if(bPosY > basePosY){
                    bPosX += fullnessValue;
                }
            }

            // Compare x positions
            if(Mathf.Approximately(aPosX, bPosX)){
                // In the same column, the higher of the two is the nearest one below target.
                if(aPosY > bPosY){
                    return a;
                } else {
                    return b;
                }
            } else if(aPosX < bPosX){
                return a;
            } else {
                return b;
            }
        } else {
            // Shift the X positions
            if(aPosX > basePosX){
                // Mirror of the rightward case: enemies to the right, or level with target and
                // lower, wrap. The sweep climbs a column before moving left.
                aPosX -= fullnessValue;
            } else if(Mathf.Approximately(aPosX, basePosX)){
                if(aPosY < basePosY){
                    aPosX -= fullnessValue;
                }
            }
            if(bPosX > basePosX){
                bPosX -= fullnessValue;
            } else if(Mathf.Approximately(bPosX, basePosX)){
                if(bPosY < basePosY){
                    bPosX -= fullnessValue;
                }
            }

            // Compare x positions
            if(Mathf.Approximately(aPosX, bPosX)){
                if(aPosY < bPosY){
                    return a;
                } else {
                    return b;
                }
            } else if(aPosX > bPosX){
                return a;
            } else {
                return b;
            }
        }
    }

    public void RemoveDeadEnemyFromTargets(Battle.Enemies.Enemy enemy){
        if(_target == enemy){
            ClearTarget();
        }
    }
}
}

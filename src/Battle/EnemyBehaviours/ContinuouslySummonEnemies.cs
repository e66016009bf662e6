/*
 * Lets an enemy keep a set of flying slots filled with summoned enemies. Each slot's state lives
 * in _summonedEnemyData, where a kill (heard through the static Enemy.OnEnemyDestroyed event)
 * starts a countdown. DoPreMoveTurnAction must run each round before ConditionsMet and TakeAction,
 * because it advances the countdowns and builds the list of slots that are due. TakeAction then
 * flies to each due slot, plays the summon animation and spawns a random enemy there, up to
 * maxSummonsPerRound, before returning home.
 */
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using DG.Tweening;
using UnityEngine;

namespace Battle.EnemyBehaviours
{
    public class ContinuouslySummonEnemies : AlternateEnemyAction
    {
        public Enemy[] enemiesToSpawn;
        public List<int> slotsToSpawnIn;
        public int roundsFromDeathToRespawn = 3;
        public int maxSummonsPerRound = 1;
        [Space(15f)]
        public Vector3 summonPositionOffset;
        public string moveToSummonPositionAnimationTrigger = "flaotMoves";
        public float moveToSummonPosMoveTime = 0.6f;
        public string summonAnimationTrigger = "summon";
        public float timeBetweenSummonAnimations = 0.4f;
    
        /// <summary>
        /// Keyed by slot number, holding one entry for each slot in slotsToSpawnIn.
        /// </summary>
        private Dictionary<int, SummonedEnemyRespawnData> _summonedEnemyData = new Dictionary<int, SummonedEnemyRespawnData>();
        private List<int> _slotsToSpawnInThisTurn = new List<int>();
        /// <summary>
        /// Captured in Awake; every summon run ends by moving back to this spot.
        /// </summary>
        private Vector3 _homePostion;
        private Animator _anim;

        private class SummonedEnemyRespawnData
        {
            public Enemy enemy;
            public int slot;
            public bool isDead;
            public int roundsUntilRespawn;

            public SummonedEnemyRespawnData(Enemy Enemy, int Slot, bool IsDead, int RoundsUntilRespawn)
            {
                enemy = Enemy;
                slot = Slot;
                isDead = IsDead;
                roundsUntilRespawn = RoundsUntilRespawn;
            }
        }
        
        protected override void Awake()
        {
            base.Awake();
            _homePostion = _enemy.transform.position;
            _anim = GetComponent<Animator>();
            // The comparer returns the sign of x - y, which sorts in ascending order: [3, 1, 2]
            // becomes [1, 2, 3].
            slotsToSpawnIn.Sort(delegate(int x, int y){return (int)Mathf.Sign(x - y);});
        }

        private void Start()
        {
            // Each slot may appear only once, since Dictionary.Add throws on a duplicate key. An
            // empty slot starts as dead with 0 rounds left, so the first DoPreMoveTurnAction takes
            // it to -1 and queues it at once.
            foreach (var slot in slotsToSpawnIn)
            {
                var respawnEnemy = _enemy.enemyManager.GetFlyingEnemyAtSlot(slot);
                _summonedEnemyData.Add(slot, new SummonedEnemyRespawnData(respawnEnemy, slot, respawnEnemy == null, 0));
            }
        }

        private void OnEnable()
        {
            Enemy.OnEnemyDestroyed += OnEnemyKilled;
        }

        private void OnDisable()
        {
            Enemy.OnEnemyDestroyed -= OnEnemyKilled;
        }

        /// <summary>
        /// Example with roundsFromDeathToRespawn 3: a kill sets 3, and the next three calls give 2,
        /// 1 and 0, so the slot is queued on the third. A dead slot is queued again every round
        /// until a summon succeeds.
        /// </summary>
        public void DoPreMoveTurnAction()
        {
            _slotsToSpawnInThisTurn.Clear();
            foreach (var respawnEnemyData in _summonedEnemyData.Values)
            {
                if (respawnEnemyData.isDead)
                {
                    respawnEnemyData.roundsUntilRespawn--;
                    if (respawnEnemyData.roundsUntilRespawn <= 0)
                    {
                        _slotsToSpawnInThisTurn.Add(respawnEnemyData.slot);
                    }
                }
            }
        }

        private void OnEnemyKilled(Enemy killedEnemy)
        {
            // Only the first entry holding the killed enemy is marked dead. Kills of enemies this
            // component didn't track are ignored.
            foreach (var respawnEnemyData in _summonedEnemyData.Values)
            {
                if (respawnEnemyData.enemy != null && killedEnemy == respawnEnemyData.enemy)
                {
                    respawnEnemyData.isDead = true;
                    respawnEnemyData.roundsUntilRespawn = roundsFromDeathToRespawn;
                    return;
                }
            }
        }

        public override bool ConditionsMet()
        {
            // Thorned blocks summoning even when slots are due.
            return !_enemy.HasEffect(StatusEffects.StatusEffectType.Thorned) && _slotsToSpawnInThisTurn.Count > 0;
        }

        public override IEnumerator TakeAction(Vector3 target)
        {
            // CurrentlyActing stays true through every summon and the flight home.
            _enemy.CurrentlyActing = true;
            int numSummoned = 0;
            foreach (var slotToSpawnIn in _slotsToSpawnInThisTurn)
            {
                // The slots beyond maxSummonsPerRound stay in the list; they are rebuilt by the
                // next DoPreMoveTurnAction.
                if (numSummoned >= maxSummonsPerRound)
                    break;
                _anim.SetTrigger(moveToSummonPositionAnimationTrigger);
                yield return _enemy.transform.DOMove(_enemy.enemyManager.GetSpawnPointForFlyingSlot(slotToSpawnIn) + summonPositionOffset, moveToSummonPosMoveTime).WaitForCompletion();

                _anim.SetTrigger(summonAnimationTrigger);
                // Waiting one frame lets the Animator enter the summon state before its length is
                // read. The loop then holds until that much time has passed.
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                var timer = 0f;
                var stateInfo = _anim.GetCurrentAnimatorStateInfo(0);
                while (timer <= stateInfo.length)
                {
                    timer += Time.deltaTime;
                    yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
                }
                // Started without waiting, so the spawn happens in parallel with the pause and the
                // next summon.
                StartCoroutine(InstantiateEnemy(slotToSpawnIn));
                
                yield return new WaitForSeconds(timeBetweenSummonAnimations);
                numSummoned++;
            }
            yield return _enemy.transform.DOMove(_homePostion, moveToSummonPosMoveTime).WaitForCompletion();
            _enemy.CurrentlyActing = false;
        }

        /// <summary>
        /// Does nothing for a negative or occupied slot. The entry then stays dead and is queued
        /// again next round.
        /// </summary>
        private IEnumerator InstantiateEnemy(int slot)
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            if (slot > -1 && _enemy.enemyManager.IsFlyingSlotClear(slot))
            {
                var pos = _enemy.enemyManager.GetSpawnPointForFlyingSlot(slot);
                var enemy = enemiesToSpawn[Random.Range(0, enemiesToSpawn.Length)];
                var newEnemy = Instantiate(enemy, pos, Quaternion.identity).GetComponent<Enemy>();
                // The new enemy gets the summoner's status-effect data, enemy manager and relic
                // manager.
                newEnemy.Initialize(_enemy.GetComponentInChildren<StatusEffects.StatusEffectIconManager>().EffectData, _enemy.enemyManager, _enemy.relicManager, enemy.name);
                _enemy.enemyManager.AddEnemy(newEnemy, slot, true);
                _summonedEnemyData[slot].enemy = newEnemy;
                _summonedEnemyData[slot].slot = slot;
                _summonedEnemyData[slot].isDead = false;
                // isDead false stops the countdown until this enemy is killed and OnEnemyKilled
                // resets it.
                _summonedEnemyData[slot].roundsUntilRespawn = -1;

                Spawner.OnAdditionalEnemySpawned?.Invoke(newEnemy);
            }
        }
    }
}

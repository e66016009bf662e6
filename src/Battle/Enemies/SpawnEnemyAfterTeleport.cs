/*
 * Works alongside a TeleportEnemy on the same object, spawning an instance of enemyToSpawn into
 * the ground slot the teleporter reports each time it teleports forward or back. The spawn waits
 * until the end of the frame and happens only if the slot index is valid and the slot is clear.
 * The new enemy is initialized with the teleporter's status-effect data, managers and the prefab's
 * name. It is then added to the manager at that slot and announced through
 * Spawner.OnAdditionalEnemySpawned.
 */
namespace Battle.Enemies
{
    using System.Collections;
    using PeglinUtils;
    using UnityEngine;
    using Battle.StatusEffects;

    [RequireComponent(typeof(TeleportEnemy))]
    public class SpawnEnemyAfterTeleport : MonoBehaviour
    {
        public Enemy enemyToSpawn;

        private TeleportEnemy _teleportEnemy;

        private void Awake()
        {
            _teleportEnemy = GetComponent<TeleportEnemy>();
        }

        private void OnEnable()
        {
            // Awake runs before OnEnable on the same object, so _teleportEnemy is already set
            // here.
            _teleportEnemy.TeleportingForward += EnemyTeleported;
            _teleportEnemy.TeleportingBack += EnemyTeleported;
        }

        private void OnDisable()
        {
            _teleportEnemy.TeleportingForward -= EnemyTeleported;
            _teleportEnemy.TeleportingBack -= EnemyTeleported;
        }

        private void EnemyTeleported(int slot)
        {
            StartCoroutine(InstantiateEnemy(slot));
        }

        private IEnumerator InstantiateEnemy(int slot)
        {
            // Deferred to the end of the frame, so the clear-slot check sees the slot state after
            // this frame's updates.
            yield return WaitObjectAllocator.waitForEndOfFrame;

            // A negative slot or an occupied slot means nothing is spawned.
            if (slot > -1 && _teleportEnemy.enemyManager.IsGroundSlotClear(slot))
            {
                Vector3 spawnPos = _teleportEnemy.enemyManager.GetSpawnPointForGroundSlot(slot);
                GameObject enemyObject = Instantiate(enemyToSpawn, spawnPos, Quaternion.identity).GetComponent<Enemy>().gameObject;

                Enemy newEnemy = enemyObject.GetComponent<Enemy>();
                newEnemy.Initialize(_teleportEnemy.GetComponentInChildren<StatusEffectIconManager>().EffectData, _teleportEnemy.enemyManager, _teleportEnemy.relicManager, enemyToSpawn.name);
                _teleportEnemy.enemyManager.AddEnemy(newEnemy, slot, false);
                Spawner.OnAdditionalEnemySpawned?.Invoke(newEnemy);
            }
        }
    }
}

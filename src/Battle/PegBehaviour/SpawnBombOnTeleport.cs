/*
 * Places a bomb on the pegboard each time the attached TeleportEnemy raises TeleportingBack. It
 * starts at a random PegSpawnPosition, walks the array with wrap-around, and uses the first
 * position without an active Bomb child. An inactive bomb found there is revived; otherwise a new
 * one is created. The bomb scales up from zero, after which the prediction simulation is asked to
 * refresh.
 */
using System;
using DG.Tweening;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class SpawnBombOnTeleport : MonoBehaviour
    {
        [SerializeField]
        private Bomb _bombPrefab;
        public float lerpAnimTime = 0.65f;

        private PegSpawnPosition[] possibleSpawnPositions;
        private TeleportEnemy _teleportEnemy;

        private void Awake()
        {
            _teleportEnemy = GetComponent<TeleportEnemy>();
        }

        private void Start()
        {
            possibleSpawnPositions = FindObjectsOfType<PegSpawnPosition>();
        }

        private void OnEnable()
        {
            // Uses _teleportEnemy cached in Awake, which runs before OnEnable.
            _teleportEnemy.TeleportingBack += CheckForBombSpawn;
        }

        private void OnDisable()
        {
            _teleportEnemy.TeleportingBack -= CheckForBombSpawn;
        }

        private void CheckForBombSpawn(int slot)
        {
            //Select random pos
            int randStart = UnityEngine.Random.Range(0, possibleSpawnPositions.Length);
            //Check both sides for a free spot

            for (int i = 0; i < possibleSpawnPositions.Length; i++)
            {
                int pos = (randStart + i) % possibleSpawnPositions.Length;
                
                PegSpawnPosition spawnPos = possibleSpawnPositions[pos];

                // GetComponentsInChildren skips inactive objects by default, so a hidden bomb
                // still counts as a free spot and is revived below.
                if (spawnPos.GetComponentsInChildren<Bomb>().Length == 0)
                {
                    Bomb bomb = spawnPos.GetComponentInChildren<Bomb>(true);
                    
                    if (bomb == null)
                    {
                        bomb = Instantiate(_bombPrefab, spawnPos.transform);
                        // Only a newly created bomb is announced through OnPegAdded.
                        Peg.OnPegAdded?.Invoke(bomb.gameObject);
                    }
                    else
                    {
                        bomb.gameObject.SetActive(true);
                        bomb.CompletelyResetBomb();
                    }
                    
                    bomb.transform.DOScale(1f, lerpAnimTime).From(0).onComplete = RequestPegboardUpdate;
                    // At most one bomb per teleport; if every position holds an active bomb,
                    // nothing spawns.
                    break;
                }
            }
        }

        private void RequestPegboardUpdate()
        {
            PredictionManager.RequestSimulationPegboardUpdate?.Invoke();
        }
    }
}

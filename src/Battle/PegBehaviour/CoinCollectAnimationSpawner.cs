/*
 * Plays a short jump animation at each collected coin's position, reusing objects from an
 * ObjectPool on the same object. It listens to the static PegCoinOverlay.OnCoinCollected event
 * only while enabled.
 */
using DG.Tweening;
using UnityEngine;
using Random = UnityEngine.Random;

namespace Battle.PegBehaviour
{
    public class CoinCollectAnimationSpawner : MonoBehaviour
    {
        private ObjectPool _animObjectPool;

        private void Awake()
        {
            _animObjectPool = GetComponent<ObjectPool>();
        }

        private void OnEnable()
        {
            PegCoinOverlay.OnCoinCollected += SpawnCoinCollectAnim;
        }

        private void OnDisable()
        {
            PegCoinOverlay.OnCoinCollected -= SpawnCoinCollectAnim;
        }

        public void SpawnCoinCollectAnim(Vector3 pos)
        {
            GameObject obj = _animObjectPool.GetPooledObject();
            if (obj != null)
            {
                // Stops any tween still running on a reused object so the new jump starts clean.
                obj.transform.DOKill();

                obj.transform.position = pos;
                obj.SetActive(true);

                // Unit vector from the coin toward (14, 10), so the jump lands one unit in that
                // direction.
                Vector3 offset = (new Vector3(14f, 10f) - pos).normalized;

                obj.transform.DOJump(pos + offset, 0.8f, 1, 0.65f);
            }
        }
    }
}

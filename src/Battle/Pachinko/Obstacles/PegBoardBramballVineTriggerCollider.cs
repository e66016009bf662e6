/*
 * Sits under a vine and destroys the parent vine, with death effects, as soon as any real orb
 * enters its trigger. Dummy orbs and colliders that are not orbs are ignored.
 */
using Battle;
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class PegBoardBramballVineTriggerCollider : MonoBehaviour
    {
        private PegBoardBramballVine parentVine;

        private void Awake()
        {
            // Looked up once, so this component must sit under a PegBoardBramballVine.
            parentVine = GetComponentInParent<PegBoardBramballVine>();
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            PachinkoBall pBall = collision.gameObject.GetComponent<PachinkoBall>();
            if(pBall != null)
            {
                if(!pBall.IsDummy)
                {
                    parentVine.DestroyVine();
                }
            }
        }
    }
}

/*
 * On start, gives the ball a child trigger collider named PoppedPegTrigger, placed on layer 19
 * with the radius of the ball's own circle collider, unless such a child already exists.
 */
using UnityEngine;

namespace Battle.Pachinko.BallBehaviours
{
    public class MorbidPachinkoBehaviour : MonoBehaviour
    {
        [SerializeField]
        public int morbidLevel = 1;
        private void Start() {


            if (transform.Find("PoppedPegTrigger")?.gameObject == null)
            {
                var triggerObj = new GameObject("PoppedPegTrigger")
                {
                    transform =
                    {
                        parent = transform,
                        localPosition = Vector3.zero,
                        localScale = Vector3.one,
                    },
                    layer = 19
                };
                var trigger = triggerObj.AddComponent<CircleCollider2D>();
                trigger.isTrigger = true;

                // Requires a CircleCollider2D on the ball object itself.
                trigger.radius = GetComponent<CircleCollider2D>().radius;
            }
        }
    }
}

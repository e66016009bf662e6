/*
 * Pulls nearby orbs toward its centre with a force that grows as they get closer. On each physics
 * step, unless marked as a dummy, it gathers orb-layer colliders within gravityRange and pushes
 * each eligible orb's rigidbody toward the centre. DoUpdate takes the physics scene as a
 * parameter, so a caller can step it against a scene other than the default one. FixedUpdate only
 * steps it against the default scene.
 */
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class PegboardBlackHole : MonoBehaviour, IUpdateableBySimulation
    {
        public float gravityRange = 4f;
        public float gravityStrength = 10f;

        /// <summary>
        /// Both layers share one mask, so an orb with an in-range collider on each layer receives
        /// the force once per collider.
        /// </summary>
        private static readonly string[] AttractLayers = { "PachinkoBall", "PachinkoBallTrigger(Ball)" };

        private Collider2D[] _nearbyPachinkoBalls = new Collider2D[16];
        private LayerMask _pachinkoBallLayer;
        private bool _isDummy;

        private void Awake()
        {
            _pachinkoBallLayer = LayerMask.GetMask(AttractLayers);
        }

        private void FixedUpdate()
        {
            if(!_isDummy)
            {
                DoUpdate(Physics2D.defaultPhysicsScene);
            }
        }

        public void DoUpdate(PhysicsScene2D physicsScene2D)
        {
            // At most 16 colliders are found per step; extra orbs in range are ignored. The buffer
            // is not cleared first, so only the first count slots hold this step's results.
            int count = physicsScene2D.OverlapCircle(transform.position, gravityRange, _nearbyPachinkoBalls, _pachinkoBallLayer);

            if (_nearbyPachinkoBalls.Length != 0)
            {
                for (int i = 0; i < count; i++)
                {
                    Collider2D collider = _nearbyPachinkoBalls[i];
                    if (collider != null)
                    {
                        PachinkoBall pachinkoBall = collider.gameObject.GetComponentInParent<PachinkoBall>();
                        Rigidbody2D rigidBody = collider.gameObject.GetComponentInParent<Rigidbody2D>();

                        // Real orbs are pulled only while firing; dummy orbs are always pulled.
                        bool canBeAttracted = (!pachinkoBall.IsDummy && pachinkoBall.IsFiring()) || pachinkoBall.IsDummy;

                        if (rigidBody != null && pachinkoBall != null && canBeAttracted)
                        {
                            Vector2 dir = (Vector2)transform.position - (Vector2)collider.transform.position ;
                            // Distance is normalised to the range, so 1 is the edge, and the force
                            // is gravityStrength over its square. For example, a strength of 10
                            // gives 40 at half range and 10 at the edge.
                            float distanceToTarget = dir.magnitude/gravityRange;
                            // Orbs closer to the centre than 0.005 of the range get no force,
                            // which keeps the inverse-square term from blowing up.
                            if (distanceToTarget > 0.005f)
                            {
                                Vector2 outputForce = dir.normalized * (gravityStrength /(distanceToTarget* distanceToTarget) );
                                rigidBody.AddForce(outputForce, ForceMode2D.Force);
                                // Only slots that received a force are cleared here.
                                _nearbyPachinkoBalls[i] = null;
                            }
                            
                        }
                    }
                }
            }
        }

        public void Disable()
        {
            this.gameObject.SetActive(false);
        }

        public void SetDummy(bool value)
        {
            _isDummy = value;
        }

        private void OnDrawGizmos()
        {
            // Shows the attraction radius in the editor scene view.
            Gizmos.DrawWireSphere(this.transform.position, gravityRange);
        }
    }
}

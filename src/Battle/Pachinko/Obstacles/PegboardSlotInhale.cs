/*
 * Pulls orbs straight down while they are inside a box reaching attractZoneSize.x to the left and
 * attractZoneSize.y upward from this object's position. The pull is stronger near the bottom of
 * the box. On each physics step, unless marked as a dummy, it collects up to 16 orb-layer
 * colliders in the box. DoUpdate takes the physics scene as a parameter, so it can be stepped
 * against a scene other than the default one.
 */
using Battle;
using UnityEngine;

namespace Battle.Pachinko.Obstacles
{
    public class PegboardSlotInhale : MonoBehaviour, IUpdateableBySimulation
    {
        public Vector2 attractZoneSize = new Vector2(4f, 5f);
        public float gravityStrength = 10f;

        private static readonly string[] AttractLayers = { "PachinkoBall" , "PachinkoBallTrigger(Ball)" };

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
            Vector3 attractorCenter = transform.position;
            // Yields the box corners (x - width, y) and (x, y + height), so this object marks the
            // zone's bottom-right corner.
            Vector2 bottomLeft = new Vector2(attractorCenter.x - attractZoneSize.x, attractorCenter.y);
            // Cleared every step so the loop can walk the whole array, skipping nulls, without
            // seeing the previous step's hits.
            for (int i = 0; i < _nearbyPachinkoBalls.Length; i++)
            {
                _nearbyPachinkoBalls[i] = null;
            }
            physicsScene2D.OverlapArea(bottomLeft, bottomLeft + attractZoneSize , _nearbyPachinkoBalls, _pachinkoBallLayer);

            if (_nearbyPachinkoBalls.Length != 0)
            {
                foreach (Collider2D collider in _nearbyPachinkoBalls)
                {
                    if (collider != null)
                    {
                        PachinkoBall pachinkoBall = collider.gameObject.GetComponentInParent<PachinkoBall>();
                        Rigidbody2D rigidBody = collider.gameObject.GetComponentInParent<Rigidbody2D>();

                        // Real orbs are pulled only while firing; dummy orbs are always pulled.
                        bool canBeAttracted = (!pachinkoBall.IsDummy && pachinkoBall.IsFiring()) || pachinkoBall.IsDummy;

                        if (rigidBody != null && pachinkoBall != null && canBeAttracted)
                        {
                           // Height above this object divided by the zone height, from 0 at the
                           // bottom to 1 at the top. The force is gravityStrength divided by this
                           // value, so 10 gives 10 at the top and 40 at a quarter height. Below
                           // 0.005, no force is applied.
                           float distanceToCenter = ((collider.transform.position.y - transform.position.y) / attractZoneSize.y);
                           if(distanceToCenter > 0.005f)
                           {
                                rigidBody.AddForce(Vector2.down * gravityStrength / distanceToCenter , ForceMode2D.Force);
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
    }
}

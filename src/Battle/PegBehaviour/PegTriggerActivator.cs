/*
 * Forwards trigger entries to the Peg on this object or a parent, cached on enable or on first
 * contact. The ball is looked up on the other collider's parents and passed on as found, without
 * filtering.
 */
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class PegTriggerActivator : MonoBehaviour
    {
        private Peg _peg;

        private void OnEnable()
        {
            if(_peg == null)
            {
                _peg = GetComponentInParent<Peg>();
            }
        }

        private void OnTriggerEnter2D(Collider2D collision)
        {
            if (_peg == null)
            {
                _peg = GetComponentInParent<Peg>();
            }
            _peg.DoPegCollision(collision.GetComponentInParent<PachinkoBall>(), Peg.CollisionType.TRIGGER);
        }
    }
}

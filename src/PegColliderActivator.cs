using UnityEngine;

// relays collisions on a child collider to the peg that owns it
public class PegColliderActivator : MonoBehaviour {
    private Peg _peg;

    /// <summary>
    /// Looked up on every enable, so a collider re-parented under another peg relays its hits to
    /// that peg.
    /// </summary>
    private void OnEnable() {
        _peg = GetComponentInParent<Peg>();
    }

    private void OnCollisionEnter2D(Collision2D collision) {
        _peg.DoPegCollision(collision.collider.GetComponent<PachinkoBall>(), Peg.CollisionType.COLLIDER);
    }

    /// <summary>
    /// Only a LongPeg reacts when a ball leaves; every other peg ignores the exit.
    /// </summary>
    private void OnCollisionExit2D(Collision2D collision) {
        LongPeg longPeg = _peg as LongPeg;
        if (longPeg != null) {
            longPeg.EndPierce();
        }
    }
}

/*
 * Ends a LongPeg's pierce when its collider leaves this object's trigger, and ignores other pegs
 * and non-peg colliders.
 */
using Battle;
using UnityEngine;

public class AlwaysPierceBehaviour : MonoBehaviour
{
    private void OnTriggerExit2D(Collider2D collision)
    {
        Peg peg = collision.GetComponentInParent<Peg>();
        if (peg == null)
        {
            return;
        }

        
        if (peg is LongPeg longPeg)
        {
            longPeg.EndPierce();
        }
    }


}

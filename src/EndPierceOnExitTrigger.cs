/*
 * Ends the pierce of any LongPeg whose collider leaves this trigger and ignores every other
 * collider.
 */
using Battle;
using UnityEngine;

public class EndPierceOnExitTrigger : MonoBehaviour
{
    private void OnTriggerExit2D(Collider2D collision)
    {
        LongPeg peg = collision.gameObject.GetComponentInParent<LongPeg>();
        if (peg != null)
        {
            peg.EndPierce();
        }
    }
}

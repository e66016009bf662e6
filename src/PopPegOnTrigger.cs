/*
 * When a 2D trigger meets an object with a Peg component that is not disabled, it calls that peg's
 * PegActivated(true, false).
 */
using UnityEngine;

public class PopPegOnTrigger : MonoBehaviour
{
    private void OnTriggerEnter2D(Collider2D other)
    {
        var pegScript = other.gameObject.GetComponent<Peg>();
        if (pegScript != null)
        {
            if (!pegScript.IsDisabled())
            {
                pegScript.PegActivated(true, false);
            }
        }
    }
}

/*
 * At Awake, flags a sibling CRIT or RESET peg as a bonus special peg.
 */
using UnityEngine;

public class StartAsBonusSpecialPeg : MonoBehaviour {
    private void Awake() {
        Peg peg = GetComponent<Peg>();
        if (peg != null) {
            if (peg.pegType == Peg.PegType.CRIT || peg.pegType == Peg.PegType.RESET) {
                peg.SetIsBonusSpecialPeg(true);
            }
        }
    }
}

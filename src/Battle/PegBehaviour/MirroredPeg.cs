/*
 * Pairs a peg with a mirrored twin so that hitting either one activates the other. When no pair is
 * set, Start clones the object at the mirrored position; after that, the static peg-hit event
 * forwards each hit. A per-frame _hit flag, cleared in LateUpdate and by the refresh-potion event,
 * stops the two pegs from activating each other back and forth.
 */
using NaughtyAttributes;
using UnityEngine;

namespace Battle.PegBehaviour
{
    public class MirroredPeg : MonoBehaviour
    {
        public Vector2 mirrorVector = Vector2.left;

        [ReadOnly] public MirroredPeg mirrorPair;

        private Peg _peg;
        private bool _hit;

        private void OnEnable()
        {
            BattleController.onRefreshPotionActivated += HandleRefreshPegHit;
            Peg.OnPegHit += CheckForPegHit;
        }

        private void OnDisable()
        {
            BattleController.onRefreshPotionActivated -= HandleRefreshPegHit;
            Peg.OnPegHit -= CheckForPegHit;
        }

        private void Awake()
        {
            _peg = GetComponent<Peg>();
        }

        private void Start()
        {
            if (mirrorPair == null)
            {
                var mirroredPosition = (Vector2) transform.position;
                // Only a negative x mirrors across x = 0; otherwise the clone sits on the
                // original's spot.
                if (mirrorVector.x < 0)
                    mirroredPosition.x *= -1;
                var clone = Instantiate(gameObject, mirroredPosition, Quaternion.identity);
                clone.transform.parent = transform.parent;
                mirrorPair = clone.GetComponent<MirroredPeg>();
                // This is set before the clone's own Start runs, so the clone sees a pair and does
                // not clone again.
                mirrorPair.mirrorPair = this;
                var peg = clone.GetComponentInChildren<Peg>();
                Peg.OnPegAdded?.Invoke(peg.gameObject);
            }
        }

        private void CheckForPegHit(Peg.PegType pegType, Peg peg)
        {
            if (peg == _peg && pegType != Peg.PegType.RESET)
            {
                _hit = true;
                mirrorPair.MirroredHit();
            }
        }

        public void MirroredHit()
        {
            // Skipped when this peg was already hit this frame or is disabled.
            if (!_hit && !_peg.IsDisabled())
                _peg.PegActivated(true);
        }

        private void HandleRefreshPegHit()
        {
            _hit = false;
        }

        private void LateUpdate()
        {
            _hit = false;
        }

        //useful for debugging
        private void OnDrawGizmos()
        {
            var mirroredPosition = (Vector2) transform.position;
            if (mirrorVector.x < 0)
                mirroredPosition.x *= -1;
            Gizmos.DrawSphere(mirroredPosition, 0.2f);
        }
    }
}

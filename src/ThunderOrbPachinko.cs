/*
 * Chains lightning from a peg this ball strikes: starting there, it repeatedly activates the
 * nearest eligible peg within zapDistance, up to numZaps jumps, then draws the chain with the
 * LineRenderer and fades it out. Dummy balls do nothing. _hitPegs tracks the chain for one
 * collision only and is emptied after each handled collision.
 */
using System.Collections.Generic;
using Battle.PegBehaviour;
using DG.Tweening;
using I2.Loc;
using UnityEngine;

public class ThunderOrbPachinko : MonoBehaviour
{
    public LineRenderer _line;
    
    public int numZaps = 1;
    public float zapDistance = 2f;
    public float zapFadeTime = 0.2f;
    
    private List<Peg> _hitPegs = new List<Peg>();
    private PachinkoBall _pachinkoBall;

    private void Awake()
    {
        _pachinkoBall = GetComponent<PachinkoBall>();
    }

    void Start()
    {
        _hitPegs.Clear();
        _line.enabled = false;
    }

    private void OnCollisionEnter2D(Collision2D other)
    {
        if (_pachinkoBall.IsDummy)
            return;

        Peg peg = other.collider.GetComponent<Peg>();
        if (peg != null)
        {
            if (peg is LongPeg && (peg as LongPeg).hit) { return; }
            if (_hitPegs.Contains(peg)) { return; }
            _hitPegs.Add(peg);
            Peg currentPeg = peg;
            List<Vector3> positions = new List<Vector3>();
            for (int i = 0; i < numZaps; i++)
            {
                // The search circle is centred on the current peg, but the winner is the peg
                // closest to the ball itself, not to the current peg.
                Collider2D[] pegsInVicinity = Physics2D.OverlapCircleAll(currentPeg.GetCenterOfPeg(),
                    zapDistance);
                float closestDistance = float.PositiveInfinity;
                Peg closestPeg = null;
                foreach (var pegInVicinity in pegsInVicinity)
                {
                    Peg p;
                    if (pegInVicinity.TryGetComponent<Peg>(out p) && !_hitPegs.Contains(p))
                    {
                        // Skips long pegs already hit, pegs under an unrevealed obscurer, the
                        // struck peg, disabled pegs and pegs already waiting to die.
                        if (p is LongPeg && (p as LongPeg).hit) { continue; }
                        PegGridObscurer pegGridObscurer = p.GetComponentInParent<PegGridObscurer>();
                        if (pegGridObscurer != null && !pegGridObscurer.isRevealed) { continue; }
                        if (p == peg || p.IsDisabled())
                            continue;
                        if (p.IsDelayedDeath() && p.IsWaitingForDeath())
                            continue;
                        var distance = Vector2.Distance(p.GetCenterOfPeg(), transform.position);
                        if (distance < closestDistance)
                        {
                            closestPeg = p;
                            closestDistance = distance;
                        }
                    }
                }

                // No more pegs to bounce to.
                if (closestPeg == null)
                    break;

                // The struck peg itself is not activated here; only the pegs reached by the chain
                // are.
                closestPeg.PegActivated(true, false);
                // Points are added in pairs, so two jumps A→B→C give A, B, B, C.
                positions.Add(currentPeg.GetCenterOfPeg());
                positions.Add(closestPeg.GetCenterOfPeg());
                _hitPegs.Add(closestPeg);
                currentPeg = closestPeg;
            }

            if (positions.Count > 0)
            {
                _line.enabled = true;
                _line.positionCount = positions.Count;
                _line.SetPositions(positions.ToArray());;
                // Stops any running fade, so a new zap starts fully opaque and the old fade cannot
                // hide this line early.
                _line.material.DOKill();
                _line.material.DOFade(0f, zapFadeTime).From(1).onComplete += DisableRenderer;
            }
        }
            

        // Runs for non-peg collisions too, so each collision starts a fresh chain that may reuse
        // earlier pegs.
        _hitPegs.Clear();
    }

    private void DisableRenderer()
    {
        _line.enabled = false;
    }
}

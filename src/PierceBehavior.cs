using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base for ball piercing: the ball starts on a trigger layer so it passes through pegs, and drops
/// to the collision layer when a peg ends the pierce.
/// </summary>
public abstract class PierceBehavior : MonoBehaviour
{
    protected PachinkoBall _ball;
    protected const int PACHINKO_COLLISION_LAYER = 13;
    protected const int PACHINKO_TRIGGER_LAYER = 18;
    protected const int PACHINKO_SPECIAL_COLLISION_LAYER = 22;

    public bool CanPierce;
    public bool ShouldPierceOnRestart;

    protected List<Collider2D> piercedPegs = new List<Collider2D>();

    protected virtual void OnEnable()
    {
        _ball = GetComponent<PachinkoBall>();
        gameObject.layer = GetStartingLayer();
    }

    protected virtual int GetStartingLayer()
    {
        return PACHINKO_TRIGGER_LAYER;
    }

    /// <summary>
    /// Occurs at the beginning of a single peg's line
    /// </summary>
    /// <param name="peg"></param>
    protected void PierceStart(Peg peg)
    {
        // Long pegs keep the ball piercing until their line ends, so they are handled only in
        // PierceEnd.
        if (peg != null && !peg.IsDisabled() && peg.ShouldEndPierce())
        {
            if (peg is LongPeg)
            {
                return;
            }
            if (!Peg.PegTypeIndestructible(peg.pegType))
            {
                ReturnToCollision();
            }

            // Only the simulated ball disables the peg collider, so the same peg is not hit again
            // within one prediction; the list lets RestartPierceForSimulation turn it back on.
            if (_ball.IsDummy)
            {
                var col = peg.gameObject.GetComponent<Collider2D>();
                col.enabled = false;
                // Guard against duplicates so each collider is re-enabled once.
                if (!piercedPegs.Contains(col))
                    piercedPegs.Add(col);
            }
        }
    }

    /// <summary>
    /// Occurs at the end of a single peg's line
    /// </summary>
    /// <param name="peg"></param>
    protected void PierceEnd(Peg peg)
    {
        // Long and indestructible pegs return to collision only when their line ends, since
        // destructible pegs already switched in PierceStart.
        if (peg == null || !peg.ShouldEndPierce())
            return;

        if (peg is LongPeg longPeg)
        {
            ReturnToCollision();
            longPeg.EndPierce();
        }
        else if (Peg.PegTypeIndestructible(peg.pegType))
        {
            ReturnToCollision();
        }
    }

    /// <summary>
    /// Return the pachinko ball's layer to one in which it can collide
    /// </summary>
    protected virtual void ReturnToCollision()
    {
        gameObject.layer = PACHINKO_COLLISION_LAYER;
    }

    /// <summary>
    /// For the prediction manager the pachinko ball will never truly 'pierce'
    /// so this method restarts the behavior for a simulation
    /// </summary>
    public virtual void RestartPierceForSimulation()
    {
        // Real balls are left alone, because their pierce state must carry through the actual
        // shot.
        if (_ball.IsDummy)
        {
            if (ShouldPierceOnRestart)
                CanPierce = true;

            // revert back to original layer
            gameObject.layer = GetStartingLayer();
            // Null check covers pegs destroyed while the simulation ran.
            foreach (var col in piercedPegs)
            {
                if (col != null)
                    col.enabled = true;
            }
            // Clearing here keeps the next simulation from re-enabling colliders it never touched.
            piercedPegs.Clear();
        }
    }
}

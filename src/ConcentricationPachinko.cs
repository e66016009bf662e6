/*
 * Pierce behaviour that keeps its object on layer 22 and turns trigger enters and exits on a peg's
 * parent into pierce start and pierce end.
 */
using Battle;
using UnityEngine;

public class ConcentricationPachinko : PierceBehavior
{
    protected override void OnEnable()
    {
        base.OnEnable();
        gameObject.layer = 22;
    }

    protected override int GetStartingLayer()
    {
        return 22;
    }
    
    private void OnTriggerEnter2D(Collider2D collision)
    {
        PierceStart(collision.GetComponentInParent<Peg>());
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        PierceEnd(collision.GetComponentInParent<Peg>());
    }

    /// <summary>
    /// Left empty, so the base return-to-collision step never runs for this ball.
    /// </summary>
    protected override void ReturnToCollision()
    {
    }
}

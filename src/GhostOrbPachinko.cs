/*
 * Pierce behaviour that lets the ball pass through pegs only while it rises. DoUpdate reads the
 * vertical velocity: above 0.2 it moves the ball to layer 18, turns piercing on and applies a
 * half-transparent colour. Once the velocity turns negative it switches back to layer 13, turns
 * piercing off and restores the original colour. Update drives this from the default physics scene
 * unless SetDummy has flagged the ball as a dummy.
 */
using Battle;
using UnityEngine;

public class GhostOrbPachinko : PierceBehavior, IUpdateableBySimulation
{
    private bool _onAscent;
    private Rigidbody2D _rigid;
    private Color _regularColour = Color.white;
    private Color _ghostColour = Color.white;
    private SpriteRenderer _renderer;
    private bool _isDummy = false;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        gameObject.layer = GetStartingLayer();
        _rigid = GetComponent<Rigidbody2D>();
        _renderer = GetComponentInChildren<SpriteRenderer>();
        _regularColour = _renderer.color;
        _ghostColour = _regularColour;
        // The ghost colour keeps the original RGB and halves its alpha, so an alpha of 1 becomes
        // 0.5.
        _ghostColour.a = 0.5f * _ghostColour.a;
    }

    protected override int GetStartingLayer()
    {
        return 13;
    }

    private void Update()
    {
        if (_isDummy) return;
        DoUpdate(Physics2D.defaultPhysicsScene);
    }

    

    private void OnTriggerEnter2D(Collider2D collision)
    {
        PierceStart(collision.GetComponentInParent<Peg>());
    }

    private void OnTriggerExit2D(Collider2D collision)
    {
        PierceEnd(collision.GetComponentInParent<Peg>());
    }

    protected override void ReturnToCollision()
    {
    }

    public void DoUpdate(PhysicsScene2D physicsScene2D)
    {
        
        // The _onAscent flag makes each switch happen once per rise, and the return skips the
        // descent check on the same frame.
        if (_rigid.velocity.y > 0.2f && !_onAscent)
        {
            gameObject.layer = 18;
            _onAscent = true;
            CanPierce = true;
            _renderer.color = _ghostColour;
            return;
        }

        // Velocities from 0 to 0.2 change nothing, so a ball slowing near its apex keeps its
        // current state.
        if (_rigid.velocity.y < 0 && _onAscent)
        {
            gameObject.layer = 13;
            _onAscent = false;
            CanPierce = false;
            _renderer.color = _regularColour;
        }
    }

    public override void RestartPierceForSimulation()
    {
        base.RestartPierceForSimulation();
        //The dummy ball needs to be set to false so it doesn't act generically like a normal ball.
        if (_ball.IsDummy)
        {
            _onAscent = false;
            CanPierce = false;
        }
    }

    public void Disable()
    {
        return;
    }

    public void SetDummy(bool value)
    {
        _isDummy = value;
    }
}

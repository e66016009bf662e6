/*
 * Pierce behaviour that starts piercing as soon as it is enabled, showing pierceSprite with the
 * animator switched off. Trigger enters and exits on pegs feed the base pierce start and pierce
 * end. Returning to collision ends piercing and, except on dummy balls, restores the original
 * sprite and animator.
 */
using Battle;
using UnityEngine;

public class IceOrbPachinko : PierceBehavior
{
    public Sprite pierceSprite;
    private Sprite _originalSprite;
    
    private Animator _anim;
    private SpriteRenderer _renderer;

    protected override void OnEnable()
    {
        base.OnEnable();
        _anim = GetComponentInChildren<Animator>();
        _anim.enabled = false;
        _renderer = GetComponentInChildren<SpriteRenderer>();
        // The sprite is saved before the swap so that ReturnToCollision can restore it.
        _originalSprite = _renderer.sprite;
        _renderer.sprite = pierceSprite;
        CanPierce = true;
        ShouldPierceOnRestart = true;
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
        base.ReturnToCollision();
        CanPierce = false;
        if (!_ball.IsDummy)
        {
            _renderer.sprite = _originalSprite;
            _anim.enabled = true;
        }
    }
}

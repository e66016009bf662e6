/*
 * Mirrors the sprite horizontally once each time the Animator's base layer enters a state named
 * Flip.
 */
using UnityEngine;

public class FlipOnAnim : MonoBehaviour
{
    private Animator _anim;
    private SpriteRenderer _rend;
    /// <summary>
    /// Set after flipping and cleared outside Flip, so staying in Flip across frames flips only
    /// once.
    /// </summary>
    private bool _didFlip;

    void Start()
    {
        _anim = GetComponent<Animator>();
        _rend = GetComponent<SpriteRenderer>();
    }

    void Update()
    {
        if (_anim.GetCurrentAnimatorStateInfo(0).IsName("Flip"))
        {
            if (!_didFlip)
            {
                _rend.flipX = !_rend.flipX;
                _didFlip = true;
            }
        } else
        {
            _didFlip = false;
        }
    }
}

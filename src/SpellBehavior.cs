/*
 * An animated spell effect that plays a start sound when initialized. Its AnimationHit and
 * AnimationEnd methods play the hit sound and raise OnSpellHit, then raise OnSpellEnded and
 * destroy the spell's own GameObject.
 */
using UnityEngine;

[RequireComponent(typeof(Animator))]
public class SpellBehavior : MonoBehaviour
{
    public delegate void SpellHit();
    public delegate void SpellEnded();
    public SpellHit OnSpellHit;
    /// <summary>
    /// Declared with the SpellHit delegate type. Both delegate types take no arguments.
    /// </summary>
    public SpellHit OnSpellEnded;

    private AudioSource _sfxAudioSource;

    [Header("Audio")]
    public AttackSfx AttackSfx;

    public void Initialize(AudioSource sfxAudioSource)
    {
        // The source is kept for the later hit sound. It may be null, and each play call guards
        // for that.
        _sfxAudioSource = sfxAudioSource;
        if (AttackSfx?.SlowAttackClip != null)
        {
            _sfxAudioSource?.PlayOneShot(AttackSfx.SlowAttackClip);
        }
    }

    public void AnimationHit()
    {
        // Like Initialize this checks AttackSfx for null.
        if (AttackSfx != null)
        {
            _sfxAudioSource?.PlayOneShot(AttackSfx.OnHitClip);
        }
        OnSpellHit?.Invoke();
    }

    public void AnimationEnd()
    {
        OnSpellEnded?.Invoke();
        // Deactivation takes effect immediately, while Destroy only completes at the end of the
        // frame. The spell stops showing and updating right away.
        gameObject.SetActive(false);
        Destroy(gameObject);
    }
}

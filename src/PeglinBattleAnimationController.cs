/*
 * Plays the attack and lob animator triggers in response to attack and bomb events, and passes the
 * animation's fire and lob points on as static events. Each animation starts a timeout, and if
 * neither point method has run within 1.1 seconds, OnFirePoint is raised anyway.
 */
using System.Collections;
using Battle.Attacks;
using UnityEngine;

public class PeglinBattleAnimationController : MonoBehaviour
{
    public delegate void FirePoint();

    public delegate void LobPoint();

    /// <summary>
    /// The trigger hash is computed once and shared, so no string lookup happens on each lob.
    /// </summary>
    private static readonly int Lob = Animator.StringToHash("lob");
    public static FirePoint OnFirePoint = () => { };
    public static LobPoint OnLobPoint = () => { };
    [HideInInspector] public bool EatenBySlimeBoss;
    private Animator _animator;
    private bool _animationEndCalled;
    private readonly float ANIMATION_TIMEOUT_TIME = 1.1f;

    private void OnEnable()
    {
        // The animator is looked up on the first enable and kept afterwards.
        if (_animator == null)
            _animator = GetComponent<Animator>();
        AttackManager.OnAttackPerformed += DoAttackAnimation;
        BattleController.OnBombThrown += DoLobAnimation;
    }

    private void DoAttackAnimation(string trigger)
    {
        _animator.SetTrigger(trigger);
        // The attack trigger name comes straight from the event's string.
        StartCoroutine(CheckForAnimationTimeout());
    }

    private void DoLobAnimation()
    {
        _animator.SetTrigger(Lob);
        StartCoroutine(CheckForAnimationTimeout());
    }

    private IEnumerator CheckForAnimationTimeout()
    {
        yield return new WaitForSeconds(ANIMATION_TIMEOUT_TIME);
        // If false, timeout has occured
        if (!_animationEndCalled)
        {
            // A lob that times out also raises OnFirePoint, not OnLobPoint.
            Debug.LogWarning("Animation Event for Attack Animation wasn't called, calling it");
            OnFirePoint?.Invoke();
        }
        else
        {
            // Resetting the flag means the next animation's timeout check starts from false.
            _animationEndCalled = false;
        }
    }

    private void AttackPointReached()
    {
        // Setting this flag tells the pending timeout that the point was reached, so it does not
        // raise the event a second time.
        _animationEndCalled = true;
        OnFirePoint?.Invoke();
    }

    private void LobPointReached()
    {
        _animationEndCalled = true;
        OnLobPoint?.Invoke();
    }


    private void OnDisable()
    {
        AttackManager.OnAttackPerformed -= DoAttackAnimation;
        BattleController.OnBombThrown -= DoLobAnimation;
    }
}

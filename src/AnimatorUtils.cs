using UnityEngine;

/// <summary>
/// Questions about an animator's controller and the state it plays, on its first layer.
/// </summary>
public static class AnimatorUtils
{
    /// <summary>
    /// True when the controller declares a parameter of this name, so a trigger set on it has an
    /// effect.
    /// </summary>
    public static bool HasParameter(Animator animator, string parameterName)
    {
        if (animator == null)
        {
            return false;
        }

        foreach (AnimatorControllerParameter parameter in animator.parameters)
        {
            if (parameter.name == parameterName)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// True while the named state is the current one.
    /// </summary>
    public static bool AnimationIsPlaying(Animator animator, string stateName)
    {
        return animator != null && animator.GetCurrentAnimatorStateInfo(0).IsName(stateName);
    }

    /// <summary>
    /// True while a transition runs or the current state has not yet played through once.
    /// </summary>
    public static bool AnyAnimationIsPlaying(Animator animator)
    {
        if (animator == null)
        {
            return false;
        }

        return animator.IsInTransition(0) || animator.GetCurrentAnimatorStateInfo(0).normalizedTime < 1f;
    }
}

/*
 * A shot behaviour that caches its own or a child's Animator whenever it is enabled.
 */
using Battle.Attacks;
using MoreMountains.Feedbacks;
using UnityEngine;

public class GhostShot : ShotBehavior
{
    private Animator _anim;

    protected void OnEnable()
    {
        _anim = GetComponentInChildren<Animator>();
    }
}

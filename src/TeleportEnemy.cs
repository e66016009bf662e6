/*
 * An enemy that moves by teleporting. On the ground slot, its first Move call only starts a
 * charge, and the next call vanishes and reappears at the target. After a melee attack it
 * teleports back to the farthest empty ground slot during end-of-turn cleanup. Both moves wait for
 * animator callbacks before changing position, and each raises an event carrying a slot index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Battle.Enemies;
using Battle.StatusEffects;
using MoreMountains.Tools;
using UnityEngine;

public class TeleportEnemy : Enemy
{
    public Action<int> TeleportingForward;
    public Action<int> TeleportingBack;

    /// <summary>
    /// -1 until the first teleport; afterwards it holds the slot index read when the vanish starts,
    /// which is later passed to TeleportingForward.
    /// </summary>
    private int _targetSlot = -1;
    
    private bool _chargingMove;
    private bool _meleeAttackedThisTurn;
    
    private bool _preMoveVanishFinished;
    
    protected override void OnEnable()
    {
        base.OnEnable();
        
        // Set after base.OnEnable on every enable, with a movement cap of 99.
        FreeMovement = true;
        MaxMovement = 99;
    }

    public override bool Move(Vector3 targetPos, int slotIndex)
    {
        //Don't let it do anything while thorned
        if (HasEffect(StatusEffectType.Thorned))
        {
            PlayThornedAnimation();
            return false;
        }
        
        //Don't let it do anything while stunned
        if (HasEffect(StatusEffectType.Stunned))
        {
            PlayStunnedAnimation();
            return false;
        }
        
        //Only need to worry if on ground
        if (slotIndex != 0)
        {
            return false;
        }
        
        // Two-call cycle: the first call on slot 0 sets the charge flag and the animator bool and
        // returns false; the second clears both, triggers vanish and starts the coroutine. An
        // Attack in between clears the flag, so charging starts over.
        if (!_chargingMove)
        {
            _chargingMove = true;
            _anim.SetBool("move_charge", true);
            return false;
        }
        
        _targetSlot = _enemyManager.GetSlotIndexForGroundEnemy(this);
        
        _chargingMove = false;
        _anim.SetTrigger("vanish");
        _anim.SetBool("move_charge", false);
        StartCoroutine(MoveAtEndOfVanishAnimation(targetPos));
        // Move returns true only when a teleport actually starts.
        return true;
    }
    
    public override void Attack(int range, Vector3 targetPos)
    {
        //Don't let it do anything while stunned
        if (HasEffect(StatusEffectType.Stunned))
        {
            PlayStunnedAnimation();
            return;
        }
        
        base.Attack(range, targetPos);
        
        _chargingMove = false;
        
        // Only a range of 1 or less counts as melee and arms the move back at end of turn.
        if (range <= 1 && !_meleeAttackedThisTurn)
        {
            _meleeAttackedThisTurn = true;
        }
    }

    public override void DoEndOfTurnCleanup()
    {
        base.DoEndOfTurnCleanup();
        
        if (_meleeAttackedThisTurn)
        {
            _meleeAttackedThisTurn = false;
            
            // A thorned enemy stays put, and because the flag is already cleared it will not try
            // again next turn.
            if (HasEffect(StatusEffectType.Thorned))
            {
                PlayThornedAnimation();
            }
            else
            {
                StartCoroutine(MoveBack());
            }
            
        }
    }

    //Called by animator (based on "vanish" animation)
    public void PreMoveVanishFinished()
    {
        // Both coroutines poll this flag to know when to change position.
        _preMoveVanishFinished = true;
    }
    
    private IEnumerator MoveAtEndOfVanishAnimation(Vector3 targetPos)
    {
        CurrentlyActing = true;
        // Reset before waiting so that a leftover true from an earlier vanish cannot end the wait
        // at once.
        _preMoveVanishFinished = false;
        
        while (!_preMoveVanishFinished)
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        }
        
        TeleportingForward?.Invoke(_targetSlot);
        
        transform.position = targetPos;


        // Emerging enemies also wait for _animationHasFinished, which is reset first; the
        // parameter check keeps the animator from being asked for a bool it lacks.
        if (_anim.MMHasParameterOfType("is_emerging_enemy", AnimatorControllerParameterType.Bool) && _anim.GetBool("is_emerging_enemy"))
        {
            _animationHasFinished = false;

            while (!_animationHasFinished)
            {
                yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
            }
        }
        
        EndAction(true);
    }
    
    //Move back to the original spot
    private IEnumerator MoveBack()
    {
        CurrentlyActing = true;
        
        PlayAnimation("vanish_back");
        
        // CleanupHasFinished stays false until the whole move back, including the final animation,
        // is done.
        CleanupHasFinished = false;
        _preMoveVanishFinished = false;
        
        while (!_preMoveVanishFinished)
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        }
        
        int startSlotIndex = _enemyManager.GetSlotIndexForGroundEnemy(this);
        Vector3 newPos = _enemyManager.MoveEnemyToFarthestEmptyGroundSlot(this);
        int endSlotIndex = _enemyManager.GetSlotIndexForGroundEnemy(this);

        // If the farthest empty slot is the current one, no event fires and the position is left
        // unchanged.
        if (startSlotIndex != endSlotIndex)
        {
            TeleportingBack?.Invoke(startSlotIndex);
            transform.position = newPos;
        }

        _animationHasFinished = false;
        
        while (!_animationHasFinished)
        {
            yield return PeglinUtils.WaitObjectAllocator.waitForEndOfFrame;
        }
        
        // EndAction gets false here, while a forward teleport passes true.
        EndAction(false);
        CleanupHasFinished = true;
    }
}

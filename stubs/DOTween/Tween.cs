// Stand-in for DOTween's Tween and Tweener: settings, callbacks and position on the tween's own timeline (delay, loops, ease).
using System;
using UnityEngine;

namespace DG.Tweening
{
    public abstract class Tween
    {
        public TweenCallback onStart;
        public TweenCallback onUpdate;
        public TweenCallback onStepComplete;
        public TweenCallback onComplete;
        public TweenCallback onKill;

        internal object target;
        internal float delay;
        internal int loops = 1;
        internal LoopType loopType = LoopType.Restart;
        internal Ease easeType = Ease.OutQuad;
        internal float easeOvershoot = 1.70158f;
        internal float easePeriod;
        internal AnimationCurve easeCurve;
        internal bool isRelative;
        internal bool autoKill = true;
        internal bool isIndependentUpdate;
        internal Sequence sequenceParent;

        internal bool isPlaying = true;
        internal bool isComplete;
        internal bool startupDone;
        internal bool playedOnce;
        internal float elapsedDelay;
        internal float elapsed;
        internal int completedLoops;
        internal int creationFrame;
        internal float sequencePosition = -1f;
        internal bool targetLost;

        public bool active { get; internal set; } = true;

        /// <summary>The length of one loop, without the delay.</summary>
        internal abstract float LoopDuration { get; }

        internal float FullDuration => loops < 0 ? float.PositiveInfinity : LoopDuration * loops;

        /// <summary>The length this tween takes on a Sequence's timeline: delay and every loop.</summary>
        internal float SequencedLength => delay + LoopDuration * Math.Max(1, loops);

        /// <summary>Reads the start values, once, when the tween first runs after its delay.</summary>
        internal abstract void Startup();

        /// <summary>Sets the target to where it is at the given position of the given loop.</summary>
        internal abstract void Render(int loopIndex, float position);

        /// <summary>Puts the target back at the start, without callbacks.</summary>
        internal abstract void RenderRewound();

        /// <summary>The eased fraction of a fraction of one loop, through the ease or the curve set with SetEase.</summary>
        internal float EaseFraction(float ratio)
        {
            return easeCurve != null ? easeCurve.Evaluate(ratio) : EaseManager.Evaluate(easeType, ratio, easeOvershoot, easePeriod);
        }

        internal bool TargetDestroyed => target is UnityEngine.Object o && !o;

        /// <summary>True when the target (or a nested tween's target) has been destroyed, so the tween must die.</summary>
        internal bool Broken => targetLost || TargetDestroyed;

        /// <summary>One frame of a tween that is not in a Sequence.</summary>
        internal void Advance(float deltaTime)
        {
            if (elapsedDelay < delay)
            {
                elapsedDelay += deltaTime;
                if (elapsedDelay < delay)
                {
                    return;
                }
                deltaTime = elapsedDelay - delay;
                elapsedDelay = delay;
            }
            GotoElapsed(elapsed + deltaTime, true);
        }

        /// <summary>Moves a nested tween to a position on its Sequence's timeline (its delay included).</summary>
        internal void GotoSequencePosition(float position, bool callbacks)
        {
            position = Math.Max(0f, Math.Min(position, SequencedLength));
            if (position == sequencePosition)
            {
                return;
            }
            sequencePosition = position;
            if (position < delay && !startupDone)
            {
                return;
            }
            GotoElapsed(Math.Max(0f, position - delay), callbacks);
        }

        /// <summary>Moves the tween to a time after its delay, over all loops, and calls its callbacks.</summary>
        internal void GotoElapsed(float newElapsed, bool callbacks)
        {
            if (!startupDone)
            {
                startupDone = true;
                Startup();
            }
            if (!playedOnce && callbacks)
            {
                playedOnce = true;
                Invoke(onStart);
                if (!active)
                {
                    return;
                }
            }
            float full = FullDuration;
            newElapsed = Math.Max(0f, Math.Min(newElapsed, full));
            int oldLoops = completedLoops;
            float dur = LoopDuration;
            int loopIndex;
            float position;
            if (dur <= 0f)
            {
                loopIndex = loops < 0 ? 0 : loops - 1;
                completedLoops = loops < 0 ? 0 : loops;
                position = 0f;
            }
            else
            {
                loopIndex = (int)(newElapsed / dur);
                position = newElapsed - loopIndex * dur;
                completedLoops = loopIndex;
                if (loops >= 0 && loopIndex >= loops)
                {
                    loopIndex = loops - 1;
                    position = dur;
                    completedLoops = loops;
                }
            }
            elapsed = newElapsed;
            Render(loopIndex, position);
            if (targetLost)
            {
                return;
            }
            if (!active || !callbacks)
            {
                isComplete = newElapsed >= full;
                return;
            }
            Invoke(onUpdate);
            for (int i = oldLoops; i < completedLoops && active; i++)
            {
                Invoke(onStepComplete);
            }
            if (newElapsed < full)
            {
                isComplete = false;
                return;
            }
            if (isComplete || !active)
            {
                return;
            }
            isComplete = true;
            if (sequenceParent == null)
            {
                isPlaying = false;
            }
            Invoke(onComplete);
            if (sequenceParent == null && autoKill && active)
            {
                DoKill();
            }
        }

        internal void DoComplete()
        {
            if (!active || sequenceParent != null || loops < 0 || isComplete)
            {
                return;
            }
            elapsedDelay = delay;
            GotoElapsed(FullDuration, true);
        }

        internal void DoRewind(bool includeDelay)
        {
            if (startupDone)
            {
                RenderRewound();
            }
            elapsed = 0f;
            completedLoops = 0;
            isComplete = false;
            if (includeDelay)
            {
                elapsedDelay = 0f;
            }
        }

        /// <summary>Kills the tween: it leaves the manager and calls OnKill.</summary>
        internal void DoKill()
        {
            if (!active)
            {
                return;
            }
            Deactivate();
            TweenManager.Remove(this);
            Invoke(onKill);
        }

        /// <summary>Marks the tween (and a Sequence's children) dead, without callbacks.</summary>
        internal virtual void Deactivate()
        {
            active = false;
            isPlaying = false;
        }

        /// <summary>Calls a callback as DOTween's safe mode does: an error in it is logged, not thrown.</summary>
        internal static void Invoke(TweenCallback callback)
        {
            if (callback == null)
            {
                return;
            }
            try
            {
                callback();
            }
            catch (Exception e)
            {
                Debug.LogWarning("DOTween safe mode: an error inside a tween callback was taken care of: " + e);
            }
        }
    }

    public abstract class Tweener : Tween
    {
        internal float duration;
        internal bool startValueSet;

        internal override float LoopDuration => duration;
    }
}

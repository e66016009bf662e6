// Stand-in for MoreMountains.Feedbacks: an MMFeedbacks player holding its list of feedbacks; playing it plays
// each active feedback (which render nothing here) and raises the player's events.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

namespace MoreMountains.Feedbacks
{
    [Serializable]
    public class MMFeedbacksEvents
    {
        public UnityEvent OnPlay = new UnityEvent();
        public UnityEvent OnComplete = new UnityEvent();
    }

    public class MMFeedbacks : MonoBehaviour
    {
        public List<MMFeedback> Feedbacks = new List<MMFeedback>();
        public MMFeedbacksEvents Events = new MMFeedbacksEvents();

        public bool IsPlaying { get; private set; }

        public virtual void PlayFeedbacks()
        {
            PlayFeedbacks(transform.position);
        }

        public virtual void PlayFeedbacks(Vector3 position, float feedbacksIntensity = 1f)
        {
            IsPlaying = true;
            Events.OnPlay.Invoke();
            foreach (MMFeedback feedback in Feedbacks)
            {
                if (feedback != null && feedback.Active)
                {
                    feedback.Play(position, feedbacksIntensity);
                }
            }
            IsPlaying = false;
            Events.OnComplete.Invoke();
        }
    }

    /// <summary>One feedback of a player; the stand-in's feedbacks render nothing when played.</summary>
    public abstract class MMFeedback : MonoBehaviour
    {
        public bool Active = true;

        public virtual void Play(Vector3 position, float feedbacksIntensity = 1f)
        {
        }
    }

    public class MMFeedbackScale : MMFeedback
    {
    }
}

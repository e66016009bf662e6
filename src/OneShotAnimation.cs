using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Animations;

// Plays an animation clip once on an animator component when Play is called
// and raises an event when the clip has finished.

[RequireComponent(typeof(Animator))]
public class OneShotAnimation : MonoBehaviour
{
    public delegate void AnimationEnded();

    public AnimationClip Clip;

    protected PlayableGraph _graph;
    protected AnimationClipPlayable _clipPlayable;
    protected bool shouldPlay;

    /// <summary>
    /// Raised once, the first Update after clip time reaches the clip length.
    /// </summary>
    public AnimationEnded OnAnimationEnded;

    public void Play()
    {
        // Calling Play again makes a new graph without destroying the old one.
        shouldPlay = true;

        // Create the PlayableGraph.
        _graph = PlayableGraph.Create();

        // The clip follows game time, so Time.timeScale slows or pauses it.
        _graph.SetTimeUpdateMode(DirectorUpdateMode.GameTime);

        // Connect the Animator Controller to the Playable Output.
        var playableOutput = AnimationPlayableOutput.Create(_graph, "Animation", GetComponent<Animator>());
        // Create actual clip which triggers effects
        _clipPlayable = AnimationClipPlayable.Create(_graph, Clip);

        playableOutput.SetSourcePlayable(_clipPlayable);
        

        _graph.Play();
    }

    // This fires event on the clip end
    void Update()
    {
        // IsValid stops reads after the graph is destroyed.
        if (shouldPlay && _clipPlayable.IsValid() && _clipPlayable.GetTime() >= Clip.length)
        {
            shouldPlay = false;
            OnAnimationEnded?.Invoke();
            if (_graph.IsValid())
                _graph.Destroy();
        }
    }

    private void OnDisable()
    {
        // Disabling stops the clip and destroys the graph without raising OnAnimationEnded.
        shouldPlay = false;
        if (_graph.IsValid())
            _graph.Destroy();
    }
}

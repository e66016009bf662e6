// Stand-in for Unity's animation playables (UnityEngine.Animations): a clip playable whose local time runs with its
// graph, and an output that names the animator it drives; nothing is animated.
using UnityEngine.Playables;

namespace UnityEngine.Animations
{
    public struct AnimationClipPlayable : IPlayable
    {
        private PlayableGraph _graph;
        private double _startGraphTime;

        public AnimationClip clip { get; private set; }

        public static AnimationClipPlayable Create(PlayableGraph graph, AnimationClip clip)
        {
            return new AnimationClipPlayable
            {
                _graph = graph,
                _startGraphTime = graph.IsValid() ? graph._data.Now : 0d,
                clip = clip
            };
        }

        public bool IsValid()
        {
            return _graph.IsValid();
        }

        /// <summary>The time since the playable was made, in the time of its graph.</summary>
        public double GetTime()
        {
            return IsValid() ? _graph._data.Now - _startGraphTime : 0d;
        }
    }

    public struct AnimationPlayableOutput
    {
        private PlayableGraph _graph;

        public Animator target { get; private set; }

        public IPlayable source { get; private set; }

        public static AnimationPlayableOutput Create(PlayableGraph graph, string name, Animator target)
        {
            return new AnimationPlayableOutput { _graph = graph, target = target };
        }

        public void SetSourcePlayable<V>(V value) where V : struct, IPlayable
        {
            source = value;
        }
    }
}

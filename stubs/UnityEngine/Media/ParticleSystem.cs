// Stand-in for Unity's ParticleSystem and ParticleSystemRenderer: the system holds its main module's values and its
// playing state (Play, Stop, Pause, Clear, Emit); no particle is simulated or drawn.
using System;

namespace UnityEngine
{
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public class ParticleSystem : Component
    {
        [SerializeField] private MinMaxGradient _startColor = new MinMaxGradient(Color.white);
        [SerializeField] private bool _playOnAwake = true;

        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private int _particleCount;

        /// <summary>The main module: a view whose setters write to this system, as in the engine.</summary>
        public MainModule main => new MainModule(this);

        public bool isPlaying => _playing && !_paused;

        public void Play(bool withChildren = true)
        {
            ForEach(withChildren, ps =>
            {
                ps._playing = true;
                ps._paused = false;
            });
        }

        public void Stop(bool withChildren = true)
        {
            ForEach(withChildren, ps =>
            {
                ps._playing = false;
                ps._paused = false;
            });
        }

        public void Pause(bool withChildren = true)
        {
            ForEach(withChildren, ps => ps._paused = ps._playing);
        }

        public void Clear(bool withChildren = true)
        {
            ForEach(withChildren, ps => ps._particleCount = 0);
        }

        private void ForEach(bool withChildren, Action<ParticleSystem> action)
        {
            if (!withChildren || gameObject == null)
            {
                action(this);
                return;
            }
            foreach (ParticleSystem ps in gameObject.GetComponentsInChildren<ParticleSystem>(true))
            {
                action(ps);
            }
        }

        /// <summary>Activated, the system plays when playOnAwake is set; deactivated, it stops and clears.</summary>
        internal override void BecomeActive()
        {
            base.BecomeActive();
            if (_playOnAwake)
            {
                Play(false);
            }
        }

        internal override void BecomeInactive()
        {
            base.BecomeInactive();
            Stop(false);
            Clear(false);
        }

        public struct MainModule
        {
            private readonly ParticleSystem _system;

            internal MainModule(ParticleSystem system)
            {
                _system = system;
            }

            public MinMaxGradient startColor
            {
                get => _system._startColor;
                set => _system._startColor = value;
            }
        }

        /// <summary>A color setting that may vary; here a single color.</summary>
        [Serializable]
        public struct MinMaxGradient
        {
            [SerializeField] private Color _color;

            public MinMaxGradient(Color color)
            {
                _color = color;
            }

            public Color color
            {
                get => _color;
                set => _color = value;
            }

            public static implicit operator MinMaxGradient(Color color)
            {
                return new MinMaxGradient(color);
            }
        }
    }

    public class ParticleSystemRenderer : Renderer
    {
    }
}

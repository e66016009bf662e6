// Stand-in for Unity's Playables (UnityEngine.Playables): a graph whose time runs, once played, on the clock of its
// update mode; the playables made in it read that time. Nothing is evaluated.
namespace UnityEngine.Playables
{
    public enum DirectorUpdateMode
    {
        GameTime,
        Manual
    }

    /// <summary>A playable made in a graph.</summary>
    public interface IPlayable
    {
    }

    public struct PlayableGraph
    {
        internal sealed class Data
        {
            public bool Destroyed;
            public bool Playing;
            public DirectorUpdateMode Mode = DirectorUpdateMode.GameTime;
            public double Accumulated;
            public double PlayedAt;

            public double Clock => Mode == DirectorUpdateMode.GameTime ? Time.time : Mode == DirectorUpdateMode.Manual ? PlayedAt : Time.unscaledTime;

            public double Now => Playing ? Accumulated + (Clock - PlayedAt) : Accumulated;
        }

        internal Data _data;

        public static PlayableGraph Create()
        {
            return new PlayableGraph { _data = new Data() };
        }

        public static PlayableGraph Create(string name)
        {
            return Create();
        }

        public bool IsValid()
        {
            return _data != null && !_data.Destroyed;
        }

        public bool IsPlaying()
        {
            return IsValid() && _data.Playing;
        }

        public void SetTimeUpdateMode(DirectorUpdateMode value)
        {
            if (IsValid())
            {
                _data.Accumulated = _data.Now;
                _data.Mode = value;
                _data.PlayedAt = _data.Clock;
            }
        }

        public void Play()
        {
            if (IsValid() && !_data.Playing)
            {
                _data.PlayedAt = _data.Clock;
                _data.Playing = true;
            }
        }

        public void Stop()
        {
            if (IsValid() && _data.Playing)
            {
                _data.Accumulated = _data.Now;
                _data.Playing = false;
            }
        }

        /// <summary>Destroys the graph; it and its playables are no longer valid.</summary>
        public void Destroy()
        {
            if (_data != null)
            {
                _data.Destroyed = true;
            }
        }
    }
}

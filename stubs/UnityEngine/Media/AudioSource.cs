// Stand-in for Unity's AudioSource: holds its settings and playing state, plays no sound. A played clip that does
// not loop stops once its length (at the pitch) has passed in unscaled time; a clip of no length plays until stopped.
// It keeps the clip it was last asked to play (Play or PlayOneShot), so that a play can be read back.
using System;
using UnityEngine.Audio;

namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        [SerializeField] private AudioClip _clip;
        [SerializeField] private float _volume = 1f;
        [SerializeField] private float _pitch = 1f;
        [SerializeField] private bool _loop;
        [SerializeField] private bool _playOnAwake = true;
        [SerializeField] private AudioMixerGroup _outputAudioMixerGroup;
        private AudioClip _lastPlayed;

        [NonSerialized] private bool _playing;
        [NonSerialized] private bool _paused;
        [NonSerialized] private float _startTime;
        [NonSerialized] private float _endTime;
        [NonSerialized] private float _oneShotEndTime = float.NegativeInfinity;
        [NonSerialized] private float _pausedAt;

        public AudioClip clip
        {
            get => _clip;
            set => _clip = value;
        }

        public float volume
        {
            get => _volume;
            set => _volume = Mathf.Clamp01(value);
        }

        public float pitch
        {
            get => _pitch;
            set => _pitch = Mathf.Clamp(value, -3f, 3f);
        }

        public bool loop
        {
            get => _loop;
            set
            {
                _loop = value;
                if (_playing)
                {
                    _endTime = EndTime(_clip, _startTime, value);
                }
            }
        }

        public AudioMixerGroup outputAudioMixerGroup
        {
            get => _outputAudioMixerGroup;
            set => _outputAudioMixerGroup = value;
        }

        /// <summary>True while the clip played (or a one-shot) has not yet run its length, and not paused.</summary>
        public bool isPlaying
        {
            get
            {
                if (!isActiveAndEnabled || _paused)
                {
                    return false;
                }
                float now = Time.unscaledTime;
                if (_playing && now >= _endTime)
                {
                    _playing = false;
                }
                return _playing || now < _oneShotEndTime;
            }
        }

        /// <summary>The playback position of the clip, in seconds.</summary>
        public float time
        {
            get
            {
                if (!_playing || _clip == null)
                {
                    return 0f;
                }
                float elapsed = ((_paused ? _pausedAt : Time.unscaledTime) - _startTime) * Mathf.Abs(_pitch);
                return _clip.length > 0f ? (_loop ? elapsed % _clip.length : Mathf.Min(elapsed, _clip.length)) : elapsed;
            }
            set
            {
                if (_playing)
                {
                    float now = _paused ? _pausedAt : Time.unscaledTime;
                    _startTime = now - value / Mathf.Max(Mathf.Abs(_pitch), 0.0001f);
                    _endTime = EndTime(_clip, _startTime, _loop);
                }
            }
        }

        public void Play()
        {
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            if (_clip == null)
            {
                return;
            }
            _lastPlayed = _clip;
            _playing = true;
            _paused = false;
            _startTime = Time.unscaledTime;
            _endTime = EndTime(_clip, _startTime, _loop);
        }

        public void PlayOneShot(AudioClip clip)
        {
            PlayOneShot(clip, 1f);
        }

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null)
            {
                Debug.LogWarning("PlayOneShot was called with a null AudioClip.");
                return;
            }
            if (!isActiveAndEnabled)
            {
                Debug.LogWarning("Can not play a disabled audio source");
                return;
            }
            _lastPlayed = clip;
            _paused = false;
            _oneShotEndTime = Mathf.Max(_oneShotEndTime, EndTime(clip, Time.unscaledTime, false));
        }

        /// <summary>Stops the clip and the one-shots.</summary>
        public void Stop()
        {
            _playing = false;
            _paused = false;
            _oneShotEndTime = float.NegativeInfinity;
        }

        public void Pause()
        {
            if (!_paused)
            {
                _paused = true;
                _pausedAt = Time.unscaledTime;
            }
        }

        /// <summary>Resumes where Pause left off: the time paused is added to what remains.</summary>
        public void UnPause()
        {
            if (!_paused)
            {
                return;
            }
            _paused = false;
            float pausedFor = Time.unscaledTime - _pausedAt;
            _startTime += pausedFor;
            _endTime += pausedFor;
            _oneShotEndTime += pausedFor;
        }

        private float EndTime(AudioClip clip, float start, bool looping)
        {
            if (looping || clip == null || clip.length <= 0f)
            {
                return float.PositiveInfinity;
            }
            return start + clip.length / Mathf.Max(Mathf.Abs(_pitch), 0.0001f);
        }

        /// <summary>Activated, the source plays its clip when playOnAwake is set, as the engine does.</summary>
        internal override void BecomeActive()
        {
            base.BecomeActive();
            if (_playOnAwake && _clip != null && isActiveAndEnabled)
            {
                Play();
            }
        }

        /// <summary>Deactivated, the source stops.</summary>
        internal override void BecomeInactive()
        {
            base.BecomeInactive();
            Stop();
        }
    }
}

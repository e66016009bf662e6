// Stand-in for Unity's Animator: keeps its parameters (triggers, bools, floats, ints) and the state played, whose
// time advances with the player loop, so that they can be read back; it animates nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        /// <summary>The length given to a state that has no clip of its name in the controller.</summary>
        public const float DefaultStateLength = 1f;

        private static readonly List<Animator> Live = new List<Animator>();
        private static readonly Dictionary<int, string> HashNames = new Dictionary<int, string>();

        [SerializeField] private RuntimeAnimatorController _runtimeAnimatorController;
        [SerializeField] private float _speed = 1f;
        [SerializeField] private bool _keepAnimatorStateOnDisable;

        [NonSerialized] private readonly HashSet<int> _triggers = new HashSet<int>();
        [NonSerialized] private readonly Dictionary<int, bool> _bools = new Dictionary<int, bool>();
        [NonSerialized] private readonly Dictionary<int, float> _floats = new Dictionary<int, float>();
        [NonSerialized] private readonly Dictionary<int, int> _ints = new Dictionary<int, int>();
        [NonSerialized] private int _stateHash;
        [NonSerialized] private float _stateTime;

        static Animator()
        {
            PlayerLoop.Ticked += AdvanceAll;
            PlayerLoop.Resetting += Live.Clear;
        }

        public Animator()
        {
            Live.Add(this);
        }

        /// <summary>The controller; a different one resets the parameters and the state, as the engine rebinds.</summary>
        public RuntimeAnimatorController runtimeAnimatorController
        {
            get => _runtimeAnimatorController;
            set
            {
                if (value == _runtimeAnimatorController)
                {
                    return;
                }
                _runtimeAnimatorController = value;
                ResetState();
            }
        }

        private void ResetState()
        {
            _triggers.Clear();
            _bools.Clear();
            _floats.Clear();
            _ints.Clear();
            _stateHash = 0;
            _stateTime = 0f;
        }

        /// <summary>Deactivated, the animator drops its parameters and state unless keepAnimatorStateOnDisable.</summary>
        internal override void BecomeInactive()
        {
            base.BecomeInactive();
            if (!_keepAnimatorStateOnDisable)
            {
                ResetState();
            }
        }

        public float speed
        {
            get => _speed;
            set => _speed = value;
        }

        public bool keepAnimatorStateOnDisable
        {
            get => _keepAnimatorStateOnDisable;
            set => _keepAnimatorStateOnDisable = value;
        }

        /// <summary>The parameters that the controller declares.</summary>
        public AnimatorControllerParameter[] parameters =>
            _runtimeAnimatorController != null ? _runtimeAnimatorController.parameters.ToArray() : new AnimatorControllerParameter[0];

        /// <summary>The engine's hash of a name (CRC-32 of its UTF-8 bytes).</summary>
        public static int StringToHash(string name)
        {
            uint crc = 0xFFFFFFFF;
            foreach (byte b in System.Text.Encoding.UTF8.GetBytes(name ?? ""))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? (crc >> 1) ^ 0xEDB88320 : crc >> 1;
                }
            }
            int hash = (int)~crc;
            HashNames[hash] = name ?? "";
            return hash;
        }

        public void SetTrigger(string name)
        {
            SetTrigger(StringToHash(name));
        }

        /// <summary>Sets the trigger; it stays set until ResetTrigger.</summary>
        public void SetTrigger(int id)
        {
            _triggers.Add(id);
        }

        public void ResetTrigger(string name)
        {
            ResetTrigger(StringToHash(name));
        }

        public void ResetTrigger(int id)
        {
            _triggers.Remove(id);
        }

        public void SetBool(string name, bool value)
        {
            SetBool(StringToHash(name), value);
        }

        public void SetBool(int id, bool value)
        {
            _bools[id] = value;
        }

        /// <summary>The bool set, or whether the trigger of that name is set, or the controller's default.</summary>
        public bool GetBool(string name)
        {
            return GetBool(StringToHash(name));
        }

        public bool GetBool(int id)
        {
            if (_bools.TryGetValue(id, out bool value))
            {
                return value;
            }
            return _triggers.Contains(id) || (Declared(id)?.defaultBool ?? false);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(StringToHash(name), value);
        }

        public void SetFloat(int id, float value)
        {
            _floats[id] = value;
        }

        public float GetFloat(string name)
        {
            return GetFloat(StringToHash(name));
        }

        public float GetFloat(int id)
        {
            return _floats.TryGetValue(id, out float value) ? value : Declared(id)?.defaultFloat ?? 0f;
        }

        public void SetInteger(string name, int value)
        {
            SetInteger(StringToHash(name), value);
        }

        public void SetInteger(int id, int value)
        {
            _ints[id] = value;
        }

        private AnimatorControllerParameter Declared(int id)
        {
            return _runtimeAnimatorController?.parameters.Find(p => p.nameHash == id);
        }

        /// <summary>Plays the named state from the start, or from normalizedTime when given; the state playing already
        /// goes on when no time is given.</summary>
        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            Play(StringToHash(stateName), layer, normalizedTime);
        }

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            if (float.IsNegativeInfinity(normalizedTime))
            {
                if (stateNameHash == _stateHash)
                {
                    return;
                }
                normalizedTime = 0f;
            }
            _stateHash = stateNameHash;
            _stateTime = normalizedTime * StateLength(stateNameHash);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            float length = StateLength(_stateHash);
            string stateName = HashNames.TryGetValue(_stateHash, out string n) ? n : null;
            return new AnimatorStateInfo(_stateHash, stateName != null ? StringToHash("Base Layer." + stateName) : _stateHash,
                length, length > 0f ? _stateTime / length : 0f, _speed);
        }

        /// <summary>There are no transitions: states change at once.</summary>
        public bool IsInTransition(int layerIndex)
        {
            return false;
        }

        private float StateLength(int stateHash)
        {
            if (_runtimeAnimatorController != null && HashNames.TryGetValue(stateHash, out string stateName))
            {
                foreach (AnimationClip clip in _runtimeAnimatorController.animationClips)
                {
                    if (clip != null && clip.name == stateName)
                    {
                        return clip.length;
                    }
                }
            }
            return DefaultStateLength;
        }

        private static void AdvanceAll()
        {
            Live.RemoveAll(a => a._destroyed);
            foreach (Animator a in Live.ToArray())
            {
                if (a.isActiveAndEnabled)
                {
                    a._stateTime += Time.deltaTime * a._speed;
                }
            }
        }
    }

    public struct AnimatorStateInfo
    {
        private readonly float _length;
        private readonly float _normalizedTime;
        private readonly float _speed;

        internal AnimatorStateInfo(int shortNameHash, int fullPathHash, float length, float normalizedTime, float speed)
        {
            this.shortNameHash = shortNameHash;
            this.fullPathHash = fullPathHash;
            _length = length;
            _normalizedTime = normalizedTime;
            _speed = speed;
        }

        public int shortNameHash { get; }

        public int fullPathHash { get; }

        public float length => _length;

        /// <summary>The time in the state, in lengths of the state (1 is one play through).</summary>
        public float normalizedTime => _normalizedTime;

        public float speed => _speed;

        public bool IsName(string name)
        {
            int hash = Animator.StringToHash(name);
            return hash == shortNameHash || hash == fullPathHash;
        }
    }

    public class AnimatorControllerParameter
    {
        private string _name = "";

        public string name
        {
            get => _name;
            set => _name = value ?? "";
        }

        public int nameHash => Animator.StringToHash(_name);

        public AnimatorControllerParameterType type { get; set; }

        public bool defaultBool { get; set; }

        public float defaultFloat { get; set; }
    }

    public enum AnimatorControllerParameterType
    {
        Float,
        Int,
        Bool,
        Trigger
    }

    /// <summary>An animator controller asset. Stand-in members: the parameters it declares and its clips, which the
    /// start fills; a state named like a clip lasts the clip's length.</summary>
    public class RuntimeAnimatorController : Object
    {
        public List<AnimatorControllerParameter> parameters { get; } = new List<AnimatorControllerParameter>();

        public AnimationClip[] animationClips { get; set; } = new AnimationClip[0];
    }

    /// <summary>An animation clip asset: a name and a length in seconds (settable here, for the start).</summary>
    public class AnimationClip : Object
    {
        public float length { get; set; }
    }
}

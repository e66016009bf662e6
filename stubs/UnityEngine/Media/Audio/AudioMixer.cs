// Stand-in for Unity's AudioMixer and AudioMixerGroup (UnityEngine.Audio): a mixer keeps the values of its
// exposed parameters and has a "Master" group; nothing is mixed.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        private readonly Dictionary<string, float> _values = new Dictionary<string, float>();
        private readonly List<AudioMixerGroup> _groups = new List<AudioMixerGroup>();

        /// <summary>The mixer's groups; a "Master" group is made with the first look.</summary>
        public List<AudioMixerGroup> Groups
        {
            get
            {
                if (_groups.Count == 0)
                {
                    _groups.Add(new AudioMixerGroup(this, "Master"));
                }
                return _groups;
            }
        }

        public bool SetFloat(string name, float value)
        {
            _values[name] = value;
            return true;
        }

        /// <summary>The value last set; 0 (the default of a volume in dB) for one never set.</summary>
        public bool GetFloat(string name, out float value)
        {
            if (!_values.TryGetValue(name, out value))
            {
                value = 0f;
            }
            return true;
        }

        /// <summary>The groups whose name contains subPath.</summary>
        public AudioMixerGroup[] FindMatchingGroups(string subPath)
        {
            return Groups.Where(g => g.name.Contains(subPath ?? "")).ToArray();
        }
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(AudioMixer mixer, string name)
        {
            audioMixer = mixer;
            this.name = name;
        }

        public AudioMixer audioMixer { get; }
    }
}

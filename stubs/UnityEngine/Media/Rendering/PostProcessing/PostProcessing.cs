// Stand-in for Unity's Post Processing Stack (UnityEngine.Rendering.PostProcessing): a volume with a profile of effect
// settings (Vignette) that hold their values; no image effect is applied.
using System;
using System.Collections.Generic;

namespace UnityEngine.Rendering.PostProcessing
{
    public class PostProcessVolume : MonoBehaviour
    {
        public PostProcessProfile sharedProfile;

        [NonSerialized] private PostProcessProfile _profile;

        /// <summary>The volume's own copy of its shared profile and its settings (an empty one when none), made on first read.</summary>
        public PostProcessProfile profile
        {
            get
            {
                if (_profile == null && sharedProfile != null)
                {
                    _profile = Instantiate(sharedProfile);
                    for (int i = 0; i < _profile.settings.Count; i++)
                    {
                        _profile.settings[i] = Instantiate(_profile.settings[i]);
                    }
                }
                else if (_profile == null)
                {
                    _profile = ScriptableObject.CreateInstance<PostProcessProfile>();
                }
                return _profile;
            }
            set => _profile = value;
        }
    }

    public class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            foreach (PostProcessEffectSettings s in settings)
            {
                if (s is T found)
                {
                    outSetting = found;
                    return true;
                }
            }
            outSetting = null;
            return false;
        }
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        public bool active = true;
    }

    public sealed class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }

    [Serializable]
    public class ParameterOverride<T>
    {
        public T value;
    }

    [Serializable]
    public sealed class FloatParameter : ParameterOverride<float>
    {
    }
}

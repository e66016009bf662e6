// Stand-in for Unity's AudioClip: a placeholder sound with a name and a length; it holds no samples.
namespace UnityEngine
{
    public class AudioClip : Object
    {
        private AudioClip()
        {
        }

        public int samples { get; private set; }

        public int channels { get; private set; }

        public int frequency { get; private set; }

        /// <summary>The length in seconds (samples / frequency); 0 for a clip with no samples.</summary>
        public float length => frequency > 0 ? (float)samples / frequency : 0f;

        /// <summary>A clip of lengthSamples samples at frequency Hz: AudioClip.Create("hit", 44100, 1, 44100, false) lasts 1 s.</summary>
        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip
            {
                name = name,
                samples = lengthSamples,
                channels = channels,
                frequency = frequency
            };
        }
    }
}

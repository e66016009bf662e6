// Stand-in for Unity's Gradient, GradientColorKey, GradientAlphaKey and GradientMode.
using System;

namespace UnityEngine
{
    public enum GradientMode
    {
        Blend,
        Fixed
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;

        public GradientColorKey(Color col, float time)
        {
            color = col;
            this.time = time;
        }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha;
        public float time;

        public GradientAlphaKey(float alpha, float time)
        {
            this.alpha = alpha;
            this.time = time;
        }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField]
        private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f)
        };

        [SerializeField]
        private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f)
        };

        [SerializeField]
        private GradientMode m_Mode = GradientMode.Blend;

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => m_ColorKeys = SortedColorKeys(value);
        }

        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => m_AlphaKeys = SortedAlphaKeys(value);
        }

        public GradientMode mode
        {
            get => m_Mode;
            set => m_Mode = value;
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        /// <summary>
        /// The colour at time (0 to 1): each channel is blended between the keys around time, or in
        /// Fixed mode taken from the first key at or after time; the end keys hold outside them.
        /// </summary>
        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_ColorKeys.Length > 0)
            {
                float[] times = new float[m_ColorKeys.Length];
                for (int i = 0; i < times.Length; i++)
                {
                    times[i] = m_ColorKeys[i].time;
                }
                Locate(times, time, out int lo, out int hi, out float t);
                c = Color.LerpUnclamped(m_ColorKeys[lo].color, m_ColorKeys[hi].color, t);
            }
            float alpha = 1f;
            if (m_AlphaKeys.Length > 0)
            {
                float[] times = new float[m_AlphaKeys.Length];
                for (int i = 0; i < times.Length; i++)
                {
                    times[i] = m_AlphaKeys[i].time;
                }
                Locate(times, time, out int lo, out int hi, out float t);
                alpha = Mathf.LerpUnclamped(m_AlphaKeys[lo].alpha, m_AlphaKeys[hi].alpha, t);
            }
            c.a = alpha;
            return c;
        }

        private void Locate(float[] times, float time, out int lo, out int hi, out float t)
        {
            int last = times.Length - 1;
            if (time <= times[0])
            {
                lo = 0;
                hi = 0;
                t = 0f;
                return;
            }
            if (time >= times[last])
            {
                lo = last;
                hi = last;
                t = 0f;
                return;
            }
            hi = 1;
            while (times[hi] < time)
            {
                hi++;
            }
            lo = hi - 1;
            if (m_Mode == GradientMode.Fixed)
            {
                lo = hi;
                t = 0f;
                return;
            }
            float span = times[hi] - times[lo];
            t = span > 0f ? (time - times[lo]) / span : 1f;
        }

        private static GradientColorKey[] SortedColorKeys(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] SortedAlphaKeys(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }
    }
}

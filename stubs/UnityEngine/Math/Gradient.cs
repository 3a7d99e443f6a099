// Stand-in for the Unity engine: Gradient.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient : IEquatable<Gradient>
    {
        GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }

        public GradientColorKey[] colorKeys
        {
            get => (GradientColorKey[])m_ColorKeys.Clone();
            set => SetKeys(value, m_AlphaKeys);
        }
        public GradientAlphaKey[] alphaKeys
        {
            get => (GradientAlphaKey[])m_AlphaKeys.Clone();
            set => SetKeys(m_ColorKeys, value);
        }

        /// <summary>
        /// Any number of keys is kept here, while Unity's Gradient holds at most eight colour keys
        /// and eight alpha keys.
        /// </summary>
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            var c = colorKeys != null && colorKeys.Length > 0 ? (GradientColorKey[])colorKeys.Clone() : new[] { new GradientColorKey(Color.white, 0f) };
            var a = alphaKeys != null && alphaKeys.Length > 0 ? (GradientAlphaKey[])alphaKeys.Clone() : new[] { new GradientAlphaKey(1f, 0f) };
            Array.Sort(c, (p, q) => p.time.CompareTo(q.time));
            Array.Sort(a, (p, q) => p.time.CompareTo(q.time));
            m_ColorKeys = c;
            m_AlphaKeys = a;
        }

        public Color Evaluate(float time)
        {
            time = Mathf.Clamp01(time);
            var k = m_ColorKeys;
            Color col;
            if (time <= k[0].time) col = k[0].color;
            else if (time >= k[k.Length - 1].time) col = k[k.Length - 1].color;
            else
            {
                int i = 1;
                while (k[i].time < time) i++;
                if (mode == GradientMode.Fixed) col = k[i].color;
                else col = Color.LerpUnclamped(k[i - 1].color, k[i].color, Mathf.InverseLerp(k[i - 1].time, k[i].time, time));
            }
            var ak = m_AlphaKeys;
            float alpha;
            if (time <= ak[0].time) alpha = ak[0].alpha;
            else if (time >= ak[ak.Length - 1].time) alpha = ak[ak.Length - 1].alpha;
            else
            {
                int i = 1;
                while (ak[i].time < time) i++;
                if (mode == GradientMode.Fixed) alpha = ak[i].alpha;
                else alpha = Mathf.LerpUnclamped(ak[i - 1].alpha, ak[i].alpha, Mathf.InverseLerp(ak[i - 1].time, ak[i].time, time));
            }
            col.a = alpha;
            return col;
        }

        public bool Equals(Gradient other)
        {
            if (other is null) return false;
            if (ReferenceEquals(this, other)) return true;
            if (mode != other.mode || m_ColorKeys.Length != other.m_ColorKeys.Length || m_AlphaKeys.Length != other.m_AlphaKeys.Length) return false;
            for (int i = 0; i < m_ColorKeys.Length; i++)
                if (!m_ColorKeys[i].color.Equals(other.m_ColorKeys[i].color) || m_ColorKeys[i].time != other.m_ColorKeys[i].time) return false;
            for (int i = 0; i < m_AlphaKeys.Length; i++)
                if (m_AlphaKeys[i].alpha != other.m_AlphaKeys[i].alpha || m_AlphaKeys[i].time != other.m_AlphaKeys[i].time) return false;
            return true;
        }
        public override bool Equals(object o) => o is Gradient g && Equals(g);
        public override int GetHashCode() => base.GetHashCode();
    }
}

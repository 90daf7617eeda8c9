// Stand-in for UnityEngine.Gradient and AnimationCurve (Unity cannot run here): keyed values that
// Evaluate interpolates (colours and alphas linearly, curves with Hermite tangents).
using System;

namespace UnityEngine
{
    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public partial class Gradient
    {
        // A new gradient is opaque white, as Unity's is.
        GradientColorKey[] m_colorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        GradientAlphaKey[] m_alphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_colorKeys = (GradientColorKey[])colorKeys.Clone();
            m_alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
            Array.Sort(m_colorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_alphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        public Color Evaluate(float time)
        {
            Color c = Color.white;
            if (m_colorKeys.Length > 0)
            {
                Find(Array.ConvertAll(m_colorKeys, k => k.time), time, out int i, out float f);
                c = Color.Lerp(m_colorKeys[i].color, m_colorKeys[Math.Min(i + 1, m_colorKeys.Length - 1)].color, f);
            }
            if (m_alphaKeys.Length > 0)
            {
                Find(Array.ConvertAll(m_alphaKeys, k => k.time), time, out int i, out float f);
                c.a = Mathf.Lerp(m_alphaKeys[i].alpha, m_alphaKeys[Math.Min(i + 1, m_alphaKeys.Length - 1)].alpha, f);
            }
            return c;
        }

        // The key at or before a time (the first one before all keys) and how far the time is towards the next.
        static void Find(float[] times, float time, out int index, out float fraction)
        {
            index = 0;
            while (index + 1 < times.Length && times[index + 1] < time) { index++; }
            bool between = index + 1 < times.Length && times[index + 1] > times[index];
            fraction = between ? Mathf.Clamp01((time - times[index]) / (times[index + 1] - times[index])) : 0f;
        }
    }

    [Serializable]
    public partial struct Keyframe
    {
        public float time, value, inTangent, outTangent;
        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent) { this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        Keyframe[] m_keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }
        public AnimationCurve() : this(new Keyframe[0]) { }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_keys.Clone(); }
            set { m_keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_keys, (a, b) => a.time.CompareTo(b.time)); }
        }

        /// <summary>The curve's value at a time: clamped to the end keys outside them, Hermite between them.</summary>
        public float Evaluate(float time)
        {
            int n = m_keys.Length;
            if (n == 0) { return 0f; }
            if (time <= m_keys[0].time) { return m_keys[0].value; }
            if (time >= m_keys[n - 1].time) { return m_keys[n - 1].value; }
            int i = 1;
            while (m_keys[i].time < time) { i++; }
            Keyframe a = m_keys[i - 1], b = m_keys[i];
            float dt = b.time - a.time;
            if (dt <= 0f) { return b.value; }
            float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            float h00 = 2f * t3 - 3f * t2 + 1f, h10 = t3 - 2f * t2 + t, h01 = -2f * t3 + 3f * t2, h11 = t3 - t2;
            return h00 * a.value + h10 * dt * a.outTangent + h01 * b.value + h11 * dt * b.inTangent;
        }
    }
}

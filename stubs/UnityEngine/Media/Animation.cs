// Stand-in for the engine's animation objects (UnityEngine Animator, AnimationCurve, Keyframe,
// Gradient and its keys, ParticleSystem). There are no clips or state machines: the Animator keeps
// its parameters (SetFloat with a damp time moves toward the value as the engine's damper does) and
// layer weights; curves and gradients evaluate for real; a particle system keeps whether it plays.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        [NonSerialized] readonly Dictionary<string, float> floats = new Dictionary<string, float>();
        [NonSerialized] readonly Dictionary<string, bool> bools = new Dictionary<string, bool>();
        [NonSerialized] readonly Dictionary<int, float> layerWeights = new Dictionary<int, float>();

        /// <summary>
        /// Any name is accepted and an unknown one reads back as 0 or false, while Unity's Animator
        /// only knows the parameters of its controller and warns about others.
        /// </summary>
        public void SetFloat(string name, float value) => floats[name] = value;

        // Moves the parameter toward value: the further dampTime, the slower.
        public void SetFloat(string name, float value, float dampTime, float deltaTime)
        {
            float current = GetFloat(name);
            floats[name] = dampTime > 0 ? current + (value - current) * deltaTime / (dampTime + deltaTime) : value;
        }

        public float GetFloat(string name) => floats.TryGetValue(name, out var v) ? v : 0f;

        public void SetBool(string name, bool value) => bools[name] = value;

        // A trigger stays set until a transition uses it; with no state machine here it stays set.
        public void SetTrigger(string name) => bools[name] = true;

        public bool GetBool(string name) => bools.TryGetValue(name, out var v) && v;

        public void SetLayerWeight(int layerIndex, float weight) => layerWeights[layerIndex] = weight;

        // The base layer weighs 1, the others 0 until set.
        public float GetLayerWeight(int layerIndex) => layerWeights.TryGetValue(layerIndex, out var w) ? w : layerIndex == 0 ? 1f : 0f;
    }

    [Serializable]
    public struct Keyframe
    {
        public float time, value, inTangent, outTangent;

        public Keyframe(float time, float value) : this(time, value, 0, 0) { }

        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            this.time = time; this.value = value; this.inTangent = inTangent; this.outTangent = outTangent;
        }
    }

    [Serializable]
    public class AnimationCurve
    {
        [SerializeField] private Keyframe[] m_Keys;

        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get { return (Keyframe[])m_Keys.Clone(); }
            set { m_Keys = (Keyframe[])(value ?? new Keyframe[0]).Clone(); Array.Sort(m_Keys, (a, b) => a.time.CompareTo(b.time)); }
        }

        public static AnimationCurve Linear(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            float tangent = timeEnd != timeStart ? (valueEnd - valueStart) / (timeEnd - timeStart) : 0;
            return new AnimationCurve(new Keyframe(timeStart, valueStart, 0, tangent), new Keyframe(timeEnd, valueEnd, tangent, 0));
        }

        public static AnimationCurve EaseInOut(float timeStart, float valueStart, float timeEnd, float valueEnd)
        {
            return new AnimationCurve(new Keyframe(timeStart, valueStart), new Keyframe(timeEnd, valueEnd));
        }

        // Cubic Hermite between the keys around time, held at the end keys outside them.
        public float Evaluate(float time)
        {
            if (m_Keys.Length == 0) return 0;
            // Times outside the keys always hold the end values; there is no pre- or post-wrap
            // mode as Unity's curves have.
            if (time <= m_Keys[0].time) return m_Keys[0].value;
            if (time >= m_Keys[m_Keys.Length - 1].time) return m_Keys[m_Keys.Length - 1].value;
            int i = 1;
            while (m_Keys[i].time < time) i++;
            Keyframe a = m_Keys[i - 1], b = m_Keys[i];
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time, t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
            return (2 * t3 - 3 * t2 + 1) * a.value + (t3 - 2 * t2 + t) * a.outTangent * dt
                 + (-2 * t3 + 3 * t2) * b.value + (t3 - t2) * b.inTangent * dt;
        }
    }

    [Serializable]
    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public class Gradient
    {
        [SerializeField] private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0), new GradientColorKey(Color.white, 1) };
        [SerializeField] private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) };

        public GradientColorKey[] colorKeys { get { return (GradientColorKey[])m_ColorKeys.Clone(); } set { m_ColorKeys = Sorted(value, k => k.time); } }
        public GradientAlphaKey[] alphaKeys { get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); } set { m_AlphaKeys = Sorted(value, k => k.time); } }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            this.colorKeys = colorKeys;
            this.alphaKeys = alphaKeys;
        }

        // Colour from the colour keys and alpha from the alpha keys, each blended linearly.
        public Color Evaluate(float time)
        {
            // Keys are always blended; Unity's fixed gradient mode, which steps from key to key,
            // has no counterpart here.
            var keys = m_ColorKeys;
            Color c = Color.white;
            if (keys.Length > 0)
            {
                int i = Segment(keys.Length, j => keys[j].time, time, out float f);
                Color a = keys[i].color, b = keys[Math.Min(i + 1, keys.Length - 1)].color;
                c = new Color(a.r + (b.r - a.r) * f, a.g + (b.g - a.g) * f, a.b + (b.b - a.b) * f);
            }
            var alphas = m_AlphaKeys;
            if (alphas.Length > 0)
            {
                int i = Segment(alphas.Length, j => alphas[j].time, time, out float f);
                float a = alphas[i].alpha, b = alphas[Math.Min(i + 1, alphas.Length - 1)].alpha;
                c.a = a + (b - a) * f;
            }
            return c;
        }

        // The key at or before time, and how far time is toward the next one.
        static int Segment(int count, Func<int, float> timeOf, float time, out float f)
        {
            f = 0;
            if (time <= timeOf(0)) return 0;
            for (int i = 0; i < count - 1; i++)
                if (time < timeOf(i + 1)) { f = (time - timeOf(i)) / (timeOf(i + 1) - timeOf(i)); return i; }
            return count - 1;
        }

        static T[] Sorted<T>(T[] keys, Func<T, float> timeOf)
        {
            var copy = (T[])(keys ?? new T[0]).Clone();
            Array.Sort(copy, (a, b) => timeOf(a).CompareTo(timeOf(b)));
            return copy;
        }
    }

    public class ParticleSystem : Component
    {
        [SerializeField] private bool m_Loop = true;
        [NonSerialized] private bool m_Playing;

        public bool loop { get { return m_Loop; } set { m_Loop = value; } }
        /// <summary>
        /// Stays true after Play until Stop, even when loop is false, while Unity's system stops
        /// playing once its duration has passed and its particles are gone.
        /// </summary>
        public bool isPlaying { get { return m_Playing; } }

        public void Play(bool withChildren = true)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) ps.m_Playing = true;
        }

        public void Stop(bool withChildren = true)
        {
            foreach (var ps in withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this }) ps.m_Playing = false;
        }
    }
}

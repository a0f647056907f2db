// Stand-in for the engine's audio (UnityEngine AudioSource and AudioClip, UnityEngine.Audio AudioMixer
// and AudioMixerGroup). Nothing is heard: Play, PlayOneShot and Stop print `[sound] object: clip` to
// standard output (Stop adds " (stop)"); a source keeps its settings and whether it plays; a mixer
// keeps the floats set on it.
using System;
using System.Collections.Generic;
using UnityEngine.Audio;

namespace UnityEngine
{
    public sealed class AudioClip : Object
    {
        public float length { get; private set; }

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
        {
            return new AudioClip { name = name, length = frequency > 0 ? (float)lengthSamples / frequency : 0 };
        }
    }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public AudioMixerGroup outputAudioMixerGroup;
        public float volume = 1f, pitch = 1f, spatialBlend, dopplerLevel = 1f, minDistance = 1f, maxDistance = 500f;
        public int priority = 128;
        public bool loop, playOnAwake = true;
        [NonSerialized] private bool m_Played;
        [NonSerialized] private float m_StartTime;

        // Playing until stopped, or until a clip that does not loop has run its length.
        public bool isPlaying
        {
            get
            {
                if (!m_Played || clip == null) return false;
                return loop || (Time.unscaledTime - m_StartTime) * Mathf.Abs(pitch) < clip.length;
            }
        }

        void OnEnable()
        {
            if (playOnAwake && clip != null) Play();
        }

        void OnDisable()
        {
            m_Played = false;
        }

        public void Play()
        {
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            if (clip == null) return;
            m_Played = true;
            m_StartTime = Time.unscaledTime;
            Console.WriteLine($"[sound] {name}: {clip.name}");
        }

        public void PlayOneShot(AudioClip clip) => PlayOneShot(clip, 1f);

        public void PlayOneShot(AudioClip clip, float volumeScale)
        {
            if (clip == null) { Debug.LogError("PlayOneShot was called with a null AudioClip."); return; }
            if (!isActiveAndEnabled) { Debug.LogWarning("Can not play a disabled audio source"); return; }
            Console.WriteLine($"[sound] {name}: {clip.name}");
        }

        public void Stop()
        {
            m_Played = false;
            Console.WriteLine($"[sound] {name}: {(clip != null ? clip.name + " " : "")}(stop)");
        }
    }
}

namespace UnityEngine.Audio
{
    public class AudioMixer : Object
    {
        readonly Dictionary<string, float> floats = new Dictionary<string, float>();

        public AudioMixer(string name) { this.name = name; }

        public bool SetFloat(string name, float value)
        {
            floats[name] = value;
            return true;
        }

        // False, and 0, for a parameter that was never set.
        public bool GetFloat(string name, out float value) => floats.TryGetValue(name, out value);
    }

    public class AudioMixerGroup : Object
    {
        public AudioMixerGroup(string name) { this.name = name; }
    }
}

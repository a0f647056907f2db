/*
 * Serializable settings for one named sound: candidate clips, volume, pitch range, priority,
 * looping, mixer group and 3D distance limits. The source field is hidden from the inspector.
 */
using UnityEngine;
using UnityEngine.Audio;

[System.Serializable]
public class Sound 
{
    public string name;
    public AudioClip[] clips;

    [Range(0f, 1f)]
    public float volume = 1f;
    [Range(0f, 2f)]
    public float minPitch = 1f;
    [Range(0f, 2f)]
    public float maxPitch = 1f;
    [Range(0, 256)]
    public int priority = 128;
    public bool playOnAwake;
    public bool loop;

    public AudioMixerGroup group;

    public float minDistance = 5f;
    public float maxDistance = 40f;

    [HideInInspector]
    public AudioSource source;
}

using UnityEngine;
using Photon.Pun;

/// <summary>
/// Plays an object's sounds by name from one 3D AudioSource per Sound. PlayNetworked goes through
/// the PhotonView on the same object, so that object needs one.
/// </summary>
public class AudioManager : MonoBehaviour
{
    /// <summary>
    /// The local player's avatar, set by SetAsMain.
    /// </summary>
    public static AudioManager MainInstance;

    [SerializeField] private Sound[] sounds = new Sound[0];

    private PhotonView PV;

    private void Awake()
    {
        PV = GetComponent<PhotonView>();

        foreach (Sound s in sounds)
        {
            s.source = gameObject.AddComponent<AudioSource>();
            s.source.clip = s.clips.Length > 0 ? s.clips[0] : null;
            s.source.volume = s.volume;
            s.source.pitch = s.minPitch;
            s.source.priority = s.priority;
            s.source.loop = s.loop;
            s.source.playOnAwake = false;
            s.source.outputAudioMixerGroup = s.group;
            s.source.spatialBlend = 1f;
            s.source.minDistance = s.minDistance;
            s.source.maxDistance = s.maxDistance;
        }
    }

    private void Start()
    {
        foreach (Sound s in sounds)
        {
            if (s.playOnAwake)
                Play(s);
        }
    }

    public void SetAsMain()
    {
        MainInstance = this;
    }

    public void Play(string name)
    {
        Sound sound = System.Array.Find(sounds, s => s.name == name);
        if (sound == null)
        {
            Debug.LogWarning("AudioManager: Sound with name " + name + " not found on " + gameObject.name);
            return;
        }

        Play(sound);
    }

    /// <summary>
    /// Plays the sound on every client's copy of this object.
    /// </summary>
    public void PlayNetworked(string name)
    {
        PV.RPC("RPC_Play", RpcTarget.All, name);
    }

    [PunRPC]
    private void RPC_Play(string name)
    {
        Play(name);
    }

    /// <summary>
    /// Plays the first sound in the list.
    /// </summary>
    public void PlayFirst()
    {
        if (sounds.Length > 0)
            Play(sounds[0]);
    }

    /// <summary>
    /// Picks one of the sound's clips and a pitch between minPitch and maxPitch. Looping sounds
    /// replace what their source plays; the others play as one-shots so quick repeats overlap.
    /// </summary>
    private void Play(Sound sound)
    {
        if (sound.clips.Length == 0)
            return;

        AudioClip clip = sound.clips[Random.Range(0, sound.clips.Length)];
        sound.source.pitch = Random.Range(sound.minPitch, sound.maxPitch);

        if (sound.loop)
        {
            sound.source.clip = clip;
            sound.source.Play();
        }
        else
        {
            sound.source.PlayOneShot(clip);
        }
    }
}

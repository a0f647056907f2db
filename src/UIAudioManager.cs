/*
 * Keeps one persistent UI sound player across scene loads and plays named interface sounds through
 * it. Awake gives each configured UISound its own 2D AudioSource on this object. Play and Stop
 * then find a sound by name and use that source. Play does nothing when the "uiAudio" setting is
 * off, so Awake must have run and SettingsManager must exist before anything calls Play.
 */
using UnityEngine;
using UnityEngine.Audio;

public class UIAudioManager : MonoBehaviour
{
    public static UIAudioManager Instance;
    public UISound[] sounds;

    void Awake()
    {
        // A second copy, such as one created when a scene loads again, destroys itself, so the
        // first instance and its sources stay in use.
        if (Instance)
            Destroy(gameObject);
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);

            AudioMixer mixer = Resources.Load("MasterMixer") as AudioMixer;

            foreach (UISound s in sounds)
            {
                s.source = gameObject.AddComponent<AudioSource>();
                s.source.volume = s.volume;
                // Zero spatial blend and doppler make the sound play flat at the same loudness
                // wherever the camera is.
                s.source.spatialBlend = 0;
                s.source.dopplerLevel = 0;
                s.source.clip = s.clip;
            }
        }
    }

    public void Play(string name)
    {
        if (!(bool)SettingsManager.Instance.properties["uiAudio"]) return;

        // Array.Find returns the first entry with a matching name, so a duplicate name further
        // down the array is never played.
        UISound sound = System.Array.Find(sounds, sound => sound.name == name);
        if (sound == null)
        {
            Debug.LogError("UIAudioManager: Sound with name " + name + " not found");
            return;
        }

        // Random.Range on floats can return either bound, so the default 1 and 1 always gives
        // normal pitch.
        sound.source.pitch = Random.Range(sound.minPitch, sound.maxPitch);
        // PlayOneShot lets repeated clicks overlap instead of cutting off the sound already
        // playing.
        sound.source.PlayOneShot(sound.source.clip);
    }

    public void Stop(string name)
    {
        UISound sound = System.Array.Find(sounds, sound => sound.name == name);
        if (sound == null)
        {
            Debug.LogError("UIAudioManager: Sound with name " + name + " not found");
            return;
        }

        sound.source.Stop();
    }
}

[System.Serializable]
public class UISound
{

    public string name;

    public AudioClip clip;

    [HideInInspector]
    public AudioSource source;

    [Range(0f, 1f)]
    public float volume = 1;

    [Range(0f, 2f)]
    public float minPitch = 1;
    [Range(0f, 2f)]
    public float maxPitch = 1;

}

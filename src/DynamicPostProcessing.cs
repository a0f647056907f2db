/*
 * Drives a damage effect on the screen and the audio. Each health drop reported to
 * OnPlayerHealthChanged restarts a one-second fade. Update maps the fade through two curves: one
 * sets the post-process volume weight, the other sets the mixer's reverb and lowpass parameters.
 */
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.Audio;

public class DynamicPostProcessing : MonoBehaviour
{
    public static DynamicPostProcessing Instance;

    [SerializeField] private PostProcessVolume dyingPPV;
    [SerializeField] private AnimationCurve postProcessingCurve;
    [SerializeField] private AnimationCurve audioCurve;

    private float dyingTime = 1f;

    private float lastTimeDamaged;

    private AudioMixer masterMixer;

    private float lastHealth;

    private void Awake()
    {
        Instance = this;

        masterMixer = Resources.Load("MasterMixer") as AudioMixer;
    }

    public void OnPlayerHealthChanged(float health)
    {
        // lastHealth starts at 0, so the first reported health is never counted as damage.
        if (health < lastHealth)
        {
            lastTimeDamaged = Time.time;
        }

        lastHealth = health;
    }

    private void Update()
    {
        // t is 1 right after damage and falls to 0 after dyingTime; e.g. 0.25 s after a hit it is
        // 0.75.
        float t = Mathf.Clamp01((dyingTime-TimeSinceDamaged())/dyingTime);
        
        dyingPPV.weight = postProcessingCurve.Evaluate(t);
        
        // A curve value of 1 gives 0 and a value of 0 gives -80.
        masterMixer.SetFloat("reverbWet", audioCurve.Evaluate(t)*80f-80f);
        masterMixer.SetFloat("lowpassWet", audioCurve.Evaluate(t)*80f-80f);
    }

    private float TimeSinceDamaged()
    {
        return Time.time-lastTimeDamaged;
    }
}

using UnityEngine;

/// <summary>
/// Camera shake. Stress from InduceStress (0 to 1) shakes the local rotation and position by its
/// square and decays every frame. The shake is applied as an offset on top of whatever else moves
/// the transform, and removed again as the stress runs out.
/// </summary>
public class StressReceiver : MonoBehaviour
{
    [SerializeField] private Vector3 maxAngularShake = new Vector3(3f, 3f, 5f);
    [SerializeField] private Vector3 maxTranslationShake = new Vector3(0.05f, 0.05f, 0.05f);
    [SerializeField] private float frequency = 25f;
    [SerializeField] private float stressDecay = 1.5f;

    private float stress;
    private float seed;
    private Vector3 lastPositionOffset;
    private Quaternion lastRotationOffset = Quaternion.identity;

    private void Awake()
    {
        seed = Random.Range(0f, 100f);
    }

    private void Update()
    {
        float shake = stress * stress;
        float t = Time.time * frequency + seed;

        Vector3 positionOffset = new Vector3(
            maxTranslationShake.x * Wave(t, 0f),
            maxTranslationShake.y * Wave(t, 1f),
            maxTranslationShake.z * Wave(t, 2f)) * shake;
        Quaternion rotationOffset = Quaternion.Euler(new Vector3(
            maxAngularShake.x * Wave(t, 3f),
            maxAngularShake.y * Wave(t, 4f),
            maxAngularShake.z * Wave(t, 5f)) * shake);

        transform.localPosition += positionOffset - lastPositionOffset;
        transform.localRotation = transform.localRotation * Quaternion.Inverse(lastRotationOffset) * rotationOffset;

        lastPositionOffset = positionOffset;
        lastRotationOffset = rotationOffset;

        stress = Mathf.Clamp01(stress - stressDecay * Time.deltaTime);
    }

    public void InduceStress(float amount)
    {
        stress = Mathf.Clamp01(stress + amount);
    }

    /// <summary>
    /// A smooth value between -1 and 1 that differs for each axis.
    /// </summary>
    private float Wave(float t, float axis)
    {
        return Mathf.Sin(t + axis * 17f) * 0.6f + Mathf.Sin(t * 1.7f + axis * 31f) * 0.4f;
    }
}

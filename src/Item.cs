/*
 * Holds the runtime state of one item, built from its ItemInfo asset: ammo counts, next use time,
 * and a spread value that decays every frame. Fire aims and plays muzzle particles, and shows a
 * brief light at night.
 */
using UnityEngine;

public class Item : MonoBehaviour
{
    public ItemInfo info;

    public GameObject graphics;

    [SerializeField] private WeaponModPart[] modParts;

    [HideInInspector]
    public float bulletSpread;

    [HideInInspector]
    public int ammo;

    [HideInInspector]
    public int totalAmmo;

    [HideInInspector]
    public float nextTimeToUse;

    public ParticleSystem[] directionalParticles;
    public ParticleSystem[] effectParticles;
    public GameObject muzzleFlashLight;

    private void Awake()
    {
        // Starts with one magazine loaded and the rest in reserve. For example, startingAmmo 90
        // and magazineSize 30 give ammo 30 and totalAmmo 60.
        totalAmmo = info.startingAmmo;
        ammo = info.magazineSize;
        totalAmmo -= ammo;
    }

    public void Fire(Vector3 direction, int particleIndex)
    {
        directionalParticles[particleIndex].transform.rotation = Quaternion.LookRotation(direction);

        directionalParticles[particleIndex].Play();

        if ((bool)SettingsManager.Instance.properties["muzzleFlash"])
        {
            if (WorldInfo.Instance.night)
            {
                muzzleFlashLight.SetActive(true);

                // Turns the light back off 0.08 s later.
                Invoke(nameof(HideLight), 0.08f);
            }

            // The extra effect particles play only for particle index 0, and only when the
            // muzzleFlash setting is on.
            if (particleIndex == 0)
            {
                foreach (var p in effectParticles)
                {
                    p.Play();
                }
            }
        }
    }

    private void Update()
    {
        // Spread drops by bulletSpreadDecrease per second and is clamped to 0..maxBulletSpread, so
        // a value above the cap is cut back on the next frame.
        bulletSpread = Mathf.Clamp(bulletSpread - info.bulletSpreadDecrease * Time.deltaTime, 0, info.maxBulletSpread);
    }

    private void HideLight()
    {
        muzzleFlashLight.SetActive(false);
    }
}

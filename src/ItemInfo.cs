/*
 * A ScriptableObject asset, created from the Create menu, that holds per-item tuning: damage and
 * use rate, magazine and reload values, spread and aim-down-sights settings, animation layers, and
 * display and collision data.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemInfo")]
public class ItemInfo : ScriptableObject
{
    public ItemType type;

    public float movementSpreadMultiplier = 1.0f;
    public float movementADSAnimationMultiplier = 1.0f;
    public float cameraADSBobMultiplier = 0.15f;

    [Header("Use")]
    public int damage;
    public float useDelay;
    public int shots;
    /// <summary>
    /// Range limits these values to 0–1 only in the inspector; values assigned from code are not
    /// clamped.
    /// </summary>
    [Range(0.0f, 1.0f)] public float cameraShake;
    [Range(0.0f, 1.0f)] public float adsCameraShake;

    [Header("Reload")]
    public float reloadTime;
    public int magazineSize;
    public int startingAmmo;
    public bool individualReload;

    [Header("Dynamic")]
    public float bulletSpread;
    public float adsBulletSpread;
    public float maxBulletSpread;
    /// <summary>
    /// The amount per second by which Item.Update lowers the item's current spread.
    /// </summary>
    public float bulletSpreadDecrease;

    public float normalSpread;
    public float adsSpread;
    public float adsFOVChange;
    public bool useScopedMouseSensitivity;

    [Header("Animation")]
    public int[] animationLayers;

    [Header("System")]
    public Sprite icon;
    public string deathSpriteName;
    public GameObject permanentEffectPrefab;
    public LayerMask projectileColliderMask;
    public CrosshairType crosshairType;
}

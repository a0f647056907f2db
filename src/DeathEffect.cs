using UnityEngine;

/// <summary>
/// A death effect the player can pick once their level reaches level; it also chooses the health
/// indicator style.
/// </summary>
[System.Serializable]
public class DeathEffect
{
    public string name;
    public GameObject prefab;
    public Texture icon;
    public int level;
    /// <summary>
    /// When set, the menu preview is destroyed and spawned again every loopTime seconds.
    /// </summary>
    public bool destroyLoop;
    public float loopTime;
    public HealthIndicatorEnum healthIndicator;
}

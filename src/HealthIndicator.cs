using UnityEngine;

/// <summary>
/// The HUD screen shown for one health indicator style.
/// </summary>
[System.Serializable]
public class HealthIndicator
{
    public HealthIndicatorEnum target;
    public GameObject screen;
}

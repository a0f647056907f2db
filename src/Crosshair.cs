using UnityEngine;

/// <summary>
/// The HUD crosshair: one set of four lines per CrosshairType, each array indexed by that type.
/// </summary>
[System.Serializable]
public class Crosshair
{
    public GameObject container;
    public Transform[] left;
    public Transform[] right;
    public Transform[] up;
    public Transform[] down;
}

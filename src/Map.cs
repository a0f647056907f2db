using UnityEngine;

/// <summary>
/// A playable map in the vote list; buildIndex is the scene loaded when it wins.
/// </summary>
[System.Serializable]
public class Map
{
    public string name;
    public Sprite icon;
    public int buildIndex;
}

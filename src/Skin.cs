using UnityEngine;

/// <summary>
/// A player skin; without an icon the material's texture is shown on its button.
/// </summary>
[System.Serializable]
public class Skin
{
    public string name;
    public Material mat;
    public Texture icon;
    public bool requiresAllAchievements;
}

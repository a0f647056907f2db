/*
 * Asset that holds a weapon part's title and description.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "WeaponPartObject", menuName = "WeaponPartObject")]
public class WeaponPartObject : ScriptableObject
{
    public string title;
    public string description;
}

/*
 * Asset that defines an achievement: a title, a description, the PlayerPrefs key of the stat to
 * track, and the count that stat must reach.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "AchievementObject", menuName = "AchievementObject")]
public class AchievementObject : ScriptableObject
{
    public string title;
    public string description;
    public string statName;
    public int amount;
}

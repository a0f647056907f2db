/*
 * A stat with a fixed base and an additive modifier. SetValueToZero turns base 5 into modifier -5,
 * so GetValue returns 0.
 */
using UnityEngine;

[System.Serializable]
public class StatInfo
{
    public StatInfo(float defaultValue) { this.defaultValue = defaultValue; }

    public float defaultValue;
    public float modifier = 0;
    public float GetValue() { return defaultValue + modifier; }
    public void ChangeModifier(float amount) { modifier += amount; }
    public void SetModifier(float amount) { modifier = amount; }
    public void ResetModifier() { modifier = 0; }
    public void SetValueToZero() { modifier = -defaultValue; }
}

/*
 * Shows a chosen weapon mod part and plays a particle effect as feedback.
 */
using UnityEngine;

public class UI_WeaponModPart : MonoBehaviour
{
    [SerializeField] ParticleSystem modPS;
    public WeaponModPart modPart;

    public void EnableIndex(int index)
    {
        modPart.EnableIndex(index);
        modPS.Play();
    }
}

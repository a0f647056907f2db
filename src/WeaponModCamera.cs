/*
 * Smoothly moves the weapon mod camera to a target position when one is set.
 */
using UnityEngine;
using DG.Tweening;

public class WeaponModCamera : MonoBehaviour
{
    Vector3 pos;

    public void SetTarget(Vector3 _pos)
    {
        pos = _pos;
        // A DOTween move eases out over 0.3 seconds.
        transform.DOMove(pos, 0.3f).SetEase(Ease.OutExpo);
    }
}

using UnityEngine;
using DG.Tweening;

public class CinematicBarController : MonoBehaviour
{
    [SerializeField] RectTransform topBar = default;
    [SerializeField] RectTransform bottomBar = default;

    public void Activate()
    {

    }

    public void Deactivate()
    {

    }
}

using UnityEngine;
using DG.Tweening;

public class CinematicBarController : MonoBehaviour
{
    [SerializeField] RectTransform topBar = default;
    [SerializeField] RectTransform bottomBar = default;

    /// <summary>
    /// The bars slide in from the top and bottom edges by their own height, and back out again.
    /// </summary>
    public void Activate()
    {
        // Zero is the on-screen position. Deactivate moves each bar outward by its own height.
        topBar.DOLocalMoveY(0, 0.5f).SetEase(Ease.OutExpo);
        bottomBar.DOLocalMoveY(0, 0.5f).SetEase(Ease.OutExpo);
    }

    public void Deactivate()
    {
        // The top bar moves up and the bottom bar moves down.
        topBar.DOLocalMoveY(topBar.sizeDelta.y, 0.5f).SetEase(Ease.OutExpo);
        bottomBar.DOLocalMoveY(-bottomBar.sizeDelta.y, 0.5f).SetEase(Ease.OutExpo);
    }
}

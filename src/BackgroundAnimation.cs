/*
 * Slides the background down to local Y -100 over 2 s at constant speed, then snaps back to the
 * start and repeats forever.
 */
using UnityEngine;
using DG.Tweening;

public class BackgroundAnimation : MonoBehaviour
{
    [SerializeField] RectTransform background;

    void Start()
    {
        background.DOLocalMoveY(-100, 2f).SetEase(Ease.Linear).SetLoops(-1);
    }
}

/*
 * Fades the canvas group in over 2 s, holds it, then fades it out over 1 s starting at 4 s.
 */
using UnityEngine;
using DG.Tweening;

public class DeterminationDeathEffect : MonoBehaviour
{
    [SerializeField] CanvasGroup cg;

    void Start()
    {
        cg.DOFade(1f, 2f).SetEase(Ease.InOutSine);
        cg.DOFade(0f, 1f).SetEase(Ease.InOutSine).SetDelay(4f);
    }
}

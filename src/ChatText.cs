/*
 * New chat lines pop in from 60% scale and zero alpha over 0.3 s. SetUpdate(true) runs the tweens
 * on unscaled time.
 */
using UnityEngine;
using DG.Tweening;

public class ChatText : MonoBehaviour
{
    [SerializeField] CanvasGroup CG;

    void Start()
    {
        transform.localScale = 0.6f * Vector3.one;
        CG.alpha = 0f;
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
        CG.DOFade(1f, 0.3f).SetEase(Ease.OutExpo).SetUpdate(true);
    }
}

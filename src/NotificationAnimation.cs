using UnityEngine;
using DG.Tweening;

/// <summary>
/// Fades and pops its canvas group in and out. It starts hidden; ShowAnimation keeps it shown
/// until HideAnimation, and DoAnimation shows it for a number of seconds.
/// </summary>
public class NotificationAnimation : MonoBehaviour
{
    [SerializeField] private CanvasGroup canvasGroup;
    [SerializeField] private float fadeDuration = 0.3f;

    /// <summary>
    /// Time at which a pending hide starts, or -1 when none is pending.
    /// </summary>
    private float timeToHide = -1f;

    private void Awake()
    {
        canvasGroup.alpha = 0f;
    }

    private void Update()
    {
        if (timeToHide != -1f && Time.time >= timeToHide)
        {
            timeToHide = -1f;
            Hide();
        }
    }

    public void DoAnimation(float seconds)
    {
        ShowAnimation();
        HideAnimation(seconds);
    }

    /// <summary>
    /// Shows the notification and cancels any pending hide.
    /// </summary>
    public void ShowAnimation()
    {
        timeToHide = -1f;

        DOTween.Kill(canvasGroup);
        DOTween.Kill(transform);

        transform.localScale = Vector3.one * 0.8f;
        transform.DOScale(1f, fadeDuration).SetEase(Ease.OutExpo);
        canvasGroup.DOFade(1f, fadeDuration).SetEase(Ease.OutExpo);
    }

    public void HideAnimation(float delay)
    {
        if (delay <= 0f)
        {
            timeToHide = -1f;
            Hide();
        }
        else
        {
            timeToHide = Time.time + delay;
        }
    }

    private void Hide()
    {
        DOTween.Kill(canvasGroup);
        DOTween.Kill(transform);

        canvasGroup.DOFade(0f, fadeDuration).SetEase(Ease.OutExpo);
    }
}

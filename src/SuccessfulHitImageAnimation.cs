using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;

/// <summary>
/// The hit marker: flashes in one colour on a hit and bigger and longer in another on a kill, then
/// fades out.
/// </summary>
public class SuccessfulHitImageAnimation : MonoBehaviour
{
    [SerializeField] private Image image;
    [SerializeField] private Color hitColor = Color.white;
    [SerializeField] private Color killColor = Color.red;
    [SerializeField] private float hitDuration = 0.3f;
    [SerializeField] private float killDuration = 0.8f;

    private void Awake()
    {
        Color color = image.color;
        color.a = 0f;
        image.color = color;
    }

    public void Hit()
    {
        Flash(hitColor, 1.2f, hitDuration);
    }

    public void Kill()
    {
        Flash(killColor, 1.6f, killDuration);
    }

    private void Flash(Color color, float scale, float duration)
    {
        DOTween.Kill(image);
        DOTween.Kill(image.transform);

        color.a = 1f;
        image.color = color;
        image.transform.localScale = Vector3.one * scale;

        image.DOFade(0f, duration).SetEase(Ease.InExpo);
        image.transform.DOScale(1f, duration).SetEase(Ease.OutExpo);
    }
}

/*
 * Scales this object up to 1.08 over 0.3 seconds with an OutExpo ease and plays the "hover" sound
 * when the pointer enters, then tweens back to scale 1 when it leaves. When a Selectable is
 * linked, the enter effects are skipped while it is not interactable. With animate off, only the
 * sound plays.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using DG.Tweening;

public class JalretroButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    /// <summary>
    /// Optional. When it is null, the hover effects run without any interactable check.
    /// </summary>
    [SerializeField] private Selectable selectable;
    [SerializeField] private bool animate = true;

    public void OnPointerEnter(PointerEventData eventData)
    {
        if(selectable != null)
        {
            if(selectable.interactable)
            {
                if(animate)
                    transform.DOScale(1.08f, 0.3f).SetEase(Ease.OutExpo);
                UIAudioManager.Instance.Play("hover");
            }
        }
        else
        {
            if (animate)
                transform.DOScale(1.08f, 0.3f).SetEase(Ease.OutExpo);
            UIAudioManager.Instance.Play("hover");
        }
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        if (selectable != null)
        {
            // A button that lost interactable while hovered still shrinks back.
            if (selectable.interactable || transform.localScale != Vector3.one)
            {
                if (animate)
                    transform.DOScale(1.00f, 0.3f).SetEase(Ease.OutExpo);
            }
        }
        else
        {
            if (animate)
                transform.DOScale(1.00f, 0.3f).SetEase(Ease.OutExpo);
        }
    }
}

/*
 * Lets the user spin a model by dragging the mouse sideways over this UI element, and fades in a
 * drag hint while the pointer hovers. A left press while hovered starts a drag that continues
 * after the pointer leaves. Each frame it rotates moveTransform about its own up axis by the raw
 * Mouse X delta times moveMultiplier.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using DG.Tweening;
using UnityEngine.UI;

public class RenderTextureMovementDrag : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    [SerializeField] private Transform moveTransform;
    [SerializeField] private float moveMultiplier;

    [SerializeField] private Image dragIndicator;

    private bool focused;
    private bool dragging;

    public void OnPointerEnter(PointerEventData eventData)
    {
        focused = true;
        dragIndicator.DOFade(1, 0.3f).SetEase(Ease.OutExpo);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        focused = false;

        // Keeps the hint visible while a drag is still in progress. Update fades it out on release
        // if the pointer is outside by then.
        if(!dragging)
            dragIndicator.DOFade(0, 0.3f).SetEase(Ease.OutExpo);
    }

    private void Update()
    {
        if (focused && Input.GetMouseButtonDown(0))
            dragging = true;

        if (dragging)
        {
            moveTransform.Rotate(Vector3.up * moveMultiplier * -Input.GetAxisRaw("Mouse X"));

            if (Input.GetMouseButtonUp(0))
            {
                dragging = false;

                if (!focused)
                    dragIndicator.DOFade(0, 0.3f).SetEase(Ease.OutExpo);
            }
        }
    }
}

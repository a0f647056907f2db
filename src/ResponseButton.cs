/*
 * A response tile that shows an icon and an optional lock overlay with a requirement number. When
 * clicked, it calls back with its index. AssignResponse must run before OnClick, because callback
 * stays null until then. Hover scales the tile to 1.1 and fades in the selection image, which
 * keeps pulsing in scale from Start onward.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using DG.Tweening;
using TMPro;

public class ResponseButton : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
    public delegate void Callback(int index);
    private Callback callback;

    [SerializeField] private RawImage iconImage;
    [SerializeField] private Image selected;
    [SerializeField] private GameObject lockedObject;
    [SerializeField] private TMP_Text lockedText;


    private int index;

    private void Start()
    {
        // An infinite yoyo between the current scale and 1.1. Hover tweens only the alpha of this
        // image, so the pulse keeps running underneath.
        selected.transform.DOScale(Vector3.one * 1.1f, 0.3f).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
    }

    public void AssignResponse(Callback callback, int index, Texture icon, bool locked = false, int requirement = 0)
    {
        this.callback = callback;
        this.index = index;

        // The lock label and overlay are optional references and are skipped when unassigned.
        if (lockedText != null)
            lockedText.text = string.Format("{0}", requirement);

        if (lockedObject != null)
            lockedObject.SetActive(locked);

        iconImage.texture = icon;
    }

    public void OnClick()
    {
        callback.Invoke(index);
    }

    public void OnPointerEnter(PointerEventData eventData)
    {
        transform.DOScale(Vector3.one * 1.1f, 0.3f).SetEase(Ease.OutExpo);
        selected.DOFade(1, 0.3f).SetEase(Ease.OutExpo);
    }

    public void OnPointerExit(PointerEventData eventData)
    {
        transform.DOScale(Vector3.one, 0.3f).SetEase(Ease.OutExpo);
        selected.DOFade(0, 0.3f).SetEase(Ease.OutExpo);
    }
}

/*
 * Zooms a target along its local Z axis with the mouse wheel while the canvas group is
 * interactable. The zoom stays between minZoom and maxZoom.
 */
using UnityEngine;
using DG.Tweening;

public class WeaponModScrollZoom : MonoBehaviour
{
    [SerializeField] CanvasGroup cg;

    [SerializeField] Transform target;

    [SerializeField] float minZoom;
    [SerializeField] float maxZoom;
    [SerializeField] float zoomAmount;

    float currentZoomAmount;

    // Update is called once per frame
    void Update()
    {
        if (cg.interactable)
        {
            currentZoomAmount += Input.GetAxisRaw("Mouse ScrollWheel") * zoomAmount;
            // Clamping the stored value stops the zoom from building up past either limit when
            // scrolling continues.
            currentZoomAmount = Mathf.Clamp(currentZoomAmount, minZoom, maxZoom);

            // A new eased move starts every frame, each running toward the latest clamped
            // position.
            target.DOLocalMoveZ(currentZoomAmount, 0.3f).SetEase(Ease.OutExpo);
        }
    }
}

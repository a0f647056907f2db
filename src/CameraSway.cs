/*
 * Sways the camera's local position against mouse movement. Only the client that owns the parent
 * PhotonView does this. The mouse delta is scaled, negated, clamped and eased toward the resting
 * position. While aiming (ads), a separate set of scale, clamp and smoothing values is used.
 */
using Photon.Pun;
using UnityEngine;

public class CameraSway : MonoBehaviour
{
    [SerializeField] float amount;
    [SerializeField] float smoothAmount;
    [SerializeField] float clampAmount;
    [SerializeField] float ADSamount;
    [SerializeField] float ADSsmoothAmount;
    [SerializeField] float ADSclampAmount;

    PhotonView PV;
    PlayerController playerController;
    Vector3 initialPosition;

    void Awake()
    {
        PV = GetComponentInParent<PhotonView>();
        playerController = GetComponentInParent<PlayerController>();
    }

    void Start()
    {
        // The resting offset is captured once at Start, and all sway is measured from it.
        initialPosition = transform.localPosition;
    }

    void Update()
    {
        if (!PV.IsMine)
        {
            return;
        }

        // Input is zeroed while any UI or player focus is held, so the camera drifts back to rest.
        // Example: Mouse X = 2 with amount 0.05 gives moveX = 0.1, so the offset x is -0.1.
        float moveX = (FocusManager.Focused || FocusManager.PlayerFocused) ? 0f : Input.GetAxisRaw("Mouse X") * (playerController.ads ? ADSamount : amount);
        float moveY = (FocusManager.Focused || FocusManager.PlayerFocused) ? 0f : Input.GetAxisRaw("Mouse Y") * (playerController.ads ? ADSamount : amount);

        // The offset is negated so the camera lags behind the mouse. ClampMagnitude caps the
        // length of the combined X/Y offset, not each axis on its own.
        Vector3 finalPos = Vector3.ClampMagnitude(new Vector3(-moveX, -moveY), playerController.ads ? ADSclampAmount : clampAmount);

        // Lerp with deltaTime × smoothing moves a fraction of the remaining distance each frame.
        // This is an exponential-style ease toward the target, not a fixed-time tween.
        transform.localPosition = Vector3.Lerp(transform.localPosition, finalPos + initialPosition, Time.deltaTime * (playerController.ads ? ADSsmoothAmount : smoothAmount));
    }
}

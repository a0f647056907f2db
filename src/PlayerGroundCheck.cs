/*
 * Forwards trigger and collision events on this object to the PlayerController found on it or on a
 * parent. Enter and stay events mark the player grounded, and exit events mark it ungrounded.
 */
using UnityEngine;

public class PlayerGroundCheck : MonoBehaviour
{
    private PlayerController playerController;

    void Awake()
    {
        playerController = GetComponentInParent<PlayerController>();
    }

    private void OnTriggerEnter(Collider col)
    {
        playerController.SetGrounded(true);
    }

    private void OnTriggerExit(Collider col)
    {
        playerController.SetGrounded(false);
    }

    /// <summary>
    /// Stay events set grounded again on every physics step. So leaving one collider while still
    /// touching another is corrected on the next step.
    /// </summary>
    private void OnTriggerStay(Collider col)
    {
        playerController.SetGrounded(true);
    }

    private void OnCollisionEnter(Collision col)
    {
        playerController.SetGrounded(true);
    }

    private void OnCollisionExit(Collision col)
    {
        playerController.SetGrounded(false);
    }

    private void OnCollisionStay(Collision col)
    {
        playerController.SetGrounded(true);
    }
}

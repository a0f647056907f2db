/*
 * Keeps the object turned to match the camera's orientation, so flat sprites or text face the
 * screen.
 */
using UnityEngine;

public class CameraFacingBillboard : MonoBehaviour
{
    public Camera camera;

    void Start()
    {
        if (camera == null)
        {
            camera = Camera.main;
        }
    }

    /// <summary>
    /// This runs in LateUpdate so it uses the camera's rotation after the camera has moved this
    /// frame. If no camera is set, it looks up Camera.main again each frame and skips the frame if
    /// none is found.
    /// </summary>
    void LateUpdate()
    {
        if (camera == null)
        {
            camera = Camera.main;
            if (camera == null)
            {
                return;
            }
        }
        // The object's forward and up are copied from the camera's. This makes it parallel to the
        // view plane rather than pointing at the camera's position.
        transform.LookAt(transform.position + camera.transform.rotation * Vector3.forward, camera.transform.rotation * Vector3.up);
    }
}

// Stand-in for the engine's Camera: a perspective camera whose rays and screen points come from its
// transform, field of view and the Screen size; Camera.main is the first enabled camera tagged
// MainCamera.
using System;
using System.Linq;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float fieldOfView = 60;
        public Color backgroundColor;

        public static Camera main => Object.FindObjectsOfType<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        float Aspect => (float)Screen.width / Screen.height;
        float HalfHeight => MathF.Tan(fieldOfView * Mathf.Deg2Rad / 2);

        public Ray ViewportPointToRay(Vector3 viewport)
        {
            var local = new Vector3((viewport.x * 2 - 1) * HalfHeight * Aspect, (viewport.y * 2 - 1) * HalfHeight, 1);
            return new Ray(transform.position, transform.rotation * local);
        }

        /// <summary>Pixels from the bottom left; z is the distance in front of the camera.</summary>
        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            var local = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            float x = local.x / (local.z * HalfHeight * Aspect), y = local.y / (local.z * HalfHeight);
            return new Vector3((x + 1) / 2 * Screen.width, (y + 1) / 2 * Screen.height, local.z);
        }
    }
}

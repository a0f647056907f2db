/*
 * Follows the target's x and y each physics step while keeping its own depth.
 */
using UnityEngine;

public class MinigameCameraController : MonoBehaviour
{
	[SerializeField] Transform target;
    void FixedUpdate()
    {
	    Vector3 pos = target.position;
	    pos.z = transform.position.z;

	    transform.position = pos;
    }
}

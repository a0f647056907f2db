/*
 * Camera that turns toward a target, such as a killer, after death. Once the target has been gone
 * for half a second, it restores the world camera (if the local player is dead) and destroys
 * itself.
 */
using UnityEngine;

public class DeathCameraController : MonoBehaviour
{
    public static DeathCameraController Instance;

    [SerializeField] float speed = default;
    [SerializeField] Camera cam = default;

    private Transform target;
    private Vector3 targetDir;
    private float lostTargetTime = 0f;

    void Awake()
    {
        // Unlike the other singletons here, a new instance replaces the old one: the older camera
        // object is destroyed.
        if (Instance)
        {
            Destroy(Instance.gameObject);
        }

        Instance = this;
    }

    void Start()
    {
        cam.backgroundColor = WorldInfo.Instance.backgroundColor;
    }

    public void AssignTarget(Transform target)
    {
        this.target = target;
    }

    void Update()
    {
        if (target)
        {
            // While the target exists, this direction is refreshed. After it is lost, the last
            // direction is kept, so the camera keeps turning toward where it was.
            targetDir = target.position - transform.position;
        }
        else if (!target)
        {
            // This timer adds up the total time without a target and is never reset, so short
            // losses add together.
            lostTargetTime += Time.deltaTime;

            if (lostTargetTime >= 0.5f)
            {
                if (Links.Instance.localPhotonPlayer.dead)
                {
                    WorldInfo.Instance.worldCam.gameObject.SetActive(true);
                }
                Destroy(gameObject);

                return;
            }
        }

        float singleStep = speed * Time.deltaTime;

        // Turns at most speed × deltaTime radians per frame. Speed 2 at 0.016 s gives 0.032 rad.
        // The last argument of 0 keeps the vector's length unchanged.
        Vector3 newDir = Vector3.RotateTowards(transform.forward, targetDir, singleStep, 0.0f);

        transform.rotation = Quaternion.LookRotation(newDir);
    }
}

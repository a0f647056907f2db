/*
 * Counts focus requests of two kinds. UI focus unlocks and shows the cursor; player focus only
 * sets a static flag. Each Request raises its counter and sets the flag; each Relieve lowers the
 * counter and clears the flag once it reaches zero, clamping extra releases back to zero. When UI
 * focus ends, the cursor is locked again only if lockCursor is set.
 */
using UnityEngine;

public class FocusManager : MonoBehaviour
{
    public static FocusManager Instance;

    /// <summary>
    /// Statics let other code read the state without the instance; Awake clears them because a new
    /// instance starts with zero counts.
    /// </summary>
    public static bool Focused;
    public static bool PlayerFocused;

    private int focusCount = 0;
    private int playerFocusCount = 0;
    [SerializeField] private CinematicBarController cinematicBarController;
    [SerializeField] private bool lockCursor = false;

    private void Awake()
    {
        Instance = this;

        if (!(focusCount > 0))
            Focused = false;

        if (!(playerFocusCount > 0))
            PlayerFocused = false;
    }

    private void Start()
    {
        if (lockCursor)
        {
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
            Cursor.visible = true;
        }
    }

    public void RequestFocus()
    {
        focusCount++;

        Focused = true;

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;
    }

    public void RelieveFocus()
    {
        focusCount--;

        // E.g. two requests followed by three relieves leave the count at 0, not -1.
        if (!(focusCount > 0))
        {
            Focused = false;

            focusCount = 0;

            if (lockCursor)
            {
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;
            }
        }
    }
    
    public void RequestPlayerFocus()
    {
        playerFocusCount++;

        PlayerFocused = true;
    }

    public void RelievePlayerFocus()
    {
        playerFocusCount--;

        if (!(playerFocusCount > 0))
        {
            PlayerFocused = false;
   
            playerFocusCount = 0;
        }
    }

    public void RequestPlayerOrientation(Vector3 pos, Quaternion rot, float verticalLookRotation)
    {
        if (Links.Instance.localPhotonPlayer.avatarController)
            Links.Instance.localPhotonPlayer.avatarController.RequestOrientation(pos, rot, verticalLookRotation);
    }

    public void RequestCinematicBars()
    {
        cinematicBarController.Activate();
    }

    public void RelieveCinematicBars()
    {
        cinematicBarController.Deactivate();
    }
}

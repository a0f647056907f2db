/*
 * Static helpers that show or hide a CanvasGroup in one call, setting alpha, interactable and
 * raycast blocking together.
 */
using UnityEngine;

public class Fluff : MonoBehaviour
{
    public static void EnableCanvasGroup(CanvasGroup canvasGroup)
    {
        canvasGroup.alpha = 1;
        canvasGroup.interactable = true;
        canvasGroup.blocksRaycasts = true;
    }
    
    public static void DisableCanvasGroup(CanvasGroup canvasGroup)
    {
        canvasGroup.alpha = 0;
        canvasGroup.interactable = false;
        canvasGroup.blocksRaycasts = false;
    }
}

/*
 * Holds the references the chat manager uses to fill a channel's messages and show or hide it.
 */
using UnityEngine;

public class ChatScrollView : MonoBehaviour
{
    public Transform messageContainer;
    public CanvasGroup scrollBarCanvasGroup;
    public CanvasGroup scrollViewCanvasGroup;
}

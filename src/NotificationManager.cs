/*
 * Shows notification text through a shared NotificationAnimation. RequestNotification passes 1 to
 * DoAnimation, while the constant variants show the text until HideConstantNotification is called.
 * All three share one text field, so a new message replaces the one on screen.
 */
using UnityEngine;
using TMPro;

public class NotificationManager : MonoBehaviour
{
    public static NotificationManager Instance;

    [SerializeField] private NotificationAnimation notificationAnimator;
    [SerializeField] private TMP_Text notificationText;
    void Awake()
    {
    	Instance = this;
    }

    public void RequestNotification(string text)
    {
	    notificationText.text = text;
	    notificationAnimator.DoAnimation(1f);
    }
    
    public void ShowConstantNotification(string text)
    {
	    notificationText.text = text;
	    notificationAnimator.ShowAnimation();
    }

    public void HideConstantNotification()
    {
	    notificationAnimator.HideAnimation(0f);
    }
}

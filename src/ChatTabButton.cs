/*
 * Tab for a single chat channel. Clicking it makes its channel the chat manager's target. The
 * manager also sets its highlight color.
 */
using UnityEngine;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ChatTabButton : MonoBehaviour
{
    [SerializeField] Image image = default;
    [SerializeField] TMP_Text text = default;
    [SerializeField] Color defaultColor = default;
    [SerializeField] Color selectedColor = default;

    string channel;

    /// <summary>
    /// This must be called before OnClick is used, since it stores the channel that the click
    /// selects.
    /// </summary>
    public void AssignChat(string channel)
    {
        this.channel = channel;

        text.text = channel;
    }

    public void OnClick()
    {
        ChatManager.Instance.SetTargetChannel(channel);
    }

    public void SetSelectedState(bool selected)
    {
        image.color = selected ? selectedColor : defaultColor;
    }
}

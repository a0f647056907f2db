using Photon.Pun;
using UnityEngine;

/// <summary>
/// Automatically manages joining and leaving chat channels based on room events
/// </summary>
public class ChatAssistant : MonoBehaviourPunCallbacks
{
    string channelName;

    public override void OnJoinedRoom()
    {
        // Stored so that OnLeftRoom unsubscribes the same per-room channel it joined.
        channelName = "Room Chat " + PhotonNetwork.CurrentRoom.Name;

        ChatManager.Instance.Subscribe(channelName);
    }

    public override void OnLeftRoom()
    {
        ChatManager.Instance.Unsubscribe(channelName);
    }
}

/*
 * Displays one room from the lobby listing and refreshes its texts every 2 seconds of unscaled
 * time, so refreshing continues when timeScale is 0. On a refresh where the stored RoomInfo is
 * flagged as removed, it unregisters from Launcher and destroys itself. Clicking asks Launcher to
 * join the room by name.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Photon.Realtime;
using Photon.Pun;

public class RoomListItem : MonoBehaviour
{
    [SerializeField] private TMP_Text nameText;
    [SerializeField] private TMP_Text playerCountText;
    [SerializeField] private TMP_Text statusText;

    private RoomInfo roomInfo;
    /// <summary>
    /// Starts at 0, so the first Update refreshes at once.
    /// </summary>
    private float nextTimeToUpdateInfo;
    private float infoUpdateDelay = 2f;

    public void AssignRoom(RoomInfo roomInfo)
    {
        this.roomInfo = roomInfo;
    }

    void UpdateInfo()
    {
        if (roomInfo.RemovedFromList)
        {
            Launcher.Instance.RemoveRoomListItem(this);
            Destroy(gameObject);
        }
        else
        {
            playerCountText.text = string.Format("{0}/{1}", roomInfo.PlayerCount, roomInfo.MaxPlayers);
            nameText.text = roomInfo.Name;
            // Expects each listed room to carry a "status" property holding a RoomStatus value.
            statusText.text = ((RoomStatus)roomInfo.CustomProperties["status"]).ToString();
        }

    }

    private void Update()
    {
        if (Time.unscaledTime >= nextTimeToUpdateInfo)
        {
            nextTimeToUpdateInfo = Time.unscaledTime + infoUpdateDelay;

            UpdateInfo();
        }            
    }

    public void OnClick()
    {
        Launcher.Instance.JoinRoom(roomInfo.Name);
    }
}

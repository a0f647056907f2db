/*
 * Spawns and tracks the local player's networked avatar, counts kills and deaths, and fills the
 * kill feed and death screen. Start runs only on the owning client: it creates the avatar and
 * publishes level, kills and deaths as player custom properties. Die destroys the avatar, shows
 * the death screen and schedules CreateAvatar five seconds later, while Update counts down the
 * respawn text. A kill report goes to every client, but only the owner acts on it, and that owner
 * then broadcasts RPC_BroadcastKillMessage so every client adds a kill feed entry.
 */
using UnityEngine;
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.IO;
using TMPro;

// Create, Control and Destory the local Avatar. 
public class PhotonPlayer : MonoBehaviour
{
    private int kills;
    private int deaths;
    private int killStreak;
    /// <summary>
    /// Absolute Time.time at which the scheduled CreateAvatar runs; Update subtracts the current
    /// time to show the countdown.
    /// </summary>
    private float timeToRespawn;
    [field: HideInInspector] public PhotonView PV { get; private set; }
    [field: HideInInspector] public PhotonView avatarPV { get; private set; }
    [field: HideInInspector] public GameObject avatar { get; private set; }
    [field: HideInInspector] public PlayerController avatarController { get; private set; }
    /// <summary>
    /// Orange highlight, RGB (1, 148/255, 71/255), that marks the local player's name in kill feed
    /// entries.
    /// </summary>
    Color localPlayerColor = new Color(1.0f, 148.0f / 255.0f, 71.0f / 255.0f);
    [field: HideInInspector] public bool dead { get; private set; }

    void Awake() 
    {
        PV = GetComponent<PhotonView>();
    }

    void Start()
    {
        // Each client holds a copy of this object, so without this check every client would spawn
        // its own avatar and claim to be the local player.
        if (!PV.IsMine) { 
            return;
        }
        
        CreateAvatar();
        Links.Instance.localPhotonPlayer = this;

        UpdateCustomProperty("level", UserDataManager.Instance.GetLevel());
        UpdateCustomProperty("kills", 0);
        UpdateCustomProperty("deaths", 0);
    }

    void Update() 
    {
        if (dead) { 
            // Below one second the text switches to one decimal, so 0.43 s left shows "0.4" and
            // 3.7 s shows "4".
            Links.Instance.respawnTimeText.text = string.Format("Respawning in {0}", (timeToRespawn - Time.time).ToString(timeToRespawn - Time.time < 1f ? "0.0" : "0"));
        }
    }

    public void GetKill(Player player, string deathSpriteName)
    {
        // The RPC reaches all clients, but RPC_GetKill returns early on non-owners, so stats
        // change on one client only.
        PV.RPC("RPC_GetKill", RpcTarget.All, player, deathSpriteName);
    }

    [PunRPC]
    void RPC_GetKill(Player player, string deathSpriteName)
    {
        if (!PV.IsMine) { return; }
        Links.Instance.killTextNotificationAnimation.DoAnimation(2f);
        Links.Instance.killText.text = string.Format("<size=40>Killed</size> {0}", player.NickName);
        Links.Instance.successfulHit.Kill();
        if (AudioManager.MainInstance) {
            AudioManager.MainInstance.Play("kill");
        }

        kills++;
        killStreak++;
        GameManager.Instance.RegisterKillForLocalPlayer();
        UpdateCustomProperty("kills", kills);
        UserDataManager.Instance.GainSessionExp(100);
        PlayerPrefs.SetInt("totalKills", PlayerPrefs.GetInt("totalKills") + 1);
        
        // send message to everyone that this player killed someone and what specific kind of death (for the sprite)
        PV.RPC("RPC_BroadcastKillMessage", RpcTarget.All, player, deathSpriteName);
    }

    [PunRPC]
    void RPC_BroadcastKillMessage(Player player, string deathSpriteName)
    {
        var killFeedItem = Instantiate(Links.Instance.killFeedItemPrefab, Links.Instance.killFeedContainer);
        // With teams on, each name is coloured by the team index in that player's "team" property.
        // Otherwise the local player gets the highlight and everyone else gets white.
        killFeedItem.GetComponent<KillFeedItem>().AssignData(
            PV.Owner.NickName, 
            player.NickName, 
            RoomSettingsManager.Instance.GetGameModeInfo().teams ? 
                RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int) PV.Owner.CustomProperties["team"]]
                : (PV.Owner == PhotonNetwork.LocalPlayer) ? 
                localPlayerColor : Color.white, 
            RoomSettingsManager.Instance.GetGameModeInfo().teams ?
                RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int) player.CustomProperties["team"]]
                : (player == PhotonNetwork.LocalPlayer) ? 
                localPlayerColor : Color.white,
            deathSpriteName);
    }

    [PunRPC]
    void RPC_BroadcastWorldDeathMessage(Player player, string deathSpriteName)
    {
        var killFeedItem = Instantiate(Links.Instance.killFeedItemPrefab, Links.Instance.killFeedContainer);
        // A world death has no killer name. The victim's colour prefers the local highlight over
        // the team colour, which is the reverse of the kill message.
        killFeedItem.GetComponent<KillFeedItem>().AssignData("", player.NickName, Color.white, player == PhotonNetwork.LocalPlayer ? localPlayerColor : 
            RoomSettingsManager.Instance.GetGameModeInfo().teams ? RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int) player.CustomProperties["team"]]
            : Color.white, deathSpriteName);
    }

    [PunRPC]
    void RPC_AssignAvatar(int viewID)
    {
        // If the view is not found, for example because the avatar has already been destroyed,
        // avatar keeps its previous value.
        avatarPV = PhotonView.Find(viewID);

        if (avatarPV != null) { 
            avatar = avatarPV.gameObject;
        }
    }

    // player can only die due to their own ermor
    public void BroadcastWorldDeathMessage(string deathSpriteName)
    {
        PV.RPC("RPC_BroadcastWorldDeathMessage", RpcTarget.All, PhotonNetwork.LocalPlayer, deathSpriteName);
        PlayerPrefs.SetInt("totalWorldDeaths", PlayerPrefs.GetInt("totalWorldDeaths") + 1);
    }

    void CreateAvatar() 
    {
        // The player view's ID is passed to the avatar as instantiation data.
        object[] data = new object[] { PV.ViewID };
        Transform spawnpoint = WorldInfo.Instance.GetSpawnpoint();

        avatar = PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", "PlayerAvatar"), spawnpoint.position, spawnpoint.rotation, 0, data);
        avatarPV = avatar.GetComponent<PhotonView>();
        // Buffered, so clients that join later also resolve this player's current avatar.
        PV.RPC("RPC_AssignAvatar", RpcTarget.AllBuffered, avatarPV.ViewID);

        avatarController = avatar.GetComponent<PlayerController>(); // points to the avatar controller for local references

        WorldInfo.Instance.worldCam.gameObject.SetActive(false);
        Links.Instance.gameScreen.SetActive(true);
        Links.Instance.deathScreen.SetActive(false);

        dead = false;
    }

    public void Die()
    {
        Links.Instance.gameScreen.SetActive(false);
        Links.Instance.deathScreen.SetActive(true);
        UpgradeManager.Instance.OnPlayerDie();
        NotificationManager.Instance.HideConstantNotification();
        // Destroying through PhotonNetwork removes the avatar on all clients.
        PhotonNetwork.Destroy(avatarPV);

        deaths++;
        killStreak = 0;
        PlayerPrefs.SetInt("totalDeaths", PlayerPrefs.GetInt("totalDeaths") + 1);

        UpdateCustomProperty("deaths", deaths);

        // This five-second delay must match the one in timeToRespawn below, or the countdown will
        // disagree with the actual respawn.
        Invoke("CreateAvatar", 5.0f);

        dead = true;
        timeToRespawn = Time.time + 5f;
    }

    void UpdateCustomProperty(string property, int value) 
    {
        // Only the one key is sent, so the player's other custom properties are left unchanged.
        Hashtable hash = new Hashtable();
        hash.Add(property, value);
        PhotonNetwork.LocalPlayer.SetCustomProperties(hash);
    }
}

using UnityEngine;
using UnityEngine.SceneManagement;
using DG.Tweening;
using Photon.Pun;
using Photon.Realtime;
using System.IO;
using ExitGames.Client.Photon;

// run throughout the PHOTON GAME SCENE of the game.
// load into the scene and manage the networking components
public class PhotonRoom : MonoBehaviourPunCallbacks
{
    public static PhotonRoom Instance;
    PhotonView PV;

    void Awake() {
        if (Instance) { 
            Destroy(gameObject);
            return;
        }

        Instance = this;
        DontDestroyOnLoad(gameObject);

        PV = GetComponent<PhotonView>();
    }

    public override void OnEnable() 
    {
        base.OnEnable();
        SceneManager.sceneLoaded += OnSceneLoaded;
    }

    public override void OnDisable() 
    {
        base.OnDisable();
        SceneManager.sceneLoaded -= OnSceneLoaded;
    }

    void OnSceneLoaded(Scene scene, LoadSceneMode mode) 
    {
        if (!PhotonNetwork.IsMasterClient) { return; }
        // Build index 1 is not a play scene, so no players are spawned there.
        if (scene.buildIndex == 1) { return; } // we are not in a play scene so return

        // we are in a play scene

        foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values) { 
            // Each client gets every call but only creates its own session object, so every player
            // spawns exactly once.
            PV.RPC("RPC_CreatePlayer", RpcTarget.All, player);
        }
    }

    // called by GameManager after the game mode has finished initiating
    public void OnGameModeLoaded()
    {
        Hashtable hash = new Hashtable();
        hash.Add("level", UserDataManager.Instance.GetLevel());

        // A team set already (by the master's split in the lobby, or F) is kept.
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams && !PhotonNetwork.LocalPlayer.CustomProperties.ContainsKey("team")) { 
            // assign a team to the player based on how many players are in the teams
            int team0Num = 0;
            int team1Num = 0;

            // Players without a "team" property yet are not counted; any value other than 0 counts
            // as team 1.
            foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
            {
                if (player.CustomProperties.ContainsKey("team")) { 
                    if ((int) player.CustomProperties["team"] == 0) { team0Num++; }
                    else { team1Num++; }
                }
            }
            
            // Ties go to team 1, so with 0 vs 0 the first joiner lands in team 1.
            if (team1Num > team0Num)
            {
                hash.Add("team", 0);
            }
            else
            {
                hash.Add("team", 1);
            }
        }
    
        PhotonNetwork.LocalPlayer.SetCustomProperties(hash);

        // Players joining a match already running spawn straight away; otherwise spawning is left
        // to the scene-load RPCs.
        RoomStatus status = (RoomStatus) PhotonNetwork.CurrentRoom.CustomProperties["status"];

        if (status == RoomStatus.Started) { 
            RPC_CreatePlayer(PhotonNetwork.LocalPlayer);
        }
    }

    [PunRPC]
    void RPC_CreatePlayer(Player player)
    {
        // dont continue running if we are not the just joined player
        if (player != PhotonNetwork.LocalPlayer) { return; }

        PhotonNetwork.Instantiate(Path.Combine("PhotonPrefabs", "PhotonPlayer"), Vector3.zero, Quaternion.identity);

    }

    public void Disconnect()
    {
        PhotonNetwork.LeaveRoom();
        SceneManager.LoadScene(1);
        // The object survives scene loads, so it is removed by hand to let the next room create a
        // fresh instance.
        Destroy(gameObject);
    }
}

/*
 * Runs a match's clock, hazard spawning, team scores and end-of-game result. Start reads the
 * shared endTime from the room properties. Update shows the time left, and when it runs out the
 * master marks the room Ended with a new endTime returnDelay seconds later. Each client then sets
 * gameEnded and calls EndGame in OnRoomPropertiesUpdate, which shows the winner and invokes
 * onGameEnded, while Update slows the time scale. When the second deadline passes, each client
 * destroys its room and player objects and the master loads scene 1.
 */
using System.Collections;
using UnityEngine;
using Photon.Pun;
using Photon.Realtime;
using ExitGames.Client.Photon;
using System.Linq;
using UnityEngine.UI;
using TMPro;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class GameManager : MonoBehaviourPunCallbacks
{
    public static GameManager Instance;
    
    /// <summary>
    /// The delay between the end of an FFA game and the start of the new room, in seconds.
    /// </summary>
    private float returnDelay = 10;

    /// <summary>
    /// Kills for team 0 (shown as blue) and team 1 (red); only the master increments these, and
    /// other clients receive copies through RPC_UpdateKillsForTeams.
    /// </summary>
    private int[] killsForTeams = new int[2];

    /// <summary>
    /// Orange used for the win text when the local player wins.
    /// </summary>
    private Color localPlayerColor = new Color(255f/255f, 148f/255f, 71f/255f);

    [SerializeField] private DeathSprite[] deathSprites;

    public Callback onGameEnded;

    private float endTime;
    private bool timing;

    private bool startedGameEnding;
    [HideInInspector] public bool gameEnded;

    private PhotonView PV;
    private double timeJoined;

    /// <summary>
    /// Both start at 0, so the first barrel and the first sticky item spawn on the master's first
    /// frame with the setting on.
    /// </summary>
    private float nextTimeToCreateExplosiveBarrel;
    private float nextTimeToCreateStickyGoGo;

    public delegate void Callback();

    private void Awake()
    {
        Instance = this;

        PV = GetComponent<PhotonView>();
    }

    private void Start()
    {
        endTime = (float) PhotonNetwork.CurrentRoom.CustomProperties["endTime"];

        timeJoined = PhotonNetwork.Time;

        timing = true;

        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            Links.Instance.blueTeamText.text = killsForTeams[0].ToString();
            Links.Instance.redTeamText.text = killsForTeams[1].ToString();
        }
    }

    private void Update()
    {
        // Only the master spawns, through PhotonNetwork.Instantiate, at a random x and z between
        // the world bounds and at the first bound's y.
        if (Time.time >= nextTimeToCreateExplosiveBarrel && PhotonNetwork.IsMasterClient && (bool) PhotonNetwork.CurrentRoom.CustomProperties["rs.barrelpocalypse"])
        {
            PhotonNetwork.Instantiate("PhotonPrefabs/ExplosiveBarrel", new Vector3(Random.Range(WorldInfo.Instance.worldBounds1.x, WorldInfo.Instance.worldBounds2.x), WorldInfo.Instance.worldBounds1.y, Random.Range(WorldInfo.Instance.worldBounds1.z, WorldInfo.Instance.worldBounds2.z)), Random.rotation);
            nextTimeToCreateExplosiveBarrel = Time.time+(float) PhotonNetwork.CurrentRoom.CustomProperties["rs.barrelBetweenTime"];
        }

        if (Time.time >= nextTimeToCreateStickyGoGo && PhotonNetwork.IsMasterClient && (bool) PhotonNetwork.CurrentRoom.CustomProperties["rs.stickygogo"])
        {
            PhotonNetwork.Instantiate("PhotonPrefabs/StickyGoGo", new Vector3(Random.Range(WorldInfo.Instance.worldBounds1.x, WorldInfo.Instance.worldBounds2.x), WorldInfo.Instance.worldBounds1.y, Random.Range(WorldInfo.Instance.worldBounds1.z, WorldInfo.Instance.worldBounds2.z)), Random.rotation);
            nextTimeToCreateStickyGoGo = Time.time+(float) PhotonNetwork.CurrentRoom.CustomProperties["rs.stickygogoBetweenTime"];
        }

        if (timing)
        {
            // Time left in network seconds, split into minutes and seconds and clamped at 0; e.g.
            // 125 s left shows 02:05.
            string mins = Mathf.Max(0, Mathf.Floor(((endTime - (float) PhotonNetwork.Time) / 60f))).ToString("00");
            string seconds = Mathf.Max(0, Mathf.Floor(((endTime - (float) PhotonNetwork.Time) % 60))).ToString("00");
            
            // A team match's timer keeps the "Game Ended" that EndGame shows.
            if (!gameEnded || !RoomSettingsManager.Instance.GetGameModeInfo().teams)
                Links.Instance.timerText.text = string.Format("{0}:{1}", mins, seconds);
            
            // The deadline is reached twice: first at match end, then at the later endTime set for
            // the return delay.
            if (PhotonNetwork.Time >= endTime)
            {
                if (gameEnded)
                {
                    // Run cleanup
                    Destroy(PhotonRoom.Instance.gameObject);

                    if (Links.Instance.localPhotonPlayer.avatarPV)
                        PhotonNetwork.Destroy(Links.Instance.localPhotonPlayer.avatarPV);

                    if (Links.Instance.localPhotonPlayer.PV)
                        PhotonNetwork.Destroy(Links.Instance.localPhotonPlayer.PV);

                    if (PhotonNetwork.IsMasterClient)
                        PhotonNetwork.LoadLevel(1);

                    // Stops the timer block so the cleanup is not repeated.
                    timing = false;
                }
                else if (PhotonNetwork.IsMasterClient && !startedGameEnding)
                {
                    // Keeps the master from sending the end properties again on later frames
                    // before the update arrives.
                    startedGameEnding = true;
                    
                    Hashtable hashtable = new Hashtable();

                    hashtable.Add("status", RoomStatus.Ended);
                    // e.g. with returnDelay 10, cleanup runs 10 network seconds after the match
                    // ends.
                    hashtable.Add("endTime", (float) PhotonNetwork.Time + returnDelay);

                    PhotonNetwork.CurrentRoom.SetCustomProperties(hashtable);
                }
            }
        }

        if (gameEnded)
        {
            // Time scale drops by a fifth of each real frame time, so it nears 0 after about 5 s
            // but never reaches it; fixedDeltaTime follows it from the 0.02 used at normal speed.
            if (Time.timeScale - Time.unscaledDeltaTime/5 > 0)
            {
                Time.timeScale -= Time.unscaledDeltaTime/5;
                Time.fixedDeltaTime = Time.timeScale * 0.02f;
            }
        }
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        if (propertiesThatChanged.ContainsKey("status"))
        {
            if ((RoomStatus) propertiesThatChanged["status"] == RoomStatus.Ended)
            {
                // EndGame runs here, when the Ended status arrives, rather than where the master
                // sets it.
                gameEnded = true;

                // endTime now holds the return deadline, so the timer counts down the return
                // delay.
                endTime = (float) propertiesThatChanged["endTime"];

                EndGame();
            }
        }
    }

    private void EndGame()
    {
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            // Update leaves this text in place in team modes once gameEnded is set.
            Links.Instance.timerText.text = "Game Ended";

            // Teams win condition
            if (killsForTeams[0] > killsForTeams[1])
            {
                Links.Instance.winText.text = "Blue Wins";
                Links.Instance.winText.color = RoomSettingsManager.Instance.GetGameModeInfo().teamColors[0];
            }
            else if (killsForTeams[0] < killsForTeams[1])
            {
                Links.Instance.winText.text = "Red Wins";
                Links.Instance.winText.color = RoomSettingsManager.Instance.GetGameModeInfo().teamColors[1];
            }
            else
                Links.Instance.winText.text = "Draw";
        }
        else
        {   
            // FFA win condition
            
            // Just get the one with the highest kill count, or if its a pvp disabled match, the lowest deaths

            Player possibleWinner = PhotonNetwork.LocalPlayer;
            // Both start as the local player, who is the first baseline every other player is
            // compared against; players without the stat key are skipped.
            Player secondPlace = PhotonNetwork.LocalPlayer;

            if ((bool) PhotonNetwork.CurrentRoom.CustomProperties["rs.disablePVP"])
            {
                foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
                {
                    if (!player.CustomProperties.ContainsKey("deaths"))
                        continue;
                    
                    // Fewest deaths wins; a player who ties the leader goes to secondPlace. E.g.
                    // deaths of 3, 3 and 5 give a winner and a secondPlace both at 3, which is a
                    // draw.
                    if ((int) player.CustomProperties["deaths"] < (int) possibleWinner.CustomProperties["deaths"])
                        possibleWinner = player;
                    else if (player != possibleWinner && (int) player.CustomProperties["deaths"] <= (int) secondPlace.CustomProperties["deaths"])
                        secondPlace = player;
                }

                // The inequality check stops a lone player, who is both winner and secondPlace,
                // from drawing with themselves.
                if ((int) possibleWinner.CustomProperties["deaths"] == (int) secondPlace.CustomProperties["deaths"] && possibleWinner != secondPlace)
                {
                    Links.Instance.winText.text = "Draw";
                }
                else
                {   
                    Links.Instance.winText.text = string.Format("{0} Wins", possibleWinner.NickName);

                    if (possibleWinner == PhotonNetwork.LocalPlayer)
                    {
                        Links.Instance.winText.color = localPlayerColor;
                        PlayerPrefs.SetInt("totalFFAWins", PlayerPrefs.GetInt("totalFFAWins")+1);

                        // Experience is only given in rooms of three or more; e.g. 4 players and
                        // 6.4 minutes give 50*3 + 50*6 = 450.
                        if (PhotonNetwork.CurrentRoom.PlayerCount > 2)
                        {
                            // Gain session exp
                            float minutesPlayed = (float) (PhotonNetwork.Time - timeJoined) / 60;
                            UserDataManager.Instance.GainSessionExp(50*(PhotonNetwork.CurrentRoom.PlayerCount-1) + 50*Mathf.RoundToInt(minutesPlayed));
                        }
                    }
                    else
                    {
                        PlayerPrefs.SetInt("totalFFALosses", PlayerPrefs.GetInt("totalFFALosses")+1);
                    }
                }
            }
            else
            {
                foreach (Player player in PhotonNetwork.CurrentRoom.Players.Values)
                {
                    if (!player.CustomProperties.ContainsKey("kills"))
                        continue;
                    
                    // Most kills wins, and ties are handled the same way as in the deaths branch.
                    if ((int) player.CustomProperties["kills"] > (int) possibleWinner.CustomProperties["kills"])
                        possibleWinner = player;
                    else if (player != possibleWinner && (int) player.CustomProperties["kills"] >= (int) secondPlace.CustomProperties["kills"])
                        secondPlace = player;
                }

                if ((int) possibleWinner.CustomProperties["kills"] == (int) secondPlace.CustomProperties["kills"] && possibleWinner != secondPlace)
                {
                    Links.Instance.winText.text = "Draw";
                }
                else
                {   
                    Links.Instance.winText.text = string.Format("{0} Wins", possibleWinner.NickName);

                    if (possibleWinner == PhotonNetwork.LocalPlayer)
                    {
                        Links.Instance.winText.color = localPlayerColor;
                        PlayerPrefs.SetInt("totalFFAWins", PlayerPrefs.GetInt("totalFFAWins")+1);

                        if (PhotonNetwork.CurrentRoom.PlayerCount > 2)
                        {
                            // Gain session exp
                            float minutesPlayed = (float) (PhotonNetwork.Time - timeJoined) / 60;
                            UserDataManager.Instance.GainSessionExp(50*(PhotonNetwork.CurrentRoom.PlayerCount-1) + 50*Mathf.RoundToInt(minutesPlayed));
                        }
                    }
                    else
                    {
                        PlayerPrefs.SetInt("totalFFALosses", PlayerPrefs.GetInt("totalFFALosses")+1);
                    }
                }
            }
        }

        // Runs after the result text is set, on every client.
        onGameEnded.Invoke();
    }

    public void RegisterKillForLocalPlayer()
    {
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            // Team kills are counted only on the master, which sends the whole array back out.
            PV.RPC("RPC_RegisterKillForTeam", RpcTarget.MasterClient, (int) PhotonNetwork.LocalPlayer.CustomProperties["team"]);
        }

        // Register kill
        UpgradeManager.Instance.ChangeUpgradePoints(1);
    }

    [PunRPC]
    private void RPC_RegisterKillForTeam(int team)
    {
        // Team values outside 0 and 1 are ignored.
        if (team < 0 || team >= killsForTeams.Length)
            return;

        killsForTeams[team]++;
        // Clients replace their totals with the master's array rather than adding to them.
        PV.RPC("RPC_UpdateKillsForTeams", RpcTarget.All, (object) killsForTeams);
    }

    [PunRPC]
    private void RPC_UpdateKillsForTeams(int[] kills)
    {
        // Arrays of the wrong size are ignored, keeping the two entries that the score texts read.
        if (kills == null || kills.Length != killsForTeams.Length)
            return;

        killsForTeams = kills;

        Links.Instance.blueTeamText.text = kills[0].ToString();
        Links.Instance.redTeamText.text = kills[1].ToString();
    }
    
    public override void OnPlayerEnteredRoom(Player newPlayer)
    {
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            // Each client sends its copy of the counts to everyone, so a player who joins gets the
            // current scores.
            PV.RPC("RPC_UpdateKillsForTeams", RpcTarget.All, (object) killsForTeams);
        }
    }

    /// <summary>
    /// Searches by name; an unknown name logs a warning and falls back to the first sprite.
    /// </summary>
    public Sprite GetDeathSprite(string spriteName)
    {
        foreach (DeathSprite deathSprite in deathSprites)
        {
            if (deathSprite.name == spriteName)
            {
                return deathSprite.sprite;
            }
        }

        Debug.LogWarning("No death sprite found with the name " + spriteName);

        return deathSprites[0].sprite;
    }
}

/// <summary>
/// Pairs a name passed with damage, such as "explosion", with the sprite GameManager returns for
/// it.
/// </summary>
[System.Serializable]
public class DeathSprite
{
    public string name;
    public Sprite sprite;
}

/*
 * Shows one room member in the lobby list: name with a host suffix, ready markers, level icon and
 * number, a looping background gradient, and team coloring. AssignPlayer stores the Player and
 * replays its current custom properties through the same handler that later network updates use,
 * so first and later state take one path. Ready changes are reported to Launcher. The local player
 * can press F to ask Launcher to toggle teams when the game mode has teams.
 */
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using ExitGames.Client.Photon;

public class PlayerListItem : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text usernameText;
    [SerializeField] private Image backgroundImage;
    [SerializeField] private TMP_Text levelText;
    [SerializeField] private Color localPlayerColor;
    [SerializeField] private GameObject readyObj;
    [SerializeField] private GameObject notReadyObj;
    [SerializeField] private Image levelImage;
    [SerializeField] private Color[] teamColors;

    [HideInInspector] public Player player;
    [HideInInspector] public bool ready;

    public void AssignPlayer(Player player)
    {
        this.player = player;

        if (player == PhotonNetwork.LocalPlayer)
            usernameText.color = localPlayerColor;

        usernameText.text = player.NickName + (player.IsMasterClient ? " (Host)" : "");

        // The full property set is passed as the changed set, so ready, level and team are filled
        // from what the player already has. Missing keys are skipped.
        OnPlayerPropertiesUpdate(player, player.CustomProperties);

    }

    public void OnPlayerLeft()
    {
        Destroy(gameObject);
    }

    void Update()
    {
        // Every list item runs this check, but only the one bound to the local player reacts, so
        // one press triggers one toggle.
        if (Input.GetKeyDown(KeyCode.F) && player == PhotonNetwork.LocalPlayer)
        {
            if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
                Launcher.Instance.OnPlayerTeamToggled();
        }

    }

    void SetReadyState(bool readyState)
    {
        ready = readyState;

        readyObj.SetActive(readyState);
        notReadyObj.SetActive(!readyState);

        Launcher.Instance.OnPlayerReadyStateChanged();
    }

    void SetTeam(int team)
    {
        // teamColors is indexed directly by the team number, so it needs an entry for every team
        // value that can arrive.
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams)
            usernameText.color = teamColors[team];
    }

    public override void OnPlayerPropertiesUpdate(Player target, Hashtable changedProps)
    {
        if (target == player)
        {
            if (changedProps.ContainsKey("ready"))
                SetReadyState((bool)changedProps["ready"]);

            if (changedProps.ContainsKey("level"))
            {
                levelImage.sprite = UserDataManager.Instance.LevelToIcon((int)changedProps["level"]);
                levelText.text = ((int)changedProps["level"]).ToString();

                // Stops the earlier infinite yoyo gradient on this image before starting the new
                // one, so only one tween drives its color.
                DOTween.Kill(backgroundImage);
                backgroundImage.DOGradientColor(UserDataManager.Instance.LevelToGradient((int)changedProps["level"]), 3).SetEase(Ease.InOutSine).SetLoops(-1, LoopType.Yoyo);
            }

            if (changedProps.ContainsKey("team"))
                SetTeam((int)changedProps["team"]);
        }
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        // When the mode changes to anything other than TeamDeathmatch, team coloring is replaced
        // by the local-player color or white. The else belongs to the inner if.
        if (propertiesThatChanged.ContainsKey("rs.gamemode") && (GameMode)propertiesThatChanged["rs.gamemode"] != GameMode.TeamDeathmatch)
            if (player == PhotonNetwork.LocalPlayer)
                usernameText.color = localPlayerColor;
            else
                usernameText.color = Color.white;

    }
}

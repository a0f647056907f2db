/*
 * Shows a scoreboard panel while the scoreboard button is held, and keeps it shown once the game
 * has ended. One row is created for each player already in the room at Start and for each player
 * who joins later. Rows leave only through RemovePlayerScoreboardItem, which also re-sorts.
 * OnSortingStatUpdated orders the list by each row's sorting stat and rebuilds the sibling order
 * so the best row is on top.
 */
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;

public class ScoreboardManager : MonoBehaviourPunCallbacks
{
    public static ScoreboardManager Instance;

    [SerializeField] private CanvasGroup scoreboardCanvasGroup;
    [SerializeField] private Transform playerScoreboardItemContainer;
    [SerializeField] private GameObject playerScoreboardItemPrefab;

    List<PlayerScoreboardItem> playerScoreboardItems = new List<PlayerScoreboardItem>();

    void Awake()
    {
        Instance = this;
    }

    void Update()
    {
        // The gameEnded check stops the hold and release input from hiding the board after
        // OnGameEnded has shown it for good.
        if(InputManager.Instance.GetButtonDown("scoreboard") && !GameManager.Instance.gameEnded)
        {
            ShowScoreboard();
        }
        if(InputManager.Instance.GetButtonUp("scoreboard") && !GameManager.Instance.gameEnded)
        {
            HideScoreboard();
        }
    }

    private void Start()
    {
        foreach (Photon.Realtime.Player player in PhotonNetwork.CurrentRoom.Players.Values.ToList())
        {
            CreatePlayerScoreboardItem(player);
        }

        // Subscribed in Start and removed in OnDisable, so the handler stays registered only while
        // this component is enabled.
        GameManager.Instance.onGameEnded += OnGameEnded;
    }

    public override void OnDisable()
    {
        base.OnDisable();
        GameManager.Instance.onGameEnded -= OnGameEnded;
    }

    // to be used for when creating the UI
    private void ShowScoreboard()
    {
        scoreboardCanvasGroup.alpha = 1;
        scoreboardCanvasGroup.interactable = true;
        scoreboardCanvasGroup.blocksRaycasts = true;
    }

    private void HideScoreboard()
    {
        scoreboardCanvasGroup.alpha = 0;
        scoreboardCanvasGroup.interactable = false;
        scoreboardCanvasGroup.blocksRaycasts = false;
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        CreatePlayerScoreboardItem(newPlayer);
    }

    // if player joined
    private void CreatePlayerScoreboardItem(Photon.Realtime.Player player)
    {
        PlayerScoreboardItem psi = Instantiate(playerScoreboardItemPrefab, playerScoreboardItemContainer).GetComponent<PlayerScoreboardItem>();
        playerScoreboardItems.Add(psi);
        psi.AssignPlayer(player);
    }

    // if player left
    public void RemovePlayerScoreboardItem(PlayerScoreboardItem psi)
    {
        playerScoreboardItems.Remove(psi);
        OnSortingStatUpdated();
    }

    public void OnSortingStatUpdated()
    {
        // Sorts ascending by a signed key: the stat as is when SortingPositive is true, and
        // negated otherwise. For example, positive stats 5, 2 and 9 sort to 2, 5, 9.
        playerScoreboardItems.Sort((a, b) => (a.SortingPositive() ? a.GetSortingStat() : -a.GetSortingStat()).CompareTo(b.SortingPositive() ? b.GetSortingStat() : -b.GetSortingStat()));

        // Starting at 1 and moving each later row to the front puts the last and highest row on
        // top. With rows 2, 5, 9 this gives 9, 5, then 2. Row 0 is never moved, so it ends up
        // below the others if the container holds only these rows.
        for (int i = 1; i < playerScoreboardItems.Count; i++)
        {
            playerScoreboardItems[i].transform.SetAsFirstSibling();
        }
    }

    private void OnGameEnded()
    {
        ShowScoreboard();
    }
}

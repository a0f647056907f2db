/*
 * Represents one player's scoreboard row. It creates one stat widget per tracked stat and mirrors
 * kills and deaths from the player's custom properties into a local dictionary and those widgets.
 * It tells ScoreboardManager when the stat it sorts by changes. AssignPlayer must run first, since
 * it sets the sort rule and the player before InitializeStats builds the widgets. The row removes
 * itself when its player leaves the room.
 */
using UnityEngine;
using Photon.Realtime;
using Photon.Pun;
using ExitGames.Client.Photon;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;

public class PlayerScoreboardItem : MonoBehaviourPunCallbacks
{
    [SerializeField] private TMP_Text usernameText;

    [SerializeField] private GameObject statPrefab;
    [SerializeField] private Image levelImage;
    [SerializeField] private Transform statContainer;

    private Player player;

    private Dictionary<string, StatText> statTexts = new Dictionary<string, StatText>();
    private string[] statNames = new string[2] { "kills", "deaths" };
    private Dictionary<string, int> stats = new Dictionary<string, int>();

    private string sortingStat = "kills";
    private bool sortingPositive = true;

    public void AssignPlayer(Player player)
    {

        // With PvP disabled, the row is ranked by deaths and flagged as not positive. Otherwise it
        // is ranked by kills and flagged as positive.
        if ((bool)PhotonNetwork.CurrentRoom.CustomProperties["rs.disablePVP"])
        {
            sortingStat = "deaths";
            sortingPositive = false;
        }
        else
        {
            sortingStat = "kills";
            sortingPositive = true;
        }

        this.player = player;
        usernameText.text = player.NickName;

        if (player.CustomProperties.ContainsKey("level"))
            levelImage.sprite = UserDataManager.Instance.LevelToIcon((int)player.CustomProperties["level"]);

        InitializeStats();
    }

    /// <summary>
    /// Seeds every stat at 0 before creating widgets, so GetSortingStat has a value even if the
    /// player has no kills or deaths property yet. Dictionary.Add throws on a repeated key, so this
    /// runs once per item.
    /// </summary>
    public void InitializeStats()
    {
        foreach (string statName in statNames)
        {
            stats.Add(statName, 0);
        }

        for (int i = 0; i < statNames.Length; i++)
        {
            StatText statText = Instantiate(statPrefab, statContainer).GetComponent<StatText>();
            statTexts.Add(statNames[i], statText);
        }

        // Replays the player's existing properties so the new widgets show current values.
        OnPlayerPropertiesUpdate(player, player.CustomProperties);
    }

    public override void OnPlayerPropertiesUpdate(Player target, Hashtable changedProps)
    {
        if (target == player)
        {
            foreach (string statName in statNames)
            {
                if (changedProps.ContainsKey(statName))
                {
                    SetStat(statName, (int)changedProps[statName]);
                }
            }

            if (RoomSettingsManager.Instance.GetGameModeInfo().teams && changedProps.ContainsKey("team"))
            {
                usernameText.color = RoomSettingsManager.Instance.GetGameModeInfo().teamColors[(int)changedProps["team"]];


            }

            if (changedProps.ContainsKey("level"))
                levelImage.sprite = UserDataManager.Instance.LevelToIcon((int)changedProps["level"]);
        }
    }

    public int GetSortingStat()
    {
        // Only "kills" or "deaths" is ever set as sortingStat, and both are seeded in
        // InitializeStats, so the lookup finds a key.
        return stats[sortingStat];
    }

    public bool SortingPositive()
    {
        return sortingPositive;
    }

    private void SetStat(string name, int value)
    {
        stats[name] = value;
        statTexts[name].SetValue(value);

        // Only a change to the sort stat triggers a re-sort. For example, with PvP on, a new
        // deaths value updates the text but does not notify the manager.
        if (name == sortingStat)
            ScoreboardManager.Instance.OnSortingStatUpdated();
    }

    public override void OnPlayerLeftRoom(Player otherPlayer)
    {
        if (otherPlayer == player)
        {
            // Destroy takes effect at the end of the frame, so the manager still receives a live
            // reference.
            Destroy(gameObject);

            ScoreboardManager.Instance.RemovePlayerScoreboardItem(this);
        }
    }
}

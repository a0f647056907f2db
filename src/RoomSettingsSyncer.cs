using System;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using TMPro;
using ExitGames.Client.Photon;
using System.Linq;
using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine.Events;

/// <summary>
/// Lobby component that mirrors room options between the UI and room properties, keeps only the
/// master client able to edit them, and runs map voting with the master client as vote counter.
/// </summary>
public class RoomSettingsSyncer : MonoBehaviourPunCallbacks
{
    public static RoomSettingsSyncer Instance; // singleton class
    [SerializeField] private Setting[] settings; // the list of settings we have in our room
    [SerializeField] private Transform mapButtonContainer;
    [SerializeField] private GameObject responseButtonPrefab;
    [SerializeField] private GameObject switchTeamNotice;
    private List<MapButton> mapButtons = new List<MapButton>();
    private int prevMapButtonIndex = -1;
    private PhotonView PV;

    void Awake()
    {
        Instance = this;
        PV = GetComponent<PhotonView>();
    }


    private void Start()
    {
        SetupCallbacks();
        
        if (PhotonNetwork.InRoom) // player already joined a game, settings are handled differently
        {
            OnPermissionsUpdated();
            LoadSyncedSettings();
        }
        else // player doesn't have a game. sync with settings manager
        {
            SyncSettings();
        }

        InitializeMaps();
    }
    
    private void SetupCallbacks()
    {
        for (int i = 0; i < settings.Length; i++) // loop through all settings
        {
            // Each listener must capture its own copy; capturing i would leave every delegate
            // reading the final loop value, settings.Length.
            int index = i; // delegate needs local copy
            // Each setting is expected to carry exactly one of slider, toggle or dropdown; the
            // first one present decides how it is wired, and a setting with none gets no listener.
            if (settings[i].slider) // settings that are int will have slider.
            {
                // whenever slider is changed
                settings[index].slider.onValueChanged.AddListener (delegate 
                {
                    OnSettingChanged(index);
                });
            }
            else if (settings[i].toggle) // settings that are bool will have toggle
            {
                // whenever toggle checkbox is changed
                settings[index].toggle.onValueChanged.AddListener (delegate 
                {
                    OnSettingChanged(index);
                });
            }
            else if (settings[i].dropdown) // settings that with multiple options will have dropdown
            {
                // whenever dropdown options are changed
                settings[index].dropdown.onValueChanged.AddListener (delegate 
                {
                    OnSettingChanged(index);
                });
            }
        }
    }

    // called if player joins a room (if they were already in the game before, so doesn't requires synced settings)
    private void LoadSyncedSettings()
    {
        // Keys are copied into an array first because setting control values below fires
        // OnSettingChanged, which can write room properties while this loop runs.
        object[] roomProperties = PhotonNetwork.CurrentRoom.CustomProperties.Keys.ToArray();
        // The cast to string assumes every room property key is a string; a non-string key would
        // throw here.
        foreach (string property in roomProperties)
        {
            for (int i = 0; i < settings.Length; i++) // loop through all settings
            {
                if(settings[i].propertyName == property) // if the setting and the property are the same
                {
                    if(settings[i].slider)
                    {
                        settings[i].slider.value = Convert.ToInt32(PhotonNetwork.CurrentRoom.CustomProperties[property]);
                    }
                    else if(settings[i].toggle)
                    {
                        settings[i].toggle.isOn = Convert.ToBoolean(PhotonNetwork.CurrentRoom.CustomProperties[property]);
                    }
                    else if(settings[i].dropdown)
                    {
                        settings[i].dropdown.value = Convert.ToInt32(PhotonNetwork.CurrentRoom.CustomProperties[property]);
                    }
                    // Property names are treated as unique, so only the first setting with a
                    // matching name is updated.
                    break;
                }
            }
        }
        // now sync settings so everyone has the same in room
        SyncSettings();
    }

    // called when updated property is given.
    private void SyncSettings()
    {
        // create a dictionary so we can pass properties to settings manager
        Dictionary<string, object> propsToSync = new Dictionary<string, object>();

        // create the array to go through all our properties
        for (int i = 0; i < settings.Length; i++) // loop through all settings
        {
            object s = settings[i].GetSettingValue(); // get the setting value of our setting
            // Dictionary.Add throws on a duplicate key, so two settings sharing a propertyName
            // would break syncing.
            propsToSync.Add(settings[i].propertyName, s); // add it to the dictionary
        }

        // set new settings to the settings manager. if player is in room, this will sync the setting amongst other players
        RoomSettingsManager.Instance.SetRoomSettings(propsToSync);
    }

    // used to sync during the game, not when we are loading our settings.
    private void OnSettingChanged(int index)
    {
        RoomSettingsManager.Instance.ChangeProperty(settings[index].propertyName, settings[index].GetSettingValue());
    }

    public void OnGameModeChanged()
    {
        // The notice follows the game mode's team flag on every client; only the master client
        // reassigns teams.
        switchTeamNotice.SetActive(RoomSettingsManager.Instance.GetGameModeInfo().teams);
        if(RoomSettingsManager.Instance.GetGameModeInfo().teams)
        {
            if(PhotonNetwork.IsMasterClient)
            {
                // Teams alternate by enumeration order of the player dictionary, e.g. players
                // 0,1,2,3 get teams 0,1,0,1, so team sizes differ by at most one.
                int i = 0;
                foreach(Photon.Realtime.Player player in PhotonNetwork.CurrentRoom.Players.Values)
                {
                    Hashtable props = new Hashtable();
                    props.Add("team", i % 2);
                    player.SetCustomProperties(props);
                    i++;
                }
            }
        }
    }

    public override void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged)
    {
        // The master client is the source of room settings, so it skips echoing property changes
        // back into its own controls.
        if (!PhotonNetwork.IsMasterClient) // if we are NOT the master client
        {
            foreach (string property in propertiesThatChanged.Keys)
            {
                for (int i = 0; i < settings.Length; i++) // loop through all settings
                {
                    if (settings[i].propertyName == property) // if the setting and the property are the same
                    {
                        if (settings[i].slider)
                        {
                            // Sliders read a float here but an int in LoadSyncedSettings, so a
                            // whole-number slider can differ slightly between the join path and
                            // live updates.
                            settings[i].slider.value = Convert.ToSingle(propertiesThatChanged[property]);
                        }
                        else if (settings[i].toggle)
                        {
                            settings[i].toggle.isOn = Convert.ToBoolean(propertiesThatChanged[property]);
                        }
                        else if (settings[i].dropdown)
                        {
                            settings[i].dropdown.value = Convert.ToInt32(propertiesThatChanged[property]);
                        }
                        break;
                    }
                }
            }
        }
    }

    public override void OnMasterClientSwitched(Photon.Realtime.Player newMasterClient)
    {
        OnPermissionsUpdated();
    }

    // sync settings from our local manager to the room
    private void SyncAllSettings()
    {
        // create a dictionary so we can pass properties to settings manager
        Hashtable propsToSync = new Hashtable();

        // create the array to go through all our properties
        for (int i = 0; i < settings.Length; i++) // loop through all settings
        {
            object s = settings[i].GetSettingValue(); // get the setting value of our setting
            propsToSync.Add(settings[i].propertyName, s); // add it to the dictionary
        }

        // Sends every setting in one call so joining clients see a complete set rather than
        // partial updates.
        PhotonNetwork.CurrentRoom.SetCustomProperties(propsToSync);
    }

    public override void OnJoinedRoom()
    {
        OnPermissionsUpdated();
        // On join the master client pushes its own settings to the room; everyone else adopts the
        // room's values instead.
        if(PhotonNetwork.IsMasterClient)
        {
            SyncAllSettings();
        } else
        {
            LoadSyncedSettings();
        }
    }

    /// <summary>
    /// Re-run whenever the master client may have changed, so only the current master can edit the
    /// controls.
    /// </summary>
    private void OnPermissionsUpdated()
    {
        foreach (Setting setting in settings)
        {
            if(setting.slider)
            {
                setting.slider.interactable = (PhotonNetwork.MasterClient == PhotonNetwork.LocalPlayer); // only let master client change settings
            } else if(setting.toggle)
            {
                setting.toggle.interactable = (PhotonNetwork.MasterClient == PhotonNetwork.LocalPlayer);
            } else if(setting.dropdown)
            {
                setting.dropdown.interactable = (PhotonNetwork.MasterClient == PhotonNetwork.LocalPlayer);
            }
        }
    }

    /// <summary>
    /// A player holds at most one vote. Clicking the owned map withdraws it; clicking another map
    /// moves the vote, downvoting the previous choice.
    /// </summary>
    public void SetMapVote(int index)
    {
        if (mapButtons[index].owned) // downvoting this map
        {
            mapButtons[index].SetVoteOwner(false);
            PV.RPC("RPC_DownvoteMap", RpcTarget.MasterClient, index);
            // -2 marks a withdrawn vote for a moment; below it becomes -1 (no vote) so the next
            // upvote does not downvote a map that is no longer held.
            prevMapButtonIndex = -2;
        }
        else // we don't own this, user is upvoting
        {
            mapButtons[index].SetVoteOwner(true);
            PV.RPC("RPC_UpvoteMap", RpcTarget.MasterClient, index);
            // -1 means no current vote, so there is nothing to move away from.
            if (prevMapButtonIndex != -1 && index != prevMapButtonIndex)
            {
                mapButtons[prevMapButtonIndex].SetVoteOwner(false);
                PV.RPC("RPC_DownvoteMap", RpcTarget.MasterClient, prevMapButtonIndex);
            }
        }

        if (prevMapButtonIndex == -2)
            prevMapButtonIndex = -1;
        else
            prevMapButtonIndex = index;
    }

    [PunRPC]
    private void RPC_UpvoteMap(int index)
    {
        // The index comes from a remote client, so out-of-range values are ignored instead of
        // throwing.
        if (index < 0 || index >= mapButtons.Count)
            return;
        mapButtons[index].SetVotes(mapButtons[index].votes + 1);
        // The master client broadcasts the whole tally so every client replaces its counts instead
        // of drifting through separate increments.
        PV.RPC("RPC_UpdateMapVotes", RpcTarget.All, GetVoteArray());
    }
    [PunRPC]
    private void RPC_DownvoteMap(int index)
    {
        if (index < 0 || index >= mapButtons.Count)
            return;
        mapButtons[index].SetVotes(mapButtons[index].votes - 1);
        PV.RPC("RPC_UpdateMapVotes", RpcTarget.All, GetVoteArray());
    }
    [PunRPC]
    private void RPC_UpdateMapVotes(int[] votes)
    {
        if (votes == null)
            return;
        int i = 0;
        // Starting at 0 means that when no map has votes every map counts as tied, so the pick is
        // random across all maps.
        int highestVotes = 0;
        foreach(int vote in votes)
        {
            // Extra entries beyond the local map count are ignored.
            if (i >= mapButtons.Count)
                break;
            if (vote > highestVotes)
                highestVotes = vote;
            mapButtons[i].SetVotes(vote);
            i++;
        }

        int mapIndex = 0;
        List<int> mapsWithVoteIndexes = new List<int>();
        foreach(MapButton button in mapButtons)
        {
            // Collects every map tied for the top count; e.g. votes {2,0,2} give candidates {0,2}.
            if (button.votes >= highestVotes)
                mapsWithVoteIndexes.Add(mapIndex);
            mapIndex++;
        }

        if (PhotonNetwork.IsMasterClient)
        {
            // Only the master client picks, choosing at random among tied maps; the list is never
            // empty because the highest count is reached by some map or is 0.
            RoomSettingsManager.Instance.SetMapIndex(RoomSettingsManager.Instance.maps[mapsWithVoteIndexes[UnityEngine.Random.Range(0, mapsWithVoteIndexes.Count)]].buildIndex);
        }
    }
    
    private int[] GetVoteArray()
    {
        List<int> votes = new List<int>();
        foreach(MapButton button in mapButtons)
        {
            votes.Add(button.votes);
        }
        return votes.ToArray();
    }

    private void InitializeMaps()
    {
        int i = 0;

        foreach (Map map in RoomSettingsManager.Instance.maps)
        {
            GameObject newMapButton = Instantiate(responseButtonPrefab, mapButtonContainer);
            // i is passed as the map index, so button order must match the order of
            // RoomSettingsManager.Instance.maps for votes to map correctly.
            newMapButton.GetComponent<ResponseButton>().AssignResponse(SetMapVote, i, map.icon.texture, false, 0);
            MapButton mb = newMapButton.GetComponent<MapButton>();
            mb.SetName(map.name);
            mapButtons.Add(mb);
            i++;
        }

        // Starts with a random map so one is set before any vote is cast; Random.Range with int
        // bounds excludes the upper bound.
        RoomSettingsManager.Instance.SetMapIndex(RoomSettingsManager.Instance.maps[UnityEngine.Random.Range(0, RoomSettingsManager.Instance.maps.Length)].buildIndex);
    }

    public override void OnPlayerEnteredRoom(Photon.Realtime.Player newPlayer)
    {
        // The master rebroadcasts its tally so the newcomer's buttons reflect existing votes.
        if (PhotonNetwork.IsMasterClient)
            PV.RPC("RPC_UpdateMapVotes", RpcTarget.All, GetVoteArray());
    }
}

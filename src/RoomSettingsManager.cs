/*
 * Holds the room's game settings as a singleton: a local dictionary of defaults that room custom
 * properties overwrite key by key, plus the current game mode and its GameModeInfo. Only the
 * master client writes properties. Updates arrive through OnRoomPropertiesUpdate, which also runs
 * once on joining with the full property set. A game mode change notifies PhotonRoom, and
 * RoomSettingsSyncer when the scene with build index 1 is active. The typed getters read the live
 * room property first, then the local dictionary, then a zero value.
 */
using System.Collections.Generic;
using Photon.Pun;
using Photon.Realtime;
using UnityEngine;
using UnityEngine.SceneManagement;

public class RoomSettingsManager : MonoBehaviourPunCallbacks, IInRoomCallbacks
{
    public static RoomSettingsManager Instance;

    /// <summary>
    /// Only keys already present here are tracked, so SetRoomSettings must supply every setting
    /// name before room updates arrive.
    /// </summary>
    private Dictionary<string, object> roomSettings = new Dictionary<string, object>();

    public GameMode gameMode;

    [SerializeField] private string[] propertyNames;

    public Map[] maps;
    [SerializeField] private GameModeInfo[] gameModeInfo;
    private GameModeInfo cachedGameModeInfo;

    [HideInInspector] public bool loadedGameMode;
    public int mapIndex { get; private set; }

    private void Awake()
    {
        Instance = this;
    }

    public void SetRoomSettings(Dictionary<string, object> roomSettings)
    {
        this.roomSettings = roomSettings;        
    }

    public override void OnJoinedRoom()
    {
        OnRoomPropertiesUpdate(PhotonNetwork.CurrentRoom.CustomProperties);
    }

    public override void OnLeftRoom()
    {
        loadedGameMode = false;
        cachedGameModeInfo = null;
    }

    public override void OnRoomPropertiesUpdate(ExitGames.Client.Photon.Hashtable propertiesThatChanged)
    {
        foreach (string propertyThatChanged in propertiesThatChanged.Keys)
        {
            // Unknown keys are ignored, including "rs.gamemode" if it was not among the supplied
            // settings.
            if (roomSettings.ContainsKey(propertyThatChanged))
            {
                roomSettings[propertyThatChanged] = PhotonNetwork.CurrentRoom.CustomProperties[propertyThatChanged];

                if (propertyThatChanged == "rs.gamemode")
                {
                    // Read from the changed set as an int and cast to GameMode. The dictionary
                    // keeps the raw room value.
                    gameMode = (GameMode)(int)propertiesThatChanged[propertyThatChanged];

                    if (SceneManager.GetActiveScene().buildIndex == 1)
                        RoomSettingsSyncer.Instance.OnGameModeChanged();

                    loadedGameMode = true;
                    PhotonRoom.Instance.OnGameModeLoaded();
                }
            }
        }

    }

    public void ChangeProperty(string property, object value)
    {
        // A call from a non-master client returns without sending anything.
        if (!PhotonNetwork.IsMasterClient)
            return;

        ExitGames.Client.Photon.Hashtable hash = new ExitGames.Client.Photon.Hashtable();
        hash.Add(property, value);
        PhotonNetwork.CurrentRoom.SetCustomProperties(hash);
    }

    /// <summary>
    /// Lookup order is live room property, then local default, then 0. Convert.ToInt32 accepts any
    /// convertible stored type; for example, a stored float 2.6 becomes 3.
    /// </summary>
    public int GetIntRoomSetting(string propertyName)
    {
        if(!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(propertyName))
        {
            if (roomSettings.ContainsKey(propertyName))
                return System.Convert.ToInt32(roomSettings[propertyName]);
        }
        else
        {
            return System.Convert.ToInt32(PhotonNetwork.CurrentRoom.CustomProperties[propertyName]);
        }

        return 0;
    }

    public bool GetBoolRoomSetting(string propertyName)
    {
        if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(propertyName))
        {
            if (roomSettings.ContainsKey(propertyName))
                return System.Convert.ToBoolean(roomSettings[propertyName]);
        }
        else
        {
            return System.Convert.ToBoolean(PhotonNetwork.CurrentRoom.CustomProperties[propertyName]);
        }

        return false;
    }

    public float GetFloatRoomSetting(string propertyName)
    {
        if (!PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey(propertyName))
        {
            if (roomSettings.ContainsKey(propertyName))
                return System.Convert.ToSingle(roomSettings[propertyName]);
        }
        else
        {
            return System.Convert.ToSingle(PhotonNetwork.CurrentRoom.CustomProperties[propertyName]);
        }

        return 0;
    }

    /// <summary>
    /// Once a mode is loaded, the matching entry is cached and reused. The exception is build index
    /// 1, where the array is searched on every call.
    /// </summary>
    public GameModeInfo GetGameModeInfo()
    {
        if (loadedGameMode)
        {
            if (cachedGameModeInfo == null || SceneManager.GetActiveScene().buildIndex == 1)
            {
                for (int i = 0; i < gameModeInfo.Length; i++)
                {
                    GameModeInfo info = gameModeInfo[i];

                    if (info.gameMode == gameMode)
                    {
                        cachedGameModeInfo = info;
                        return info;
                    }
                }
            }
            else
            {
                return cachedGameModeInfo;
            }

        }
        else
        {
            // Before any update has set gameMode, the mode is read straight from the room
            // properties, and the result is not cached.
            if(PhotonNetwork.CurrentRoom.CustomProperties.ContainsKey("rs.gamemode"))
            {
                for (int i = 0; i < gameModeInfo.Length; i++)
                {
                    GameModeInfo info = gameModeInfo[i];

                    if (info.gameMode == (GameMode)PhotonNetwork.CurrentRoom.CustomProperties["rs.gamemode"])
                    {
                        return info;
                    }
                }
            }
        }

        // Reached when no entry matches or no mode is known. Callers get a default GameModeInfo
        // with teams false and null teamColors rather than null.
        Debug.LogError("No gamemode info found for the gamemode " + gameMode);
        return new GameModeInfo();
    }

    public void SetMapIndex(int index) { mapIndex = index; }
}

/// <summary>
/// Per-mode settings authored in the inspector. Team colors are looked up by team number.
/// </summary>
[System.Serializable]
public class GameModeInfo
{
    public GameMode gameMode;

    [Header("Teams")]
    public bool teams;
    public bool teamKills;
    public Color[] teamColors;
}

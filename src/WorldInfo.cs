/*
 * Sets up the current map. Start reads the night and rain room settings unless the inspector
 * forces them, and applies the background, fog and lighting that match. GetSpawnpoint picks a
 * random spawn point, from the player's team container when team spawns apply. Other code reaches
 * this object through the static Instance set in Awake.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Photon.Pun;

public class WorldInfo : MonoBehaviour
{
    public static WorldInfo Instance;
    [SerializeField] GameObject sun;
    [SerializeField] Transform spawnpointContainer;
    [SerializeField] Transform[] teamSpawnpointContainers;

    public Camera worldCam;

    public Vector3 worldBounds1;
    public Vector3 worldBounds2;

    List<Transform> spawnpoints;

    Color defaultBackgroundColor = new Color(0.6f, 0.6f, 0.6f);
    Color rainBackgroundColor = new Color(0.62f, 0.62f, 0.78f);
    Color nightBackgroundColor = Color.black;

    [SerializeField] bool forceNightSetting;
    [SerializeField] bool forceRainSetting;

    public bool night;
    public bool raining;
    public Color backgroundColor;

    void Awake()
    {
        Instance = this;
        // GetComponentsInChildren includes the container itself and every nested child, so the
        // container is removed to leave only spawn points.
        spawnpoints = spawnpointContainer.GetComponentsInChildren<Transform>().ToList();
        spawnpoints.Remove(spawnpointContainer);
    }

    // Start is called before the first frame update
    void Start()
    {
        // When a force flag is set, the value from the inspector is kept instead of the room
        // setting.
        if (!forceNightSetting)
            night = RoomSettingsManager.Instance.GetBoolRoomSetting("rs.night");

        if (!forceRainSetting)
            raining = RoomSettingsManager.Instance.GetBoolRoomSetting("rs.raining");

        // Night takes priority over rain. For example, night and rain together give a black
        // background.
        backgroundColor = night ? nightBackgroundColor : raining ? rainBackgroundColor : defaultBackgroundColor;

        RenderSettings.fogColor = backgroundColor;
        worldCam.backgroundColor = backgroundColor;

        if (night)
        {
            NotificationManager.Instance.RequestNotification("Press [F] to toggle flashlight");

            RenderSettings.reflectionIntensity = 0;
            // With reflections and ambient light at zero and the sun removed, the scene is lit
            // only by other lights, such as the flashlight the notification mentions.
            RenderSettings.ambientIntensity = 0;

            if (sun) Destroy(sun);
        }

    }

    public Transform GetSpawnpoint()
    {
        if (teamSpawnpointContainers == null)
        {
            // no team stuff setup yet
            return spawnpoints[Random.Range(0, spawnpoints.Count)];
        }

        // Team spawns are used only when the game mode has teams, the room enables them, and there
        // are at least two team containers. Otherwise any shared spawn point is used.
        if (RoomSettingsManager.Instance.GetGameModeInfo().teams && RoomSettingsManager.Instance.GetBoolRoomSetting("rs.teamSpawns") && teamSpawnpointContainers.Length > 1)
        {
            if (teamSpawnpointContainers.Length == 0)
            {
                // world with no team spawns for multiplayer.
                return spawnpoints[Random.Range(0, spawnpoints.Count)];
            }

            // The player's "team" custom property picks the container, so team numbers must match
            // container indices.
            Transform teamSpawnContainer = teamSpawnpointContainers[(int)PhotonNetwork.LocalPlayer.CustomProperties["team"]];
            return teamSpawnContainer.GetChild(Random.Range(0, teamSpawnContainer.childCount));
        }

        return spawnpoints[Random.Range(0, spawnpoints.Count)];
    }
}

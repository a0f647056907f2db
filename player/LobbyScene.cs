// The host's part: scene 1's lobby, room and chat (Launcher, room settings and map vote, PhotonRoom,
// ChatManager), and the room settings manager that the map scenes build too.
using System.Collections.Generic;
using System.Linq;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Scene 1's lobby: main-page controls, the find-room, room and loading pages, the chat.</summary>
    static partial void BuildLobby(Transform canvas, Transform mainPage, List<Menu> menus) => Lobby.Scene(canvas, mainPage, menus);

    /// <summary>The room settings manager (not kept across loads; every scene that reads room settings
    /// builds one): the maps Depot (build index 2) and Canyon (3), the game modes with the team colours.</summary>
    internal static RoomSettingsManager BuildRoomSettingsManager(Transform parent = null) => Lobby.RoomSettingsManager(parent);
}

/// <summary>
/// Builds scene 1's lobby, room and chat, and the room settings manager that every scene reading
/// room settings needs.
/// </summary>
static class Lobby
{
    /// <summary>Team colours, by team number: blue, red.</summary>
    internal static readonly Color[] TeamColors = { new Color(0.25f, 0.45f, 1f), new Color(1f, 0.3f, 0.3f) };

    // Every rs. key the scripts read, with its control: sliders (min, max, default, whole numbers), toggles.
    static readonly (string key, string label, float min, float max, float value, bool whole)[] Sliders =
    {
        ("rs.time", "Match Length (min)", 1, 30, 5, true),
        ("rs.damageMultiplier", "Damage", 0.1f, 5, 1, false),
        ("rs.ammoMultiplier", "Ammo", 0.5f, 5, 1, false),
        ("rs.speedMultiplier", "Speed", 0.5f, 3, 1, false),
        ("rs.jumpMultiplier", "Jump", 0.5f, 3, 1, false),
        ("rs.wallbangs", "Wallbangs", 0, 5, 1, true),
        ("rs.barrelDelay", "Barrel Fuse (s)", 0.5f, 10, 2, false),
        ("rs.barrelBetweenTime", "Barrel Every (s)", 1, 30, 5, false),
        ("rs.stickygogoBetweenTime", "Sticky Bomb Every (s)", 1, 60, 10, false),
    };
    /// <summary>
    /// Key, label and whether the toggle starts on.
    /// </summary>
    static readonly (string key, string label, bool on)[] Toggles =
    {
        ("rs.teamSpawns", "Team Spawns", true), ("rs.hipfireOnly", "Hipfire Only", false), ("rs.disablePVP", "Disable PVP", false),
        ("rs.night", "Night", false), ("rs.raining", "Rain", false), ("rs.barrelpocalypse", "Barrelpocalypse", false),
        ("rs.stickygogo", "Sticky Bombs", false),
    };
    /// <summary>
    /// "rs.gamemode" first, then the slider keys, then the toggle keys, each in table order. Adding
    /// a row to either table registers its key without further changes. A new array is built on
    /// every read.
    /// </summary>
    internal static string[] Keys => new[] { "rs.gamemode" }.Concat(Sliders.Select(s => s.key)).Concat(Toggles.Select(t => t.key)).ToArray();

    internal static RoomSettingsManager RoomSettingsManager(Transform parent)
    {
        var manager = Build.Obj("RoomSettingsManager", parent).Add<RoomSettingsManager>();
        // The build indices must match the scenes' places in the build order.
        manager.maps = new[] { Map("Depot", 2), Map("Canyon", 3) };
        // Same order as the options of the rs.gamemode dropdown: Free For All first, then Team
        // Deathmatch.
        manager.Set("gameModeInfo", new[]
        {
            new GameModeInfo { gameMode = GameMode.FreeForAll, teamKills = true, teamColors = TeamColors },
            new GameModeInfo { gameMode = GameMode.TeamDeathmatch, teams = true, teamColors = TeamColors },
        });
        manager.Set("propertyNames", Keys);
        return manager;
    }

    static Map Map(string name, int buildIndex) => new Map { name = name, icon = Build.Sprite(name), buildIndex = buildIndex };

    internal static void Scene(Transform canvas, Transform mainPage, List<Menu> menus)
    {
        var menuManager = canvas.GetComponentInChildren<MenuManager>(true); // the canvas's own comes first
        var launcher = Build.Obj("Launcher").Add<Launcher>();
        // Built at the scene root and not under the canvas; the returned manager is not needed
        // here.
        RoomSettingsManager(null);
        // A PhotonRoom kept from an earlier load stays; a duplicate's scene view would take its view id.
        if (!PhotonRoom.Instance)
        {
            var room = Build.Obj("PhotonRoom");
            room.Add<PhotonRoom>();
            // Scene view ids must be unique within a scene: the room settings use 2 and the map
            // scenes' GameManager uses 901.
            room.Add<PhotonView>().sceneViewId = 1;
        }

        // Main page
        var status = Build.Text("Status", mainPage, "Connecting to Master Server"); // still so after a reload while connecting
        var online = Build.Text("PlayersOnline", mainPage, "");
        var matchName = Build.Input("MatchName", mainPage);
        // Listeners name their methods by string, so renaming a Launcher method means changing
        // these strings too.
        var find = Button("FindMatch", mainPage, "Find Match", launcher, "FindRoom");
        var create = Button("CreateMatch", mainPage, "Create Match", launcher, "CreateRoom");

        // Find-room page
        var findPage = Page("FindRoomMenu", canvas, menus, "find room");
        Build.Text("Title", findPage, "Matches");
        var roomList = Build.UI("RoomList", findPage).transform;
        Button("Back", findPage, "Back", menuManager, "RequestMenu", "main");

        // Room page
        var roomPage = Page("RoomMenu", canvas, menus, "room");
        var roomName = Build.Text("RoomName", roomPage, "");
        var roomStatus = Build.Text("RoomStatus", roomPage, "Waiting for Players");
        var playerCount = Build.Text("RoomPlayerCount", roomPage, "");
        var playerList = Build.UI("PlayerList", roomPage).transform;
        var ready = Button("Ready", roomPage, "Ready", launcher, "ToggleReadyState");
        Button("Leave", roomPage, "Leave Match", launcher, "LeaveRoom");
        Button("Back", roomPage, "Back", menuManager, "RequestMenu", "main");
        // Starts hidden; the room settings syncer receives it and decides when it shows.
        var notice = Build.Text("SwitchTeamNotice", roomPage, "Team mode: press F to switch teams").gameObject;
        notice.SetActive(false);
        BuildRoomSettings(roomPage, notice);

        // Loading page
        var loadingPage = Page("LoadingMenu", canvas, menus, "loading");
        Build.Text("Title", loadingPage, "Loading...");
        var loading = Build.Text("LoadingText", loadingPage, "");

        // Fields are set by name, so each string must match a Launcher field. The ready and find
        // buttons pass their own label texts so the launcher can relabel them.
        launcher.Set("playerListItemPrefab", PlayerListItemPrefab()).Set("roomListItemPrefab", RoomListItemPrefab())
            .Set("playerListContainer", playerList).Set("roomListContainer", roomList)
            .Set("statusText", status).Set("roomStatusText", roomStatus).Set("roomNameText", roomName).Set("playersOnlineText", online)
            .Set("roomPlayerCountText", playerCount).Set("readyButtonText", Label(ready)).Set("findRoomButtonText", Label(find))
            .Set("loadingText", loading).Set("findRoomButton", find).Set("createRoomButton", create).Set("matchNameInputField", matchName);

        BuildChat();
    }

    static void BuildRoomSettings(Transform roomPage, GameObject notice)
    {
        var root = Build.UI("RoomSettings", roomPage);
        // Scene view id 2; it must differ from the PhotonRoom's 1.
        root.Add<PhotonView>().sceneViewId = 2;
        var syncer = root.Add<RoomSettingsSyncer>();
        var settings = new List<Setting>();
        // Each control is named by its property key, so console commands reach it directly, for
        // example "set rs.time 10" or "set rs.gamemode 1".
        var mode = Build.Dropdown("rs.gamemode", Row(root.transform, "Game Mode"));
        mode.AddOptions(new List<string> { "Free For All", "Team Deathmatch" });
        settings.Add(new Setting { propertyName = "rs.gamemode", dropdown = mode });
        foreach (var s in Sliders)
        {
            var row = Row(root.transform, s.label);
            var slider = Build.Slider(s.key, row, s.min, s.max, s.value, s.whole);
            // Whole-number sliders show "0" and the others one decimal, so 2.5 shows as "2.5".
            slider.gameObject.Add<SliderText>().Set("text", Build.Text("Value", row, "")).Set("formatStyle", s.whole ? "0" : "0.0");
            settings.Add(new Setting { propertyName = s.key, slider = slider });
        }
        foreach (var t in Toggles)
        {
            settings.Add(new Setting { propertyName = t.key, toggle = Build.Toggle(t.key, Row(root.transform, t.label), t.on) });
        }
        // Placed on the room page itself, outside the settings rows.
        var maps = Build.UI("Maps", roomPage).transform;
        syncer.Set("settings", settings.ToArray()).Set("mapButtonContainer", maps).Set("responseButtonPrefab", MapButtonPrefab())
            .Set("switchTeamNotice", notice);
    }

    /// <summary>A labelled row for a control named by its property.</summary>
    static Transform Row(Transform parent, string label)
    {
        var row = Build.UI("Row", parent).transform;
        Build.Text("Label", row, label);
        return row;
    }

    static GameObject MapButtonPrefab() => Build.Prefab(() =>
    {
        var root = Build.UI("MapButton");
        var response = root.Add<ResponseButton>();
        var map = root.Add<MapButton>();
        // The Vote button has no label of its own; the map sets it through nameText.
        var button = Button("Vote", root.transform, "", response, "OnClick");
        var votes = Build.Text("Votes", root.transform, "0");
        var selected = Build.UI("Selected", root.transform).Add<Image>();
        // Fully transparent until the map is selected.
        selected.color = new Color(1, 1, 1, 0);
        response.Set("iconImage", Build.UI("Icon", root.transform).Add<RawImage>()).Set("selected", selected);
        map.Set("button", button).Set("nameText", Label(button)).Set("voteText", votes);
        return root;
    });

    static GameObject PlayerListItemPrefab() => Build.Prefab(() =>
    {
        var root = Build.UI("PlayerListItem");
        var background = root.Add<Image>();
        var item = root.Add<PlayerListItem>();
        var name = Build.Text("Name", root.transform, "");
        var icon = Build.UI("LevelIcon", root.transform).Add<Image>();
        var level = Build.Text("Level", root.transform, "");
        var ready = Build.Text("ReadyMark", root.transform, "[ready]").gameObject;
        // Ready mark hidden and not-ready mark shown, the state before any ready toggle.
        ready.SetActive(false);
        var notReady = Build.Text("NotReadyMark", root.transform, "[not ready]").gameObject;
        item.Set("usernameText", name).Set("backgroundImage", background).Set("levelText", level).Set("localPlayerColor", new Color(1f, 0.85f, 0.3f))
            .Set("readyObj", ready).Set("notReadyObj", notReady).Set("levelImage", icon).Set("teamColors", TeamColors);
        return root;
    });

    static GameObject RoomListItemPrefab() => Build.Prefab(() =>
    {
        var root = Build.UI("RoomListItem");
        var item = root.Add<RoomListItem>();
        var join = Button("Join", root.transform, "", item, "OnClick");
        item.Set("nameText", Label(join)).Set("playerCountText", Build.Text("Players", root.transform, ""))
            .Set("statusText", Build.Text("Status", root.transform, ""));
        return root;
    });

    /// <summary>The chat, kept across loads by ChatManager (its duplicate destroys itself), with ChatAssistant
    /// joining each room's channel.</summary>
    static void BuildChat()
    {
        // Has its own Canvas, so it does not depend on the scene canvas, which is not kept across
        // loads.
        var root = Build.UI("Chat");
        root.Add<Canvas>();
        var chat = root.Add<ChatManager>();
        root.Add<ChatAssistant>();
        var background = Build.UI("ChatBackground", root.transform);
        background.Add<Image>().color = new Color(0, 0, 0, 0.5f);
        var views = Build.UI("ChatViews", root.transform).transform;
        var tabs = Build.UI("ChatTabs", root.transform).transform;
        var input = Build.Input("ChatInput", root.transform);

        var message = Build.Prefab(() =>
        {
            var m = Build.UI("Message");
            m.Add<TextMeshProUGUI>();
            // The message text gets its own CanvasGroup.
            m.Add<ChatText>().Set("CG", m.Add<CanvasGroup>());
            return m;
        });
        var tab = Build.Prefab(() =>
        {
            var t = Build.UI("ChatTab");
            var image = t.Add<Image>();
            var button = t.Add<Button>();
            var text = Build.Text("Text", t.transform, "");
            var script = t.Add<ChatTabButton>();
            script.Set("image", image).Set("text", text).Set("defaultColor", new Color(0.3f, 0.3f, 0.3f)).Set("selectedColor", new Color(0.9f, 0.5f, 0.1f));
            // The tab's button calls ChatTabButton.OnClick on the same object.
            button.onClick.AddPersistentListener(script, "OnClick");
            return t;
        });
        var view = Build.Prefab(() =>
        {
            var v = Build.UI("ChatView");
            var script = v.Add<ChatScrollView>();
            script.scrollViewCanvasGroup = v.Add<CanvasGroup>();
            script.messageContainer = Build.UI("Messages", v.transform).transform;
            // The scrollbar is a hidden CanvasGroup that the scroll view shows when needed.
            script.scrollBarCanvasGroup = Build.Hidden("Scrollbar", v.transform);
            script.scrollBarCanvasGroup.gameObject.Add<Image>();
            return v;
        });
        chat.Set("chatInputField", input).Set("chatViewContainer", views).Set("chatTabContainer", tabs).Set("background", background)
            .Set("messagePrefab", message).Set("chatTabPrefab", tab).Set("chatViewPrefab", view);
    }

    static Transform Page(string name, Transform parent, List<Menu> menus, string menuName)
    {
        // Starts hidden; menuName is the name that RequestMenu uses to show it.
        var group = Build.Hidden(name, parent);
        menus.Add(new Menu { name = menuName, canvasGroup = group });
        return group.transform;
    }

    static Button Button(string name, Transform parent, string label, Component target, string method, string argument = null)
    {
        var b = Build.Button(name, parent, label);
        // A null argument wires a listener with no argument; otherwise the string is passed to the
        // method.
        if (argument == null) b.onClick.AddPersistentListener(target, method);
        else b.onClick.AddPersistentListener(target, method, argument);
        // Hover feedback and sound, pointed back at this button.
        b.gameObject.Add<JalretroButton>().Set("selectable", b);
        return b;
    }

    /// <summary>
    /// Includes inactive children, so a label is found even while hidden.
    /// </summary>
    static TMP_Text Label(Button b) => b.GetComponentInChildren<TMP_Text>(true);
}

// The host's part: the map scenes 2 "Depot" and 3 "Canyon": geometry, spawn points, world camera and
// sun, the match HUD and its managers, built in code with blank placeholder art.
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using UnityEngine.UI;

public static class MapScene
{
    /// <summary>An open yard with crates in its corners: fall off its edges; six spawn points in a ring
    /// facing the middle, each team's two at either end.</summary>
    public static void Depot()
    {
        // Collects the ring spawn points as position and yaw pairs, which Map turns into child
        // objects of a SpawnPoints container.
        var spawns = new List<(Vector3, float)>();
        // Each point is Vector3.forward turned i×60° about Y, so six points 60° apart on a circle
        // of radius 10; adding 180 to the yaw points each back at the origin. For example, i = 1
        // gives about (8.66, 0, 5) with yaw 240, which faces (-0.87, 0, -0.5).
        for (int i = 0; i < 6; i++) spawns.Add((Quaternion.Euler(0, i * 60, 0) * Vector3.forward * 10, i * 60 + 180));
        // The 40×40 floor centred at y -0.5 has its top at y 0 and its edges at ±20. A team
        // distance of 14 puts the team spawn points at z ±14, inside those edges. The two bounds
        // corners are stored on WorldInfo as given.
        Map(new[]
        {
            (new Vector3(0, -0.5f, 0), new Vector3(40, 1, 40), "Floor"),
            (new Vector3(15, 1, 15), new Vector3(2, 2, 2), "Crate"), (new Vector3(-15, 1, 15), new Vector3(2, 2, 2), "Crate"),
            (new Vector3(15, 1, -15), new Vector3(2, 2, 2), "Crate"), (new Vector3(-15, 1, -15), new Vector3(2, 2, 2), "Crate"),
        }, spawns, 14, new Vector3(-18, 8, -18), new Vector3(18, 8, 18));
        // Runs only after Map has built the world, the managers and the HUD.
        MapExtras.Depot();
    }

    /// <summary>A long canyon between cliffs, open at both ends; spawn points face the middle.</summary>
    public static void Canyon()
    {
        var spawns = new List<(Vector3, float)>();
        // Four rows times two columns give eight points, two on each side of the centre rocks at
        // each end.
        foreach (int z in new[] { -20, -12, 12, 20 })
            foreach (int x in new[] { -3, 3 }) spawns.Add((new Vector3(x, 0, z), z < 0 ? 0 : 180));
        // The floor spans x -7..7 and z -32..32. Each 2-wide cliff at x ±8 covers 7..9 and stands
        // on the floor's long edges, 10 high from y 0. The ends stay open. A team distance of 26
        // puts the team spawns beyond the ring points but inside the floor's ±32.
        Map(new[]
        {
            (new Vector3(0, -0.5f, 0), new Vector3(14, 1, 64), "Floor"),
            (new Vector3(-8, 5, 0), new Vector3(2, 10, 64), "Cliff"), (new Vector3(8, 5, 0), new Vector3(2, 10, 64), "Cliff"),
            (new Vector3(-5, 1, 0), new Vector3(2, 2, 3), "Rock"), (new Vector3(5, 1, 0), new Vector3(2, 2, 3), "Rock"),
        }, spawns, 26, new Vector3(-6, 8, -28), new Vector3(6, 8, 28));
        MapExtras.Canyon();
    }

    /// <summary>
    /// Each block's name is both its object's name and, lowercased, the key of its material. The
    /// ring spawns become one container, and teamDistance places two fixed team containers on the z
    /// axis. Both bounds corners go to WorldInfo unchanged.
    /// </summary>
    static void Map((Vector3 center, Vector3 size, string name)[] blocks, List<(Vector3 position, float yaw)> spawns, float teamDistance, Vector3 bounds1, Vector3 bounds2)
    {
        // The escape menu first, so that its settings manager starts before the other scripts.
        var menu = Build.UI("EscapeCanvas");
        menu.Add<Canvas>();
        // With main false, the escape menu also gets its Disconnect button.
        Scenes.EscapeMenu(menu.transform, false);
        Scenes.BuildRoomSettingsManager();

        var world = Build.Obj("World");
        foreach (var (center, size, name) in blocks)
        {
            var block = Build.Obj(name, world.transform);
            block.transform.position = center;
            // The zero offset centres the box on the object, so the block's centre tuple is its
            // world centre.
            Prefabs.Box(block, Vector3.zero, size);
            // "Crate" looks up "crate", so blocks with the same name share one material key.
            block.Add<MeshRenderer>().material = Prefabs.Material(name.ToLower());
        }
        var sun = Build.Obj("Sun", world.transform);
        sun.Add<Light>();
        // The sun is tilted 50° down and turned 30° about Y.
        sun.transform.rotation = Quaternion.Euler(50, -30, 0);
        var worldCam = Build.Obj("WorldCamera", world.transform);
        // The tag lets Camera.main find this camera once its Camera component is added further
        // down.
        worldCam.tag = "MainCamera";
        worldCam.transform.position = new Vector3(0, 25, -30);
        // From (0, 25, -30), looking at the origin gives a view from above and behind the south
        // edge.
        worldCam.transform.LookAt(Vector3.zero);

        // Local helper that makes one container under World, with one child per point, and returns
        // the container's transform.
        Transform Spawns(string name, IEnumerable<(Vector3 position, float yaw)> points)
        {
            var container = Build.Obj(name, world.transform).transform;
            foreach (var (position, yaw) in points)
            {
                var point = Build.Obj("SpawnPoint", container).transform;
                // Raised 0.02 above the given height, so points placed at y 0 sit just over the
                // floor's top face.
                point.position = position + Vector3.up * 0.02f;
                point.rotation = Quaternion.Euler(0, yaw, 0);
            }
            return container;
        }
        var info = world.Add<WorldInfo>();
        // Blue's pair sits at z -teamDistance with yaw 0, and red's at +teamDistance with yaw 180,
        // so both teams face the middle. Each pair is 4 apart on x, and the array holds blue
        // first, then red.
        info.Set("sun", sun).Set("spawnpointContainer", Spawns("SpawnPoints", spawns)).Set("teamSpawnpointContainers", new[]
        {
            Spawns("BlueSpawnPoints", new[] { (new Vector3(-2, 0, -teamDistance), 0f), (new Vector3(2, 0, -teamDistance), 0f) }),
            Spawns("RedSpawnPoints", new[] { (new Vector3(-2, 0, teamDistance), 180f), (new Vector3(2, 0, teamDistance), 180f) }),
        });
        info.worldCam = worldCam.Add<Camera>();
        info.worldBounds1 = bounds1;
        info.worldBounds2 = bounds2;

        var manager = Build.Obj("GameManager");
        // The scene view id is set in code, so every client that builds this scene gives this
        // PhotonView the same id.
        manager.Add<PhotonView>().sceneViewId = 901;
        var deathSprites = new List<DeathSprite>();
        // One death sprite per name, each loaded by that same name; the array keeps this order.
        foreach (var name in new[] { "unknown", "rifle", "shotgun", "sniper", "void", "explosion" }) deathSprites.Add(new DeathSprite { name = name, sprite = Build.Sprite(name) });
        manager.Add<GameManager>().Set("deathSprites", deathSprites.ToArray());
        // Two death info prefabs are built, with arguments 1 and 2: one for upgrade points and one
        // for upgrade stats.
        manager.Add<UpgradeManager>().Set("upgradeInfo", MapExtras.Upgrades())
            .Set("upgradePointsDeathInfoPrefab", Prefabs.DeathInfo(1)).Set("upgradeStatsDeathInfoPrefab", Prefabs.DeathInfo(2));
        // The map locks the cursor, whereas the menu scene's FocusManager is added with no
        // settings.
        manager.Add<FocusManager>().Set("lockCursor", true).Set("cinematicBarController", MapExtras.Bars());
        var volume = manager.Add<PostProcessVolume>();
        // At weight 0 the volume has no visible effect at load.
        volume.weight = 0;
        // The same volume is handed to DynamicPostProcessing. Both curves are linear from (0,0) to
        // (1,1), so an input maps to itself, e.g. 0.3 gives 0.3.
        manager.Add<DynamicPostProcessing>().Set("dyingPPV", volume)
            .Set("postProcessingCurve", AnimationCurve.Linear(0, 0, 1, 1)).Set("audioCurve", AnimationCurve.Linear(0, 0, 1, 1));

        // The HUD is built last, after the world and every manager exist.
        Hud();
    }

    static TMP_Text Text(string name, Transform parent, string text = "") => Build.Text(name, parent, text);

    static NotificationAnimation Notice(string name, Transform parent)
    {
        var go = Build.UI(name, parent);
        // The CanvasGroup sits on the same object as the animation it is given to, so fading it
        // fades the notice and all its children.
        return go.Add<NotificationAnimation>().Set("canvasGroup", go.Add<CanvasGroup>());
    }

    /// <summary>The HUD: ammo, items, timer, team scores, health, hit marker, kill notice; the death
    /// screen; kill feed, win text, notifications and the scoreboard.</summary>
    static void Hud()
    {
        var canvas = Build.UI("HUD");
        canvas.Add<Canvas>();
        // Links gathers references to the HUD parts, filled in step by step below.
        var links = canvas.Add<Links>();
        var game = Build.UI("GameScreen", canvas.transform);
        links.gameScreen = game;
        links.ammoText = Text("Ammo", game.transform);
        links.totalAmmoText = Text("Reserve", game.transform);
        links.itemIconContainer = Build.UI("ItemIcons", game.transform).transform;
        links.itemIconPrefab = Prefabs.ItemIcon();
        links.timerText = Text("Timer", game.transform);
        links.blueTeamText = Text("BlueKills", game.transform);
        links.redTeamText = Text("RedKills", game.transform);
        // Build.Image creates the Image, and the animation added to the same object is then given
        // that Image back through GetComponent.
        links.successfulHit = Build.Image("HitMarker", game.transform, Build.Sprite("hit marker")).gameObject.Add<SuccessfulHitImageAnimation>();
        links.successfulHit.Set("image", links.successfulHit.GetComponent<Image>());
        links.killTextNotificationAnimation = Notice("KillNotice", game.transform);
        // The kill text is a child of the kill notice, so it appears and fades with that notice's
        // CanvasGroup.
        links.killText = Text("KillText", links.killTextNotificationAnimation.transform);
        HealthDisplay(game.transform);

        var death = Build.UI("DeathScreen", canvas.transform);
        // The death screen starts inactive and is only referenced through Links.
        death.SetActive(false);
        links.deathScreen = death;
        links.deathTitleText = Text("DeathTitle", death.transform);
        links.respawnTimeText = Text("Respawn", death.transform);
        links.deathInfoContainer = Build.UI("DeathInfo", death.transform).transform;

        links.killFeedContainer = Build.UI("KillFeed", canvas.transform).transform;
        links.killFeedItemPrefab = Prefabs.KillFeedItem();
        links.winText = Text("WinText", canvas.transform);

        var notification = Notice("Notification", canvas.transform);
        // The manager sits on the notification object itself and is given that object's animation
        // and a text child.
        notification.gameObject.Add<NotificationManager>().Set("notificationAnimator", notification)
            .Set("notificationText", Text("NotificationText", notification.transform));

        var group = Build.Hidden("Scoreboard", canvas.transform);
        var board = group.gameObject;
        var header = Build.UI("Header", board.transform).transform;
        // Each header column's object name is also its text.
        foreach (var title in new[] { "Player", "Level", "Kills", "Deaths" }) Text(title, header, title);
        // Scoreboard rows are made from the prefab inside the Players container, under the header.
        board.Add<ScoreboardManager>().Set("scoreboardCanvasGroup", group).Set("playerScoreboardItemContainer", Build.UI("Players", board.transform).transform)
            .Set("playerScoreboardItemPrefab", Prefabs.ScoreboardItem());
    }

    /// <summary>The four health styles, one screen each, shown by the chosen death effect.</summary>
    static void HealthDisplay(Transform parent)
    {
        var health = Build.UI("Health", parent);
        // Each HealthIndicator below pairs an effect's enum value with one screen.
        var display = health.Add<HealthDisplay>();
        GameObject Screen(string name)
        {
            var go = Build.UI(name, health.transform);
            go.SetActive(false);
            return go;
        }
        // All four screens start inactive. Their order (Default, Drone, Pixel, Determination) is
        // the index used by the indicator list, Bar and Row.
        var screens = new[] { Screen("DefaultHealth"), Screen("DroneHealth"), Screen("PixelHealth"), Screen("DeterminationHealth") };
        // The sprite key is the lowercased name, e.g. "DroneShieldBar" loads "droneshieldbar".
        Image Bar(int screen, string name) => Build.Image(name, screens[screen].transform, Build.Sprite(name.ToLower()));
        Image[] Row(string name, int count)
        {
            // Rows always go on screens[2], the Pixel screen, and images are named with their
            // index, e.g. Heart0 to Heart9.
            var row = Build.UI(name, screens[2].transform).transform;
            var images = new Image[count];
            for (int i = 0; i < count; i++) images[i] = Build.Image(name + i, row);
            return images;
        }
        display.Set("healthIndicators", new[]
        {
            new HealthIndicator { target = HealthIndicatorEnum.Default, screen = screens[0] },
            new HealthIndicator { target = HealthIndicatorEnum.Drone, screen = screens[1] },
            new HealthIndicator { target = HealthIndicatorEnum.Pixel, screen = screens[2] },
            new HealthIndicator { target = HealthIndicatorEnum.Determination, screen = screens[3] },
        });
        display.Set("defaultHealthIndicatorImage", Bar(0, "HealthBar")).Set("defaultHealthIndicatorText", Text("HealthText", screens[0].transform))
            .Set("droneHealthIndicatorImage", Bar(1, "DroneHealthBar")).Set("droneHealthIndicatorText", Text("DroneHealthText", screens[1].transform))
            .Set("droneShieldIndicatorImage", Bar(1, "DroneShieldBar")).Set("droneShieldIndicatorText", Text("DroneShieldText", screens[1].transform))
            .Set("pixelHealthIndicators", Row("Heart", 10)).Set("pixelShieldIndicators", Row("Shield", 5))
            .Set("determinationHealthIndicatorImage", Bar(3, "SoulBar")).Set("determinationHealthIndicatorText", Text("SoulText", screens[3].transform));
        // Each pair names a HealthDisplay field and the sprite key loaded into it.
        foreach (var (field, sprite) in new[] { ("pixelHealthFullSprite", "heart full"), ("pixelHealthHalfSprite", "heart half"),
            ("pixelShieldFullSprite", "shield full"), ("pixelShieldFullHalfEmptySprite", "shield half empty"), ("pixelHalfShieldSprite", "shield half"),
            ("pixelEmptyFullSprite", "empty full"), ("pixelEmptyHalfSprite", "empty half"), ("pixelNothingSprite", "nothing") })
            display.Set(field, Build.Sprite(sprite));
    }
}

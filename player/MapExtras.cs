// The host's part: the map extras, built in code with blank placeholder art: the upgrade cabinet and
// its upgrades, the arcade cabinet with its flappy minigame, the hazards (explosive barrels, sticky
// bombs, destroyable props), the hackable terminals with their screen markers and the cinematic bars.
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

internal static class MapExtras
{
    static readonly (string title, string[] stats, float[] amounts)[] upgrades =
    {
        ("Max Health", new[] { "maxHealth", "health" }, new[] { 10f, 10f }),
        ("Speed", new[] { "walkSpeed", "runSpeed" }, new[] { 0.5f, 1f }),
        ("Jump", new[] { "jumpForce" }, new[] { 0.5f }),
    };

    static readonly Color lit = new Color(1, 0.8f, 0), unlit = new Color(0.25f, 0.25f, 0.25f);

    /// <summary>UpgradeManager's upgrades, in the cabinet's row order.</summary>
    internal static UpgradeInfo[] Upgrades() => System.Array.ConvertAll(upgrades, u => new UpgradeInfo { title = u.title, statNames = u.stats, amounts = u.amounts });

    /// <summary>The two black bars, out of the screen (at ±their height) until the focus manager brings them in.</summary>
    internal static CinematicBarController Bars()
    {
        var canvas = Build.UI("CinematicBars");
        canvas.Add<Canvas>();
        RectTransform Bar(string name, float y)
        {
            var r = Build.Image(name, canvas.transform, Build.Sprite("bar"), Color.black).rectTransform;
            r.sizeDelta = new Vector2(1920, 120);
            r.localPosition = new Vector3(0, y, 0);
            return r;
        }
        return canvas.Add<CinematicBarController>().Set("topBar", Bar("TopBar", 120)).Set("bottomBar", Bar("BottomBar", -120));
    }

    /// <summary>Depot: the cabinets east and west of the ring of spawn points, pots by the edges,
    /// terminals at three sides.</summary>
    public static void Depot() => Add(new Vector3(14, 0, 0), 90, new Vector3(-14, 0, 0), 270,
        new[] { new Vector3(0, 0, -15), new Vector3(15, 0, 6) }, new[] { new Vector3(0, 0, 19), new Vector3(19, 0, -8), new Vector3(-19, 0, -8) });

    /// <summary>Canyon: the cabinets against the cliffs, pots and terminals along the floor.</summary>
    public static void Canyon() => Add(new Vector3(-6, 0, 6), 270, new Vector3(6, 0, -6), 90,
        new[] { new Vector3(0, 0, 28), new Vector3(0, 0, -28) }, new[] { new Vector3(0, 0, 30), new Vector3(-6, 0, -16), new Vector3(6, 0, 16) });

    static void Add(Vector3 upgradeAt, float upgradeYaw, Vector3 arcadeAt, float arcadeYaw, Vector3[] pots, Vector3[] terminals)
    {
        UpgradeCabinet(upgradeAt, upgradeYaw);
        ArcadeCabinet(arcadeAt, arcadeYaw);
        int id = 930;
        foreach (var at in pots) Pot(at, id++);
        Hacks(terminals);
    }

    static GameObject Block(string name, Transform parent, Vector3 localAt, Vector3 size)
    {
        var go = Build.Obj(name, parent);
        go.transform.localPosition = localAt;
        Prefabs.Box(go, Vector3.zero, size);
        go.Add<MeshRenderer>().material = Prefabs.Material(name.ToLower());
        return go;
    }

    static AudioManager Sounds(GameObject go, params string[] names) =>
        go.Add<AudioManager>().Set("sounds", System.Array.ConvertAll(names, n => Prefabs.Sound(n)));

    /// <summary>A cabinet standing at `at`, used facing `yaw`: a solid box with a screen (a world
    /// canvas) on the player's side, its own scene view, sounds and the spot the player is turned to.</summary>
    static (GameObject go, Transform screen, Transform spot) Cabinet(string name, Vector3 at, float yaw, int viewId, params string[] sounds)
    {
        var go = Build.Obj(name);
        go.transform.position = at;
        go.transform.rotation = Quaternion.Euler(0, yaw + 180, 0);
        Prefabs.Box(go, Vector3.up * 1.25f, new Vector3(1.5f, 2.5f, 1.5f));
        go.Add<MeshRenderer>().material = Prefabs.Material(name.ToLower());
        go.Add<PhotonView>().sceneViewId = viewId;
        Sounds(go, sounds);
        var screen = Build.UI(name + "Screen", go.transform);
        screen.transform.localPosition = new Vector3(0, 1.6f, 0.76f);
        screen.Add<Canvas>();
        var spot = Build.Obj("PlayerSpot", go.transform).transform;
        spot.position = at - Quaternion.Euler(0, yaw, 0) * Vector3.forward * 1.4f;
        spot.rotation = Quaternion.Euler(0, yaw, 0);
        return (go, screen.transform, spot);
    }

    /// <summary>The upgrade cabinet: the points left and a row an upgrade, its title and four level lights.</summary>
    static void UpgradeCabinet(Vector3 at, float yaw)
    {
        var (go, screen, spot) = Cabinet("UpgradeCabinet", at, yaw, 910, "change option", "not enough", "buy", "startup");
        var items = new UpgradeItem[upgrades.Length];
        for (int i = 0; i < upgrades.Length; i++)
        {
            var row = Build.UI(upgrades[i].title + " Row", screen);
            var item = items[i] = row.Add<UpgradeItem>().Set("selectedColor", lit).Set("deselectedColor", unlit);
            item.statNames = upgrades[i].stats;
            item.increaseAmounts = upgrades[i].amounts;
            item.statTitleText = Build.Text("Title", row.transform, upgrades[i].title);
            item.statDisplayImages = new Image[4];
            for (int l = 0; l < 4; l++) item.statDisplayImages[l] = Build.Image($"{upgrades[i].title} Level {l + 1}", row.transform, Build.Sprite("level light"), unlit);
        }
        go.Add<UpgradeCabinet>().Set("upgradePointsText", Build.Text("Points", screen, "0")).Set("upgradeItems", items).Set("playerAlignmentTransform", spot);
    }

    /// <summary>The arcade cabinet and, far above the map, its minigame: the bird over the ground,
    /// where the pipes spawn, and the camera that follows the bird.</summary>
    static void ArcadeCabinet(Vector3 at, float yaw)
    {
        var (go, screen, spot) = Cabinet("ArcadeCabinet", at, yaw, 911, "startup");
        var game = Build.Obj("Minigame").transform;
        game.position = new Vector3(0, 500, 0);
        var bird = Build.Obj("Bird", game);
        bird.transform.localPosition = Vector3.up * 5;
        var body = bird.Add<Rigidbody2D>();
        body.isKinematic = true;
        body.mass = 0.1f;
        bird.Add<BoxCollider2D>().size = new Vector2(0.5f, 0.5f);
        bird.Add<SpriteRenderer>().sprite = Build.Sprite("bird");
        var ground = Build.Obj("Ground", game);
        ground.tag = "Ground";
        ground.Add<BoxCollider2D>().size = new Vector2(20, 1);
        var spawn = Build.Obj("PipeSpawn", game).transform;
        spawn.localPosition = new Vector3(-5, 5, 0);
        var cam = Build.Obj("MinigameCamera", game);
        cam.transform.localPosition = new Vector3(0, 5, -10);
        cam.Add<Camera>();
        cam.Add<MinigameCameraController>().Set("target", bird.transform);
        var cabinet = go.Add<GameCabinet>();
        bird.Add<MinigamePlayer>().Set("gameCabinet", cabinet);
        cabinet.Set("scoreText", Build.Text("Score", screen, "0")).Set("playerAlignmentTransform", spot).Set("player", body)
            .Set("pipeSpawn", spawn).Set("pipePrefab", Pipe);
    }

    static GameObject pipe;
    static GameObject Pipe => pipe ??= Build.Prefab(() =>
    {
        var go = Build.Obj("MinigamePipe");
        go.Add<MinigamePipe>().Set("speed", 2f);
        foreach (var (name, y) in new[] { ("Top", 3.5f), ("Bottom", -3.5f) })
        {
            var part = Build.Obj(name, go.transform);
            part.transform.localPosition = Vector3.up * y;
            part.Add<BoxCollider2D>().size = new Vector2(1, 5);
            part.Add<SpriteRenderer>().sprite = Build.Sprite("pipe");
        }
        return go;
    });

    static ParticleSystem Particles(string name, Transform parent) => Build.Obj(name, parent).Add<ParticleSystem>();

    /// <summary>A destroyable pot: two rifle shots break it for everyone.</summary>
    static void Pot(Vector3 at, int viewId)
    {
        var go = Block("Pot", null, at + Vector3.up * 0.5f, Vector3.one);
        go.Add<PhotonView>().sceneViewId = viewId;
        go.Add<Destroyable>().Set("health", 30).Set("destroyParticles", Particles("Shards", go.transform)).Set("damageParticles", Particles("Chips", go.transform))
            .Set("audioManager", Sounds(go, "crack", "shatter")).Set("damageSoundName", "crack").Set("destroySoundName", "shatter");
    }

    /// <summary>The hackable terminals and the hacks manager, whose markers (one a terminal) follow them on screen.</summary>
    static void Hacks(Vector3[] terminals)
    {
        var canvas = Build.UI("HackMarkers");
        canvas.Add<Canvas>();
        var marker = Build.Prefab(() => Build.Image("HackMarker", null, Build.Sprite("hack marker")).gameObject);
        Build.Obj("HacksManager").Add<HacksManager>().Set("hackUIDisplayPrefab", marker).Set("hackUIDisplayContainer", canvas.transform);
        foreach (var at in terminals) Block("Terminal", null, at + Vector3.up, new Vector3(1, 2, 1)).Add<Hackable>();
    }

    const int damageLayer = ~(1 << 2 | 1 << 12);

    /// <summary>What barrels and sticky bombs leave: a bang, and sparks that go with fancy particles.</summary>
    static GameObject explosion;
    static GameObject Explosion => explosion ??= Build.Prefab(() =>
    {
        var go = Build.Obj("Explosion");
        go.Add<ParticleSystem>();
        go.Add<AudioManager>().Set("sounds", new[] { new Sound { name = "explosion", clips = new[] { Build.Clip("explosion") }, playOnAwake = true } });
        go.Add<SettingsAffectedParticles>().Set("fancyParticles", new[] { Particles("Sparks", go.transform).gameObject });
        return go;
    });

    /// <summary>PhotonPrefabs/ExplosiveBarrel: falls where the master drops it; a shot sets it burning.</summary>
    public static GameObject ExplosiveBarrel()
    {
        var go = Build.Obj("ExplosiveBarrel");
        var view = go.Add<PhotonView>();
        var rb = go.Add<Rigidbody>();
        Prefabs.Box(go, Vector3.zero, new Vector3(1, 1.4f, 1));
        var graphics = Build.Obj("BarrelGraphics", go.transform);
        graphics.Add<MeshRenderer>().material = Prefabs.Material("barrel");
        go.Add<ExplosiveBarrel>().Set("explosionPrefab", Explosion).Set("smokeParticles", Particles("Smoke", go.transform))
            .Set("fireParticles", Particles("Fire", go.transform)).Set("audioManager", Sounds(go, "fuse")).Set("graphics", graphics.transform)
            .Set("damageLayer", (LayerMask)damageLayer).Set("rb", rb).Set("PV", view);
        return go;
    }

    /// <summary>PhotonPrefabs/StickyGoGo: falls where the master drops it and bursts ten seconds later.</summary>
    public static GameObject StickyGoGo()
    {
        var go = Build.Obj("StickyGoGo");
        go.Add<PhotonView>();
        go.Add<Rigidbody>();
        Prefabs.Box(go, Vector3.zero, Vector3.one * 0.6f);
        var graphics = Build.Obj("StickyGraphics", go.transform);
        graphics.Add<MeshRenderer>().material = Prefabs.Material("sticky bomb");
        go.Add<StickyGoGo>().Set("explosionPrefab", Explosion).Set("damageLayer", (LayerMask)damageLayer).Set("graphicsTransform", graphics.transform);
        return go;
    }
}

// The host's part: the match's prefabs (PhotonPrefabs/PhotonPlayer, PhotonPrefabs/PlayerAvatar with
// its items, and the small prefabs the map's HUD instantiates), built in code with blank placeholder art.
using System.Collections.Generic;
using Photon.Pun;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Builds the match's prefabs in code: the session object, the player avatar with its three guns,
/// and the small HUD pieces. Material, Box and Sound make the parts, and PlayerAvatar assembles the
/// avatar's hierarchy before handing the built parts to PlayerController through Set calls keyed by
/// name. The bullet hole and the death camera are built once and cached in static fields, while the
/// HUD methods call Build.Prefab again on every call. TransformSync, at the end, copies the
/// avatar's owner-side transform to the other clients over RPCs.
/// </summary>
public static class Prefabs
{
    /// <summary>
    /// The same name picks both the material and the texture built for it.
    /// </summary>
    internal static Material Material(string name) => Build.Material(name, Build.Texture(name));

    internal static BoxCollider Box(GameObject go, Vector3 center, Vector3 size, bool trigger = false)
    {
        var c = go.Add<BoxCollider>();
        c.center = center; c.size = size; c.isTrigger = trigger;
        return c;
    }

    /// <summary>
    /// Each sound gets one clip built from its name, and the default pitch range of 1 to 1 means no
    /// variation; footsteps use 0.8 to 1.2 instead.
    /// </summary>
    internal static Sound Sound(string name, float minPitch = 1, float maxPitch = 1) =>
        new Sound { name = name, clips = new[] { Build.Clip(name) }, minPitch = minPitch, maxPitch = maxPitch };

    /// <summary>The session object every player instantiates when the map loads.</summary>
    public static GameObject PhotonPlayer()
    {
        var go = Build.Obj("PhotonPlayer");
        go.Add<PhotonView>();
        go.Add<PhotonPlayer>();
        return go;
    }

    /// <summary>
    /// Some settings are derived rather than passed in. ADS spread is a third of the hip spread
    /// (rifle 3 gives 1, sniper 15 gives 5), and the spread decrease equals maxSpread. Scoped
    /// sensitivity turns on only below -30 FOV change, so of the three guns only the sniper (-40)
    /// gets it. The projectile mask leaves out layers 2 and 12, and layer 2 is the ground check's
    /// layer, so shots pass through that trigger.
    /// </summary>
    static ItemInfo Gun(string name, int damage, float useDelay, int shots, float reloadTime, int magazine, int starting, bool individual,
        float spread, float maxSpread, float normalSpread, float adsFov, int layer, CrosshairType crosshair) => new ItemInfo
    {
        name = name, type = ItemType.Gun, damage = damage, useDelay = useDelay, shots = shots, cameraShake = 0.2f, adsCameraShake = 0.1f,
        reloadTime = reloadTime, magazineSize = magazine, startingAmmo = starting, individualReload = individual,
        bulletSpread = spread, adsBulletSpread = spread / 3, maxBulletSpread = maxSpread, bulletSpreadDecrease = maxSpread,
        normalSpread = normalSpread, adsSpread = 0, adsFOVChange = adsFov, useScopedMouseSensitivity = adsFov < -30,
        animationLayers = new[] { layer }, icon = Build.Sprite(name.ToLower()), deathSpriteName = name.ToLower(),
        permanentEffectPrefab = BulletHole, projectileColliderMask = ~(1 << 2 | 1 << 12), crosshairType = crosshair,
    };

    /// <summary>The three items: 1 rifle, 2 shotgun (a round at a time), 3 sniper (scoped).</summary>
    internal static readonly ItemInfo[] Items =
    {
        Gun("Rifle", 20, 0.1f, 1, 1.5f, 30, 120, false, 3, 20, 2, -20, 2, CrosshairType.Default),
        Gun("Shotgun", 12, 0.8f, 8, 0.5f, 6, 30, true, 8, 24, 12, -10, 3, CrosshairType.Shotgun),
        Gun("Sniper", 90, 1.2f, 1, 2, 5, 25, false, 15, 30, 10, -40, 4, CrosshairType.Default),
    };

    /// <summary>
    /// Null until BulletHole is first read.
    /// </summary>
    static GameObject bulletHole;
    /// <summary>
    /// The first read comes from Gun while Items is being initialised, so every gun shares the one
    /// cached bullet hole prefab.
    /// </summary>
    static GameObject BulletHole => bulletHole ??= Build.Prefab(() =>
    {
        var go = Build.Obj("BulletHole");
        go.Add<MeshRenderer>().material = Material("bullet hole");
        return go;
    });

    /// <summary>The avatar: body, name tag, camera with shake, items, crosshair, ground check,
    /// flashlight, rain and the death camera.</summary>
    public static GameObject PlayerAvatar()
    {
        var root = Build.Obj("PlayerAvatar");
        root.Add<PhotonView>();
        root.Add<Rigidbody>();
        // Centre 1 and height 2 make the body collider span from the root's origin up to 2 units.
        Box(root, Vector3.up, new Vector3(0.8f, 2, 0.8f));
        // Kept so the controller's references can be set once every part exists.
        var pc = root.Add<PlayerController>();
        root.Add<Animator>();
        root.Add<AudioManager>().Set("sounds", new[] { Sound("footstep", 0.8f, 1.2f), Sound("hit"), Sound("kill"), Sound("dry fire") });
        root.Add<TransformSync>();

        // All three body renderers sit at the collider's centre. The visible one gets the skin
        // material, and the hidden two get the outline material.
        Renderer Body(string name, bool active)
        {
            var go = Build.Obj(name, root.transform);
            go.transform.localPosition = Vector3.up;
            go.SetActive(active);
            var r = go.Add<MeshRenderer>();
            r.material = Material(active ? "default skin" : "outline");
            return r;
        }
        var body = Body("Body", true);
        var outline = Body("Outline", false);
        var outlineThroughWalls = Body("OutlineThroughWalls", false);

        var ground = Build.Obj("GroundCheck", root.transform);
        // The same layer is left out of every gun's projectile mask, so shots ignore this trigger.
        ground.layer = 2;
        // A thin trigger at the feet, 0.2 tall and slightly narrower than the 0.8 body, so the
        // walls touching the body's sides don't count as ground.
        Box(ground, Vector3.zero, new Vector3(0.7f, 0.2f, 0.7f), true);
        ground.Add<PlayerGroundCheck>();

        var tag = Build.Obj("NameTag", root.transform);
        // Places the name tag above the top of the 2-unit body.
        tag.transform.localPosition = Vector3.up * 2.4f;
        tag.Add<Canvas>();
        tag.Add<CameraFacingBillboard>();
        var username = Build.Obj("Username", tag.transform).Add<TextMeshPro>();

        var holder = Build.Obj("CameraHolder", root.transform);
        // Eye height inside the body, so the camera, the items, the flashlight and the rain all
        // move with it.
        holder.transform.localPosition = Vector3.up * 1.6f;
        var camera = Build.Obj("Camera", holder.transform);
        camera.tag = "MainCamera";
        var cam = camera.Add<Camera>();
        camera.Add<StressReceiver>();
        var itemHolder = Build.Obj("ItemHolder", holder.transform);
        // The ADS values are smaller, so the weapon sways less while aiming.
        itemHolder.Add<CameraSway>().Set("amount", 0.02f).Set("smoothAmount", 6f).Set("clampAmount", 0.06f)
            .Set("ADSamount", 0.005f).Set("ADSsmoothAmount", 10f).Set("ADSclampAmount", 0.02f);
        var items = new List<Item>();
        foreach (var info in Items)
        {
            var go = Build.Obj(info.name, itemHolder.transform);
            var item = go.Add<Item>();
            item.info = info;
            item.graphics = Build.Obj(info.name + "Graphics", go.transform);
            item.graphics.Add<MeshRenderer>().material = Material(info.name.ToLower());
            // One tracer per pellet: 8 for the shotgun and 1 each for the rifle and the sniper.
            item.directionalParticles = new ParticleSystem[info.shots];
            for (int i = 0; i < info.shots; i++) item.directionalParticles[i] = Build.Obj("Tracer", go.transform).Add<ParticleSystem>();
            item.effectParticles = new[] { Build.Obj("MuzzleSmoke", go.transform).Add<ParticleSystem>() };
            item.muzzleFlashLight = Build.Obj("MuzzleFlash", go.transform);
            item.muzzleFlashLight.Add<Light>();
            // Both the muzzle flash and the flashlight start switched off.
            item.muzzleFlashLight.SetActive(false);
            items.Add(item);
        }
        var flashlight = Build.Obj("Flashlight", holder.transform);
        flashlight.Add<Light>();
        flashlight.SetActive(false);
        var rain = Build.Obj("Rain", holder.transform);
        rain.Add<ParticleSystem>();
        var splashes = Build.Obj("Splashes", rain.transform);
        splashes.Add<ParticleSystem>();
        // The splashes are passed as the extra particles, and the whole rain object starts
        // inactive.
        rain.Add<SettingsAffectedParticles>().Set("fancyParticles", new[] { splashes });
        rain.SetActive(false);

        var hud = Build.UI("CrosshairCanvas", root.transform);
        hud.Add<Canvas>();
        var container = Build.UI("Crosshair", hud.transform);
        var crosshair = new Crosshair { container = container };
        // Index 0 is left, 1 right, 2 up and 3 down, matching the names array below.
        var sides = new List<Transform>[4] { new(), new(), new(), new() };
        // This order must match CrosshairType (Default 0, Shotgun 1), because each side's array is
        // indexed by that type. After the loop every side holds two lines.
        foreach (var type in new[] { "Default", "Shotgun" })
        {
            var set = Build.UI(type, container.transform);
            string[] names = { "Left", "Right", "Up", "Down" };
            for (int i = 0; i < 4; i++) sides[i].Add(Build.Image(names[i], set.transform, Build.Sprite("crosshair line")).transform);
        }
        crosshair.left = sides[0].ToArray(); crosshair.right = sides[1].ToArray(); crosshair.up = sides[2].ToArray(); crosshair.down = sides[3].ToArray();

        // Reading DeathCamera here builds the death camera on the first avatar and reuses it
        // afterwards. The HUD and the rain are listed to be switched off on copies the local
        // player doesn't own.
        pc.Set("cameraHolder", holder).Set("playerCanvas", tag).Set("cam", cam).Set("usernameText", username).Set("rainEffects", rain)
            .Set("spotLight", flashlight).Set("items", items.ToArray()).Set("deactivateIfNotOwner", new[] { hud, rain })
            .Set("crosshair", crosshair).Set("renderer", body).Set("outlineThroughWallsRenderer", outlineThroughWalls)
            .Set("outlineRenderer", outline).Set("deathCameraPrefab", DeathCamera).Set("smoothTime", 0.1f).Set("animationSmoothTime", 0.1f);
        return root;
    }

    static GameObject deathCamera;
    static GameObject DeathCamera => deathCamera ??= Build.Prefab(() =>
    {
        var go = Build.Obj("DeathCamera");
        // Tagged like the avatar's camera, so it can be found the same way after death.
        go.tag = "MainCamera";
        var controller = go.Add<DeathCameraController>();
        controller.Set("speed", 3f).Set("cam", go.Add<Camera>());
        return go;
    });

    /// <summary>An item slot in the HUD: the item's icon, white when selected.</summary>
    internal static GameObject ItemIcon() => Build.Prefab(() =>
    {
        var go = Build.UI("ItemIcon");
        // Unselected slots show at 40% opacity.
        go.Add<ItemIcon>().Set("iconImage", Build.Image("Icon", go.transform))
            .Set("selectedColor", Color.white).Set("deselectedColor", new Color(1, 1, 1, 0.4f));
        return go;
    });

    internal static GameObject KillFeedItem() => Build.Prefab(() =>
    {
        var go = Build.UI("KillFeedItem");
        var item = go.Add<KillFeedItem>().Set("cg", go.Add<CanvasGroup>());
        item.Set("killerText", Build.Text("Killer", go.transform, "")).Set("itemImage", Build.Image("Weapon", go.transform))
            .Set("victimText", Build.Text("Victim", go.transform, ""));
        return go;
    });

    /// <summary>A scoreboard row: name, level icon, then kills and deaths.</summary>
    internal static GameObject ScoreboardItem() => Build.Prefab(() =>
    {
        var go = Build.UI("PlayerScoreboardItem");
        // The stat prefab is built inside the row's builder and handed to it, so the row can
        // create one stat per entry under Stats.
        var stat = Build.Prefab(() =>
        {
            var s = Build.UI("Stat");
            s.Add<StatText>().Set("text", s.Add<TextMeshProUGUI>());
            return s;
        });
        go.Add<PlayerScoreboardItem>().Set("usernameText", Build.Text("Name", go.transform, "")).Set("levelImage", Build.Image("Level", go.transform))
            .Set("statContainer", Build.UI("Stats", go.transform).transform).Set("statPrefab", stat);
        return go;
    });

    /// <summary>The upgrade manager's lines on the death screen: one text, or two.</summary>
    internal static GameObject DeathInfo(int texts) => Build.Prefab(() =>
    {
        var go = Build.UI("DeathInfo");
        // For example, texts = 2 adds two empty Text children.
        for (int i = 0; i < texts; i++) Build.Text("Text", go.transform, "");
        return go;
    });
}

/// <summary>Stands in for the networking library's transform view on the avatar: the owner sends its
/// position and rotation when they change, ten times a second at most, and the other copies follow.</summary>
public class TransformSync : MonoBehaviour
{
    /// <summary>
    /// Cached in Awake, so Update never has to look it up.
    /// </summary>
    PhotonView view;
    /// <summary>
    /// The earliest unscaled time at which the next send may go out.
    /// </summary>
    float next;
    /// <summary>
    /// The last values sent, compared each frame to skip unchanged updates.
    /// </summary>
    Vector3 sentPosition;
    Quaternion sentRotation;

    void Awake() => view = GetComponent<PhotonView>();

    void Update()
    {
        // Returns on copies the local player doesn't own, inside the 0.1 s window, or when nothing
        // has moved. Unscaled time keeps the limit fixed when the time scale changes.
        if (!view.IsMine || Time.unscaledTime < next || (transform.position == sentPosition && transform.rotation == sentRotation)) return;
        // A send at 5.00 blocks the next one until 5.10, so at most ten go out per second.
        next = Time.unscaledTime + 0.1f;
        sentPosition = transform.position;
        sentRotation = transform.rotation;
        // Others leaves out the owner, whose transform is already correct.
        view.RPC(nameof(RPC_SyncTransform), RpcTarget.Others, sentPosition, sentRotation);
    }

    [PunRPC]
    void RPC_SyncTransform(Vector3 position, Quaternion rotation)
    {
        // Snaps straight to the received values; between updates the copy stays still.
        transform.position = position;
        transform.rotation = rotation;
    }
}

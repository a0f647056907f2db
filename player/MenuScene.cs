// The host's part: scene 1, the menu. The objects kept across loads (user data, keybinds, UI sounds,
// debug console, time played), the main page (username, level and exp, version), the skins, stats and
// weapon mod pages, and the escape menu with the settings page, which the map scenes build too.
using System;
using System.Collections.Generic;
using System.Linq;
using Coffee.UIExtensions;
using TMPro;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public static partial class Scenes
{
    /// <summary>Scene 1: the menu.</summary>
    static void Menu()
    {
        // The persistent canvas and the EventSystem come before the kept objects.
        var persistent = Build.UI("PersistentCanvas");
        persistent.Add<Canvas>();
        persistent.Add<PersistentCanvas>();
        Build.Obj("EventSystem").Add<EventSystem>();
        KeptObjects();

        var canvas = Build.UI("Canvas");
        canvas.Add<Canvas>();
        canvas.Add<FocusManager>();
        var links = canvas.Add<MainMenuLinks>();
        var buttonLinks = canvas.Add<ButtonLinks>();
        // Built first so that its SettingsManager starts before every other script of the scene.
        var escape = EscapeMenu(canvas.transform, true);
        var background = Build.Image("Background", canvas.transform, Build.Sprite("Menu Background"));
        background.gameObject.Add<BackgroundAnimation>().Set("background", background.rectTransform);
        // This is the scene's page manager; its page list is only filled at the end, once every
        // page exists.
        var menuManager = canvas.Add<MenuManager>().Set("main", true);
        var menus = new List<Menu>();
        // The page object is named after the page with its first letter raised, e.g. "skins" gives
        // SkinsPage, which needs a name of at least one character. Each page's CanvasGroup is
        // recorded under that name for RequestMenu.
        Transform Page(string name)
        {
            var group = Build.Hidden(char.ToUpper(name[0]) + name[1..] + "Page", canvas.transform);
            menus.Add(new Menu { name = name, canvasGroup = group });
            return group.transform;
        }
        // The click listener is persistent, so it calls RequestMenu on this scene's MenuManager
        // with the page name saved on the button.
        void Open(string name, Transform parent, string label, string menu) =>
            Hover(Build.Button(name, parent, label)).onClick.AddPersistentListener(menuManager, "RequestMenu", menu);

        var main = Page("main");
        // Editing the field calls SetUsername on MainMenuLinks.
        links.usernameInputField = Build.Input("Username", main, links, "SetUsername");
        links.persistentLevelImage = Build.Image("LevelIcon", main);
        links.persistentLevelText = Build.Text("Level", main, "");
        links.persistentExpText = Build.Text("Exp", main, "");
        links.persistentExpBarImage = Build.Image("ExpBar", main, Build.Sprite("Exp Bar"));
        Open("Skins", main, "Skins", "skins");
        Open("Stats", main, "Stats", "stats");
        Open("WeaponMods", main, "Weapon Mods", "mods");
        // This button calls EnableEscapeMenu on the escape menu. The line below adds a second
        // listener that opens the settings page through the escape menu's own MenuManager, not the
        // scene's.
        var settings = Hover(Build.Button("Settings", main, "Settings", escape, "EnableEscapeMenu"));
        settings.onClick.AddPersistentListener(escape.GetComponent<MenuManager>(), "RequestMenu", "settings");
        Hover(Build.Button("Quit", main, "Quit", buttonLinks, "Quit"));
        var version = Build.Text("Version", main, "");
        var notice = Build.Text("NewVersion", main, "");
        // The download button is a child of the new-version text, so hiding that text hides both.
        var download = Hover(Build.Button("Download", notice.transform, "Download"));
        notice.gameObject.SetActive(false);
        version.gameObject.Add<VersionManager>().Set("version", "1.0").Set("versionText", version)
            .Set("newVersionText", notice).Set("newVersionButton", download);

        // The exp gained in a match, animated over the menu, with the level-up panel.
        var gain = Build.UI("ExpGain", canvas.transform);
        links.expAnimator = gain.Add<Animator>();
        // The animator is disabled, so the exp gain does not play when the menu loads.
        links.expAnimator.enabled = false;
        links.levelImage = Build.Image("GainLevelIcon", gain.transform);
        links.levelText = Build.Text("GainLevel", gain.transform, "");
        links.expText = Build.Text("GainExp", gain.transform, "");
        // The previous-exp bar is half-transparent white and sits behind the current bar.
        links.prevExpBarImage = Build.Image("GainPrevExpBar", gain.transform, Build.Sprite("Exp Bar"), new Color(1, 1, 1, 0.5f));
        links.expBarImage = Build.Image("GainExpBar", gain.transform, Build.Sprite("Exp Bar"));
        // Both bars start empty.
        links.prevExpBarImage.fillAmount = links.expBarImage.fillAmount = 0;
        var levelUp = Build.UI("LevelUp", gain.transform).transform;
        links.levelUpImage = Build.Image("LevelUpIcon", levelUp);
        links.levelUpText = Build.Text("LevelUpLevel", levelUp, "");

        var skins = Page("skins");
        var skinManager = skins.gameObject.Add<SkinManager>();
        links.skinNameText = Build.Text("SkinName", skins, "");
        links.skinContainer = Build.UI("SkinButtons", skins).transform;
        // Submitting a URL calls SetCustomSkin on the skin manager.
        links.customSkinInputField = Build.Input("CustomSkinUrl", skins, skinManager, "SetCustomSkin");
        var character = Build.Obj("SkinPreview", skins);
        links.skinPreviewRenderer = character.Add<MeshRenderer>();
        character.Add<Animator>();
        character.Add<CharacterAnimator>();
        links.deathEffectNameText = Build.Text("DeathEffectName", skins, "");
        links.deathEffectContainer = Build.UI("DeathEffectButtons", skins).transform;
        links.deathEffectPreviewHolder = Build.Obj("DeathEffectPreview", skins).transform;
        Open("Back", skins, "Back", "main");
        // Only Golden is marked as needing all achievements. Death effects unlock at levels 0, 3,
        // 6 and 10. Only Pixel (2) and Determination (6) loop their preview. Each effect's
        // HealthIndicatorEnum matches one of the four health screens a map scene builds.
        skinManager.Set("responseButtonPrefab", ResponseButtonPrefab()).Set("defaultMaterial", Build.Material("Custom Skin"))
            .Set("skins", new[] { Skin("Red"), Skin("Blue"), Skin("Green"), Skin("Golden", true) })
            .Set("deathEffects", new[]
            {
                Effect("Default", 0, HealthIndicatorEnum.Default),
                Effect("Drone", 3, HealthIndicatorEnum.Drone),
                Effect("Pixel", 6, HealthIndicatorEnum.Pixel, 2),
                Effect("Determination", 10, HealthIndicatorEnum.Determination, 6, go =>
                {
                    // The soul group starts fully transparent and is handed to
                    // DeterminationDeathEffect as its CanvasGroup.
                    var soul = Build.UI("Soul", go.transform).Add<CanvasGroup>();
                    soul.alpha = 0;
                    Build.Text("SoulText", soul.transform, "Determination");
                    go.Add<DeterminationDeathEffect>().Set("cg", soul);
                }),
            });

        var stats = Page("stats");
        var statList = Build.UI("StatList", stats).transform;
        var achievementText = Build.Text("AchievementsText", stats, "");
        var achievementList = Build.UI("AchievementList", stats).transform;
        Open("Back", stats, "Back", "main");
        // Each display stat names a stored stat key with a composite format string, where {0} is
        // the value. The two time played entries set toTime. The divide stats pair two keys with a
        // multiplier and a .NET numeric format, e.g. "0.00" shows two decimals.
        stats.gameObject.Add<StatsDisplay>()
            .Set("displayStats", new[]
            {
                Stat("totalKills", "Kills: {0}"), Stat("totalDeaths", "Deaths: {0}"), Stat("totalWorldDeaths", "Deaths by falling: {0}"),
                Stat("totalShotsFired", "Shots fired: {0}"), Stat("totalShotsHit", "Shots hit: {0}"),
                Stat("totalDamageGiven", "Damage given: {0}"), Stat("totalDamageTaken", "Damage taken: {0}"),
                Stat("totalFFAWins", "Free for all wins: {0}"), Stat("totalFFALosses", "Free for all losses: {0}"),
                Stat("totalTimePlayed", "Time in menus: {0}", true), Stat("totalGameTimePlayed", "Time in matches: {0}", true),
            })
            .Set("displayDivideStats", new[]
            {
                Divide("totalKills", "totalDeaths", 1, "K/D: {0}", "0.00"),
                Divide("totalShotsHit", "totalShotsFired", 100, "Accuracy: {0}%", "0.0"),
                Divide("totalFFAWins", "totalFFALosses", 1, "Win/loss: {0}", "0.00"),
            })
            .Set("statTextPrefab", Build.Prefab(() => Build.Text("Stat", null, "").gameObject)).Set("statContainer", statList)
            .Set("goldColor", new Color(1, 0.8f, 0.2f)).Set("achievementItemPrefab", AchievementPrefab())
            .Set("achievementContainer", achievementList).Set("achievementText", achievementText);

        var mods = Page("mods");
        WeaponMods(mods);
        Open("Back", mods, "Back", "main");

        // BuildLobby receives the page list before it is turned into an array, so any page it adds
        // is included.
        BuildLobby(canvas.transform, main, menus);
        // The list order is main, skins, stats, mods, then whatever BuildLobby appended.
        menuManager.Set("menues", menus.ToArray());
        // As the last sibling, the escape menu draws over every page of this canvas.
        escape.transform.SetAsLastSibling();
    }

    /// <summary>The objects that keep themselves across scene loads (their copies in a reloaded
    /// scene 1 destroy themselves).</summary>
    static void KeptObjects()
    {
        // Four tiers. Each name loads a sprite named "<tier> Level", and each colour starts a
        // gradient.
        var tiers = new[] { ("Bronze", new Color(0.8f, 0.5f, 0.2f)), ("Silver", new Color(0.75f, 0.75f, 0.8f)), ("Gold", new Color(1, 0.8f, 0.2f)), ("Diamond", new Color(0.4f, 0.9f, 1)) };
        Build.Obj("UserDataManager").Add<UserDataManager>()
            .Set("levelSprites", tiers.Select(t => Build.Sprite(t.Item1 + " Level")).ToArray())
            .Set("levelColors", tiers.Select(t =>
            {
                var g = new Gradient();
                // Each gradient runs from the tier colour at 0 to white at 1, fully opaque at both
                // ends.
                g.SetKeys(new[] { new GradientColorKey(t.Item2, 0), new GradientColorKey(Color.white, 1) }, new[] { new GradientAlphaKey(1, 0), new GradientAlphaKey(1, 1) });
                return g;
            }).ToArray())
            .Set("expRenderCurve", AnimationCurve.EaseInOut(0, 0, 1, 1));
        Build.Obj("InputManager").Add<InputManager>();
        // Three sounds, each loaded by its own name, at volume 0.6 with pitch between 0.95 and
        // 1.05.
        Build.Obj("UIAudioManager").Add<UIAudioManager>().sounds = new[] { "hover", "menu", "mod" }
            .Select(n => new UISound { name = n, clip = Build.Clip(n), volume = 0.6f, minPitch = 0.95f, maxPitch = 1.05f }).ToArray();
        var console = Build.UI("DebugConsole");
        console.Add<Canvas>();
        // Console output lines are made from the prefab inside the DebugOutput child.
        console.Add<DebugConsole>().Set("outputPrefab", Build.Prefab(() => Build.Text("DebugLine", null, "").gameObject))
            .Set("outputCoutainer", Build.UI("DebugOutput", console.transform).transform);
        Build.Obj("TimeStatTracker").Add<TimeStatTracker>();
    }

    /// <summary>Hover feedback and sound on a button.</summary>
    static Button Hover(Button b)
    {
        // The component is given the button itself. The button is returned so the calls can be
        // chained.
        b.gameObject.Add<JalretroButton>().Set("selectable", b);
        return b;
    }

    /// <summary>
    /// The skin's material is loaded as the name plus " Skin", e.g. "Golden Skin".
    /// </summary>
    static Skin Skin(string name, bool secret = false) =>
        new Skin { name = name, mat = Prefabs.Material(name + " Skin"), requiresAllAchievements = secret };

    /// <summary>A death effect: particles (the fancy ones go with the fancyParticles setting), a sound,
    /// the player's fill-in; with a loop time its menu preview restarts after it.</summary>
    static DeathEffect Effect(string name, int level, HealthIndicatorEnum health, float loopTime = 0, Action<GameObject> extra = null) => new DeathEffect
    {
        name = name, level = level, healthIndicator = health, destroyLoop = loopTime > 0, loopTime = loopTime, icon = Build.Texture(name + " Icon"),
        prefab = Build.Prefab(() =>
        {
            // The prefab factory builds the effect's root with particles and a lowercased sound
            // key, e.g. "Pixel" gives "pixel burst".
            var go = Build.Obj(name + " Effect");
            go.Add<ParticleSystem>();
            go.Add<AudioSource>().clip = Build.Clip(name.ToLower() + " burst");
            var sparks = Build.Obj("Sparks", go.transform);
            sparks.Add<ParticleSystem>();
            // Only the Sparks child is listed as fancy particles; the root's own particle system
            // is not.
            go.Add<SettingsAffectedParticles>().Set("fancyParticles", new[] { sparks });
            var fill = Build.Obj("PlayerFill", go.transform).Add<MeshRenderer>();
            fill.material = Build.Material(name + " Fill");
            go.Add<PlayerDeathEffect>().Set("playerFillInRenderer", fill);
            // The extra builder runs last, so it can add to the finished effect, as Determination
            // does.
            extra?.Invoke(go);
            return go;
        }),
    };

    static GameObject ResponseButtonPrefab() => Build.Prefab(() =>
    {
        // The button is made with no label and no parent, so it can be kept as a prefab.
        var b = Build.Button("ResponseButton", null, null);
        var response = b.gameObject.Add<ResponseButton>();
        // A persistent click listener calls the ResponseButton's OnClick.
        b.onClick.AddPersistentListener(response, "OnClick");
        var icon = Build.UI("Icon", b.transform).Add<RawImage>();
        // The selection overlay is white with alpha 0, so it is invisible at first.
        var selected = Build.Image("Selected", b.transform, Build.Sprite("Selection"), new Color(1, 1, 1, 0));
        var locked = Build.Image("Locked", b.transform, Build.Sprite("Lock")).gameObject;
        var lockedText = Build.Text("LockedLevel", locked.transform, "");
        // The lock overlay and its level text start hidden.
        locked.SetActive(false);
        response.Set("iconImage", icon).Set("selected", selected).Set("lockedObject", locked).Set("lockedText", lockedText);
        return b.gameObject;
    });

    static DisplayStat Stat(string stat, string format, bool toTime = false) => new DisplayStat { statName = stat, format = format, toTime = toTime };

    static DisplayDivideStat Divide(string a, string b, float multiplier, string format, string number) =>
        new DisplayDivideStat { statNameA = a, statNameB = b, multiplier = multiplier, format = format, toStringFormat = number };

    static GameObject AchievementPrefab() => Build.Prefab(() =>
    {
        var frame = Build.Image("Achievement", null, Build.Sprite("Achievement Frame"), new Color(0.2f, 0.2f, 0.2f));
        // The frame is 600×100.
        frame.rectTransform.sizeDelta = new Vector2(600, 100);
        var fill = Build.Image("Fill", frame.transform, Build.Sprite("Achievement Fill"), new Color(0.4f, 0.4f, 0.4f));
        // The achieved colour matches goldColor on the stats page.
        frame.gameObject.Add<AchievementItem>()
            .Set("titleText", Build.Text("Title", frame.transform, "")).Set("descriptionText", Build.Text("Description", frame.transform, ""))
            .Set("amountText", Build.Text("Amount", frame.transform, "")).Set("fillRect", fill.rectTransform)
            .Set("achievedColor", new Color(1, 0.8f, 0.2f)).Set("achievedFillColor", new Color(1, 0.9f, 0.5f))
            .Set("shinyEffect", frame.gameObject.Add<UIShiny>());
        return frame.gameObject;
    });

    /// <summary>The weapon mod page: weapon buttons, the models with their parts (at the world's
    /// origin, seen by the mod camera), the part markers, zoom and drag to rotate.</summary>
    static void WeaponMods(Transform page)
    {
        var group = page.GetComponent<CanvasGroup>();
        var weaponButtons = Build.UI("WeaponButtons", page).transform;
        // The preview image and its drag handler sit on the page, while the rig and weapons are
        // scene objects outside the canvas.
        var preview = Build.Image("ModPreview", page, Build.Sprite("Weapon Render"));
        var markers = Build.UI("ModMarkers", page).transform;
        var rig = Build.Obj("ModCameraRig");
        var zoom = Build.Obj("ModZoom", rig.transform).transform;
        var camera = Build.Obj("ModCamera", zoom);
        // The camera sits 3 units behind the zoom object on local z, so moving the zoom object
        // moves the view in and out.
        camera.transform.localPosition = new Vector3(0, 0, -3);
        var weapons = Build.Obj("ModdableWeapons").transform;
        // Dragging on the preview moves the weapons' parent with a multiplier of 4. The drag
        // indicator starts fully transparent.
        preview.gameObject.Add<RenderTextureMovementDrag>().Set("moveTransform", weapons).Set("moveMultiplier", 4f)
            .Set("dragIndicator", Build.Image("DragIndicator", preview.transform, Build.Sprite("Drag Indicator"), new Color(1, 1, 1, 0)));
        // Scrolling moves the zoom object between -1 and 1.5, one unit per step.
        page.gameObject.Add<WeaponModScrollZoom>().Set("cg", group).Set("target", zoom).Set("minZoom", -1f).Set("maxZoom", 1.5f).Set("zoomAmount", 1f);
        page.gameObject.Add<UI_WeaponModManager>()
            .Set("indicatorContainer", markers).Set("indicatorPrefab", MarkerPrefab())
            .Set("modCam", camera.Add<Camera>()).Set("weaponModCam", rig.Add<WeaponModCamera>())
            .Set("weaponButtonContainer", weaponButtons).Set("weaponButtonPrefab", Build.Prefab(() =>
            {
                var b = Hover(Build.Button("WeaponButton", null, null));
                // The UI_WeaponButton is given the button's own Image as its graphic. The click
                // calls its OnClick.
                b.onClick.AddPersistentListener(b.gameObject.Add<UI_WeaponButton>().Set("graphic", b.GetComponent<Image>()), "OnClick");
                return b.gameObject;
            }).transform)
            .Set("moddableWeapons", new[]
            {
                Weapon("Rifle", weapons, ("Sight", new Vector3(0, 0.15f, 0.1f), new[] { "Iron Sight", "Red Dot", "Holographic" }),
                    ("Barrel", new Vector3(0, 0.05f, 0.6f), new[] { "Standard Barrel", "Suppressor" }),
                    ("Magazine", new Vector3(0, -0.15f, 0.2f), new[] { "Standard Magazine", "Extended Magazine" })),
                Weapon("Sniper", weapons, ("Scope", new Vector3(0, 0.15f, 0), new[] { "Long Scope", "Short Scope" }),
                    ("Stock", new Vector3(0, 0, -0.6f), new[] { "Light Stock", "Heavy Stock" })),
            });
    }

    /// <summary>A model of one of the match's weapons, hidden until chosen; each part keeps its choice
    /// in PlayerPrefs under "mod.weapon.part".</summary>
    static UI_ModdableWeapon Weapon(string name, Transform parent, params (string part, Vector3 position, string[] options)[] parts)
    {
        // The weapon starts inactive under the ModdableWeapons parent.
        var weapon = Build.Obj(name, parent);
        weapon.SetActive(false);
        var m = weapon.Add<UI_ModdableWeapon>();
        // First throws if no item in Prefabs.Items has this exact name, so each weapon name here
        // must match an item name.
        m.item = Prefabs.Items.First(i => i.name == name);
        m.modParts = parts.Select(p =>
        {
            var go = Build.Obj(p.part, weapon.transform);
            go.transform.localPosition = p.position;
            var part = go.Add<WeaponModPart>();
            // The key is lowercased as a whole, e.g. Sniper's Scope gives "mod.sniper.scope".
            part.saveString = $"mod.{name}.{p.part}".ToLower();
            part.alternateParts = p.options.Select((option, i) =>
            {
                var model = Build.Obj(option + " Model", go.transform);
                // Only the option at index 0 starts active.
                model.SetActive(i == 0);
                var alternate = model.Add<WeaponModAlternatePart>();
                // Name and title are both the option's text, and the description names the weapon
                // lowercased, e.g. "Long Scope for the sniper".
                alternate.part = new WeaponPartObject { name = option, title = option, description = option + " for the " + name.ToLower() };
                return alternate;
            }).ToArray();
            // The particle system is added to the part object, and the UI part is then tied to the
            // WeaponModPart on that same object.
            var ui = go.Add<UI_WeaponModPart>().Set("modPS", go.Add<ParticleSystem>());
            ui.modPart = part;
            return ui;
        }).ToArray();
        return m;
    }

    static GameObject MarkerPrefab()
    {
        // The option prefab is built first, so each marker prefab can reference it.
        var option = Build.Prefab(() =>
        {
            var b = Build.Button("ModOption", null, "");
            var o = b.gameObject.Add<ModOptionButton>();
            b.onClick.AddPersistentListener(o, "OnClick");
            Image Side(string side)
            {
                var i = Build.Image(side, b.transform, Build.Sprite("Option Fill"));
                // Both side images start unfilled.
                i.fillAmount = 0;
                return i;
            }
            // Passing true to GetComponentInChildren also finds inactive text, so the button's own
            // label is found even if hidden.
            o.Set("titleText", b.GetComponentInChildren<TMP_Text>(true)).Set("leftImage", Side("Left")).Set("rightImage", Side("Right"));
            return b.gameObject;
        });
        return Build.Prefab(() =>
        {
            var marker = Build.Image("ModMarker", null, Build.Sprite("Mod Marker"));
            var selection = Build.Image("Selection", marker.transform, Build.Sprite("Mod Marker Selected"));
            // The selection graphic starts at scale zero, so it is invisible.
            selection.transform.localScale = Vector3.zero;
            var options = Build.Hidden("Options", marker.transform);
            // The options group is hidden and scaled to 0.4 of the marker.
            options.transform.localScale = Vector3.one * 0.4f;
            marker.gameObject.Add<UI_WeaponModIndicator>().Set("indicatorGraphic", marker).Set("indicatorSelectionGraphic", selection)
                .Set("modOptionContainer", options.transform).Set("modOptionPrefab", option).Set("modOptionCG", options);
            return marker.gameObject;
        });
    }

    /// <summary>The escape menu: a main page (Resume, Settings, Disconnect in a map, Quit) and the
    /// settings page. main: the menu scene's, which asks FocusManager for nothing.</summary>
    internal static EscapeMenuManager EscapeMenu(Transform canvas, bool main)
    {
        var root = Build.UI("EscapeMenu", canvas);
        // The background is black with alpha 0, so it is invisible until something changes its
        // alpha.
        var background = Build.Image("EscapeBackground", root.transform, null, new Color(0, 0, 0, 0));
        var panel = Build.Hidden("EscapePanel", root.transform);
        var menu = root.Add<MenuManager>();
        var links = root.Add<ButtonLinks>();
        // The manager is given the hidden panel, the background and this menu's own page manager.
        var escape = root.Add<EscapeMenuManager>().Set("canvasGroup", panel).Set("background", background).Set("menuManager", menu);
        escape.main = main;
        var page = Build.Hidden("EscapeMainPage", panel.transform);
        Hover(Build.Button("Resume", page.transform, "Resume", escape, "DisableEscapeMenu"));
        // Settings switches this escape menu's own MenuManager to its settings page.
        Hover(Build.Button("Settings", page.transform, "Settings")).onClick.AddPersistentListener(menu, "RequestMenu", "settings");
        // Only the map scenes' escape menus, built with main false, get Disconnect.
        if (!main) Hover(Build.Button("Disconnect", page.transform, "Disconnect", links, "Disconnect"));
        Hover(Build.Button("Quit", page.transform, "Quit", links, "Quit"));
        // The settings page goes under the same panel as the main page, so both show and hide with
        // it.
        var settings = SettingsPage(panel.transform);
        Hover(Build.Button("Back", settings.transform, "Back")).onClick.AddPersistentListener(menu, "RequestMenu", "main");
        // These two names are the targets used by the Settings and Back buttons above.
        menu.Set("menues", new[] { new Menu { name = "main", canvasGroup = page }, new Menu { name = "settings", canvasGroup = settings } });
        return escape;
    }

    /// <summary>The settings page, hidden: SettingsManager with the display, quality and volume
    /// controls, the generic settings the scripts read, and the keybind list.</summary>
    internal static CanvasGroup SettingsPage(Transform parent)
    {
        var page = Build.Hidden("SettingsPage", parent);
        var t = page.transform;
        // Each control's label is made before the control, so the two follow each other in child
        // order.
        T Row<T>(string name, string label, Func<T> control)
        {
            Build.Text(name + "Label", t, label);
            return control();
        }
        Slider Slide(string name, string label, float min, float max, float value, bool whole, string format, bool percent = false)
        {
            var s = Row(name, label, () => Build.Slider(name, t, min, max, value, whole));
            // The value text is built after the slider. Rescale is on only for the sliders passed
            // as percent, here the two volume sliders.
            s.gameObject.Add<SliderText>().Set("formatStyle", format).Set("text", Build.Text(name + "Value", t, "")).Set("rescale", percent);
            return s;
        }
        var manager = page.gameObject.Add<SettingsManager>();
        // Master volume defaults to 0 and music to -16, both on a -80..0 range.
        manager.Set("resolutionDropdown", Row("Resolution", "Resolution", () => Build.Dropdown("Resolution", t)))
            .Set("fullScreenModeDropdown", Row("FullScreenMode", "Display mode", () => Build.Dropdown("FullScreenMode", t)))
            .Set("qualityDropdown", Row("Quality", "Quality", () => Build.Dropdown("Quality", t)))
            .Set("masterVolumeSlider", Slide("MasterVolume", "Master volume", -80, 0, 0, false, "0", true))
            .Set("musicVolumeSlider", Slide("MusicVolume", "Music volume", -80, 0, -16, false, "0", true))
            .Set("masterMixer", Resources.Load<AudioMixer>("MasterMixer"))
            .Set("settings", new[]
            {
                new Setting { propertyName = "defaultFOV", slider = Slide("defaultFOV", "Field of view", 60, 110, 80, true, "0") },
                new Setting { propertyName = "mouseSensitivity", slider = Slide("mouseSensitivity", "Mouse sensitivity", 0.1f, 10, 1, false, "0.0") },
                new Setting { propertyName = "scopedMouseSensitivity", slider = Slide("scopedMouseSensitivity", "Scoped mouse sensitivity", 0.1f, 10, 0.8f, false, "0.0") },
            }.Concat(new[]
            {
                ("fancyParticles", "Fancy particles", true), ("muzzleFlash", "Muzzle flash", true), ("allowCustomSkins", "Show custom skins", true),
                ("showChat", "Show chat", true), ("uiAudio", "UI sounds", true), ("developerMode", "Developer mode", false),
            }.Select(s => new Setting { propertyName = s.Item1, toggle = Row(s.Item1, s.Item2, () => Build.Toggle(s.Item1, t, s.Item3)) })).ToArray());
        Build.Text("KeybindsLabel", t, "Keybinds");
        // Each keybind row holds an action text and a key button whose click calls the row's
        // OnClick. The button's label is kept as buttonText.
        manager.Set("keybindsContainer", Build.UI("Keybinds", t).transform).Set("keybindItemPrefab", Build.Prefab(() =>
        {
            var item = Build.UI("Keybind");
            var k = item.Add<KeybindItem>();
            k.text = Build.Text("Action", item.transform, "");
            k.button = Build.Button("Key", item.transform, "", k, "OnClick");
            k.buttonText = k.button.GetComponentInChildren<TMP_Text>(true);
            return item;
        }));
        // The reset button calls ResetKeybinds on the same SettingsManager.
        Hover(Build.Button("ResetKeybinds", t, "Reset keybinds", manager, "ResetKeybinds"));
        return page;
    }
}

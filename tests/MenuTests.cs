/*
 * Drives the game as a separate process through text commands (click, type, key, set, point, wait)
 * and checks its screen dumps, log output, saved prefs and data-folder files. Start prepares a
 * data folder, launches the game and waits until the intro has been skipped and the menu has
 * loaded again. Most tests then restart with the same DataFolder to check that choices persist.
 * LevelAndExp instead loads the menu scene inside the test process, pointing it at the folder of a
 * game it just closed through the process-wide environment variables.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Threading.Tasks;
using UnityEngine;
using Xunit;

public class MenuTests
{
    // Seeds PlayerPrefs lines ("int exp 1300"), sends the version host to redirect, skips the intro.
    internal static GameProcess Start(string data = null, string[] prefs = null, string keybinds = null, string redirect = "127.0.0.1:1")
    {
        // Without a folder each call gets a new temporary one, so prefs and keybinds start empty
        // unless seeded.
        data ??= Directory.CreateTempSubdirectory("game-").FullName;
        // Each space becomes a tab, so "int exp 1700" is written as a tab-separated line in
        // playerprefs.txt.
        if (prefs != null) File.WriteAllLines(Path.Combine(data, "playerprefs.txt"), prefs.Select(p => p.Replace(' ', '\t')));
        if (keybinds != null) File.WriteAllText(Path.Combine(data, "keybinds.dat"), keybinds);
        // The default redirect points the version host at port 1 on loopback; Version relies on
        // this to show no update notice.
        var game = new GameProcess(data, null, ("GAME_URL_REDIRECT", "updates.example=" + redirect));
        game.WaitFor("[scene] 1 Menu");
        game.Send("click Skip");
        // The second "[scene] 1 Menu" marks the reload that Skip causes, so callers see the
        // settled menu.
        game.WaitFor("[scene] 1 Menu", times: 2);
        return game;
    }

    // Runs the commands, lets the menus' fades end and returns what the screen shows.
    static string Look(GameProcess game, params string[] commands)
    {
        // The appended 0.4 second wait runs after the commands, so the fades have ended before the
        // screen is read.
        game.Send(commands.Append("wait 0.4").ToArray());
        return game.Look();
    }

    static void Has(string text, params string[] parts) => Assert.All(parts, p => Assert.Contains(p, text));
    static void Lacks(string text, params string[] parts) => Assert.All(parts, p => Assert.DoesNotContain(p, text));
    /// <summary>
    /// Counts non-overlapping occurrences: "a,b,a" split on "a" gives three pieces, so the count is
    /// 2.
    /// </summary>
    static int Count(string text, string part) => text.Split(part).Length - 1;
    /// <summary>
    /// Reads the keybinds file that the game rewrites when a key is bound or reset.
    /// </summary>
    static string Binds(GameProcess game) => File.ReadAllText(Path.Combine(game.DataFolder, "keybinds.dat"));

    /// <summary>
    /// Starts a local HTTP server on a random port between 40000 and 60000 and returns its
    /// host:port through address. Every request path is passed to answer, whose status code and
    /// UTF-8 body become the response. The loop runs on a background task until the listener is
    /// disposed.
    /// </summary>
    static HttpListener Serve(out string address, Func<string, (int, string)> answer)
    {
        var server = new HttpListener();
        address = $"127.0.0.1:{System.Random.Shared.Next(40000, 60000)}";
        server.Prefixes.Add($"http://{address}/");
        server.Start();
        Task.Run(async () =>
        {
            while (true)
            {
                var c = await server.GetContextAsync();
                (c.Response.StatusCode, var body) = answer(c.Request.Url.AbsolutePath);
                // Close with false sends the body and ends the response without blocking the loop.
                c.Response.Close(System.Text.Encoding.UTF8.GetBytes(body), false);
            }
        });
        return server;
    }

    [Fact]
    public void Username()
    {
        using var game = Start();
        var first = game.Pref("username");
        // A fresh profile gets "Player" and four digits.
        Assert.Matches(@"^Player \d{4}$", first);
        Has(game.Look(), $"input Username: \"{first}\"");
        Look(game, "type Username <b>Ace</b>");
        // The angle brackets of the rich-text tags are stored as underscores, so the name cannot
        // carry markup.
        Assert.Equal("_b_Ace_/b_", game.Pref("username"));
        game.Quit();
        // Restarting on the same folder shows that the sanitised name was saved.
        using var again = Start(game.DataFolder);
        Has(again.Look(), "input Username: \"_b_Ace_/b_\"");
    }

    [Fact]
    public void LevelAndExp()
    {
        using (var game = Start(prefs: new[] { "int exp 1700" }))
        {
            Has(game.Look(), "text Level: 5", "image LevelIcon: Silver Level", "text Exp: 1700/2304xp", "image ExpBar: Exp Bar fill 0.14");
            // GAME_DATA lets the in-process engine below read the prefs of the game just closed.
            Environment.SetEnvironmentVariable("GAME_DATA", game.DataFolder);
        }
        // Exp is gained in a match, which needs other players: the scene runs in this process.
        Environment.SetEnvironmentVariable("PHOTON_SERVER", "127.0.0.1:1");
        Scenes.Register();
        Engine.LoadSceneNow(1);
        // Steps frames until the condition holds or the time runs out, then reports the condition
        // once more.
        bool Run(float seconds, Func<bool> until)
        {
            var end = Time.realtimeSinceStartup + seconds;
            while (Time.realtimeSinceStartup < end && !until()) Engine.Frame();
            return until();
        }
        Run(0.3f, () => false);
        UserDataManager.Instance.GainSessionExp(2000);
        // Reloading the menu saves the session gain at once: 1700 + 2000 = 3700 before any
        // animation ends.
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Run(0.2f, () => false);
        var links = MainMenuLinks.Instance;
        Assert.Equal(3700, PlayerPrefs.GetInt("exp"));
        // The level-up animation passes through each level in turn, 5 to 6 and then 6 to 7, before
        // settling.
        Assert.True(Run(5, () => links.levelUpText.text == "5") && links.levelText.text == "6");
        Assert.True(Run(5, () => links.levelUpText.text == "6") && links.levelImage.sprite.name == "Silver Level");
        Assert.True(Run(5, () => links.expText.text == "3700/4096xp"));
        Assert.Equal(("7", "3700/4096xp"), (links.persistentLevelText.text, links.persistentExpText.text));
        Assert.InRange(links.persistentExpBarImage.fillAmount, 0.58f, 0.59f);
        // A gain whose animation a new load cuts short is counted once.
        UserDataManager.Instance.GainSessionExp(100);
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Run(0.2f, () => false);
        UnityEngine.SceneManagement.SceneManager.LoadScene(1);
        Run(0.2f, () => false);
        // Two quick reloads after a gain of 100 leave 3800, not 3900.
        Assert.Equal(3800, PlayerPrefs.GetInt("exp"));
    }

    [Fact]
    public void SkinsAndDeathEffects()
    {
        // Only /skin.png answers 200; every other path gets a 404, which the custom URL at the end
        // uses.
        using var server = Serve(out var address, path => path == "/skin.png" ? (200, "png") : (404, "none"));
        using var game = Start(prefs: new[] { "int exp 1700", "int skin 1", "int deathEffect 1" });
        var look = Look(game, "click Skins");
        // With 1700 exp the list shows the buttons labelled 6 and 10 but not 3, seven in all.
        Has(look, "text SkinName: Blue", "text DeathEffectName: Drone", "button ResponseButton(Clone) \"6\"", "button ResponseButton(Clone) \"10\"");
        Lacks(look, "button ResponseButton(Clone) \"3\"");
        Assert.Equal(7, Count(look, "button ResponseButton(Clone)"));
        // The first skin and first death-effect buttons pick Red and Default, which saves index 0
        // for both.
        Has(Look(game, "click ResponseButton(Clone)", "click DeathEffectButtons/ResponseButton(Clone)", "inspect SkinPreview"),
            "text SkinName: Red", "text DeathEffectName: Default");
        Assert.EndsWith("texture Red Skin", game.WaitFor("inspect Canvas/SkinsPage/SkinPreview"));
        Assert.Equal(("0", "0"), (game.Pref("skin"), game.Pref("deathEffect")));

        // Clicking 6 previews the Pixel effect and plays its burst, but the saved death effect
        // stays 0.
        Has(Look(game, "click 6") + game.WaitFor("[sound] Pixel Effect(Clone): pixel burst"), "text DeathEffectName: Pixel");
        Assert.Equal("0", game.Pref("deathEffect"));
        // A second burst shows that the preview repeats.
        game.WaitFor("[sound] Pixel Effect(Clone): pixel burst", 4, times: 2);

        var url = $"http://{address}/skin.png";
        game.Send($"type CustomSkinUrl {url}", "wait 0.5", "inspect SkinPreview");
        Assert.EndsWith("texture " + url, game.WaitFor("inspect Canvas/SkinsPage/SkinPreview", times: 2));
        // A custom URL is saved as skin -1 with the address kept in skin_url.
        Assert.Equal(("-1", url), (game.Pref("skin"), game.Pref("skin_url")));
        // A failing download shows its status line as the skin name.
        MatchTests.Shows(game, "text SkinName: HTTP/1.1 404 Not Found", $"type CustomSkinUrl http://{address}/gone.png");
    }

    [Fact]
    public void StatsAndAchievements()
    {
        using var game = Start(prefs: new[] { "int totalKills 10", "int totalDeaths 4", "int totalTimePlayed 125", "int totalShotsFired 1000",
            "int totalShotsHit 250", "int totalFFAWins 10" });
        var look = Look(game, "click Stats");
        // 125 minutes shows as 2h 5m; K/D is 10 / 4 = 2.50 and accuracy 250 / 1000 = 25.0%.
        Has(look, "Kills: 10", "Time in menus: 2h 5m", "Time in matches: 0h 0m", "K/D: 2.50", "Accuracy: 25.0%",
            "text Amount: 10/1", "text Amount: 1000/1000",
            "text AchievementsText: Achievements: 3/3 <size=45><b>Secret Skin Unlocked!</b></size>");
        Assert.Equal(3, Count(look, "image Achievement(Clone): Achievement Frame #FFCC33"));
        // With all three achievements done the secret skin adds an eighth button to the seven seen
        // in SkinsAndDeathEffects.
        Assert.Equal(8, Count(Look(game, "click Back", "click Skins"), "button ResponseButton(Clone)"));
    }

    [Fact]
    public void Settings()
    {
        var sliders = new[] { ("MasterVolume", "-20"), ("MusicVolume", "-40"), ("defaultFOV", "95"), ("mouseSensitivity", "2.5"), ("scopedMouseSensitivity", "0.5") };
        var toggles = "fancyParticles muzzleFlash allowCustomSkins showChat uiAudio".Split(' ');
        var changed = sliders.Select(s => $"slider {s.Item1}: {s.Item2}").Concat(toggles.Select(t => $"toggle {t}: off")).Concat(new[]
            { "dropdown Quality: Low (1)", "dropdown FullScreenMode: Windowed (3)", "toggle developerMode: on", "text MasterVolumeValue: 75" }).ToArray();
        // Started without Start, so the intro still runs while the settings are changed.
        using var game = new GameProcess();
        game.WaitFor("[scene] 1 Menu");
        game.Send(new[] { "wait 0.3", "click Settings", "wait 0.4", "set Quality 1", "set FullScreenMode 3", "set developerMode true" }
            .Concat(sliders.Select(s => $"set {s.Item1} {s.Item2}")).Concat(toggles.Select(t => $"set {t} false")).Append("set Resolution 3").ToArray());
        // The chosen resolution is shown before the intro's reload.
        Has(game.Look(), "dropdown Resolution: 1280x720 (3)");
        // The intro reloads the menu: its settings page shows the kept values and the resolution.
        game.WaitFor("[scene] 1 Menu", times: 2);
        Has(Look(game, "click Settings"), changed.Append("dropdown Resolution: 1280x720 (3)").ToArray());
        game.Quit();
        using var again = Start(game.DataFolder);
        // After a restart every other changed value is still shown.
        Has(Look(again, "click Settings"), changed);
    }

    [Fact]
    public void Keybinds()
    {
        using (var game = Start())
        {
            Has(Look(game, "click Settings"), "jump interact upgradeUp upgradeDown buyUpgrade shoot aim reload flashlight sprint scoreboard altEscapeMenu item1 item2 item3"
                .Split(' ').Select(a => "text Action: " + a).ToArray());
            // Clicking a key button puts it into a waiting state until a key is pressed.
            Has(Look(game, "click R"), "button Key \"<color=red><b>Waiting</b></color>\"");
            // T rebinds reload; Escape while E waits leaves interact bound to E.
            var look = Look(game, "key T") + Look(game, "click E", "wait 0.1", "key Escape", "wait 0.1", "click Settings");
            Has(look, "button Key \"T\"", "button Key \"E\"");
            Lacks(look, "Waiting");
            // The file stores key codes: 116 is T, 101 is E and 114 is R.
            Has(Binds(game), "reload=116", "interact=101");
            game.Quit();
            using var again = Start(game.DataFolder);
            Has(Look(again, "click Settings"), "button Key \"T\"");
            // Resetting brings reload back to R on screen and in the file.
            look = Look(again, "click ResetKeybinds");
            Has(look, "button Key \"R\"");
            Lacks(look, "button Key \"T\"");
            Has(Binds(again), "reload=114");
        }
        // The file mixes one valid line with lines lacking "=", a non-numeric code, an empty
        // action name and an out-of-range code.
        using var bad = Start(keybinds: "jump=116\nbroken\nreload=abc\n=5\nsprint=99999\n");
        var kept = Look(bad, "click Settings");
        Has(kept, "text Action: jump", "button Key \"T\"", "text Action: altEscapeMenu");
        // The valid jump binding is kept, while reload and sprint, whose lines were rejected, are
        // no longer listed.
        Lacks(kept, "text Action: reload", "text Action: sprint");
    }

    [Fact]
    public void WeaponMods()
    {
        using var game = Start();
        var look = Look(game, "click WeaponMods");
        Has(look, "WeaponButton(Clone): rifle", "WeaponButton(Clone): sniper");
        Assert.Equal(3, Count(look, "image ModMarker(Clone)"));
        // Counts the inspect lines already seen for the name, then waits for one more, so an
        // earlier dump is never taken as the answer.
        string Inspect(string name, params string[] commands)
        {
            int seen = Count(game.Output, $"inspect {name}:");
            game.Send(commands.Append("inspect " + name.Split('/').Last()).ToArray());
            return game.WaitFor($"inspect {name}:", times: seen + 1);
        }
        // Each marker click or key moves the camera rig; every pair is the command and the
        // position it should reach.
        foreach (var (command, part) in new[] { ("point ModMarker(Clone) click", "0.15, 0.10"), ("key D", "0.05, 0.60"), ("key RightArrow", "-0.15, 0.20"),
            ("key D", "0.15, 0.10"), ("key A", "-0.15, 0.20") })
            Has(Inspect("ModCameraRig", command, "wait 0.5"), $"position (0.00, {part})");
        // One menu sound for each of the five moves.
        Assert.Equal(5, Count(game.Output, "[sound] UIAudioManager: menu"));
        const string magazine = "ModdableWeapons/Rifle/Magazine/";
        Has(Inspect(magazine + "Extended Magazine Model", "click Extended Magazine", "wait 0.4"), ": active");
        Has(Inspect(magazine + "Standard Magazine Model"), ": inactive");
        game.WaitFor("[sound] UIAudioManager: mod");
        Assert.Equal("1", game.Pref("mod.rifle.magazine"));
        // Scrolling once moves the camera nearer, then the axis is reset to stop further zoom.
        Has(Inspect("ModCameraRig/ModZoom/ModCamera", "axis Mouse ScrollWheel 1", "wait 0.2", "axis Mouse ScrollWheel 0", "wait 0.5"), "position (0.00, -0.15, -1.30)");
        var turned = Inspect("ModdableWeapons", "point ModPreview enter", "hold Mouse0", "axis Mouse X 1", "wait 0.3", "release Mouse0", "axis Mouse X 0", "wait 0.1");
        Lacks(turned, "rotation (0.00, 0.00, 0.00)");
        // The rotation left by the drag holds once the mouse is released.
        Assert.Equal(turned, Inspect("ModdableWeapons", "wait 0.3"));
        game.Quit();
        using var again = Start(game.DataFolder);
        look = Look(again, "click WeaponMods", "wait 0.4", "point ModMarker(Clone) click", "key A", "wait 0.5", "inspect Extended Magazine Model");
        Has(again.WaitFor("inspect " + magazine + "Extended Magazine Model"), ": active");
        // After the restart the saved Extended Magazine option is still marked as chosen.
        Has(look, "button ModOption(Clone) \"Extended Magazine\"\nimage Left: Option Fill #FFFFFF");
    }

    [Fact]
    public void Version()
    {
        // The server answers any path with a version and a download link separated by "|".
        using var server = Serve(out var address, _ => (200, "2.0|https://example.com/new"));
        using (var game = Start(redirect: address))
        {
            Has(MatchTests.Shows(game, "New version available!"), "text Version: Version: <b>1.0</b>", "text NewVersion: New version available! <b>2.0</b>");
            Look(game, "click Download");
            // The game logs "[open-url]" instead of opening the link.
            Has(game.Output, "[open-url] https://example.com/new");
        }
        using var none = Start();
        Lacks(Look(none), "New version");
    }

    [Fact]
    public void MenusEscapeMenuSoundsAndQuit()
    {
        using var game = Start();
        // Runs the commands and checks that one page is shown and another hidden.
        void Shows(string shown, string hidden, params string[] commands)
        {
            var look = Look(game, commands);
            Has(look, shown);
            Lacks(look, hidden);
        }
        Shows("text SkinName:", "input Username", "click Skins");
        Shows("text AchievementsText:", "text SkinName:", "click Back", "click Stats");
        Shows("input Username", "text AchievementsText:", "click Back", "point Stats enter");
        game.WaitFor("[sound] UIAudioManager: hover");
        Shows("button Resume", "text ResolutionLabel", "key Escape");
        Shows("text ResolutionLabel", "button Resume", "click Settings");
        Shows("input Username", "text ResolutionLabel", "key Escape");
        // Alpha0 opens the escape menu as Escape does.
        Shows("button Resume", "text ResolutionLabel", "key Alpha0");
        Look(game, "click Settings", "wait 0.4", "set uiAudio false", "point Back enter", "point Skins enter");
        // With uiAudio off the later hovers add no sound, so the count stays at 1.
        Assert.Equal(1, Count(game.Output, "[sound] UIAudioManager: hover"));
        // No stack trace through EscapeMenuManager appears in the log.
        Lacks(game.Output, "at EscapeMenuManager");
        game.Send("key Escape", "wait 0.4", "click Quit");
        // The private process field is read so the test can wait for the game to exit after Quit.
        var process = (Process)typeof(GameProcess).GetField("process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(game);
        Assert.True(process.WaitForExit(5000));
    }

    [Fact]
    public void DebugConsole()
    {
        // A saved mod choice that the weapon lacks: showing the weapon logs an error.
        using var game = Start(prefs: new[] { "int settings.developerMode 1", "int mod.rifle.sight 7" });
        // Counts the lines in the debug console on screen.
        int Listed(params string[] commands) => Count(Look(game, commands), "text DebugLine(Clone): [");
        int Logged() => Count(game.Output, "[error] IndexOutOfRangeException");
        Assert.Equal((2, 2), (Listed(), Logged()));
        // With developer mode off, the error from showing the weapon reaches the log but not the
        // console.
        Assert.Equal(2, Listed("click WeaponMods", "key Escape", "wait 0.4", "click Settings", "wait 0.4", "set developerMode false", "click WeaponButton(Clone)"));
        Assert.Equal(3, Logged());
        // Turned back on, the console takes the next error: three lines against four logged
        // errors.
        Assert.Equal((3, 4), (Listed("set developerMode true", "click WeaponButton(Clone)"), Logged()));
    }
}

public class TimePlayedTests
{
    [Fact]
    public void EachMinuteInTheMenuCounts()
    {
        using var game = MenuTests.Start();
        var watch = Stopwatch.StartNew();
        while (game.Pref("totalTimePlayed") == null && watch.Elapsed.TotalSeconds < 75) System.Threading.Thread.Sleep(200);
        Assert.Equal("1", game.Pref("totalTimePlayed"));
        // The minute must arrive between 50 and 62 seconds after start, and only menu time is
        // counted.
        Assert.InRange(watch.Elapsed.TotalSeconds, 50, 62);
        Assert.Null(game.Pref("totalGameTimePlayed"));
    }
}

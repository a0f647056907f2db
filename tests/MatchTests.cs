/*
 * Plays Depot matches end to end with two or three programs. Match starts a ServerProcess and one
 * program per player, building each program's prefs from a short spec. It then skips the intro,
 * has the first player create room m and the others join, applies room settings, votes Depot,
 * readies everyone and waits for Depot to load. Tests then read screens with Shows, Sees and Do,
 * and read object transforms from inspect lines with Inspect and InspectAll. Turn, Yaw, ClearWay
 * and Aim turn positions into Mouse X input, so a player can face another or walk off the edge
 * past the props.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

// The match, played by two or three programs through the stand-in server, from the lobby to Depot.
public class MatchTests
{
    internal sealed class Match : IDisposable
    {
        readonly ServerProcess server = new();
        public readonly GameProcess[] P;
        /// <summary>
        /// Holds how many menu loads each program had printed once Depot loaded, so Back waits for
        /// exactly one more.
        /// </summary>
        readonly int[] menuLoads;
        public GameProcess A => P[0];
        public GameProcess B => P[1];

        // A player a program: the username, then player prefs as key=value.
        public Match(string[] settings, params string[] players)
        {
            P = players.Select(p =>
            {
                var folder = Directory.CreateTempSubdirectory("game-").FullName;
                // Each space-separated key=value becomes a tab-separated pref line, typed int when
                // its value parses as an integer; "Bob skin=1" gives "string username Bob" and
                // "int skin 1", tab-separated.
                File.WriteAllLines(folder + "/playerprefs.txt", ("username=" + p).Split(' ').Select(kv =>
                    (int.TryParse(kv.Split('=')[1], out _) ? "int\t" : "string\t") + kv.Replace('=', '\t')));
                return new GameProcess(folder, server.Address);
            }).ToArray();
            // Shows sends the commands first and then looks, so Skip is clicked and the lobby
            // status waited for.
            foreach (var g in P) Shows(g, "Connected to Lobby", "click Skip");
            // The host must be in room m before the others look for it in the list.
            Shows(A, "Leave Match", "type MatchName m", "click CreateMatch");
            foreach (var g in P.Skip(1))
            {
                Shows(g, "button Join \"m\"", "click FindMatch");
                Shows(g, "Leave Match", "click m");
            }
            // The host alone sends the settings, as set commands such as "set rs.time 1", after
            // everyone has joined.
            A.Send(settings.Select(s => "set " + s).ToArray());
            // All players vote Depot and ready; 30 seconds covers the countdown and the scene
            // load.
            foreach (var g in P) g.Send("wait 0.5", "click Depot", "wait 0.5", "click Ready");
            foreach (var g in P) g.WaitFor("[scene] 2 Depot", 30);
            menuLoads = P.Select(g => Regex.Matches(g.Output, @"\[scene\] 1 Menu").Count).ToArray();
            // Waits until the host's screen shows a Username line before any test step runs.
            Shows(A, "text Username");
        }

        /// <summary>
        /// A program that had two menu loads before the match returns here when the third is
        /// printed.
        /// </summary>
        public void Back(GameProcess g, double seconds) => g.WaitFor("[scene] 1 Menu", seconds, menuLoads[Array.IndexOf(P, g)] + 1);

        public void Dispose()
        {
            foreach (var g in P) g.Dispose();
            server.Dispose();
        }
    }

    // Sends the commands, looks until the screen shows text and returns it.
    internal static string Shows(GameProcess g, string text, params string[] commands)
    {
        // Commands go out once, before the first look; later rounds only look again.
        g.Send(commands);
        var until = DateTime.UtcNow.AddSeconds(75);
        for (string screen; ; Thread.Sleep(200))
            if ((screen = g.Look()).Contains(text)) return screen;
            else if (DateTime.UtcNow > until) throw new TimeoutException($"never shown: {text}\n{screen}");
    }

    internal static void Sees(GameProcess g, params string[] texts)
    {
        // Waits for the first text only, then requires the rest on that same screen without
        // polling again.
        var screen = Shows(g, texts[0]);
        Assert.All(texts, t => Assert.Contains(t, screen));
    }

    /// <summary>
    /// Every screen contains the empty string, so this returns the first screen after the commands.
    /// </summary>
    internal static string Do(GameProcess g, params string[] commands) => Shows(g, "", commands);

    internal record Seen(bool Active, Vector3 At, Vector3 Rotation, string Texture);

    internal static Seen[] Inspect(GameProcess g, string name) => InspectAll(g, "inspect " + name);

    // Runs the commands and returns what each inspect among them printed, in turn.
    internal static Seen[] InspectAll(GameProcess g, params string[] commands)
    {
        // Output is marked by length before the commands, so only inspect lines printed afterwards
        // are parsed; Do's look comes after them in the input, so they have run.
        int start = g.Output.Length;
        Do(g, commands);
        Vector3 V(Group v) => new Vector3(v.Value.Split(", ").Select(float.Parse).ToArray());
        // Each line yields active or not, position, rotation and an optional texture part that
        // keeps its leading space, which is why tests compare against " texture ...".
        return Regex.Matches(g.Output[start..], @"inspect \S+: (\w+) position \((.*?)\) rotation \((.*?)\)( texture .*)?")
            .Select(m => new Seen(m.Groups[1].Value == "active", V(m.Groups[2]), V(m.Groups[3]), m.Groups[4].Value)).ToArray();
    }

    /// <summary>
    /// The player's own position and facing are read from the first inspect line of the camera.
    /// </summary>
    internal static Seen Own(GameProcess g) => Inspect(g, "CameraHolder/Camera")[0];

    // Depot's props (centre, half width): crates, cabinets, pots and terminals.
    static readonly (float x, float z, float half)[] Props =
    {
        (15, 15, 1), (-15, 15, 1), (15, -15, 1), (-15, -15, 1), (14, 0, 0.75f), (-14, 0, 0.75f),
        (0, -15, 0.5f), (15, 6, 0.5f), (0, 19, 0.5f), (19, -8, 0.5f), (-19, -8, 0.5f),
    };

    // A yaw whose straight way from `from` to Depot's edge keeps clear of the props and of the others
    // (one standing in `from` is walked out of).
    internal static float ClearWay(Vector3 from, params Vector3[] others) => Enumerable.Range(0, 36).Select(i => i * 10f).First(yaw =>
    {
        // Sin gives X and Cos gives Z, so yaw 0 faces +Z and 90 faces +X; yaws are tried 10
        // degrees apart and the first clear one wins, and First throws if none is clear.
        var dir = new Vector2(MathF.Sin(yaw * MathF.PI / 180), MathF.Cos(yaw * MathF.PI / 180));
        // The path is stepped 0.25 at a time until it leaves the square of half width 21. A step
        // fails within a prop's half width plus 0.8 on both axes. It also fails within 1.5 of
        // another player, unless `from` itself is that close to them.
        for (var p = new Vector2(from.X, from.Z); Math.Abs(p.X) < 21 && Math.Abs(p.Y) < 21; p += dir * 0.25f)
            if (Props.Any(o => Math.Abs(p.X - o.x) < o.half + 0.8f && Math.Abs(p.Y - o.z) < o.half + 0.8f) || others.Any(o => Vector2.Distance(p, new Vector2(o.X, o.Z)) < 1.5f && Vector3.Distance(from, o) >= 1.5f))
                return false;
        return true;
    });

    /// <summary>
    /// Folds any angle into [-180, 180): 270 gives (270 + 540) % 360 - 180 = -90, and -190 gives
    /// (-190 + 540) % 360 - 180 = 170, the +540 keeping C#'s signed remainder positive.
    /// </summary>
    internal static float Turn(float degrees) => (degrees % 360 + 540) % 360 - 180;

    /// <summary>
    /// Uses the same axes as ClearWay: a target straight along +Z is 0 degrees and one along +X is
    /// 90.
    /// </summary>
    internal static float Yaw(Vector3 from, Vector3 to) => MathF.Atan2(to.X - from.X, to.Z - from.Z) * 180 / MathF.PI;

    // Faces the target (a frame of Mouse X). A target standing in the shooter, or one of the others standing
    // in the target, steps back first, away from the middle.
    internal static void Aim(GameProcess shooter, GameProcess target, params GameProcess[] others)
    {
        // The shooter's position is read once, but the target's is read again for the yaw after
        // any step back.
        var own = Own(shooter);
        // Steps back by walking backwards for half a second, then pauses so the position settles.
        void StepBack(GameProcess g) => Do(g, "axis Vertical -1", "wait 0.5", "axis Vertical 0", "wait 0.3");
        if (Vector3.Distance(own.At, Own(target).At) < 1.5f) StepBack(target);
        foreach (var g in others) if (Vector3.Distance(Own(g).At, Own(target).At) < 1.5f) StepBack(g);
        // One frame of Mouse X turns by that many degrees, as the movement test checks with 90;
        // Invariant keeps a decimal point under any culture.
        Do(shooter, FormattableString.Invariant($"axis Mouse X {Turn(Yaw(own.At, Own(target).At) - own.Rotation.Y)}"), "axis Mouse X 0", "wait 0.5");
    }

    [Fact]
    public void EveryoneSpawnsWithTheHudNamesAndSkins()
    {
        // Port 0 gets a free port, which is released so HttpListener can take it; url[..^8] drops
        // "skin.png" and leaves the prefix ending in a slash.
        var free = new TcpListener(IPAddress.Loopback, 0);
        free.Start();
        var url = $"http://127.0.0.1:{((IPEndPoint)free.LocalEndpoint).Port}/skin.png";
        free.Stop();
        using var http = new HttpListener { Prefixes = { url[..^8] } };
        http.Start();
        // Every request is answered with the bytes "PNG"; the loop ends when GetContext throws
        // HttpListenerException, and as a background thread it never keeps the test process alive.
        new Thread(() => { try { while (true) using (var r = http.GetContext().Response) r.OutputStream.Write("PNG"u8); } catch (HttpListenerException) { } }) { IsBackground = true }.Start();
        using var m = new Match([], "Alice skin=-1 skin_url=" + url, "Bob skin=1");
        // Alice's screen shows Bob's name and a timer reading 04 or 05 minutes.
        Assert.Matches(@"text Timer: 0[45]:\d\d", Shows(m.A, "text Username: Bob"));
        // The held rifle's icon is full white, while the other two carry alpha 66.
        Sees(m.A, "Ammo: 30", "Reserve: 90", "Icon: rifle #FFFFFF\n", "Icon: shotgun #FFFFFF66", "Icon: sniper #FFFFFF66", "HealthText: 100");
        Sees(m.B, "Ammo: 30", "text Username: Alice");
        var bodies = Inspect(m.A, "Body");
        // Every body stands 10 from the centre across the ground, to one decimal.
        Assert.All(bodies, v => Assert.Equal(10, new Vector2(v.At.X, v.At.Z).Length(), 1));
        Assert.Contains(bodies, v => v.Texture == " texture Blue Skin");
        // Half a second gives Bob's program time to fetch Alice's skin before its texture is read.
        Thread.Sleep(500);
        Assert.Contains(Inspect(m.B, "Body"), v => v.Texture == " texture " + url);
    }

    [Fact]
    public void AvatarsMoveLookJumpAndFallOutOfTheWorld()
    {
        using var m = new Match(["rs.speedMultiplier 2"], "Alice", "Bob");
        var (a, start) = (m.A, Own(m.A));
        Do(a, "axis Vertical 1", "wait 0.5", "axis Vertical 0", "wait 0.5");
        var walked = Own(a);
        Do(a, "hold LeftShift", "axis Vertical 1", "wait 0.5", "axis Vertical 0", "release LeftShift", "wait 0.5");
        var sprinted = Own(a);
        // With speedMultiplier 2, half a second of walking covers 3 to 6.5 units, and the same
        // time sprinting covers 6.5 to 11.
        Assert.InRange(Vector3.Distance(start.At, walked.At), 3, 6.5f);
        Assert.InRange(Vector3.Distance(walked.At, sprinted.At), 6.5f, 11);
        // Bob sees Alice's name tag 0.8 from her camera's position, to one decimal.
        Assert.Equal(0.8f, Vector3.Distance(Inspect(m.B, "NameTag")[0].At, sprinted.At), 1);
        Assert.InRange(Regex.Matches(a.Output, ": footstep").Count, 6, 20);

        Do(a, "axis Mouse X 90", "axis Mouse X 0", "axis Mouse Y 30", "axis Mouse Y 0");
        Assert.Equal(90, Turn(Own(a).Rotation.Y - start.Rotation.Y), 1);
        // Mouse Y 30 shows as a holder pitch of 330, that is -30 kept within 0 to 360.
        Assert.Equal(330, Inspect(a, "CameraHolder")[0].Rotation.X, 1);

        Do(a, "key Space", "wait 0.3");
        // The resting camera height is 1.6, as checked after landing; 0.3 s into a jump it is
        // between 2.2 and 3.
        Assert.InRange(Own(a).At.Y, 2.2f, 3);
        Do(a, "key Space", "wait 0.3");
        Assert.InRange(Own(a).At.Y, 1.6f, 2.9f); // falling: no second jump in the air
        Do(a, "wait 1");
        Assert.Equal(1.6f, Own(a).At.Y, 1);

        // Walks off the edge on a way clear of Bob and of Depot's props.
        var here = Own(a);
        // The clear yaw minus the current yaw, folded by Turn, is the turn needed to face the
        // clear way.
        Do(a, FormattableString.Invariant($"axis Mouse X {Turn(ClearWay(here.At, Own(m.B).At) - here.Rotation.Y)}"), "axis Mouse X 0");
        Assert.Contains("text Victim: Alice", Shows(a, "You Killed Yourself", "axis Vertical 1"));
        Sees(m.B, "text Victim: Alice", "image Weapon: void");
        // The fall is counted in Alice's totalWorldDeaths pref.
        Assert.Equal("1", a.Pref("totalWorldDeaths"));
    }

    [Fact]
    public void ShotsHitSpreadReloadAimAndSwitch()
    {
        // With ammoMultiplier 0.5 the magazine holds 15 instead of 30, while the reserve stays 90.
        using var m = new Match(["rs.ammoMultiplier 0.5"], "Alice", "Bob");
        var a = m.A;
        Sees(a, "text Ammo: 15", "text Reserve: 90");
        float Gap() => Vector3.Distance(Inspect(a, "Crosshair/Default/Left")[0].At, Inspect(a, "Crosshair/Default/Right")[0].At);
        // The crosshair arms sit 9 apart at rest.
        Assert.Equal(9, Gap(), 1);
        Aim(a, m.B);
        Assert.Contains("Ammo: 14", Do(a, "key Mouse0", "wait 0.3"));
        // One hit takes Bob from 100 to 80, and Alice's prefs record one shot, one hit and 20
        // damage.
        Shows(m.B, "HealthText: 80");
        Assert.Contains("[sound] PlayerAvatar(Clone): hit", a.Output);
        Assert.Equal(("1", "1", "20"), (a.Pref("totalShotsFired"), a.Pref("totalShotsHit"), a.Pref("totalDamageGiven")));

        // Fourteen shots empty the magazine in 1.3 s and the reload takes 1.5 s: the click comes between.
        var ends = InspectAll(a, "axis Mouse X 180", "axis Mouse X 0", "hold Mouse0", "wait 0.5", "inspect Crosshair/Default/Left", "inspect Crosshair/Default/Right",
            "wait 1.2", "release Mouse0", "key Mouse0");
        // While fire is held, the crosshair arms spread to between 12 and 30 apart.
        Assert.InRange(Vector3.Distance(ends[0].At, ends[1].At), 12, 30);
        a.WaitFor("[sound] PlayerAvatar(Clone): dry fire");
        // After 1 plus 14 shots the magazine is empty, and the reload takes 15 from the reserve:
        // 90 - 15 = 75.
        Sees(a, "Ammo: 15", "text Reserve: 75");
        // Three shots leave 12, and R reloads just the 3 missing rounds: 75 - 3 = 72.
        Assert.Contains("text Ammo: 12", Do(a, "key Mouse0", "wait 0.2", "key Mouse0", "wait 0.2", "key Mouse0", "wait 0.2", "key R"));
        Sees(a, "Ammo: 15", "text Reserve: 72");

        // Alpha2 switches to the shotgun, whose icon turns full white.
        Assert.Contains("image Icon: shotgun #FFFFFF\n", Do(a, "key Alpha2", "wait 0.6"));
        Assert.Contains("text Ammo: 1\ntext Reserve: 24", Do(a, "key Mouse0", "wait 0.9", "key Mouse0", "wait 0.2"));
        // Two shotgun shots leave 1 with 24 in reserve; R then adds shells one by one, showing 2
        // and 23 after 0.75 s and later 3 and 22.
        Assert.Contains("text Ammo: 2\ntext Reserve: 23", Do(a, "key R", "wait 0.75"));
        Sees(a, "Ammo: 3", "text Reserve: 22");

        // Holding Mouse1 hides the crosshair's Left image, and releasing shows it again.
        Assert.DoesNotContain("image Left", Do(a, "hold Mouse1", "wait 0.2"));
        Assert.Contains("image Left", Do(a, "release Mouse1", "wait 0.2"));
        // Scrolling down by one selects the sniper; the screen still shows Ammo: 3 before the
        // sniper icon.
        Assert.Matches("Ammo: 3\n(.|\n)*Icon: sniper #FFFFFF\n", Do(a, "axis Mouse ScrollWheel -1", "axis Mouse ScrollWheel 0", "wait 0.1"));
    }

    [Fact]
    public void DamageShowsInTheHealthStyleAndRegenerates()
    {
        // Different exp and deathEffect prefs give each player a different health display: a soul
        // bar for Alice, hearts and shields for Carol, a drone readout for Bob.
        using var m = new Match(["rs.damageMultiplier 2"],
            "Alice exp=6400 deathEffect=3", "Bob exp=576 deathEffect=1", "Carol exp=2304 deathEffect=2");
        Sees(m.A, "text SoulText: 100/100", "image SoulBar: soulbar #FFFFFF");
        Sees(m.P[2], "image Shield1: nothing", "image Heart9: heart full");
        Shows(m.B, "text DroneHealthText: <b>100</b> <color=#8DDD67>| 100");
        // Carol is passed among the others, so she is stepped out of Bob's spot before Alice
        // fires.
        Aim(m.A, m.B, m.P[2]);
        Do(m.A, "key Mouse0");
        // With damageMultiplier 2 one shot takes 40, leaving Bob at 60 and 40 in his
        // totalDamageTaken.
        Sees(m.B, "text DroneHealthText: <b>60</b>", "text DroneShieldText: <b>0</b> <color=#74CCF8>| 0");
        Assert.Equal("40", m.B.Pref("totalDamageTaken"));
        Aim(m.B, m.A, m.P[2]);
        Do(m.B, "key Mouse0");
        // The soul bar fill is 0.6 at 60 of 100.
        Sees(m.A, "text SoulText: 60/100", "image SoulBar: soulbar fill 0.6");
        // Both regenerate back to 100 within Shows' limit.
        Shows(m.B, "text DroneHealthText: <b>100</b>");
        Shows(m.A, "text SoulText: 100/100");
    }

    [Fact]
    public void AKillIsCreditedFedWatchedAndRespawned()
    {
        using var m = new Match(["rs.damageMultiplier 5"], "Alice", "Bob");
        Aim(m.A, m.B);
        // Alice's position is kept as she fires, for checking where Bob's death camera looks.
        var killer = Own(m.A).At;
        Do(m.A, "key Mouse0");
        Assert.Matches("text Respawn: Respawning in [1-5]\n", Shows(m.B, "text DeathTitle: Killed by Alice"));
        // After a second the death camera's yaw points at the killer, to whole degrees.
        Thread.Sleep(1000);
        var camera = Inspect(m.B, "DeathCamera(Clone)")[0];
        Assert.Equal(0, Turn(Yaw(camera.At, killer) - camera.Rotation.Y), 0);
        Shows(m.A, "text KillText: <size=40>Killed</size> Bob");
        Assert.Contains("[sound] PlayerAvatar(Clone): kill", m.A.Output);
        foreach (var g in m.P)
        {
            Assert.Contains("text Killer: Alice\nimage Weapon: rifle #FFFFFF\ntext Victim: Bob", g.Look());
            Assert.Contains("[sound] Default Effect(Clone): default burst", g.Output);
        }
        Assert.Equal(("1", "1"), (m.A.Pref("totalKills"), m.B.Pref("totalDeaths")));
        // With Tab held, the scoreboard shows Alice with 1 then 0 on the lines after her name, and
        // Bob with 0 then 1.
        Assert.Matches(@"Name: Alice\n.*\n.*: 1\n.*: 0\n.*Name: Bob\n.*\n.*: 0\n.*: 1", Do(m.A, "hold Tab", "wait 0.2"));
        // Bob respawns with a full magazine, and Alice sees his name again.
        Shows(m.B, "text Ammo: 30");
        Shows(m.A, "text Username: Bob");
    }

    [Fact]
    public void TheScoreboardListsFewestDeathsFirstWithoutPvp()
    {
        using var m = new Match(["rs.disablePVP true"], "Alice", "Bob", "Carol exp=2304");
        Aim(m.A, m.B);
        Do(m.A, "key Mouse0", "wait 0.5");
        // The shot counts as fired, but Bob keeps full health with PVP off.
        Assert.Equal("1", m.A.Pref("totalShotsFired"));
        Assert.Contains("text HealthText: 100", m.B.Look());
        var bob = Own(m.B);
        // Bob walks off the edge on a way clear of both other players.
        Do(m.B, FormattableString.Invariant($"axis Mouse X {Turn(ClearWay(bob.At, Own(m.A).At, Own(m.P[2]).At) - bob.Rotation.Y)}"), "axis Mouse X 0");
        Shows(m.B, "You Killed Yourself", "axis Vertical 1");
        var board = Do(m.P[2], "hold Tab", "wait 0.2");
        // Fewest deaths first puts Bob, with one death, last; Carol's exp of 2304 shows as Silver
        // Level.
        Assert.Equal("Bob", Regex.Matches(board, @"Name: (\w+)").Last().Groups[1].Value);
        Assert.Contains("Name: Carol\nimage Level: Silver Level", board);
        Assert.Matches(@"Name: Bob\n.*\n.*: 0\n.*: 1", board);
    }

    [Fact]
    public void TheMatchEndsWithTheWinnerAndReturnsToTheRoom()
    {
        // With rs.time 1 and damageMultiplier 5, one killing shot is enough to decide the winner.
        using var m = new Match(["rs.time 1", "rs.damageMultiplier 5"], "Alice", "Bob");
        Aim(m.A, m.B);
        Do(m.A, "key Mouse0");
        Shows(m.B, "Killed by Alice");
        foreach (var g in m.P) Sees(g, "text WinText: Alice Wins", "text Kills: Kills");
        Assert.Equal(("1", "1"), (m.A.Pref("totalFFAWins"), m.B.Pref("totalFFALosses")));
        // Each program must get back to the menu scene, counted against its loads before the
        // match.
        foreach (var g in m.P) m.Back(g, 15);
        Sees(m.A, "button Leave \"Leave Match\"", "text GainExp");
        // The win leaves 100 in Alice's exp pref.
        Assert.Equal("100", m.A.Pref("exp"));
    }

    [Fact]
    public void TeamsSpawnApartSpareMatesAndWinByKills()
    {
        using var m = new Match(["rs.gamemode 1", "rs.time 1", "rs.damageMultiplier 5"], "Alice", "Bob", "Carol");
        var z = m.P.Select(g => Own(g).At.Z).ToArray();
        // In team mode each spawn is 14 from the centre along Z, so the sign of Z gives the side.
        Assert.All(z, v => Assert.Equal(14, Math.Abs(v), 1));
        // Of three players two share a side: mine is player 0 if it shares one, otherwise 1, and
        // mate is the other player on that side; z = 14, -14, 14 gives mine 0 and mate 2, so enemy
        // is 3 - 0 - 2 = 1.
        int mine = z[0] * z[1] > 0 || z[0] * z[2] > 0 ? 0 : 1, mate = Enumerable.Range(0, 3).First(i => i != mine && z[i] * z[mine] > 0);
        var (a, friend, enemy) = (m.P[mine], m.P[mate], m.P[3 - mine - mate]);
        // The active outline drawn through walls sits on the player's own side, and the plain
        // active outline on the enemy's.
        Assert.True(Inspect(a, "OutlineThroughWalls").Single(o => o.Active).At.Z * z[mine] > 0);
        Assert.True(Inspect(a, "Outline").Single(o => o.Active).At.Z * z[mine] < 0);
        Aim(a, friend);
        Do(a, "key Mouse0", "wait 0.5");
        // A shot at a teammate leaves them at full health.
        Assert.Contains("text HealthText: 100", friend.Look());
        Aim(a, enemy);
        Do(a, "key Mouse0");
        Shows(enemy, "Killed by");
        // A team at negative Z is Blue, so its kill gives Blue 1, Red 0 and a Blue win.
        var (blue, red, win) = z[mine] < 0 ? (1, 0, "Blue") : (0, 1, "Red");
        foreach (var g in m.P) Shows(g, $"text BlueKills: {blue}\ntext RedKills: {red}");
        foreach (var g in m.P) Sees(g, $"text WinText: {win} Wins", "text Timer: Game Ended");
    }

    [Fact]
    public void NightRainAndFlashlightsForEveryone()
    {
        using var m = new Match(["rs.night true", "rs.raining true"], "Alice", "Bob");
        foreach (var g in m.P) Shows(g, "text NotificationText: Press [F] to toggle flashlight");
        // At night no Sun is found and the single Rain object is active.
        Assert.Empty(Inspect(m.A, "Sun"));
        Assert.True(Inspect(m.A, "Rain").Single().Active);
        Assert.DoesNotContain(Inspect(m.B, "Flashlight"), f => f.Active);
        Do(m.A, "key F", "wait 0.3");
        // F turns Alice's flashlight on, seen by Bob at her Z, and F again turns it off.
        Assert.Equal(Own(m.A).At.Z, Inspect(m.B, "Flashlight").Single(f => f.Active).At.Z, 1);
        Do(m.A, "key F", "wait 0.3");
        Assert.DoesNotContain(Inspect(m.B, "Flashlight"), f => f.Active);
    }

    [Fact]
    public void TheEscapeMenuStopsThePlayerAndDisconnects()
    {
        using var m = new Match([], "Alice", "Bob");
        var a = m.A;
        Assert.Contains("button Disconnect", Do(a, "key Escape", "wait 0.2"));
        var before = Own(a);
        // With the menu open, walking and turning leave Alice's camera exactly where it was.
        Do(a, "axis Vertical 1", "axis Mouse X 50", "wait 0.4", "axis Vertical 0", "axis Mouse X 0");
        Assert.Equal(before, Own(a));
        // A second Escape closes the menu, after which walking moves her 1 to 5 units.
        Assert.DoesNotContain("button Resume", Do(a, "key Escape", "wait 0.2"));
        Do(a, "axis Vertical 1", "wait 0.4", "axis Vertical 0");
        Assert.InRange(Vector3.Distance(before.At, Own(a).At), 1, 5);
        a.Send("key Escape", "wait 0.4", "click Disconnect");
        // Disconnect takes Alice back to the menu scene and then the main menu, and Bob's screen
        // no longer shows her name.
        m.Back(a, 10);
        Shows(a, "button CreateMatch \"Create Match\"\n");
        Assert.DoesNotContain("Username: Alice", Shows(m.B, "Ammo: 30"));
    }
}

/*
 * Two game programs play a Match and are driven by typed commands (keys, axes, waits); the tests
 * check what they print: shown text and images, sound lines and inspected positions. Face and Walk
 * build movement out of those commands, so a test can reach a cabinet, or a barrel or pot found
 * only at run time. Effects reads three values from one batch of output. Each test opens its own
 * Match with its rs. settings and per-player settings, and disposes it through using at the end.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;
using static MatchTests;

// The map's extras in Depot: the upgrade cabinet, the arcade cabinet, hazards, hackables,
// notifications and damage effects, played by two programs through the stand-in server.
public class ExtrasTests
{
    /// <summary>
    /// World positions of the two cabinets; the tests walk to 1.3 units short of them, which is
    /// close enough for the interact prompt.
    /// </summary>
    static readonly Vector3 UpgradeCabinet = new(14, 1.6f, 0), ArcadeCabinet = new(-14, 1.6f, 0);

    /// <summary>
    /// Formats numbers with the invariant culture, so a command reads 0.5 and not 0,5 where the
    /// culture uses a decimal comma.
    /// </summary>
    static string F(FormattableString s) => FormattableString.Invariant(s);

    // Turns the camera to look at a point (a frame of Mouse X and Mouse Y).
    static void Face(GameProcess g, Vector3 target)
    {
        var own = Own(g);
        var pitch = -Turn(Inspect(g, "CameraHolder")[0].Rotation.X);
        // Elevation of the target in degrees: atan2 of the height gap over the horizontal
        // distance, so a point 1 unit up and 1 unit away gives 45.
        var up = MathF.Atan2(target.Y - own.At.Y, new Vector2(target.X - own.At.X, target.Z - own.At.Z).Length()) * 180 / MathF.PI;
        // Mouse X gets the yaw gap and Mouse Y the gap between elevation and pitch, each set back
        // to 0 straight after.
        Do(g, F($"axis Mouse X {Turn(Yaw(own.At, target) - own.Rotation.Y)}"), "axis Mouse X 0", F($"axis Mouse Y {up - pitch}"), "axis Mouse Y 0", "wait 0.2");
    }

    // Walks (level-eyed) towards a point until `stop` units short of it, or into what stands there.
    static void Walk(GameProcess g, Vector3 target, float stop)
    {
        // Two passes: each one faces the target again from where the last ended and walks what is
        // left, which corrects drift from the first.
        for (int i = 0; i < 2; i++)
        {
            var at = Own(g).At;
            // Horizontal distance still to cover: a target 10 units away with stop 1.3 leaves 8.7.
            var left = new Vector2(target.X - at.X, target.Z - at.Z).Length() - stop;
            Face(g, new Vector3(target.X, at.Y, target.Z));
            // Returns only after facing, so the player always ends up turned to the target.
            if (left < 0.3f) return;
            // Forward is held for left / 5 + 0.1 seconds, about 5 units a second (8.7 left gives
            // 1.84 s); the 0.3 s wait lets the player come to rest.
            Do(g, "axis Vertical 1", F($"wait {left / 5 + 0.1f}"), "axis Vertical 0", "wait 0.3");
        }
        Face(g, new Vector3(target.X, Own(g).At.Y, target.Z));
    }

    // The dying volume's weight and the mixer's reverbWet and lowpassWet, read in three frames in a row.
    static (float weight, float reverb, float lowpass) Effects(GameProcess g)
    {
        // Only output after this offset is searched, so older inspect lines cannot match.
        int start = g.Output.Length;
        Do(g, "inspect GameManager", "inspect MasterMixer/reverbWet", "inspect MasterMixer/lowpassWet");
        float Read(string pattern) => float.Parse(Regex.Match(g.Output[start..], pattern).Groups[1].Value, CultureInfo.InvariantCulture);
        return (Read(@" weight ([\d.]+)"), Read(@"reverbWet: (\S+)"), Read(@"lowpassWet: (\S+)"));
    }

    [Fact]
    public void KillsBuyUpgradesAtTheCabinetAndDyingTakesThemBack()
    {
        // A shot that takes 20 health takes 100 with multiplier 5, so one click kills from full
        // health and earns Alice a point.
        using var m = new MatchTests.Match(["rs.damageMultiplier 5"], "Alice", "Bob");
        var (a, b) = (m.A, m.B);
        Aim(a, b);
        Do(a, "key Mouse0");
        Shows(b, "Killed by Alice");
        Shows(a, "text Points: 1");
        Walk(a, UpgradeCabinet, 1.3f);
        Shows(a, "text NotificationText: Press [E] to interact!");
        // Turning 90 degrees away drops the prompt, and turning back brings it back.
        Assert.DoesNotContain("NotificationText", Do(a, "axis Mouse X 90", "axis Mouse X 0", "wait 0.5"));
        Shows(a, "text NotificationText: Press [E] to interact!", "axis Mouse X -90", "axis Mouse X 0");

        Shows(a, "text NotificationText: Press [E] to stop interacting!", "key E", "wait 0.7");
        // TopBar and BottomBar sit at height 0 while the cabinet is in use; after leaving it,
        // TopBar is back at 120.
        Assert.Equal((0, 0), ((int)Inspect(a, "TopBar")[0].At.Y, (int)Inspect(a, "BottomBar")[0].At.Y));
        var held = Own(a);
        // Facing the cabinet at +14 on x holds the yaw at 90, compared to whole degrees.
        Assert.Equal(90, held.Rotation.Y, 0);
        Do(a, "axis Vertical 1", "wait 0.4", "axis Vertical 0");
        // Forward input moves nothing while the cabinet is in use.
        Assert.Equal(held.At, Own(a).At);
        // W wraps from the first row to the last, S back to the first: Space buys Max Health.
        Assert.Contains("text HealthText: 110", Do(a, "key W", "key S", "key Space", "wait 0.5"));
        // The buy spent the only point and lit the first Max Health light #FFCC00; unbought levels
        // stay #3F3F3F.
        Sees(a, "text Points: 0", "image Max Health Level 1: level light #FFCC00", "image Max Health Level 2: level light #3F3F3F", "image Jump Level 1: level light #3F3F3F");
        b.WaitFor("[sound] UpgradeCabinet: buy");
        Do(a, "key Space");
        // A second buy with 0 points plays the not-enough sound, heard by Bob as well, and the
        // points stay 0.
        b.WaitFor("[sound] UpgradeCabinet: not enough");
        Assert.Contains("text Points: 0", a.Look());
        Shows(a, "text NotificationText: Press [E] to interact!", "key E", "wait 0.7");
        Assert.Equal(120, Inspect(a, "TopBar")[0].At.Y, 0);

        Shows(b, "text Ammo: 30");
        Aim(a, b);
        Do(a, "key Mouse0");
        Shows(a, "text Points: 1");
        Shows(b, "text Ammo: 30");
        // Facing the cabinet brings the prompt back, so that its loss on death below can be
        // checked.
        Face(a, UpgradeCabinet);
        Shows(a, "Press [E] to interact!");
        // Max Health took Alice to 110: two shots of 100.
        Aim(b, a);
        Do(b, "key Mouse0", "wait 0.2", "key Mouse0");
        var death = Shows(a, "Killed by Bob");
        // The death screen shows the point lost (-1, 0 left) and Max Health falling to level 0.
        Assert.Contains("text Text: <color=red>-1</color> <color=white>(0)</color>\ntext Text: -1\ntext Text: Max Health (0)", death);
        Assert.DoesNotContain("Press [E]", Do(a, "wait 0.4"));
        // After 5.2 s the death info is gone and the upgrade is lost: health is 100 and the first
        // light is off again.
        Do(a, "wait 5.2");
        Assert.Empty(Inspect(a, "DeathInfo(Clone)"));
        Sees(a, "text HealthText: 100", "image Max Health Level 1: level light #3F3F3F");
    }

    [Fact]
    public void TheArcadeCabinetPlaysTheFlappyMinigame()
    {
        using var m = new MatchTests.Match([], "Alice", "Bob");
        var a = m.A;
        Walk(a, ArcadeCabinet, 1.3f);
        Shows(a, "Press [E] to stop interacting!", "key E", "wait 0.6");
        a.WaitFor("[sound] ArcadeCabinet: startup");
        float Bird() => Inspect(a, "Bird")[0].At.Y;
        // The bird starts at 505 on y, compared to one decimal.
        Assert.Equal(505, Bird(), 1);
        Do(a, "key Space", "wait 0.3");
        Assert.InRange(Bird(), 505.3f, 507);
        // Six more flaps, 0.5 s apart, keep it up while two pipes appear.
        Do(a, Enumerable.Repeat(new[] { "key Space", "wait 0.5" }, 6).SelectMany(c => c).ToArray());
        var pipes = Inspect(a, "MinigamePipe(Clone)");
        Assert.Equal(2, pipes.Length);
        Do(a, "wait 0.5");
        // In 0.5 s each pipe has moved 0.5 to 4 units towards +x (new x minus old x).
        Assert.All(Inspect(a, "MinigamePipe(Clone)").Zip(pipes), p => Assert.InRange(p.First.At.X - p.Second.At.X, 0.5f, 4f));
        // With no flaps for 3 s the bird is back at 505, and it and the pipes then stay still for
        // the next 0.5 s.
        Do(a, "wait 3");
        Assert.Equal(505, Bird(), 1);
        pipes = Inspect(a, "MinigamePipe(Clone)");
        Do(a, "wait 0.5");
        Assert.Equal(505, Bird(), 1);
        Assert.Equal(pipes.Select(p => p.At), Inspect(a, "MinigamePipe(Clone)").Select(p => p.At));
        Shows(a, "Press [E] to interact!", "key E");
    }

    [Fact]
    public void StickyBombsBurstAndPushPlayersAwayWithoutDamage()
    {
        using var m = new MatchTests.Match(["rs.stickygogo true", "rs.stickygogoBetweenTime 12"], "Alice", "Bob");
        var b = m.B;
        // The first bomb drops at the start; Bob walks to the next one while its ten seconds run.
        b.WaitFor("[sound] Explosion(Clone): explosion", 30);
        Seen[] fresh;
        while ((fresh = Inspect(b, "StickyGoGo(Clone)")).Length == 0 || fresh[0].At.Y > 1) Thread.Sleep(200);
        var sticky = fresh[0].At;
        Walk(b, sticky, 3);
        var before = Own(b).At;
        // times: 2 waits, up to 12 s, for the second explosion sound, the burst of this bomb.
        b.WaitFor("[sound] Explosion(Clone): explosion", 12, times: 2);
        Do(b, "wait 0.5");
        // Bob ends more than one unit further from the bomb than before it burst, and his health
        // is still 100.
        Assert.True(Vector3.Distance(Own(b).At, sticky) > Vector3.Distance(before, sticky) + 1);
        Assert.Contains("text HealthText: 100", b.Look());
    }

    [Fact]
    public void BarrelsBurnAndExplodeAndPotsBreak()
    {
        using var m = new MatchTests.Match(["rs.barrelpocalypse true", "rs.barrelBetweenTime 30", "rs.barrelDelay 1"],
            "Alice", "Bob settings.fancyParticles=0");
        var (a, b) = (m.A, m.B);
        while (Inspect(a, "ExplosiveBarrel(Clone)").Length == 0) Thread.Sleep(200);
        Do(a, "wait 2");
        var barrel = Inspect(a, "ExplosiveBarrel(Clone)").Single().At;
        // Alice shoots from 5.5 units, where the blast takes 50 to 75 health once (twice would kill her);
        // Bob stands beside the barrel, on its inner side.
        Walk(a, barrel - Vector3.Normalize(new Vector3(barrel.X, 0, barrel.Z)) * 5.5f, 0.3f);
        // line is the horizontal direction from Alice to the barrel; side turns it 90 degrees, (x,
        // z) to (-z, x), at 2.5 units.
        var line = Vector3.Normalize(new Vector3(barrel.X - Own(a).At.X, 0, barrel.Z - Own(a).At.Z));
        var side = new Vector3(-line.Z, 0, line.X) * 2.5f;
        // Of the two side spots Bob takes the one nearer the map's centre, the barrel's inner
        // side.
        Walk(b, new[] { barrel + side, barrel - side }.MinBy(p => new Vector2(p.X, p.Z).Length()), 0.3f);
        Face(a, barrel);
        Do(a, "key Mouse0");
        foreach (var g in m.P) g.WaitFor("[sound] ExplosiveBarrel(Clone): fuse");
        // The explosion lasts five seconds: sparks only where fancyParticles is on.
        foreach (var g in m.P) g.WaitFor("[sound] Explosion(Clone): explosion", 5);
        // Alice lives with 1 to 99 health, as the pattern allows one nonzero digit and one more
        // optional digit.
        Assert.Matches(@"HealthText: [1-9]\d?\n", a.Look());
        Assert.NotEmpty(Inspect(a, "Explosion(Clone)/Sparks"));
        // Sparks show for Alice only, since Bob has fancyParticles set to 0.
        Assert.Empty(Inspect(b, "Explosion(Clone)/Sparks"));
        Shows(b, "Killed by Alice");
        Assert.Contains("text Killer: Alice\nimage Weapon: explosion #FFFFFF\ntext Victim: Bob", a.Look());
        Assert.Empty(Inspect(b, "ExplosiveBarrel(Clone)"));

        // The blast may have hit a pot: Alice breaks one out of its reach (30 health) with two shots of 20.
        var pots = Inspect(b, "Pot");
        // The pot nearest Alice among those more than 8 units from the barrel.
        var pot = pots.Where(p => Vector3.Distance(p.At, barrel) > 8).MinBy(p => Vector3.Distance(p.At, Own(a).At)).At;
        // Sound counts from before the shots, so each wait below asks for one more of each.
        int cracks = Regex.Matches(b.Output, "Pot: crack").Count, shatters = Regex.Matches(b.Output, "Pot: shatter").Count;
        Walk(a, pot, 1.5f);
        Face(a, pot);
        int shattered = Regex.Matches(a.Output, "Pot: shatter").Count;
        Do(a, "key Mouse0", "wait 0.3");
        // The first shot of 20 leaves the pot at 10 of its 30 health, so no shatter yet.
        Assert.Equal(shattered, Regex.Matches(a.Output, "Pot: shatter").Count);
        Do(a, "key Mouse0", "wait 0.3");
        b.WaitFor("[sound] Pot: crack", times: cracks + 1);
        b.WaitFor("[sound] Pot: shatter", times: shatters + 1);
        // Bob sees exactly one pot fewer.
        Assert.Equal(pots.Length - 1, Inspect(b, "Pot").Length);
    }

    [Fact]
    public void HackMarkersFollowTerminalsAndNotificationsHide()
    {
        using var m = new MatchTests.Match(["rs.night true", "rs.damageMultiplier 5"], "Alice", "Bob");
        var a = m.A;
        Shows(a, "text NotificationText: Press [F] to toggle flashlight");
        // The flashlight prompt is gone within 1.5 s.
        Assert.DoesNotContain("NotificationText", Do(a, "wait 1.5"));

        var own = Own(a).At;
        // Index of the nearest terminal: the position of the smallest distance, the first one on a
        // tie.
        var nearest = Array.IndexOf(Inspect(a, "Terminal").Select(t => Vector3.Distance(t.At, own)).ToArray(),
            Inspect(a, "Terminal").Min(t => Vector3.Distance(t.At, own)));
        var colors = Regex.Matches(a.Look(), @"image HackMarker\(Clone\): hack marker (#\w+)").Select(c => c.Groups[1].Value).ToArray();
        Assert.Equal(3, colors.Length);
        // Three markers, in terminal order, red for the nearest terminal and green for the others.
        Assert.Equal(Enumerable.Range(0, 3).Select(i => i == nearest ? "#FF0000" : "#00FF00"), colors);
        var markers = Inspect(a, "HackMarker(Clone)");
        Do(a, "axis Mouse X 10", "axis Mouse X 0", "wait 0.2");
        // After a 10-degree turn every marker has moved on x, as they follow the terminals on
        // screen.
        Assert.All(Inspect(a, "HackMarker(Clone)").Zip(markers), p => Assert.NotEqual(p.Second.At.X, p.First.At.X));

        Aim(a, m.B);
        Shows(a, "text KillText: <size=40>Killed</size> Bob", "key Mouse0");
        Assert.Contains("KillText", Do(a, "wait 1.2"));
        // The kill text is still shown after 1.2 s and gone after 2.4 s.
        Assert.DoesNotContain("KillText", Do(a, "wait 1.2"));
    }

    [Fact]
    public void DamageFadesInThePostProcessingAndMixerAndFancyParticlesGo()
    {
        using var m = new MatchTests.Match(["rs.raining true"], "Alice", "Bob settings.fancyParticles=0");
        var (a, b) = (m.A, m.B);
        // At full health the weight is 0 and both mixer values are at -80.
        Assert.Equal((0, -80, -80), Effects(a));
        Aim(b, a);
        Do(b, "key Mouse0");
        // One unmultiplied shot takes 20: 100 to 80.
        Shows(a, "text HealthText: 80");
        var (weight, reverb, lowpass) = Effects(a);
        Assert.InRange(weight, 0.1f, 1);
        Assert.InRange(reverb, -78, 0);
        Assert.InRange(lowpass, -78, 0);
        Do(a, "wait 1");
        // One second later all three are back at rest.
        Assert.Equal((0, -80, -80), Effects(a));
        Assert.NotEmpty(Inspect(a, "Splashes"));
        // Rain splashes show only for Alice, whose fancyParticles is on.
        Assert.Empty(Inspect(b, "Splashes"));
    }
}

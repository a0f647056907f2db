/*
 * Runs several programs against one ServerProcess and checks the lobby, rooms, joining, ready
 * countdowns, room settings, map votes, the team notice, chat and leaving, all read from the
 * screens `look` prints. Start gives each program its own data folder holding a username pref,
 * skips the intro and waits for the lobby. Players owns the server and every program a test
 * starts, and stops them together. Until polls the screen by regex, and Create and Join build on
 * it, while Eventually polls raw output instead.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

/// <summary>Several programs playing together through the stand-in server: lobby, room and chat.</summary>
public class LobbyTests
{
    /// <summary>Programs named `names` on `server` (null: none there), past the intro's reload of the menu
    /// and, with a server, in the lobby. `prefs` are player-prefs lines given to each.</summary>
    static GameProcess[] Start(string server, string[] names, params string[] prefs)
    {
        // Each program gets a new temporary folder, so prefs one program writes never reach
        // another; the username line goes after the given prefs as tab-separated type, key and
        // value.
        var games = names.Select(name =>
        {
            var folder = Directory.CreateTempSubdirectory("game-").FullName;
            File.WriteAllLines(Path.Combine(folder, "playerprefs.txt"), prefs.Append("string\tusername\t" + name));
            return new GameProcess(folder, server);
        }).ToArray();
        // All programs are started before any is waited on, so their starts overlap; the second
        // menu load each one waits for is the reload that follows the Skip click.
        foreach (var game in games)
        {
            game.WaitFor("[scene] 1 Menu");
            game.Send("click Skip");
            game.WaitFor("[scene] 1 Menu", 10, times: 2);
            // Without a server the lobby is never reached, so offline programs come back still
            // showing their connection attempt.
            if (server != null) Until(game, "Status: Connected to Lobby");
        }
        return games;
    }

    /// <summary>Looks until the screen matches `pattern` (a regex, by line), or no longer does when `gone`.</summary>
    static string Until(GameProcess game, string pattern, double seconds = 10, bool gone = false)
    {
        // The deadline is checked only after a look, so even a very short limit gets one full
        // look, and a single look may itself wait up to 20 seconds.
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (true)
        {
            var screen = game.Look();
            // With gone false this returns on the first matching screen, with gone true on the
            // first that no longer matches; Multiline lets ^ and $ anchor at each printed line, as
            // in "^text PlayersOnline: 2 Players Online$".
            if (Regex.IsMatch(screen, pattern, RegexOptions.Multiline) != gone) return screen;
            if (DateTime.UtcNow > until) throw new TimeoutException($"/{pattern}/ {(gone ? "still" : "never")} shown:\n{screen}");
            Thread.Sleep(100);
        }
    }

    static void Create(GameProcess host, string room)
    {
        // The name is typed before the click so the room carries it, and the host's screen then
        // shows it as RoomName.
        host.Send("type MatchName " + room, "click Create Match");
        Until(host, "RoomName: " + room);
    }

    static void Join(GameProcess game, string room)
    {
        game.Send("click Find Match");
        for (int i = 0; ; i++) // again if the list was redrawn just then
        {
            Until(game, $"button Join \"{room}\"");
            game.Send("click " + room);
            // Each try waits 3 seconds for the room screen; the filter swallows the timeouts of
            // the first two tries, so the third (i == 2) propagates and a join fails after three
            // clicks.
            try { Until(game, "RoomName: " + room, 3); return; }
            catch (TimeoutException) when (i < 2) { }
        }
    }

    static void Eventually(Func<bool> done, double seconds, GameProcess game)
    {
        // A condition met after the deadline still passes, since done is checked before the time;
        // a timeout dumps this one program's output.
        for (var until = DateTime.UtcNow.AddSeconds(seconds); !done(); Thread.Sleep(50))
            if (DateTime.UtcNow > until) throw new TimeoutException("not done in time. Output:\n" + game.Output);
    }

    /// <summary>The stand-in server and programs named `names` in its lobby; all stop when disposed.</summary>
    sealed class Players : IDisposable
    {
        /// <summary>
        /// As a field initializer this runs before the constructor body, so Address is available
        /// when the programs start.
        /// </summary>
        public readonly ServerProcess Server = new();
        public readonly List<GameProcess> All = new();

        public Players(params string[] names) => All.AddRange(Start(Server.Address, names));

        /// <summary>
        /// Programs started outside the constructor are added so Dispose stops them too; the same
        /// program is returned for use inline.
        /// </summary>
        public GameProcess Keep(GameProcess game) { All.Add(game); return game; }

        /// <summary>The first creates the room, the others join it.</summary>
        public void InRoom(string room)
        {
            // Joins run one after another, each waiting for its own room screen before the next
            // starts.
            Create(All[0], room);
            foreach (var g in All.Skip(1)) Join(g, room);
        }

        public void Dispose()
        {
            // Programs are stopped before the server they talk to.
            foreach (var g in All) g.Dispose();
            Server.Dispose();
        }
    }

    [Fact]
    public void ConnectsCountsPlayersOnlineAndWithoutServerKeepsConnecting()
    {
        // Ola never reaches a server, so the two lobby screens count only Anna and Ben; Keep adds
        // her so she is still disposed.
        using var p = new Players("Anna", "Ben");
        var offline = p.Keep(Start(null, new[] { "Ola" })[0]);
        foreach (var g in p.All.Take(2))
        {
            var screen = Until(g, "^text PlayersOnline: 2 Players Online$", 8);
            Assert.Matches("(?m)button FindMatch \"Find Match\"$", screen);
            Assert.Matches("(?m)button CreateMatch \"Create Match\"$", screen);
        }
        // Offline, Stats still opens and shows zero kills while the status line keeps trying to
        // connect.
        offline.Send("wait 1", "click Stats");
        var alone = Until(offline, "Kills: 0");
        Assert.Contains("Status: Connecting to Master Server", alone);
    }

    [Fact]
    public void CreatesRoomsAndFailsOnATakenName()
    {
        using var p = new Players("Anna", "Ben");
        var (a, b) = (p.All[0], p.All[1]);
        Create(a, "r1");
        var room = a.Look();
        Assert.Contains("RoomPlayerCount: 1 Player in Match", room);
        Assert.Contains("text Name: Anna (Host)", room);
        Assert.Contains("text Level: 0", room);
        // After Back, Anna's main button reads Match Menu, and r1 is still taken on the server, so
        // Ben's create with that name fails and leaves him on the menu.
        a.Send("click Back");
        Until(a, "button FindMatch \"Match Menu\"");

        b.Send("type MatchName r1", "click Create Match");
        Assert.Contains("button CreateMatch", Until(b, "Status: Matchmaking failed"));
        // With the name left empty, the room gets a 36-character name of hex digits and dashes.
        b.Send("type MatchName", "click Create Match");
        Until(b, "RoomName: [0-9a-f-]{36}$");
    }

    [Fact]
    public void ListsRoomsJoinsAndDropsClosedRooms()
    {
        using var p = new Players("Anna", "Ben", "Cleo");
        var (games, a, b) = (p.All.Take(2).ToList(), p.All[0], p.All[1]);
        Create(a, "r1");
        b.Send("click Find Match");
        // The list entry shows the name, the count out of 10 and a status line; either of the two
        // statuses is accepted.
        Until(b, "button Join \"r1\"\ntext Players: 1/10\ntext Status: (WaitingForPlayers|InLobby)");
        b.Send("click r1");
        foreach (var g in games)
        {
            var screen = Until(g, "2 Players in Match");
            Assert.Contains("text Name: Anna (Host)", screen);
            Assert.Contains("text Name: Ben", screen);
        }
        b.Send("click Leave Match");
        Until(b, "Status: Connected to Lobby");
        b.Send("click Find Match");
        // Players: 1/10 shows that Ben's leave has reached the listed r1 before r2 is created.
        Until(b, "text Players: 1/10");
        // A room created now comes alone in the update; the listed one stays.
        Create(p.All[2], "r2");
        Assert.Contains("button Join \"r1\"", Until(b, "button Join \"r2\""));
        a.Send("click Leave Match");
        // Anna was alone in r1, so her leaving drops it from Ben's list while r2 stays.
        Until(b, "button Join \"r1\"", gone: true);
        Until(b, "button Join \"r2\"");
    }

    [Fact]
    public void JoiningARoomThatClosedMeanwhileFailsBackToTheMenu()
    {
        using var p = new Players("Anna");
        // Ben connects through slow.Address, built from the server's address and 1, so updates
        // reach him later than they reach Anna.
        using var slow = new SlowLink(p.Server.Address, 1);
        var (a, b) = (p.All[0], p.Keep(Start(slow.Address, new[] { "Ben" })[0]));
        Create(a, "r1");
        b.Send("click Find Match");
        Until(b, "button Join \"r1\"");
        // The room is gone on the server; Ben hears of it a second later, after his click.
        a.Send("click Leave Match");
        Until(a, "button FindMatch \"Find Match\"");
        b.Send("click r1");
        Assert.Contains("button CreateMatch \"Create Match\"", Until(b, "Status: Matchmaking failed"));
        b.Send("click Find Match", "wait 1");
        // The wait lets the late update arrive; after that, the list no longer names r1.
        Assert.DoesNotContain("r1", Until(b, "Title: Matches"));
    }

    [Fact]
    public void ReadyCountsDownAndStartsTheMatchEverywhere()
    {
        using var p = new Players("Anna", "Ben", "Cleo");
        var (games, a, b, c) = (p.All, p.All[0], p.All[1], p.All[2]);
        p.InRoom("r1");
        a.Send("click Ready");
        Until(a, "button Ready \"Cancel Ready\"");
        // One ready out of three keeps the room waiting, and every screen marks the ready player.
        foreach (var g in games) Assert.Contains("RoomStatus: Waiting for players to ready", Until(g, "ReadyMark: \\[ready\\]"));
        b.Send("click Ready");
        // Two ready out of three starts a countdown that each screen shows at between 5 and 10
        // seconds.
        foreach (var g in games)
            Assert.InRange(double.Parse(Regex.Match(Until(g, "Starting in"), @"Starting in ([\d.]+)s").Groups[1].Value), 5, 10);
        c.Send("click Ready");
        // Twenty looks queued at once keep screens printing through the scene change, so the
        // short-lived Loading screen lands in Output.
        foreach (var g in games) g.Send(Enumerable.Repeat("look", 20).ToArray());
        // Sooner than the two-ready countdown would end: the third shortened it.
        foreach (var g in games) Eventually(() => Regex.IsMatch(g.Output, @"\[scene\] (2 Depot|3 Canyon)"), 4, g);
        // facts.txt comes from the test output folder; a loading text that is shown must equal one
        // of its lines, but one that was never printed is allowed.
        var facts = File.ReadAllLines(Path.Combine(AppContext.BaseDirectory, "Resources", "facts.txt"));
        foreach (var g in games)
        {
            Assert.Contains("text Title: Loading...", g.Output);
            var fact = Regex.Match(g.Output, "text LoadingText: (.*)");
            if (fact.Success) Assert.Contains(fact.Groups[1].Value, facts);
        }
    }

    [Fact]
    public void MasterEditsRoomSettingsOthersFollowAndTheNextMasterTakesOver()
    {
        using var p = new Players("Anna", "Ben");
        var (a, b) = (p.All[0], p.All[1]);
        p.InRoom("r1");
        // Only the master changes settings; Ben's screen shows the same values marked not
        // interactable, and once Anna leaves Ben's slider drops that mark and still reads 10.
        a.Send("set rs.time 10", "set rs.night true");
        Until(b, "slider rs.time: 10 \\(not interactable\\)\n(.*\n)*toggle rs.night: on \\(not interactable\\)");
        Assert.Matches("(?m)slider rs.time: 10$", a.Look());
        a.Send("click Leave Match");
        Until(b, "slider rs.time: 10$");
    }

    [Fact]
    public void VotesForMapsAndTheMasterLoadsTheMostVoted()
    {
        using var p = new Players("Anna", "Ben");
        var (games, a, b) = (p.All, p.All[0], p.All[1]);
        // Votes joins each map's count in screen order, Depot then Canyon, for example "1 0".
        string Votes(GameProcess g) => string.Join(" ", Regex.Matches(g.Look(), @"text Votes: (\d+)").Select(m => m.Groups[1].Value));
        // Expect polls every program up to 50 times, 100 ms apart, and fails naming the wanted
        // votes.
        void Expect(string votes) { foreach (var g in games) for (int i = 0; Votes(g) != votes; i++) { Assert.True(i < 50, votes); Thread.Sleep(100); } }
        p.InRoom("r1");
        Assert.Contains("button Vote \"Depot\"\ntext Votes: 0", a.Look());
        b.Send("click Depot");
        Expect("1 0");
        a.Send("click Canyon");
        Expect("1 1");
        // Each player has one vote. Ben clicking Canyon moves his vote from Depot, giving 0 2.
        // Clicking Canyon again takes the vote back, giving 0 1.
        b.Send("click Canyon");
        Expect("0 2");
        b.Send("click Canyon");
        Expect("0 1");
        // Canyon holds the one vote left, so readying both loads Canyon everywhere.
        a.Send("click Ready");
        b.Send("click Ready");
        foreach (var g in games) g.WaitFor("[scene] 3 Canyon");
    }

    [Fact]
    public void TeamModeShowsTheNoticeAndSwitchingBackDropsIt()
    {
        using var p = new Players("Anna", "Ben");
        var (games, a, b) = (p.All, p.All[0], p.All[1]);
        p.InRoom("r1");
        // Mode 1 appears as Team Deathmatch on Ben's screen. Ben presses F while the notice shows,
        // and after the mode returns to 0 neither program may have printed an error line.
        a.Send("set rs.gamemode 1");
        foreach (var g in games) Until(g, "SwitchTeamNotice");
        Assert.Contains("dropdown rs.gamemode: Team Deathmatch (1) (not interactable)", b.Look());
        b.Send("key F");
        a.Send("set rs.gamemode 0");
        foreach (var g in games) Until(g, "SwitchTeamNotice", gone: true);
        Assert.DoesNotContain("[error]", a.Output + b.Output);
    }

    [Fact]
    public void ChatsGloballyAndInTheRoomAndHides()
    {
        using var p = new Players("Anna", "Ben");
        var (a, b) = (p.All[0], p.All[1]);
        // Cleo's prefs set settings.showChat to 0, so her screen shows neither the chat input nor
        // received messages.
        var quiet = p.Keep(Start(p.Server.Address, new[] { "Cleo" }, "int\tsettings.showChat\t0")[0]);
        a.Send("key Return");
        Until(a, "input ChatInput");
        a.Send("type ChatInput hello", "key Return");
        // Each message shows a bracketed time before the sender's name.
        foreach (var g in new[] { a, b }) Until(g, @"Message\(Clone\): \[\d+:\d\d\] Anna: hello");
        quiet.Send("key Return");
        var hidden = quiet.Look();
        Assert.DoesNotContain("Anna: hello", hidden);
        Assert.DoesNotContain("ChatInput", hidden);
        // Return here, and Escape after Return reopens the input, each leave the screen without a
        // chat input.
        a.Send("key Return");
        Until(a, "input ChatInput", gone: true);
        a.Send("key Return", "key Escape");
        Until(a, "input ChatInput", gone: true);

        Create(a, "r1");
        a.Send("key Return");
        // In a room the chat gains a tab named after the room, with the colour line just above its
        // button.
        Until(a, "#E57F19\nbutton ChatTab\\(Clone\\) \"Room Chat r1\"");
        a.Send("type ChatInput secret", "key Return");
        Until(a, "Anna: secret");
        // Ben is still in the lobby and never sees the room message.
        Assert.DoesNotContain("secret", b.Look());
        a.Send("click Leave Match");
        Until(a, "Room Chat r1", gone: true);
        // Leaving drops the room tab, and Ben's global hello disappears within 12 seconds, longer
        // than Until's usual 10.
        Until(b, "Anna: hello", 12, gone: true);
    }

    [Fact]
    public void LeavingReturnsToTheMainMenuAndLeavesTheOthersLists()
    {
        using var p = new Players("Anna", "Ben");
        var (a, b) = (p.All[0], p.All[1]);
        p.InRoom("r1");
        b.Send("click Leave Match");
        // Until always takes at least one look, so a 0.5 second limit means the screens right
        // after the click must already show the main menu with Left Match.
        Assert.Contains("Status: Left Match", Until(b, "button FindMatch \"Find Match\"", 0.5));
        // Anna's room drops Ben and is down to one player.
        Assert.DoesNotContain("text Name: Ben", Until(a, "1 Player in Match"));
    }
}

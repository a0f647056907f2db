/*
 * Checks the intro's Skip countdown on the menu. Clicking Skip reloads the menu and keeps
 * skipIntro as 1. Letting the countdown run out also reloads the menu but keeps nothing.
 */
using System.Text.RegularExpressions;
using Xunit;

public class IntroTests
{
    [Fact]
    public void CountdownThenSkipIsKeptAndSkipsAtOnceNextStart()
    {
        using var game = new GameProcess();
        game.WaitFor("[scene] 1 Menu");
        Assert.Matches(@"Skip \([45]\)", game.Look());
        game.Send("wait 2");
        var later = Regex.Match(game.Look(), @"Skip \((\d)\)");
        Assert.InRange(int.Parse(later.Groups[1].Value), 1, 4);
        game.Send("click Skip");
        game.WaitFor("[scene] 1 Menu", 10, times: 2);
        Assert.Equal("1", game.Pref("skipIntro"));
        game.Quit();

        using var again = new GameProcess(game.DataFolder);
        again.WaitFor("[scene] 1 Menu");
        again.Send("wait 1");
        again.Look();
        // One menu load after a wait and a look shows that the kept pref skipped the countdown,
        // whose reload makes a second load on a first start.
        Assert.Single(Regex.Matches(again.Output, @"\[scene\] 1 Menu"));
        Assert.Equal("1", again.Pref("skipIntro"));
    }

    [Fact]
    public void CountdownRunningOutReloadsTheMenuWithoutKeepingSkip()
    {
        using var game = new GameProcess();
        game.WaitFor("[scene] 1 Menu");
        game.Send("wait 3");
        game.Look();
        Assert.Single(Regex.Matches(game.Output, @"\[scene\] 1 Menu"));
        game.WaitFor("[scene] 1 Menu", 10, times: 2);
        Assert.Null(game.Pref("skipIntro"));
    }
}

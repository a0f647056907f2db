using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;

// The programs run at real time: one test at a time keeps the machine's two cores for them.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

/// <summary>A program started as the README starts it (the host in player/), played through its
/// console; every line it prints is kept.</summary>
public sealed class GameProcess : IDisposable
{
    readonly Process process;
    readonly List<string> lines = new();
    public readonly string DataFolder;

    public GameProcess(string dataFolder = null, string server = null, params (string, string)[] environment)
    {
        DataFolder = dataFolder ?? Directory.CreateTempSubdirectory("game-").FullName;
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Player.dll"))
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        info.Environment["GAME_DATA"] = DataFolder;
        info.Environment["PHOTON_SERVER"] = server ?? "127.0.0.1:1";
        foreach (var (k, v) in environment) info.Environment[k] = v;
        process = Process.Start(info);
        process.OutputDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
        process.ErrorDataReceived += (_, e) => { if (e.Data != null) lock (lines) lines.Add("[stderr] " + e.Data); };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
    }

    public string Output { get { lock (lines) return string.Join("\n", lines); } }

    public void Send(params string[] commands)
    {
        foreach (var c in commands) process.StandardInput.WriteLine(c);
        process.StandardInput.Flush();
    }

    /// <summary>Waits until `times` printed lines contain text; returns the last of them.</summary>
    public string WaitFor(string text, double seconds = 20, int times = 1)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (DateTime.UtcNow < until)
        {
            lock (lines)
            {
                var hits = lines.Where(l => l.Contains(text)).ToList();
                if (hits.Count >= times) return hits[times - 1];
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException($"'{text}' not printed within {seconds}s. Output:\n{Output}");
    }

    /// <summary>Runs `look` and returns what the screen shows.</summary>
    public string Look()
    {
        int start;
        lock (lines) start = lines.Count;
        Send("look");
        var until = DateTime.UtcNow.AddSeconds(20);
        while (DateTime.UtcNow < until)
        {
            lock (lines)
            {
                var shown = lines.Skip(start).SkipWhile(l => l != "== screen ==").ToList();
                int end = shown.IndexOf("== end ==");
                if (end > 0) return string.Join("\n", shown.Take(end));
            }
            Thread.Sleep(50);
        }
        throw new TimeoutException("look printed nothing. Output:\n" + Output);
    }

    public string Pref(string key)
    {
        var file = Path.Combine(DataFolder, "playerprefs.txt");
        if (!File.Exists(file)) return null;
        return File.ReadAllLines(file).Select(l => l.Split('\t')).Where(p => Uri.UnescapeDataString(p[1]) == key)
            .Select(p => Uri.UnescapeDataString(p[2])).FirstOrDefault();
    }

    /// <summary>Ends input and waits for the program to quit.</summary>
    public void Quit()
    {
        process.StandardInput.Close();
        process.WaitForExit(30000);
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}

// The host's part (example): does what the engine's player would do. It registers the scenes and
// prefabs that it builds in code (blank placeholder art), loads build index 0 and runs the frame
// loop, reading console commands from standard input.
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        Console.Out.Flush();
        Scenes.Register();
        UnityEngine.SceneManagement.SceneManager.sceneLoaded += (scene, mode) => Console.WriteLine($"[scene] {scene.buildIndex} {scene.name}");
        var commands = new BlockingCollection<string>();
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line);
            commands.CompleteAdding();
        }) { IsBackground = true };
        reader.Start();

        Engine.LoadSceneNow(0);
        var console = new GameConsole();
        while (!Engine.quitting)
        {
            if (console.Waiting)
            {
                Engine.Frame();
                continue;
            }
            if (commands.TryTake(out var command)) console.Execute(command);
            else if (commands.IsCompleted) break;
            Engine.Frame();
        }
        Console.Out.Flush();
        return 0;
    }
}

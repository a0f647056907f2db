using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

/// <summary>The stand-in room and chat server (stubs/PhotonServer) on a free loopback port; Address
/// is what PHOTON_SERVER takes.</summary>
public sealed class ServerProcess : IDisposable
{
    readonly Process process;
    public readonly string Address;

    public ServerProcess()
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "PhotonServer.dll") + " 127.0.0.1:0")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        process = Process.Start(info);
        var listening = new TaskCompletionSource<string>();
        process.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("listening ") == true) listening.TrySetResult(e.Data[10..]); };
        process.ErrorDataReceived += (_, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(20))) throw new TimeoutException("the server printed no 'listening' line");
        Address = listening.Task.Result;
    }

    public void Dispose()
    {
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}

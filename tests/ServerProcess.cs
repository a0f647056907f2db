/*
 * Runs network endpoints for tests. ServerProcess launches the room and chat server with dotnet on
 * port 0 and reads its "listening" line to learn the real address. SlowLink accepts loopback
 * connections and, for each one, opens a connection to the target and starts one relay per
 * direction. Each relay has a reader thread that stamps each chunk with a due time and a writer
 * thread that sends chunks in order once they are due.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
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
        // The address follows the ten characters of "listening "; TrySetResult keeps the first
        // such line and ignores any later ones.
        process.OutputDataReceived += (_, e) => { if (e.Data?.StartsWith("listening ") == true) listening.TrySetResult(e.Data[10..]); };
        // Standard error is read and discarded so a full pipe cannot stall the server.
        process.ErrorDataReceived += (_, e) => { };
        process.BeginOutputReadLine();
        process.BeginErrorReadLine();
        if (!listening.Task.Wait(TimeSpan.FromSeconds(20))) throw new TimeoutException("the server printed no 'listening' line");
        Address = listening.Task.Result;
    }

    public void Dispose()
    {
        // Kill(true) ends the server together with any processes it started.
        if (!process.HasExited) process.Kill(true);
        process.Dispose();
    }
}

/// <summary>A loopback relay to the server at `target` that holds what passes each way for `delay`
/// seconds, as a slow network does; Address is what PHOTON_SERVER takes.</summary>
public sealed class SlowLink : IDisposable
{
    /// <summary>
    /// Port 0 lets the system choose a free port, read back into Address.
    /// </summary>
    readonly TcpListener listener = new(IPAddress.Loopback, 0);
    public readonly string Address;

    public SlowLink(string target, double delay)
    {
        listener.Start();
        Address = "127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
        var (host, port) = (target.Split(':')[0], int.Parse(target.Split(':')[1]));
        new Thread(() =>
        {
            try
            {
                while (true)
                {
                    // When Dispose stops the listener, AcceptTcpClient throws and the catch ends
                    // the loop.
                    var client = listener.AcceptTcpClient();
                    var server = new TcpClient(host, port);
                    Relay(client, server, delay);
                    Relay(server, client, delay);
                }
            }
            catch (Exception) { }
        }) { IsBackground = true }.Start();
    }

    static void Relay(TcpClient from, TcpClient to, double delay)
    {
        var held = new BlockingCollection<(DateTime due, byte[] data)>();
        new Thread(() =>
        {
            var buffer = new byte[65536];
            // buffer[..n] copies the bytes read, since the buffer is reused by the next Read.
            try { for (int n; (n = from.GetStream().Read(buffer)) > 0;) held.Add((DateTime.UtcNow.AddSeconds(delay), buffer[..n])); }
            catch (Exception) { }
            // Marks the end of input, so the writer finishes once the held chunks are sent.
            held.CompleteAdding();
        }) { IsBackground = true }.Start();
        new Thread(() =>
        {
            try
            {
                foreach (var (due, data) in held.GetConsumingEnumerable())
                {
                    // A chunk read at t with a delay of 0.5 is written at t + 0.5, or later if
                    // earlier chunks were late.
                    var wait = due - DateTime.UtcNow;
                    if (wait > TimeSpan.Zero) Thread.Sleep(wait);
                    to.GetStream().Write(data);
                }
            }
            catch (Exception) { }
            // Closing the other side passes the end of the stream on to the peer.
            to.Close();
        }) { IsBackground = true }.Start();
    }

    public void Dispose() => listener.Stop();
}

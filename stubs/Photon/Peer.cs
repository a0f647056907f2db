// Stand-in for the networking client library's transport (the peer): one TCP connection to the relay
// server at the address in PHOTON_SERVER (default 127.0.0.1:5055). It connects on a background
// thread, retrying quietly while no server answers, and reads frames into a queue that the owner
// dispatches on the main thread. An empty frame in the queue means the connection was lost.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace PhotonWire
{
    internal sealed class Peer
    {
        public static readonly Stopwatch Clock = Stopwatch.StartNew();
        public static readonly byte[] Lost = new byte[0];

        readonly Func<byte[]> hello;
        readonly Action<Peer, byte[]> onFrame;
        readonly ConcurrentQueue<byte[]> incoming = new ConcurrentQueue<byte[]>();
        readonly object sendLock = new object();
        TcpClient tcp;
        Stream stream;
        volatile bool closed;

        /// <summary>Local clock (ms) when the greeting was sent.</summary>
        public double HelloSentMs { get; private set; }

        /// <param name="hello">the greeting, made when the connection opens</param>
        /// <param name="onFrame">called on the reader thread for each frame before it is queued (time sync)</param>
        public Peer(Func<byte[]> hello, Action<Peer, byte[]> onFrame = null)
        {
            this.hello = hello;
            this.onFrame = onFrame;
            new Thread(Run) { IsBackground = true, Name = "network peer" }.Start();
        }

        public bool IsConnected { get { lock (sendLock) return stream != null; } }

        public bool TryDequeue(out byte[] frame) => incoming.TryDequeue(out frame);

        void Run()
        {
            Wire.TryParse(Wire.ConfiguredAddress(), out IPEndPoint endPoint);
            while (!closed)
            {
                var client = new TcpClient();
                try
                {
                    if (endPoint == null) throw new SocketException();
                    client.Connect(endPoint);
                }
                catch (Exception)
                {
                    client.Dispose();
                    for (int i = 0; i < 10 && !closed; i++) Thread.Sleep(100);
                    continue;
                }
                client.NoDelay = true;
                lock (sendLock)
                {
                    if (closed) { client.Dispose(); return; }
                    tcp = client;
                    stream = client.GetStream();
                }
                try
                {
                    HelloSentMs = Clock.Elapsed.TotalMilliseconds;
                    lock (sendLock) Wire.WriteFrame(stream, hello());
                    byte[] frame;
                    while ((frame = Wire.ReadFrame(client.GetStream())) != null)
                    {
                        onFrame?.Invoke(this, frame);
                        incoming.Enqueue(frame);
                    }
                }
                catch (Exception) { }
                lock (sendLock) { stream = null; tcp = null; }
                client.Dispose();
                if (!closed) incoming.Enqueue(Lost);
                return;
            }
        }

        public bool Send(byte[] frame)
        {
            lock (sendLock)
            {
                if (stream == null) return false;
                try { Wire.WriteFrame(stream, frame); return true; }
                catch (Exception) { tcp?.Close(); return false; }
            }
        }

        public void Close()
        {
            closed = true;
            lock (sendLock) { tcp?.Close(); }
        }
    }
}

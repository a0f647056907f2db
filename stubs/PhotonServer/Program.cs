// Stand-in for the networking service's servers (master, lobby, game and chat servers in one): a
// small room and chat relay on loopback. Start: `dotnet run --project stubs/PhotonServer -- [host:port]`
// (or set PHOTON_SERVER; default 127.0.0.1:5055; port 0 picks a free port). The first stdout line is
// `listening HOST:PORT`.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PhotonWire;

namespace PhotonServer
{
    internal static class Program
    {
        static int Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : Wire.ConfiguredAddress();
            if (!Wire.TryParse(address, out IPEndPoint endPoint))
            {
                Console.Error.WriteLine("bad address '" + address + "', expected host:port");
                return 2;
            }
            var server = new RelayServer();
            try { server.Start(endPoint); }
            catch (SocketException e)
            {
                Console.Error.WriteLine("cannot listen on " + endPoint + ": " + e.Message);
                return 1;
            }
            Console.WriteLine("listening " + server.EndPoint);
            Console.Out.Flush();
            server.Run();
            return 0;
        }
    }

    internal sealed class Conn
    {
        public int Id;
        public TcpClient Tcp;
        public Stream Stream;
        readonly object sendLock = new object();
        public volatile bool Alive = true;

        public bool Welcomed, IsChat;
        public string Nick = "", UserId = "";
        public Room Room;
        public int Actor;
        public Dictionary<object, object> Props = new Dictionary<object, object>();
        public bool InLobby;
        public HashSet<string> Channels = new HashSet<string>();

        public void Send(byte[] frame)
        {
            if (!Alive) return;
            try { lock (sendLock) Wire.WriteFrame(Stream, frame); }
            catch (Exception) { Alive = false; try { Tcp.Close(); } catch (Exception) { } }
        }
    }

    internal sealed class Room
    {
        public string Name;
        public int MaxPlayers;          // 0: no limit
        public bool Open = true, Visible = true, Listed;
        public Dictionary<object, object> Props = new Dictionary<object, object>();
        public string[] LobbyKeys = new string[0];
        public SortedDictionary<int, Conn> Actors = new SortedDictionary<int, Conn>();
        public int NextActor = 1, Master;
        public List<Cached> Cache = new List<Cached>();
        public bool Full => MaxPlayers > 0 && Actors.Count >= MaxPlayers;
    }

    /// <summary>An event kept for players who join later (instantiations, buffered calls).</summary>
    internal sealed class Cached
    {
        public int Sender, Code;
        public int[] Views;
        public byte[] Payload;
    }

    internal sealed class RelayServer
    {
        TcpListener listener;
        readonly BlockingCollection<(Conn conn, byte[] frame)> inbox = new BlockingCollection<(Conn, byte[])>();
        readonly Codec codec = new Codec();
        readonly Stopwatch clock = Stopwatch.StartNew();
        readonly List<Conn> conns = new List<Conn>();
        readonly Dictionary<string, Room> rooms = new Dictionary<string, Room>();
        readonly Dictionary<string, HashSet<Conn>> channels = new Dictionary<string, HashSet<Conn>>();
        int nextConnId = 1, lastPlayerCount = -1;

        public IPEndPoint EndPoint => (IPEndPoint)listener.LocalEndpoint;

        public void Start(IPEndPoint endPoint)
        {
            listener = new TcpListener(endPoint);
            listener.Start();
            new Thread(AcceptLoop) { IsBackground = true, Name = "accept" }.Start();
        }

        void AcceptLoop()
        {
            while (true)
            {
                TcpClient tcp;
                try { tcp = listener.AcceptTcpClient(); }
                catch (Exception) { return; }
                tcp.NoDelay = true;
                var conn = new Conn { Tcp = tcp, Stream = tcp.GetStream() };
                new Thread(() => ReadLoop(conn)) { IsBackground = true, Name = "client" }.Start();
            }
        }

        void ReadLoop(Conn conn)
        {
            try
            {
                byte[] frame;
                while ((frame = Wire.ReadFrame(conn.Stream)) != null) inbox.Add((conn, frame));
            }
            catch (Exception) { }
            inbox.Add((conn, null));
        }

        /// <summary>Handles every message on one thread, in arrival order.</summary>
        public void Run()
        {
            foreach (var (conn, frame) in inbox.GetConsumingEnumerable())
            {
                try
                {
                    if (frame == null) Drop(conn);
                    else if (conn.Alive) Handle(conn, frame);
                }
                catch (Exception e)
                {
                    Console.Error.WriteLine("client " + conn.Id + ": " + e.Message);
                    conn.Alive = false;
                    try { conn.Tcp.Close(); } catch (Exception) { }
                }
            }
        }

        double Now => clock.Elapsed.TotalMilliseconds;

        /// <summary>
        /// One process plays master, game and chat server at once: the first Hello frame fixes a
        /// connection's chat or game role for its lifetime, and no client is ever redirected,
        /// unlike the service, which moves a client between separate servers.
        /// </summary>
        void Handle(Conn c, byte[] frame)
        {
            object[] f = codec.Decode(frame, out Op op);
            if (op == Op.Hello) { Hello(c, (int)f[0], f[1] as string); return; }
            if (!c.Welcomed) return;
            switch (op)
            {
                case Op.JoinLobby: if (!c.IsChat) JoinLobby(c); break;
                case Op.CreateRoom: if (!c.IsChat) CreateRoom(c, f[0] as string, (int)f[1], Table(f[2]), f[3] as string[], f[4] as string, Table(f[5])); break;
                case Op.JoinRoom: if (!c.IsChat) JoinRoom(c, f[0] as string, f[1] as string, Table(f[2])); break;
                case Op.LeaveRoom: if (c.Room != null) { RemoveActor(c); c.Send(codec.Encode(Op.Left)); SendStats(); } break;
                case Op.SetRoomProps: if (c.Room != null) SetRoomProps(c.Room, Table(f[0])); break;
                case Op.SetPlayerProps: if (c.Room != null) SetPlayerProps(c.Room, (int)f[0], Table(f[1])); break;
                case Op.SetNick:
                    c.Nick = f[0] as string ?? "";
                    if (c.Room != null) ToRoom(c.Room, codec.Encode(Op.PlayerNick, c.Actor, c.Nick));
                    break;
                case Op.RaiseEvent: if (c.Room != null) RaiseEvent(c, (int)f[0], (int)f[1], (int)f[2], f[3] as int[], f[4] as byte[]); break;
                case Op.Subscribe: if (c.IsChat) Subscribe(c, f[0] as string[]); break;
                case Op.Unsubscribe: if (c.IsChat) Unsubscribe(c, f[0] as string[]); break;
                case Op.Publish: if (c.IsChat) Publish(c, f[0] as string, f[1]); break;
            }
        }

        static Dictionary<object, object> Table(object o) => o as Dictionary<object, object> ?? new Dictionary<object, object>();

        void Hello(Conn c, int kind, string name)
        {
            if (c.Welcomed) return;
            c.Id = nextConnId++;
            c.Welcomed = true;
            c.IsChat = kind == 1;
            conns.Add(c);
            if (c.IsChat)
            {
                c.UserId = string.IsNullOrEmpty(name) ? "user" + c.Id : name;
                c.Send(codec.Encode(Op.ChatWelcome, c.UserId));
                Console.WriteLine($"chat client {c.Id} connected as {c.UserId}");
                return;
            }
            c.Nick = name ?? "";
            c.Send(codec.Encode(Op.Welcome, Now, PlayerCount()));
            Console.WriteLine($"client {c.Id} connected ({c.Nick})");
            SendStats();
        }

        void Drop(Conn c)
        {
            c.Alive = false;
            try { c.Tcp.Close(); } catch (Exception) { }
            if (!conns.Remove(c)) return;
            if (c.Room != null) RemoveActor(c);
            c.InLobby = false;
            foreach (string ch in c.Channels)
                if (channels.TryGetValue(ch, out var subs)) { subs.Remove(c); if (subs.Count == 0) channels.Remove(ch); }
            Console.WriteLine((c.IsChat ? "chat client " : "client ") + c.Id + " disconnected");
            if (!c.IsChat) SendStats();
        }

        int PlayerCount() => conns.Count(x => !x.IsChat && x.Alive);

        void SendStats()
        {
            int n = PlayerCount();
            if (n == lastPlayerCount) return;
            lastPlayerCount = n;
            byte[] frame = codec.Encode(Op.Stats, n);
            foreach (Conn c in conns) if (!c.IsChat) c.Send(frame);
        }

        // ---- lobby ----

        void JoinLobby(Conn c)
        {
            if (c.Room != null) return;
            c.InLobby = true;
            c.Send(codec.Encode(Op.LobbyJoined));
            object[] entries = rooms.Values.Where(r => r.Listed).Select(r => Entry(r, false)).ToArray();
            c.Send(codec.Encode(Op.RoomList, true, entries));
        }

        object Entry(Room r, bool removed)
        {
            var props = new Dictionary<object, object>();
            foreach (string k in r.LobbyKeys)
                if (r.Props.TryGetValue(k, out object v)) props[k] = v;
            return new object[] { r.Name, r.Actors.Count, r.MaxPlayers, props, removed };
        }

        /// <summary>Tells lobby members about a room whose listing changed (removed when gone, closed, hidden or full).</summary>
        void UpdateListing(Room r, bool gone = false)
        {
            bool listed = !gone && r.Open && r.Visible && !r.Full;
            if (!listed && !r.Listed) return;
            r.Listed = listed;
            byte[] frame = codec.Encode(Op.RoomList, false, new object[] { Entry(r, !listed) });
            foreach (Conn c in conns) if (c.InLobby) c.Send(frame);
        }

        // ---- rooms ----

        void CreateRoom(Conn c, string name, int maxPlayers, Dictionary<object, object> props, string[] lobbyKeys, string nick, Dictionary<object, object> playerProps)
        {
            if (c.Room != null) return;
            if (string.IsNullOrEmpty(name)) name = Guid.NewGuid().ToString();
            if (rooms.ContainsKey(name))
            {
                c.Send(codec.Encode(Op.JoinFailed, true, (int)Wire.GameIdAlreadyExists, "A game with the specified id already exist."));
                return;
            }
            var room = new Room { Name = name, MaxPlayers = Math.Max(0, maxPlayers), LobbyKeys = lobbyKeys ?? new string[0] };
            Merge(room.Props, props);
            rooms[name] = room;
            Console.WriteLine($"room '{name}' created by client {c.Id}");
            AddActor(room, c, nick, playerProps);
        }

        void JoinRoom(Conn c, string name, string nick, Dictionary<object, object> playerProps)
        {
            if (c.Room != null) return;
            if (name == null || !rooms.TryGetValue(name, out Room room))
                c.Send(codec.Encode(Op.JoinFailed, false, (int)Wire.GameDoesNotExist, "Game does not exist"));
            else if (!room.Open)
                c.Send(codec.Encode(Op.JoinFailed, false, (int)Wire.GameClosed, "Game closed"));
            else if (room.Full)
                c.Send(codec.Encode(Op.JoinFailed, false, (int)Wire.GameFull, "Game full"));
            else
                AddActor(room, c, nick, playerProps);
        }

        void AddActor(Room room, Conn c, string nick, Dictionary<object, object> playerProps)
        {
            c.InLobby = false;
            c.Room = room;
            c.Actor = room.NextActor++;
            if (nick != null) c.Nick = nick;
            c.Props = new Dictionary<object, object>();
            Merge(c.Props, playerProps);
            room.Actors[c.Actor] = c;
            if (room.Master == 0) room.Master = c.Actor;

            object[] players = room.Actors.Values.Select(a => (object)new object[] { a.Actor, a.Nick, a.Props }).ToArray();
            c.Send(codec.Encode(Op.Joined, room.Name, room.MaxPlayers, room.Props, c.Actor, room.Master, players));
            foreach (Cached e in room.Cache) c.Send(codec.Encode(Op.Event, e.Sender, e.Code, e.Payload));
            byte[] joined = codec.Encode(Op.PlayerJoined, c.Actor, c.Nick, c.Props);
            foreach (Conn o in room.Actors.Values) if (o != c) o.Send(joined);
            UpdateListing(room);
        }

        void RemoveActor(Conn c)
        {
            Room room = c.Room;
            int actor = c.Actor;
            room.Actors.Remove(actor);
            c.Room = null;
            c.Actor = 0;
            // The leaver's cached events and the buffered calls on its objects go with it.
            room.Cache.RemoveAll(e => e.Sender == actor || (e.Views != null && e.Views.Any(v => v / 1000 == actor)));
            if (room.Actors.Count == 0)
            {
                rooms.Remove(room.Name);
                Console.WriteLine($"room '{room.Name}' closed");
                UpdateListing(room, gone: true);
                return;
            }
            if (room.Master == actor) room.Master = room.Actors.Keys.First();
            ToRoom(room, codec.Encode(Op.PlayerLeft, actor, room.Master));
            UpdateListing(room);
        }

        /// <summary>
        /// Changes apply unconditionally in arrival order, here and for player properties: there is
        /// no check of expected values as the service's set-properties operation can make, so
        /// concurrent writers simply overwrite each other.
        /// </summary>
        void SetRoomProps(Room room, Dictionary<object, object> changed)
        {
            // Well-known keys of the service: 253 open, 254 visible.
            if (changed.TryGetValue((byte)253, out object open) && open is bool o) room.Open = o;
            if (changed.TryGetValue((byte)254, out object visible) && visible is bool v) room.Visible = v;
            var custom = new Dictionary<object, object>();
            foreach (var kv in changed) if (kv.Key is string) custom[kv.Key] = kv.Value;
            Merge(room.Props, custom);
            if (custom.Count > 0) ToRoom(room, codec.Encode(Op.RoomProps, custom));
            UpdateListing(room);
        }

        void SetPlayerProps(Room room, int actor, Dictionary<object, object> changed)
        {
            if (!room.Actors.TryGetValue(actor, out Conn target)) return;
            var custom = new Dictionary<object, object>();
            foreach (var kv in changed) if (kv.Key is string) custom[kv.Key] = kv.Value;
            Merge(target.Props, custom);
            if (custom.Count > 0) ToRoom(room, codec.Encode(Op.PlayerProps, actor, custom));
        }

        /// <summary>Merges string-keyed properties; a null value removes the key.</summary>
        static void Merge(Dictionary<object, object> into, Dictionary<object, object> changed)
        {
            foreach (var kv in changed)
            {
                if (!(kv.Key is string)) continue;
                if (kv.Value == null) into.Remove(kv.Key);
                else into[kv.Key] = kv.Value;
            }
        }

        void ToRoom(Room room, byte[] frame)
        {
            foreach (Conn c in room.Actors.Values) c.Send(frame);
        }

        void RaiseEvent(Conn c, int code, int receivers, int cacheOp, int[] views, byte[] payload)
        {
            Room room = c.Room;
            if (cacheOp == Wire.CacheRemoveViews && views != null)
                room.Cache.RemoveAll(e => e.Views != null && e.Views.Any(v => Array.IndexOf(views, v) >= 0));
            else if (cacheOp == Wire.CacheAdd)
                room.Cache.Add(new Cached { Sender = c.Actor, Code = code, Views = views, Payload = payload });
            byte[] frame = codec.Encode(Op.Event, c.Actor, code, payload);
            foreach (Conn o in room.Actors.Values)
            {
                // Only the service's three receiver groups are honoured; interest groups and lists
                // of target actors have no counterpart, and any other receivers value reaches
                // nobody.
                bool send = receivers == Wire.ToAll || (receivers == Wire.ToOthers && o != c) || (receivers == Wire.ToMaster && o.Actor == room.Master);
                if (send) o.Send(frame);
            }
        }

        // ---- chat ----

        void Subscribe(Conn c, string[] names)
        {
            names = names ?? new string[0];
            foreach (string ch in names)
            {
                if (!channels.TryGetValue(ch, out var subs)) channels[ch] = subs = new HashSet<Conn>();
                subs.Add(c);
                c.Channels.Add(ch);
            }
            c.Send(codec.Encode(Op.Subscribed, names, names.Select(n => (object)true).ToArray()));
        }

        void Unsubscribe(Conn c, string[] names)
        {
            names = names ?? new string[0];
            foreach (string ch in names)
            {
                c.Channels.Remove(ch);
                if (channels.TryGetValue(ch, out var subs)) { subs.Remove(c); if (subs.Count == 0) channels.Remove(ch); }
            }
            c.Send(codec.Encode(Op.Unsubscribed, (object)names));
        }

        void Publish(Conn c, string channel, object message)
        {
            if (channel == null || !channels.TryGetValue(channel, out var subs)) return;
            byte[] frame = codec.Encode(Op.ChatMessage, channel, c.UserId, message);
            foreach (Conn s in subs) s.Send(frame);
        }
    }
}

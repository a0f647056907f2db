// Stand-in for the networking client library's main entry point (Photon.Pun.PhotonNetwork): connects
// to the relay server (stubs/PhotonServer) at the address in PHOTON_SERVER (default 127.0.0.1:5055),
// lobby and room list, create/join/leave rooms, properties, RPCs, network instantiation and destroy,
// server time, scene sync. Messages are read on a background thread and dispatched on the main
// thread by a hidden PhotonHandler object (kept across scene loads), as in the real library.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Photon.Realtime;
using PhotonWire;
using UnityEngine;
using UnityEngine.SceneManagement;
using Hashtable = ExitGames.Client.Photon.Hashtable;
using Object = UnityEngine.Object;

namespace Photon.Pun
{
    /// <summary>
    /// Unlike Photon's PhotonNetwork, this stub has no Disconnect, OfflineMode, SendRate, public
    /// RaiseEvent, LoadLevel by scene name or Destroy by GameObject.
    /// </summary>
    public static class PhotonNetwork
    {
        enum State { Disconnected, Connecting, ConnectedToMaster, JoiningLobby, JoinedLobby, Joining, Joined, Leaving }

        /// <summary>Room property holding the master's loaded scene (build index).</summary>
        const string CurrentSceneProperty = "curScn";

        static State state;
        static State stateBeforeJoin;
        static bool creatingRoom;
        static Peer peer;
        static readonly ClientCodec codec = new ClientCodec();
        static readonly object timeLock = new object();
        static double timeOffsetMs;
        static PhotonHandler handler;
        static bool autoSyncScene;
        static int loadingLevel = -1;
        static double backToMasterAt;
        static int lastViewSubId;
        static readonly List<MonoBehaviourPunCallbacks> targets = new List<MonoBehaviourPunCallbacks>();
        static readonly Dictionary<int, PhotonView> views = new Dictionary<int, PhotonView>();
        static readonly List<(GameObject go, int owner)> spawned = new List<(GameObject, int)>();
        static readonly Dictionary<(Type, string), MethodInfo> rpcMethods = new Dictionary<(Type, string), MethodInfo>();

        public static Player LocalPlayer { get; } = new Player(-1, true);

        public static string NickName
        {
            get { return LocalPlayer.NickName; }
            set { LocalPlayer.NickName = value; }
        }

        public static Room CurrentRoom { get; private set; }
        public static bool IsConnected => state != State.Disconnected;
        public static bool InRoom => state == State.Joined;
        public static bool InLobby => state == State.JoinedLobby;
        public static bool IsMasterClient => CurrentRoom != null && CurrentRoom.MasterClientId == LocalPlayer.ActorNumber;
        public static Player MasterClient => CurrentRoom?.GetPlayer(CurrentRoom.MasterClientId);

        /// <summary>Players connected to the server, in rooms or not.</summary>
        public static int CountOfPlayers { get; private set; }

        /// <summary>The server's clock in seconds, the same on every connected client.</summary>
        public static double Time
        {
            // The offset is set once, from the welcome, and Time is computed afresh on every read
            // with no wrap-around; the real Time is cached per frame and wraps as an unsigned
            // millisecond server timestamp.
            get { lock (timeLock) return (Peer.Clock.Elapsed.TotalMilliseconds + timeOffsetMs) / 1000.0; }
        }

        /// <summary>When set, clients load the level the master client loads with LoadLevel.</summary>
        public static bool AutomaticallySyncScene
        {
            get { return autoSyncScene; }
            set
            {
                autoSyncScene = value;
                if (value && InRoom) LoadLevelIfSynced();
            }
        }

        // ---------------- connection ----------------

        /// <summary>Connects to the server; with no server it keeps trying quietly.</summary>
        public static bool ConnectUsingSettings()
        {
            if (state != State.Disconnected)
            {
                Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while in state 'Disconnected'. Current state: " + state);
                return false;
            }
            EnsureHandler();
            state = State.Connecting;
            // With no server, this keeps retrying and never fails, whereas the real client gives
            // up and calls OnDisconnected with a connect-failure cause. No PhotonServerSettings,
            // AppId or region are read.
            peer = new Peer(() => codec.Encode(Op.Hello, 0, LocalPlayer.NickName), SyncTime);
            return true;
        }

        /// <summary>Reader thread: the welcome carries the server clock; half the round trip is added.</summary>
        static void SyncTime(Peer from, byte[] frame)
        {
            if (frame.Length == 0 || frame[0] != (byte)Op.Welcome) return;
            double serverMs = (double)new Codec().Decode(frame, out _)[0];
            double now = Peer.Clock.Elapsed.TotalMilliseconds;
            lock (timeLock) timeOffsetMs = serverMs + (now - from.HelloSentMs) / 2 - now;
        }

        static void EnsureHandler()
        {
            if (handler != null) return;
            var go = new GameObject("PhotonMono");
            Object.DontDestroyOnLoad(go);
            handler = go.AddComponent<PhotonHandler>();
        }

        static bool Send(Op op, params object[] fields)
        {
            if (peer == null) return false;
            byte[] frame;
            try { frame = codec.Encode(op, fields); }
            catch (ArgumentException e) { Debug.LogError("Operation " + op + " failed: " + e.Message); return false; }
            return peer.Send(frame);
        }

        // ---------------- lobby and rooms ----------------

        public static bool JoinLobby()
        {
            if (state != State.ConnectedToMaster && state != State.JoinedLobby)
            {
                Debug.LogError("JoinLobby() failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnConnectedToMaster. State: " + state);
                return false;
            }
            state = State.JoiningLobby;
            return Send(Op.JoinLobby);
        }

        public static bool CreateRoom(string roomName, RoomOptions roomOptions = null)
        {
            if (!ReadyForMatchmaking("CreateRoom")) return false;
            roomOptions = roomOptions ?? new RoomOptions();
            // Only MaxPlayers and the two custom-property settings of RoomOptions reach the
            // server; the real client also sends options such as IsVisible, IsOpen and PlayerTtl.
            // It also accepts a lobby and expected users, which this stub does not.
            return StartJoin(true, Op.CreateRoom, roomName ?? "", roomOptions.MaxPlayers, Props.StringKeys(roomOptions.CustomRoomProperties),
                roomOptions.CustomRoomPropertiesForLobby ?? new string[0], LocalPlayer.NickName, LocalPlayer.CustomProperties);
        }

        public static bool JoinRoom(string roomName)
        {
            if (!ReadyForMatchmaking("JoinRoom")) return false;
            if (string.IsNullOrEmpty(roomName))
            {
                Debug.LogError("JoinRoom failed. A roomname is required. If you don't know one, how will you join?");
                return false;
            }
            return StartJoin(false, Op.JoinRoom, roomName, LocalPlayer.NickName, LocalPlayer.CustomProperties);
        }

        static bool ReadyForMatchmaking(string what)
        {
            if (state == State.ConnectedToMaster || state == State.JoinedLobby) return true;
            Debug.LogError(what + " failed. Client is not on Master Server or not yet ready to call operations. Wait for callback: OnJoinedLobby or OnConnectedToMaster. State: " + state);
            return false;
        }

        static bool StartJoin(bool create, Op op, params object[] fields)
        {
            stateBeforeJoin = state;
            state = State.Joining;
            creatingRoom = create;
            if (Send(op, fields)) return true;
            state = stateBeforeJoin;
            return false;
        }

        public static bool LeaveRoom()
        {
            if (state != State.Joined)
            {
                Debug.LogWarning("PhotonNetwork.CurrentRoom is null. You don't have to call LeaveRoom() when you're not in one. State: " + state);
                return false;
            }
            // There is no becomeInactive argument, so a player who leaves is always gone; the real
            // LeaveRoom can keep the player inactive in a room with a PlayerTtl.
            state = State.Leaving;
            return Send(Op.LeaveRoom);
        }

        internal static bool SendRoomProperties(Room room, Hashtable changed)
        {
            if (room != CurrentRoom || state != State.Joined) return false;
            return Send(Op.SetRoomProps, changed);
        }

        internal static bool SendPlayerProperties(Player player, Hashtable changed)
        {
            if (CurrentRoom == null || player.RoomReference != CurrentRoom || state != State.Joined) return true;
            return Send(Op.SetPlayerProps, player.ActorNumber, changed);
        }

        internal static void SendNickName(string name)
        {
            if (state != State.Disconnected && state != State.Connecting) Send(Op.SetNick, name);
        }

        // ---------------- scenes ----------------

        /// <summary>Loads a scene; pauses the dispatch of network messages until it is loaded. The master
        /// client, with AutomaticallySyncScene, publishes it so the other clients follow.</summary>
        public static void LoadLevel(int levelNumber)
        {
            EnsureHandler();
            if (AutomaticallySyncScene) SetLevelInPropsIfSynced(levelNumber);
            loadingLevel = levelNumber;
            // The scene is loaded with the synchronous LoadScene; the real LoadLevel starts
            // LoadSceneAsync and pauses dispatch through IsMessageQueueRunning, which this stub
            // does not expose.
            try { SceneManager.LoadScene(levelNumber); }
            catch (Exception) { loadingLevel = -1; throw; }
        }

        static void SetLevelInPropsIfSynced(int level)
        {
            if (!AutomaticallySyncScene || !IsMasterClient || state != State.Joined) return;
            if (CurrentRoom.CustomProperties[CurrentSceneProperty] is int current && current == level) return;
            Send(Op.SetRoomProps, new Hashtable { { CurrentSceneProperty, level } });
        }

        static void LoadLevelIfSynced()
        {
            if (!AutomaticallySyncScene || IsMasterClient || CurrentRoom == null) return;
            if (!(CurrentRoom.CustomProperties[CurrentSceneProperty] is int level)) return;
            if (loadingLevel >= 0 ? loadingLevel != level : SceneManager.GetActiveScene().buildIndex != level) LoadLevel(level);
        }

        /// <summary>From the handler's sceneLoaded: resumes dispatch after LoadLevel; a scene the master
        /// loaded some other way is published too.</summary>
        internal static void NewSceneLoaded(Scene scene)
        {
            if (loadingLevel >= 0) loadingLevel = -1;
            else SetLevelInPropsIfSynced(scene.buildIndex);
        }

        // ---------------- dispatch ----------------

        /// <summary>Handles the queued messages (main thread); stops while a level loads.</summary>
        internal static void Dispatch()
        {
            if (backToMasterAt > 0 && Peer.Clock.Elapsed.TotalSeconds >= backToMasterAt)
            {
                backToMasterAt = 0;
                if (state == State.Connecting) { state = State.ConnectedToMaster; Call(t => t.OnConnectedToMaster()); }
            }
            while (loadingLevel < 0 && peer != null && peer.TryDequeue(out byte[] frame))
            {
                if (frame.Length == 0) { ConnectionLost(); return; }
                try
                {
                    object[] f = codec.Decode(frame, out Op op);
                    if (op == Op.Joined) Joined(frame);
                    else Handle(op, f);
                }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        static void Handle(Op op, object[] f)
        {
            switch (op)
            {
                case Op.Welcome:
                    CountOfPlayers = (int)f[1];
                    state = State.ConnectedToMaster;
                    Call(t => t.OnConnectedToMaster());
                    break;
                case Op.Stats:
                    CountOfPlayers = (int)f[0];
                    break;
                case Op.LobbyJoined:
                    state = State.JoinedLobby;
                    Call(t => t.OnJoinedLobby());
                    break;
                case Op.RoomList:
                    // The lobby's updates go on while a join from it waits for its answer.
                    if (state != State.JoinedLobby && state != State.Joining) break;
                    List<RoomInfo> list = ((object[])f[1]).Select(e => ToRoomInfo((object[])e)).ToList();
                    Call(t => t.OnRoomListUpdate(list));
                    break;
                case Op.JoinFailed:
                    state = stateBeforeJoin;
                    short code = (short)(int)f[1];
                    string message = (string)f[2];
                    if ((bool)f[0]) Call(t => t.OnCreateRoomFailed(code, message));
                    else Call(t => t.OnJoinRoomFailed(code, message));
                    break;
                case Op.Left:
                    LeftRoomCleanup();
                    // Back on the master server (OnConnectedToMaster) a moment later, as after the
                    // real client's switch from the game server.
                    state = State.Connecting;
                    backToMasterAt = Peer.Clock.Elapsed.TotalSeconds + 1;
                    Call(t => t.OnLeftRoom());
                    break;
                case Op.PlayerJoined:
                {
                    if (CurrentRoom == null) break;
                    Player p = AddPlayer(CurrentRoom, (int)f[0], (string)f[1], (Hashtable)f[2]);
                    Call(t => t.OnPlayerEnteredRoom(p));
                    break;
                }
                case Op.PlayerLeft:
                {
                    Room room = CurrentRoom;
                    if (room == null) break;
                    int actor = (int)f[0], master = (int)f[1];
                    Player p = room.GetPlayer(actor);
                    // This stub always removes the leaver's networked objects, while the real
                    // client does so only when the room's AutoCleanUp (CleanupCacheOnLeave) is on,
                    // which is its default.
                    DestroyPlayerObjects(actor);
                    room.Players.Remove(actor);
                    bool switched = room.MasterClientId != master;
                    room.MasterClientId = master;
                    if (p != null) Call(t => t.OnPlayerLeftRoom(p));
                    if (switched) Call(t => t.OnMasterClientSwitched(MasterClient));
                    break;
                }
                case Op.RoomProps:
                {
                    if (CurrentRoom == null) break;
                    var changed = (Hashtable)f[0];
                    Props.Merge(CurrentRoom.CustomProperties, changed);
                    Call(t => t.OnRoomPropertiesUpdate(changed));
                    if (changed.ContainsKey(CurrentSceneProperty)) LoadLevelIfSynced();
                    break;
                }
                case Op.PlayerProps:
                {
                    Player p = CurrentRoom?.GetPlayer((int)f[0]);
                    if (p == null) break;
                    var changed = (Hashtable)f[1];
                    Props.Merge(p.CustomProperties, changed);
                    Call(t => t.OnPlayerPropertiesUpdate(p, changed));
                    break;
                }
                case Op.PlayerNick:
                {
                    Player p = CurrentRoom?.GetPlayer((int)f[0]);
                    if (p == null) break;
                    p.SetNickNameInternal((string)f[1]);
                    var changed = new Hashtable { { (byte)255, p.NickName } };
                    Call(t => t.OnPlayerPropertiesUpdate(p, changed));
                    break;
                }
                case Op.Event:
                    if (CurrentRoom != null) OnEvent((int)f[0], (int)f[1], codec.DecodeValue((byte[])f[2]));
                    break;
            }
        }

        static RoomInfo ToRoomInfo(object[] e)
        {
            var info = new RoomInfo { Name = (string)e[0], playerCount = (int)e[1], MaxPlayers = (int)e[2], RemovedFromList = (bool)e[4] };
            Props.Merge(info.CustomProperties, (Hashtable)e[3]);
            return info;
        }

        static Player AddPlayer(Room room, int actor, string nick, Hashtable props)
        {
            Player p = actor == LocalPlayer.ActorNumber ? LocalPlayer : new Player(actor, false);
            if (!p.IsLocal)
            {
                p.SetNickNameInternal(nick);
                Props.Merge(p.CustomProperties, props);
            }
            p.RoomReference = room;
            room.Players[actor] = p;
            return p;
        }

        static void Joined(byte[] frame)
        {
            object[] f = codec.Decode(frame, out _);
            var room = new Room { Name = (string)f[0], MaxPlayers = (int)f[1] };
            LocalPlayer.ActorNumber = (int)f[3];
            room.MasterClientId = (int)f[4];
            object[] players = (object[])f[5];
            foreach (object[] p in players.Cast<object[]>()) AddPlayer(room, (int)p[0], (string)p[1], new Hashtable());
            // Decoded again now that the players exist, so Player values in the properties resolve.
            CurrentRoom = room;
            f = codec.Decode(frame, out _);
            Props.Merge(room.CustomProperties, (Hashtable)f[2]);
            foreach (object[] p in ((object[])f[5]).Cast<object[]>())
                if ((int)p[0] != LocalPlayer.ActorNumber) Props.Merge(room.Players[(int)p[0]].CustomProperties, (Hashtable)p[2]);
            state = State.Joined;
            lastViewSubId = 0;
            bool created = creatingRoom;
            creatingRoom = false;
            if (created) SetLevelInPropsIfSynced(SceneManager.GetActiveScene().buildIndex);
            Call(t => t.OnJoinedRoom());
            if (!created) LoadLevelIfSynced();
        }

        static void ConnectionLost()
        {
            peer = null;
            bool wasInRoom = CurrentRoom != null;
            if (wasInRoom) LeftRoomCleanup();
            state = State.Disconnected;
            if (wasInRoom) Call(t => t.OnLeftRoom());
            // Every lost connection is reported as DisconnectCause.Exception; the real client
            // reports the actual cause, such as a client or server timeout.
            Call(t => t.OnDisconnected(DisconnectCause.Exception));
        }

        /// <summary>Leaving a room destroys every networked object here (ours and others').</summary>
        static void LeftRoomCleanup()
        {
            // This cleanup is unconditional here; the real client destroys instantiated objects on
            // leaving only when the room's AutoCleanUp is set.
            foreach (var s in spawned.ToList()) DestroyLocal(s.go);
            spawned.Clear();
            if (CurrentRoom != null) foreach (Player p in CurrentRoom.Players.Values) p.RoomReference = null;
            LocalPlayer.RoomReference = null;
            LocalPlayer.ActorNumber = -1;
            CurrentRoom = null;
        }

        static void DestroyPlayerObjects(int actor)
        {
            foreach (var s in spawned.Where(s => s.owner == actor).ToList()) DestroyLocal(s.go);
        }

        /// <summary>Unregisters the object's views at once and destroys it at the end of the frame.</summary>
        static void DestroyLocal(GameObject go)
        {
            spawned.RemoveAll(s => ReferenceEquals(s.go, go));
            if (go == null) return;
            foreach (PhotonView v in go.GetComponentsInChildren<PhotonView>(true))
            {
                v.removedByNetwork = true;
                UnregisterView(v);
            }
            Object.Destroy(go);
        }

        // ---------------- callbacks ----------------

        internal static void AddCallbackTarget(MonoBehaviourPunCallbacks target)
        {
            // Only MonoBehaviourPunCallbacks can register here; the real public AddCallbackTarget
            // takes any object that implements the callback interfaces, such as
            // IMatchmakingCallbacks.
            if (!targets.Any(t => ReferenceEquals(t, target))) targets.Add(target);
        }

        internal static void RemoveCallbackTarget(MonoBehaviourPunCallbacks target)
        {
            targets.RemoveAll(t => ReferenceEquals(t, target));
        }

        /// <summary>Calls every registered target; one that is removed meanwhile is skipped and an
        /// exception is logged without stopping the others.</summary>
        static void Call(Action<MonoBehaviourPunCallbacks> callback)
        {
            foreach (MonoBehaviourPunCallbacks t in targets.ToArray())
            {
                if (t == null || !targets.Any(x => ReferenceEquals(x, t))) continue;
                try { callback(t); }
                catch (Exception e) { Debug.LogException(e); }
            }
        }

        // ---------------- views and RPCs ----------------

        internal static void RegisterView(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out PhotonView old) && !ReferenceEquals(old, view) && old != null)
                Debug.LogWarning("PhotonView ID duplicate found: " + view.ViewID + ". New: " + view + " old: " + old + ". Maybe one wasn't destroyed on scene load?! Check for 'DontDestroyOnLoad'. The new one replaces the old one.");
            views[view.ViewID] = view;
        }

        internal static void UnregisterView(PhotonView view)
        {
            if (views.TryGetValue(view.ViewID, out PhotonView cur) && ReferenceEquals(cur, view)) views.Remove(view.ViewID);
        }

        internal static PhotonView GetPhotonView(int viewId)
        {
            return views.TryGetValue(viewId, out PhotonView v) && v != null ? v : null;
        }

        internal static void RPC(PhotonView view, string methodName, RpcTarget target, object[] parameters)
        {
            if (view == null) return;
            parameters = parameters ?? new object[0];
            if (view.ViewID == 0)
            {
                Debug.LogError("Illegal view ID:0 method: " + methodName + " GO:" + view.gameObject.name);
                return;
            }
            if (state != State.Joined)
            {
                Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all.");
                return;
            }
            byte[] payload;
            try { payload = codec.EncodeValue(new object[] { view.ViewID, methodName, parameters }); }
            catch (ArgumentException e)
            {
                Debug.LogError("RPC \"" + methodName + "\" failed: " + e.Message);
                return;
            }
            int[] ids = { view.ViewID };
            // Only All, Others, AllBuffered and MasterClient are handled; any other target, such
            // as Photon's OthersBuffered or the ViaServer targets, does nothing here, not even
            // locally.
            switch (target)
            {
                case RpcTarget.All:
                    RaiseEvent(Wire.EvRpc, Wire.ToOthers, Wire.CacheNone, ids, payload);
                    ExecuteRpc(view, methodName, parameters);
                    break;
                case RpcTarget.Others:
                    RaiseEvent(Wire.EvRpc, Wire.ToOthers, Wire.CacheNone, ids, payload);
                    break;
                case RpcTarget.AllBuffered:
                    RaiseEvent(Wire.EvRpc, Wire.ToOthers, Wire.CacheAdd, ids, payload);
                    ExecuteRpc(view, methodName, parameters);
                    break;
                case RpcTarget.MasterClient:
                    if (IsMasterClient) ExecuteRpc(view, methodName, parameters);
                    else RaiseEvent(Wire.EvRpc, Wire.ToMaster, Wire.CacheNone, ids, payload);
                    break;
            }
        }

        static void RaiseEvent(int code, int receivers, int cacheOp, int[] viewIds, byte[] payload)
        {
            Send(Op.RaiseEvent, code, receivers, cacheOp, viewIds, payload);
        }

        static void OnEvent(int sender, int code, object data)
        {
            object[] e = (object[])data;
            switch (code)
            {
                case Wire.EvRpc:
                {
                    int id = (int)e[0];
                    string method = (string)e[1];
                    PhotonView view = GetPhotonView(id);
                    if (view == null) Debug.LogWarning("Received RPC \"" + method + "\" for viewID " + id + " but this PhotonView does not exist!");
                    else ExecuteRpc(view, method, (object[])e[2] ?? new object[0]);
                    break;
                }
                case Wire.EvInstantiate:
                {
                    var ids = (int[])e[5];
                    if (ids.Any(id => GetPhotonView(id) != null)) break;
                    GameObject prefab = LoadPrefab((string)e[0]);
                    if (prefab != null) Spawn(prefab, (Vector3)e[1], (Quaternion)e[2], (object[])e[4], ids, sender);
                    break;
                }
                case Wire.EvDestroy:
                {
                    PhotonView view = GetPhotonView(((int[])e[0])[0]);
                    if (view != null) DestroyLocal(view.gameObject);
                    break;
                }
            }
        }

        /// <summary>Invokes the [PunRPC] method of that name on every script of the view's object.</summary>
        static void ExecuteRpc(PhotonView view, string methodName, object[] args)
        {
            bool found = false;
            foreach (MonoBehaviour mb in view.GetComponents<MonoBehaviour>())
            {
                MethodInfo m = FindRpc(mb.GetType(), methodName);
                if (m == null) continue;
                found = true;
                // No PhotonMessageInfo is passed, whereas the real client supplies the sender and
                // timestamp to RPC methods that declare one as their last parameter.
                object[] callArgs = MatchArguments(m, args);
                if (callArgs == null)
                {
                    Debug.LogError("PhotonView with ID " + view.ViewID + " has no (non-overloaded) method \"" + methodName + "\" that takes " + args.Length +
                                   " argument(s): " + string.Join(",", args.Select(a => a == null ? "null" : a.GetType().Name)));
                    continue;
                }
                try { m.Invoke(mb, callArgs); }
                catch (TargetInvocationException e) { Debug.LogException(e.InnerException ?? e); }
            }
            if (!found)
                Debug.LogError("RPC method '" + methodName + "' not found on object with PhotonView " + view.ViewID +
                               ". Implement as non-static. Apply [PunRPC]. Components on children are not found.");
        }

        static MethodInfo FindRpc(Type type, string name)
        {
            if (rpcMethods.TryGetValue((type, name), out MethodInfo m)) return m;
            for (Type t = type; t != null && m == null; t = t.BaseType)
                m = t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                    .FirstOrDefault(x => x.Name == name && x.IsDefined(typeof(PunRPC), true));
            return rpcMethods[(type, name)] = m;
        }

        static object[] MatchArguments(MethodInfo m, object[] args)
        {
            ParameterInfo[] ps = m.GetParameters();
            if (args.Length > ps.Length) return null;
            var result = new object[ps.Length];
            for (int i = 0; i < ps.Length; i++)
            {
                Type pt = ps[i].ParameterType;
                if (i >= args.Length)
                {
                    if (!ps[i].HasDefaultValue) return null;
                    result[i] = ps[i].DefaultValue;
                    continue;
                }
                object a = args[i];
                if (a == null)
                {
                    if (pt.IsValueType && Nullable.GetUnderlyingType(pt) == null) return null;
                }
                else if (!pt.IsInstanceOfType(a))
                {
                    if (pt.IsEnum && a is int n) a = Enum.ToObject(pt, n);
                    else if (pt.IsPrimitive && a is IConvertible) a = Convert.ChangeType(a, pt);
                    else return null;
                }
                result[i] = a;
            }
            return result;
        }

        // ---------------- instantiate and destroy ----------------

        /// <summary>Creates the prefab (from Resources) here and on every client, late joiners included.
        /// The views get ids owned by the local player and the data; Awake sees them.</summary>
        public static GameObject Instantiate(string prefabName, Vector3 position, Quaternion rotation, byte group = 0, object[] data = null)
        {
            if (state != State.Joined)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects when connected to a Game Server (in a room). Failed to instantiate \"" + prefabName + "\". State: " + state);
                return null;
            }
            // The prefab always comes from Resources.Load; the real client goes through
            // PhotonNetwork.PrefabPool, which can be swapped for a custom IPunPrefabPool.
            GameObject prefab = LoadPrefab(prefabName);
            if (prefab == null) return null;
            int count = prefab.GetComponentsInChildren<PhotonView>(true).Length;
            if (count == 0)
            {
                Debug.LogError("PhotonNetwork.Instantiate() can only instantiate objects with a PhotonView component. This prefab does not have one: " + prefabName);
                return null;
            }
            int[] ids = new int[count];
            for (int i = 0; i < count; i++) ids[i] = AllocateViewId();
            byte[] payload;
            try { payload = codec.EncodeValue(new object[] { prefabName, position, rotation, group, data, ids }); }
            catch (ArgumentException e)
            {
                Debug.LogError("PhotonNetwork.Instantiate(\"" + prefabName + "\") failed: " + e.Message);
                return null;
            }
            RaiseEvent(Wire.EvInstantiate, Wire.ToOthers, Wire.CacheAdd, ids, payload);
            return Spawn(prefab, position, rotation, data, ids, LocalPlayer.ActorNumber);
        }

        static int AllocateViewId()
        {
            int owner = LocalPlayer.ActorNumber * 1000;
            for (int tries = 0; tries < 999; tries++)
            {
                lastViewSubId = lastViewSubId % 999 + 1;
                if (GetPhotonView(owner + lastViewSubId) == null) return owner + lastViewSubId;
            }
            throw new InvalidOperationException("AllocateViewID() failed. The player has no view ids left.");
        }

        static GameObject LoadPrefab(string prefabName)
        {
            GameObject prefab = Resources.Load<GameObject>(prefabName);
            if (prefab == null) Debug.LogError("DefaultPool failed to load \"" + prefabName + "\". Make sure it's in a \"Resources\" folder.");
            return prefab;
        }

        /// <summary>Instantiates the prefab inactive, sets up its views, then activates it.</summary>
        static GameObject Spawn(GameObject prefab, Vector3 position, Quaternion rotation, object[] data, int[] ids, int owner)
        {
            bool wasActive = prefab.activeSelf;
            if (wasActive) prefab.SetActive(false);
            GameObject go;
            try { go = Object.Instantiate(prefab, position, rotation); }
            finally { if (wasActive) prefab.SetActive(true); }
            PhotonView[] pvs = go.GetComponentsInChildren<PhotonView>(true);
            for (int i = 0; i < pvs.Length && i < ids.Length; i++)
            {
                pvs[i].sceneViewId = 0;
                pvs[i].ownerActorNr = owner;
                pvs[i].isRuntimeInstantiated = true;
                pvs[i].InstantiationData = data;
                // The interest group passed to Instantiate is sent but never set on the views; the
                // real client assigns it to each view's Group.
                pvs[i].ViewID = ids[i];
            }
            spawned.Add((go, owner));
            if (wasActive) go.SetActive(true);
            return go;
        }

        /// <summary>Destroys a networked object here and on every client (owner or master client only).</summary>
        public static void Destroy(PhotonView targetView)
        {
            if (targetView == null)
            {
                Debug.LogError("Destroy(targetPhotonView) failed, cause targetPhotonView is null.");
                return;
            }
            GameObject go = targetView.gameObject;
            PhotonView[] pvs = go.GetComponentsInChildren<PhotonView>(true);
            PhotonView first = pvs[0];
            if (first.removedByNetwork) return;
            if (!first.isRuntimeInstantiated)
            {
                Debug.LogError("Failed to 'network-remove' GameObject because it is missing a valid InstantiationId on view: " + first + ". Not Destroying GameObject or PhotonViews!");
                return;
            }
            if (state == State.Joined)
            {
                if (!first.IsMine && !IsMasterClient)
                {
                    Debug.LogError("Failed to 'network-remove' GameObject. Client is neither owner nor MasterClient taking over for owner who left: " + first);
                    return;
                }
                int[] ids = pvs.Select(v => v.ViewID).ToArray();
                RaiseEvent(Wire.EvDestroy, Wire.ToOthers, Wire.CacheRemoveViews, ids, codec.EncodeValue(new object[] { ids }));
            }
            DestroyLocal(go);
        }
    }

    /// <summary>The hidden object that dispatches network messages every frame and notices scene loads.</summary>
    public class PhotonHandler : MonoBehaviour
    {
        void OnEnable() { SceneManager.sceneLoaded += OnSceneLoaded; }
        void OnDisable() { SceneManager.sceneLoaded -= OnSceneLoaded; }
        /// <summary>
        /// Dispatch runs from Update here, whereas the real PhotonHandler dispatches from
        /// FixedUpdate or LateUpdate, depending on the time scale.
        /// </summary>
        void Update() { PhotonNetwork.Dispatch(); }
        void OnSceneLoaded(Scene scene, LoadSceneMode mode) { PhotonNetwork.NewSceneLoaded(scene); }
    }

    /// <summary>The wire encoding with the engine's types: vectors, rotations and players (as actor numbers).</summary>
    internal sealed class ClientCodec : Codec
    {
        protected override bool WriteCustom(BinaryWriter w, object v)
        {
            switch (v)
            {
                case Vector3 a: w.Write(TVector3); w.Write(a.x); w.Write(a.y); w.Write(a.z); return true;
                case Quaternion q: w.Write(TQuaternion); w.Write(q.x); w.Write(q.y); w.Write(q.z); w.Write(q.w); return true;
                case Player p: w.Write(TPlayer); w.Write(p.ActorNumber); return true;
            }
            return false;
        }

        protected override object ReadCustom(byte tag, BinaryReader r)
        {
            switch (tag)
            {
                case TVector3: return new Vector3(r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case TQuaternion: return new Quaternion(r.ReadSingle(), r.ReadSingle(), r.ReadSingle(), r.ReadSingle());
                case TPlayer:
                    int actor = r.ReadInt32();
                    return PhotonNetwork.CurrentRoom?.GetPlayer(actor);
            }
            return base.ReadCustom(tag, r);
        }

        protected override Dictionary<object, object> NewTable() => new Hashtable();
    }
}

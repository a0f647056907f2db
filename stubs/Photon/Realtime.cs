// Stand-in for the networking client library's room model (Photon.Realtime): players, rooms as
// listed in the lobby and as joined, room options, the in-room callback interface and disconnect
// causes. Property changes go to the relay server, which merges them and echoes them to the room.
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Pun;

namespace Photon.Realtime
{
    /// <summary>A player in a room. One object per actor per client, so == compares as the scripts expect.</summary>
    public class Player
    {
        string nickName = "";

        internal Player(int actorNumber, bool isLocal)
        {
            ActorNumber = actorNumber;
            IsLocal = isLocal;
        }

        internal Room RoomReference;

        public int ActorNumber { get; internal set; }
        public bool IsLocal { get; }
        public Hashtable CustomProperties { get; internal set; } = new Hashtable();

        public string NickName
        {
            get { return nickName; }
            set
            {
                if (value == nickName) return;
                nickName = value ?? "";
                if (IsLocal) PhotonNetwork.SendNickName(nickName);
            }
        }

        internal void SetNickNameInternal(string name) => nickName = name ?? "";

        public bool IsMasterClient => RoomReference != null && RoomReference.MasterClientId == ActorNumber;

        /// <summary>Merges the string-keyed properties here at once and, in a room, syncs them to everyone
        /// (OnPlayerPropertiesUpdate follows on every client). A null value removes a key.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Hashtable custom = Props.StringKeys(propertiesToSet);
            Props.Merge(CustomProperties, custom);
            if (RoomReference != null) return PhotonNetwork.SendPlayerProperties(this, custom);
            return true;
        }

        public override bool Equals(object obj) => obj is Player p && p.ActorNumber == ActorNumber;
        public override int GetHashCode() => ActorNumber;
        public override string ToString() => "#" + ActorNumber.ToString("00") + " '" + NickName + "'";
    }

    /// <summary>A room as listed in the lobby: its custom properties are the lobby-visible ones.</summary>
    public class RoomInfo
    {
        public bool RemovedFromList { get; internal set; }
        public string Name { get; internal set; }
        public virtual int PlayerCount => playerCount;
        public int MaxPlayers { get; internal set; }
        public Hashtable CustomProperties { get; } = new Hashtable();

        internal int playerCount;

        public override string ToString() => "Room: '" + Name + "' " + PlayerCount + "/" + MaxPlayers + (RemovedFromList ? " removed" : "");
    }

    /// <summary>The room the local client is in.</summary>
    public class Room : RoomInfo
    {
        internal int MasterClientId;

        public Dictionary<int, Player> Players { get; } = new Dictionary<int, Player>();
        public override int PlayerCount => Players.Count;

        /// <summary>Merges the change here at once (so a scene the master loads next reads it) and sends
        /// it to the server; every client (this one included) gets it back through OnRoomPropertiesUpdate.
        /// A null value removes a key.</summary>
        public bool SetCustomProperties(Hashtable propertiesToSet)
        {
            if (propertiesToSet == null || propertiesToSet.Count == 0) return false;
            Hashtable custom = Props.StringKeys(propertiesToSet);
            if (this == PhotonNetwork.CurrentRoom) Props.Merge(CustomProperties, custom);
            return PhotonNetwork.SendRoomProperties(this, custom);
        }

        internal Player GetPlayer(int actorNumber) => Players.TryGetValue(actorNumber, out Player p) ? p : null;
    }

    public class RoomOptions
    {
        public int MaxPlayers;
        public Hashtable CustomRoomProperties;
        public string[] CustomRoomPropertiesForLobby = new string[0];
    }

    public interface IInRoomCallbacks
    {
        void OnPlayerEnteredRoom(Player newPlayer);
        void OnPlayerLeftRoom(Player otherPlayer);
        void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged);
        void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps);
        void OnMasterClientSwitched(Player newMasterClient);
    }

    public enum DisconnectCause
    {
        None,
        Exception
    }

    internal static class Props
    {
        public static Hashtable StringKeys(Hashtable h)
        {
            var r = new Hashtable();
            if (h != null) foreach (var kv in h) if (kv.Key is string) r[kv.Key] = kv.Value;
            return r;
        }

        public static void Merge(Hashtable into, IDictionary<object, object> changed)
        {
            foreach (var kv in changed)
            {
                if (!(kv.Key is string)) continue;
                if (kv.Value == null) into.Remove(kv.Key);
                else into[kv.Key] = kv.Value;
            }
        }
    }
}

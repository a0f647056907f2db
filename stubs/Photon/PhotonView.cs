// Stand-in for the networking client library's networked-object types (Photon.Pun): PhotonView with
// its view id, owner, instantiation data and RPCs by method name, the [PunRPC] attribute, RPC targets
// and MonoBehaviourPunCallbacks (every enabled one gets the network callbacks).
using System;
using System.Collections.Generic;
using ExitGames.Client.Photon;
using Photon.Realtime;
using UnityEngine;

namespace Photon.Pun
{
    public enum RpcTarget
    {
        All,
        Others,
        MasterClient,
        AllBuffered
    }

    /// <summary>Marks a method that PhotonView.RPC may call by name.</summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class PunRPC : Attribute { }

    /// <summary>Identifies an object on the network. Views made by PhotonNetwork.Instantiate get their id
    /// from the creator (actor * 1000 + n); views placed in a scene get theirs from sceneViewId (1..999),
    /// which the scene's author sets, as the editor does, before the object awakes.</summary>
    public class PhotonView : MonoBehaviour
    {
        /// <summary>The id of a view placed in a scene; taken as ViewID when the view awakes.</summary>
        public int sceneViewId;

        int viewId;
        internal int ownerActorNr;
        internal bool isRuntimeInstantiated, removedByNetwork;
        object[] instantiationData;

        /// <summary>Setting it registers the view, so PhotonView.Find and RPCs reach it.</summary>
        public int ViewID
        {
            get { return viewId; }
            set
            {
                if (value == viewId) return;
                if (viewId != 0) PhotonNetwork.UnregisterView(this);
                viewId = value;
                if (viewId != 0) PhotonNetwork.RegisterView(this);
            }
        }

        /// <summary>True on the owner's client; scene views belong to the master client.</summary>
        public bool IsMine => ownerActorNr == 0 ? PhotonNetwork.IsMasterClient : ownerActorNr == PhotonNetwork.LocalPlayer.ActorNumber;

        /// <summary>The player who instantiated this object; null for scene views.</summary>
        public Player Owner => ownerActorNr == 0 ? null : PhotonNetwork.CurrentRoom?.GetPlayer(ownerActorNr);

        public object[] InstantiationData
        {
            get { return instantiationData; }
            set { instantiationData = value; }
        }

        void Awake()
        {
            if (viewId == 0 && sceneViewId != 0) ViewID = sceneViewId;
        }

        void OnDestroy()
        {
            PhotonNetwork.UnregisterView(this);
        }

        /// <summary>Calls the [PunRPC] method of that name on this object's scripts, here and/or on other clients.</summary>
        public void RPC(string methodName, RpcTarget target, params object[] parameters)
        {
            PhotonNetwork.RPC(this, methodName, target, parameters);
        }

        public static PhotonView Find(int viewID) => PhotonNetwork.GetPhotonView(viewID);

        public override string ToString() => "View " + viewId + " on " + (gameObject != null ? gameObject.name : "null") + (ownerActorNr == 0 ? " (scene)" : "");
    }

    /// <summary>Base class of scripts that get the network callbacks; registered while enabled.</summary>
    public class MonoBehaviourPunCallbacks : MonoBehaviour, IInRoomCallbacks
    {
        public virtual void OnEnable() { PhotonNetwork.AddCallbackTarget(this); }
        public virtual void OnDisable() { PhotonNetwork.RemoveCallbackTarget(this); }

        public virtual void OnConnectedToMaster() { }
        public virtual void OnDisconnected(DisconnectCause cause) { }
        public virtual void OnJoinedLobby() { }
        public virtual void OnRoomListUpdate(List<RoomInfo> roomList) { }
        public virtual void OnJoinedRoom() { }
        public virtual void OnCreateRoomFailed(short returnCode, string message) { }
        public virtual void OnJoinRoomFailed(short returnCode, string message) { }
        public virtual void OnLeftRoom() { }
        public virtual void OnPlayerEnteredRoom(Player newPlayer) { }
        public virtual void OnPlayerLeftRoom(Player otherPlayer) { }
        public virtual void OnRoomPropertiesUpdate(Hashtable propertiesThatChanged) { }
        public virtual void OnPlayerPropertiesUpdate(Player targetPlayer, Hashtable changedProps) { }
        public virtual void OnMasterClientSwitched(Player newMasterClient) { }
    }
}

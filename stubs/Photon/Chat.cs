// Stand-in for the networking service's chat client (Photon.Chat): connects to the relay server
// (its own connection), subscribes, unsubscribes and publishes to channels; every subscriber of a
// channel, the sender included, gets each message. Callbacks run inside Service(), as in the real
// library, which the owner calls every frame.
using System;
using System.Linq;
using ExitGames.Client.Photon;
using Photon.Pun;
using PhotonWire;

namespace Photon.Chat
{
    /// <summary>
    /// Only four of Photon Chat's states exist here; the real enum also has name server,
    /// authentication and disconnecting states, which this stub never goes through.
    /// </summary>
    public enum ChatState
    {
        Uninitialized,
        ConnectingToFrontEnd,
        ConnectedToFrontEnd,
        Disconnected
    }

    public class AuthenticationValues
    {
        public string UserId { get; set; }
    }

    /// <summary>
    /// This stub never calls OnPrivateMessage, OnStatusUpdate or the user subscribed and
    /// unsubscribed callbacks, all of which the real client raises.
    /// </summary>
    public interface IChatClientListener
    {
        void DebugReturn(DebugLevel level, string message);
        void OnDisconnected();
        void OnConnected();
        void OnChatStateChange(ChatState state);
        void OnGetMessages(string channelName, string[] senders, object[] messages);
        void OnPrivateMessage(string sender, object message, string channelName);
        void OnSubscribed(string[] channels, bool[] results);
        void OnUnsubscribed(string[] channels);
        void OnStatusUpdate(string user, int status, bool gotMessage, object message);
        void OnUserSubscribed(string channel, string user);
        void OnUserUnsubscribed(string channel, string user);
    }

    public class ChatClient
    {
        static readonly ClientCodec codec = new ClientCodec();
        readonly IChatClientListener listener;
        Peer peer;
        ChatState state = ChatState.Uninitialized;
        bool stateChanged;
        string userId;

        /// <summary>
        /// Nothing in this stub reads ChatRegion; the real client uses it to pick the region's
        /// front end server.
        /// </summary>
        public string ChatRegion { get; set; } = "EU";

        public ChatClient(IChatClientListener listener)
        {
            this.listener = listener;
        }

        bool CanChat => state == ChatState.ConnectedToFrontEnd;

        /// <summary>Starts connecting; with no server it keeps trying quietly.</summary>
        public bool Connect(string appId, string appVersion, AuthenticationValues authValues)
        {
            // appId and appVersion are ignored here, unlike the real client, which authenticates
            // with them on the name server.
            peer?.Close();
            userId = authValues?.UserId;
            peer = new Peer(() => codec.Encode(Op.Hello, 1, userId ?? ""));
            SetState(ChatState.ConnectingToFrontEnd);
            return true;
        }

        void SetState(ChatState s)
        {
            state = s;
            stateChanged = true;
        }

        /// <summary>Dispatches everything received since the last call to the listener.</summary>
        public void Service()
        {
            if (stateChanged) { stateChanged = false; listener.OnChatStateChange(state); }
            if (peer == null) return;
            while (peer != null && peer.TryDequeue(out byte[] frame))
            {
                if (frame.Length == 0)
                {
                    peer = null;
                    state = ChatState.Disconnected;
                    listener.OnChatStateChange(state);
                    listener.OnDisconnected();
                    return;
                }
                object[] f = codec.Decode(frame, out Op op);
                switch (op)
                {
                    case Op.ChatWelcome:
                        userId = f[0] as string;
                        state = ChatState.ConnectedToFrontEnd;
                        stateChanged = false;
                        listener.OnChatStateChange(state);
                        listener.OnConnected();
                        break;
                    case Op.Subscribed:
                        listener.OnSubscribed((string[])f[0], ((object[])f[1]).Select(x => (bool)x).ToArray());
                        break;
                    case Op.Unsubscribed:
                        listener.OnUnsubscribed((string[])f[0]);
                        break;
                    case Op.ChatMessage:
                        listener.OnGetMessages((string)f[0], new[] { (string)f[1] }, new[] { f[2] });
                        break;
                }
            }
        }

        public bool Subscribe(string channel)
        {
            if (!CanChat || string.IsNullOrEmpty(channel))
            {
                listener.DebugReturn(DebugLevel.ERROR, "Subscribe called while not connected to front end server.");
                return false;
            }
            return peer.Send(codec.Encode(Op.Subscribe, (object)new[] { channel }));
        }

        public bool Unsubscribe(string[] channels)
        {
            if (!CanChat || channels == null || channels.Length == 0)
            {
                listener.DebugReturn(DebugLevel.ERROR, "Unsubscribe called while not connected to front end server.");
                return false;
            }
            return peer.Send(codec.Encode(Op.Unsubscribe, (object)channels));
        }

        public bool PublishMessage(string channelName, object message)
        {
            if (!CanChat || string.IsNullOrEmpty(channelName) || message == null)
            {
                listener.DebugReturn(DebugLevel.ERROR, "PublishMessage called while not connected to front end server.");
                return false;
            }
            return peer.Send(codec.Encode(Op.Publish, channelName, message));
        }
    }
}

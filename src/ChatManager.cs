/*
 * Runs the Photon Chat client and the chat UI as a single scene-persistent object. Each joined
 * channel gets its own instantiated message view and tab, kept in chatChannels. The one named by
 * targetChannel receives typed messages and is the only visible view. Enter opens chat or sends,
 * and Escape closes it. Opening takes input focus from FocusManager and closing gives it back. The
 * visible message view hides itself on a timer through Invoke("HideChat") unless the chat stays
 * open.
 */
using System.Collections.Generic;
using UnityEngine;
using ExitGames.Client.Photon;
using Photon.Chat;
using TMPro;
using Photon.Pun;

public class ChatManager : MonoBehaviour, IChatClientListener
{
    public static ChatManager Instance;

    [SerializeField] TMP_InputField chatInputField = default;
    [SerializeField] Transform chatViewContainer = default;
    [SerializeField] Transform chatTabContainer = default;
    [SerializeField] GameObject background = default;
    [SerializeField] GameObject messagePrefab = default;
    [SerializeField] GameObject chatTabPrefab = default;
    [SerializeField] GameObject chatViewPrefab = default;

    ChatClient chatClient;
    string targetChannel;

    List<ChatChannel> chatChannels = new List<ChatChannel>();

    public bool chatOpen;
    /// <summary>
    /// Holds last frame's chatOpen value, copied before this frame's key handling. Code that runs
    /// later can tell whether chat was open before Enter or Escape changed it.
    /// </summary>
    public bool chatWasOpen;

    const float chatHideTime = 10;

    void Awake()
    {
        // If an instance already exists, the new copy destroys itself, so the first instance and
        // its chat connection survive scene loads.
        if (Instance)
        {
            Destroy(gameObject);
            return;
        }
        else
        {
            Instance = this;
            DontDestroyOnLoad(gameObject);
        }
    }

    void Start()
    {
        chatClient = new ChatClient(this);
        chatClient.ChatRegion = "US";
        chatClient.Connect("YOUR_PHOTON_CHAT_APP_ID", "0", new AuthenticationValues());

        // The UI starts hidden. targetChannel is still empty here, so only the input, tabs and
        // background are hidden.
        CloseChat();
    }

    void Update()
    {
        // Service must be called every frame; it is what drives the Photon Chat connection and
        // delivers callbacks such as OnConnected and OnGetMessages.
        chatClient.Service();

        chatWasOpen = chatOpen;

        if (Input.GetKeyDown(KeyCode.Return))
        {
            if (chatOpen)
            {
                Send();
            }
            else if ((bool)SettingsManager.Instance.properties["showChat"])
            {
                OpenChat();
            }
        }

        if (Input.GetKeyDown(KeyCode.Escape))
        {
            if (chatOpen)
            {
                CloseChat();
            }
        }
    }

    public void OnConnected()
    {
        // Every connection joins "Global". Unsubscribe falls back to this channel when the current
        // target is left.
        Subscribe("Global");
    }

    public void OnDisconnected()
    {
        Debug.LogWarning("Disconnected from chat");
    }

    public void OpenChat()
    {
        chatInputField.gameObject.SetActive(true);
        chatTabContainer.gameObject.SetActive(true);
        background.SetActive(true);

        chatInputField.ActivateInputField();
        chatInputField.Select();

        // The pending hide is cancelled so the view stays up while the player types.
        CancelInvoke("HideChat");
        FocusManager.Instance.RequestFocus();

        if (!string.IsNullOrEmpty(targetChannel))
        {
            ChatChannel targetChatChannel = GetChatChannel(targetChannel);
            Fluff.EnableCanvasGroup(targetChatChannel.chatView.scrollBarCanvasGroup);
            Fluff.EnableCanvasGroup(targetChatChannel.chatView.scrollViewCanvasGroup);
        }

        chatOpen = true;
    }

    public void CloseChat()
    {
        chatInputField.gameObject.SetActive(false);
        chatTabContainer.gameObject.SetActive(false);
        background.SetActive(false);
        FocusManager.Instance.RelieveFocus();

        if (!string.IsNullOrEmpty(targetChannel))
        {
            ChatChannel targetChatChannel = GetChatChannel(targetChannel);
            Fluff.DisableCanvasGroup(targetChatChannel.chatView.scrollBarCanvasGroup);
            // The scroll bar hides at once, but the message view stays visible for 1 second before
            // HideChat runs.
            OnScrollViewSolo(1);
        }

        chatOpen = false;
    }

    public void SendSystemMessage(string message, string channel)
    {
        chatClient.PublishMessage(channel, string.Format("<color=#ff5959>{0}</color>", message));
    }

    public void Send()
    {
        if (string.IsNullOrEmpty(chatInputField.text))
        {
            CloseChat();
            return;
        }

        chatInputField.Select();
        chatInputField.ActivateInputField();

        // Angle brackets in typed text become underscores, so players cannot add TextMeshPro
        // rich-text tags. For example, "<b>hi</b>" is sent as "_b_hi_/b_".
        chatClient.PublishMessage(targetChannel, string.Format("{0}: {1}", UserDataManager.Username, chatInputField.text.Replace('<', '_').Replace('>', '_')));
        chatInputField.text = "";
    }

    public void Subscribe(string channel)
    {
        chatClient.Subscribe(channel);

        // Each subscription creates a new view and tab pair, and the new channel becomes the
        // target straight away.
        ChatChannel newChannel = new ChatChannel(channel, Instantiate(chatViewPrefab, chatViewContainer).GetComponent<ChatScrollView>(), Instantiate(chatTabPrefab, chatTabContainer).GetComponent<ChatTabButton>());
        chatChannels.Add(newChannel);
        newChannel.chatTab.AssignChat(newChannel.channel);
        SetTargetChannel(channel);

        SendSystemMessage(string.Format("{0} Joined", UserDataManager.Username), channel);

        // This shows the new channel's view without the pointer and schedules it to hide after
        // chatHideTime seconds.
        OnScrollViewSolo();
    }

    public void Unsubscribe(string channel)
    {
        // The leave notice is published before unsubscribing, while the client is still in the
        // channel.
        SendSystemMessage(string.Format("{0} Left", UserDataManager.Username), channel);

        chatClient.Unsubscribe(new string[] { channel });
        ChatChannel targetChatChannel = GetChatChannel(channel);
        Destroy(targetChatChannel.chatTab.gameObject);
        Destroy(targetChatChannel.chatView.gameObject);
        chatChannels.Remove(targetChatChannel);

        if (targetChannel == channel)
        {
            SetTargetChannel("Global");
        }
    }

    public void SetTargetChannel(string channel)
    {
        // Only the matching channel's tab is highlighted and its view enabled; every other view is
        // disabled.
        foreach (var chatChannel in chatChannels)
        {
            chatChannel.chatTab.SetSelectedState(chatChannel.channel == channel);
            if (chatChannel.channel == channel)
            {
                Fluff.EnableCanvasGroup(chatChannel.chatView.scrollViewCanvasGroup);
            }
            else
            {
                Fluff.DisableCanvasGroup(chatChannel.chatView.scrollViewCanvasGroup);
            }
        }
        targetChannel = channel;

        chatInputField.ActivateInputField();
        chatInputField.Select();
    }

    /// <summary>
    /// Each received message is added to its channel's view with a [hour:minute] stamp. The minute
    /// is padded and the hour is not, so 9:05 shows as "[9:05]".
    /// </summary>
    public void OnGetMessages(string channelName, string[] senders, object[] messages)
    {
        bool isTargetChannel = false;
        for (int i = 0; i < senders.Length; i++)
        {
            GameObject chatText = Instantiate(messagePrefab, GetChatChannel(channelName).chatView.messageContainer);
            chatText.GetComponent<TMP_Text>().text = string.Format("[{0}:{1}] {2}", System.DateTime.Now.Hour, System.DateTime.Now.Minute.ToString("00"), (string)messages[i]);

            // This flag is set only when the batch belongs to the current target and has at least
            // one message; messages on other channels are stored but not shown.
            if (channelName == targetChannel)
            {
                isTargetChannel = true;
            }
        }

        if ((bool)SettingsManager.Instance.properties["showChat"])
        {
            if (isTargetChannel)
            {
                Fluff.EnableCanvasGroup(GetChatChannel(targetChannel).chatView.scrollViewCanvasGroup);
                OnScrollViewSolo();
            }
        }
        else
        {
            // When "showChat" is off, the target view is hidden whenever messages arrive.
            HideChat();
        }
    }

    /// <summary>
    /// Restarts the hide timer and makes the target view non-interactive and not block raycasts.
    /// Messages stay readable, but clicks pass through to the game.
    /// </summary>
    void OnScrollViewSolo(float time = chatHideTime)
    {
        CancelInvoke("HideChat");
        Invoke("HideChat", time);

        ChatChannel targetChatChannel = GetChatChannel(targetChannel);
        targetChatChannel.chatView.scrollViewCanvasGroup.interactable = false;
        targetChatChannel.chatView.scrollViewCanvasGroup.blocksRaycasts = false;
    }

    void HideChat()
    {
        Fluff.DisableCanvasGroup(GetChatChannel(targetChannel).chatView.scrollViewCanvasGroup);
    }

    public void OnUserSubscribed(string channel, string user)
    {
    }

    public void OnUserUnsubscribed(string channel, string user)
    {
    }

    /// <summary>
    /// Linear search by name; it returns the first match, or null when no channel has that name.
    /// </summary>
    ChatChannel GetChatChannel(string channel)
    {
        foreach (var chatChannel in chatChannels)
        {
            if (chatChannel.channel == channel)
            {
                return chatChannel;
            }
        }

        return null;
    }

    #region Unused Callbacks

    public void DebugReturn(DebugLevel level, string message)
    {
    }

    public void OnChatStateChange(ChatState state)
    {
    }

    public void OnPrivateMessage(string sender, object message, string channelName)
    {
    }

    public void OnSubscribed(string[] channels, bool[] results)
    {
    }

    public void OnUnsubscribed(string[] channels)
    {
    }

    public void OnStatusUpdate(string user, int status, bool gotMessage, object message)
    {
    }

    #endregion
}

/// <summary>
/// Links a channel name to the view and tab created for it.
/// </summary>
class ChatChannel
{
    public string channel;
    public ChatScrollView chatView;
    public ChatTabButton chatTab;

    public ChatChannel(string channel, ChatScrollView chatView, ChatTabButton chatTab)
    {
        this.channel = channel;
        this.chatView = chatView;
        this.chatTab = chatTab;
    }
}

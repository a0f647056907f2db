/*
 * Runs the pre-game menu flow: it connects to Photon, joins the lobby, keeps a cached room list
 * and rebuilds its UI entries, creates or joins rooms, and manages the in-room player list, ready
 * states and start countdown. Photon callbacks drive most transitions, and each one also asks
 * MenuManager to switch menus. Ready changes feed OnPlayerReadyStateChanged, which sets a start
 * time that Update counts down to StartGame. Room status lives in a room custom property that only
 * the master client writes, while every client updates its own status label.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using ExitGames.Client.Photon;
using Photon.Pun;
using Photon.Realtime;
using TMPro;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Hashtable = ExitGames.Client.Photon.Hashtable;

public class Launcher : MonoBehaviourPunCallbacks, IInRoomCallbacks
{
	public static Launcher Instance;

	[SerializeField] private GameObject playerListItemPrefab, roomListItemPrefab;
	[SerializeField] private Transform playerListContainer, roomListContainer;

	[SerializeField] private TMP_Text statusText, roomStatusText, roomNameText, playersOnlineText, roomPlayerCountText, readyButtonText, findRoomButtonText, loadingText;
	[SerializeField] private Button findRoomButton, createRoomButton;

	[SerializeField] private TMP_InputField matchNameInputField;

	/// <summary>
	/// Mirrors the current room's players; its count drives the minimum-player and countdown
	/// checks.
	/// </summary>
	List<Player> playerList = new List<Player>();
	List<PlayerListItem> playerListItems = new List<PlayerListItem>();

	List<RoomInfo> photonRoomList = new List<RoomInfo>();
	List<RoomListItem> roomListItems = new List<RoomListItem>();

	/// <summary>
	/// Seconds between refreshes of the online player count shown outside a room.
	/// </summary>
	float playerCountCheckInterval = 5;
	float nextTimeToCheckPlayerCount;

	bool ready;

	/// <summary>
	/// A lone player may start alone once ready, because of the readyCount &gt; 0 branch in
	/// OnPlayerReadyStateChanged.
	/// </summary>
	int minPlayers = 1, minReadyPlayers = 2;

	bool countingDown;
	float timeToStartGame;

	TextAsset factsText;
	string[] facts;

	void Awake()
	{
		Instance = this;
	}

	void Start()
	{
		// Resets time scaling, which may have been changed before returning to this scene, and
		// keeps the physics step at 0.02 s for a scale of 1.
		Time.timeScale = 1;
		Time.fixedDeltaTime = Time.timeScale * 0.02f;

		factsText = Resources.Load("facts") as TextAsset;
		// Splits on the newline character, so each line of the resource becomes one fact picked at
		// random for loading screens.
		facts = factsText.text.Split("\n"[0]);
	
		// When the player returns from a match still inside the room, this rebuilds the room UI
		// instead of reconnecting.
		if(PhotonNetwork.InRoom)
		{
			OnJoinedRoom();
		}
		else
		{
			// These stay disabled until OnJoinedLobby enables them.
			findRoomButton.interactable = false;
			createRoomButton.interactable = false;

			if (!PhotonNetwork.IsConnected)
			{
				PhotonNetwork.ConnectUsingSettings();
				statusText.text = "Connecting to Master Server";
			}
			else if (PhotonNetwork.InLobby) OnJoinedLobby();
		}
	}

	void Update()
	{
		if(Time.time >= nextTimeToCheckPlayerCount)
		{
			if (!PhotonNetwork.InRoom)
			{
				// Refreshed only every playerCountCheckInterval seconds and only outside a room,
				// where the room count label is used instead.
				playersOnlineText.text = PhotonNetwork.CountOfPlayers + " Player" + (PhotonNetwork.CountOfPlayers == 1 ? "" : "s") + " Online";
			}
			nextTimeToCheckPlayerCount = Time.time + playerCountCheckInterval;
		}
		
		if (countingDown)
		{
			// Shows whole seconds from 10 up and one decimal below that, e.g. 12.4 gives "12s" and
			// 7.36 gives "7.4s".
			roomStatusText.text = "Starting in " + (timeToStartGame - Time.time).ToString(timeToStartGame - Time.time >= 10 ? "0" : "0.0") + "s";
			if (Time.time > timeToStartGame)
			{
				countingDown = false;
				StartGame();
			}
		}
	}

	void StartGame()
	{
		// Every client runs this when its own countdown ends.
		SetStatus(RoomStatus.Started);

		if (PhotonNetwork.IsMasterClient)
		{
			// Only the master sets the shared end time, as network time plus the rs.time setting
			// in minutes, e.g. 5 gives now + 300 s. Other clients follow the level load because
			// AutomaticallySyncScene is enabled in OnConnectedToMaster.
			Hashtable h = new Hashtable() {{"endTime", (float)PhotonNetwork.Time + (RoomSettingsManager.Instance.GetIntRoomSetting("rs.time") * 60)}};
			PhotonNetwork.CurrentRoom.SetCustomProperties(h);
			PhotonNetwork.LoadLevel(RoomSettingsManager.Instance.mapIndex);
		}
		
		MenuManager.Instance.RequestMenu("loading");

		loadingText.text = facts[UnityEngine.Random.Range(0, facts.Length)];
	}

	public void CreateRoom()
	{		
		MenuManager.Instance.RequestMenu("loading");

		loadingText.text = facts[UnityEngine.Random.Range(0, facts.Length)];

		// Publishing "status" to the lobby lets room list entries read it without joining; new
		// rooms start as WaitingForPlayers and hold at most 10 players.
		PhotonNetwork.CreateRoom(matchNameInputField.text, new RoomOptions() { MaxPlayers = 10, CustomRoomPropertiesForLobby = new[] { "status" }, CustomRoomProperties = new Hashtable { { "status", RoomStatus.WaitingForPlayers } } });
	}

	public void FindRoom()
	{
		if (PhotonNetwork.InRoom)
		{
			MenuManager.Instance.RequestMenu("room");
		}
		else
		{
			MenuManager.Instance.RequestMenu("find room");
		}
	}

	public void LeaveRoom()
	{
		MenuManager.Instance.RequestMenu("main");
		statusText.text = "Left Match";

		if (PhotonNetwork.InRoom)
		{
			PhotonNetwork.LeaveRoom();
		}
	}

	public void OnPlayerTeamToggled()
	{
		// Flips the team between 0 and 1, so the "team" property must already hold an int.
		PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { {"team", ((int) PhotonNetwork.LocalPlayer.CustomProperties["team"] == 0 ? 1 : 0)} });
	}

	public void ToggleReadyState()
	{
		SetReadyState(!ready);
	}

	void SetReadyState(bool readyState)
	{
		PhotonNetwork.LocalPlayer.SetCustomProperties(new Hashtable() { { "ready", readyState } });
		// The local flag is kept so ToggleReadyState can invert it without reading the network
		// property back.
		ready = readyState;

		readyButtonText.text = readyState ? "Cancel Ready" : "Ready";
	}

	void RemoveRoomList()
	{
		foreach (RoomListItem rli in roomListItems)
		{
			Destroy(rli.gameObject);
		}

		roomListItems.Clear();
	}

	public void RemoveRoomListItem(RoomListItem rli)
	{
		roomListItems.Remove(rli);
	}

	void RenderRoomList()
	{
		// Every update rebuilds all entries from the cached photonRoomList.
		RemoveRoomList();

		foreach (RoomInfo roomInfo in photonRoomList)
		{
			RoomListItem rli = Instantiate(roomListItemPrefab, roomListContainer).GetComponent<RoomListItem>();

			rli.AssignRoom(roomInfo);

			roomListItems.Add(rli);
		}
	}

	//any time a player readies, update the countdown if we have enough players to begin a game
	//also set the status of the room if a tipping point of ready players is reached
	public void OnPlayerReadyStateChanged()
	{
		if (playerList.Count < minPlayers) return;

		int readyCount = 0;

		foreach (PlayerListItem pli in playerListItems)
		{
			if (pli.ready)
			{
				readyCount++;
			}
		}

		// A countdown needs at least minReadyPlayers ready, or any ready player when the room
		// holds fewer players than that.
		if (readyCount >= minReadyPlayers || (readyCount > 0 && playerList.Count < minReadyPlayers))
		{
			// More ready players shorten the wait: 2 of 4 ready gives 15 s, and all ready gives 0
			// s, so the game starts on the next Update.
			float newStartTime = Time.time + 30f - (float) readyCount / playerList.Count * 30f;

			if (countingDown)
			{
				// While counting down, the start time can only move earlier, so a later ready
				// change never delays a start.
				if (newStartTime < timeToStartGame)
				{
					timeToStartGame = newStartTime;
				}
			}
			else
			{
				countingDown = true;
				timeToStartGame = newStartTime;
			}
			
			SetStatus(RoomStatus.StartingSoon);
		}
		else
		{
			// Dropping below the threshold cancels the countdown entirely.
			countingDown = false;

			SetStatus(RoomStatus.InLobby);
		}
	}

	//reset the countdown if a player leaves and we no longer have enough players to start the match
	void OnPlayerCountChanged()
	{
		if (playerList.Count < minPlayers)
		{
			SetStatus(RoomStatus.WaitingForPlayers);
			countingDown = false;
		}

		roomPlayerCountText.text = PhotonNetwork.CurrentRoom.PlayerCount + " Player" + (PhotonNetwork.CurrentRoom.PlayerCount == 1 ? "" : "s") + " in Match";
	}

	public void JoinRoom(string matchName)
	{
		MenuManager.Instance.RequestMenu("loading");

		loadingText.text = facts[UnityEngine.Random.Range(0, facts.Length)];

		PhotonNetwork.JoinRoom(matchName);
	}
	
	void SetStatus(RoomStatus status)
	{
		if (PhotonNetwork.IsMasterClient)
		{
			PhotonNetwork.CurrentRoom.SetCustomProperties(new Hashtable() {{"status", status}});
		}

		switch (status)
		{
			case RoomStatus.WaitingForPlayers:
				roomStatusText.text = "Waiting for Players";
				break;
			case RoomStatus.InLobby:
				roomStatusText.text = "Waiting for players to ready";
				break;
			case RoomStatus.StartingSoon:
				roomStatusText.text = "Game Starting Soon";
				break;
		}
	}

	public override void OnConnectedToMaster()
	{
		PhotonNetwork.AutomaticallySyncScene = true;
		statusText.text = "Connected to Master Server";

		PhotonNetwork.JoinLobby();
	}

	public override void OnJoinedLobby()
	{
		// The lobby sends every listed room again on joining.
		photonRoomList.Clear();
		statusText.text = "Connected to Lobby";
		findRoomButton.interactable = true;
		createRoomButton.interactable = true;
		
		nextTimeToCheckPlayerCount = Time.time;
	}

	public override void OnRoomListUpdate(List<RoomInfo> roomList)
	{
		// An update holds only the rooms that changed; removed ones are flagged RemovedFromList.
		foreach (RoomInfo info in roomList)
		{
			// Removing by name and re-adding keeps at most one entry per room name.
			photonRoomList.RemoveAll(r => r.Name == info.Name);
			if (!info.RemovedFromList) photonRoomList.Add(info);
		}
		RenderRoomList();
	}

	public override void OnJoinedRoom()
	{
		OnPlayerCountChanged();
		RemoveRoomList();
		findRoomButton.interactable = true;
		createRoomButton.interactable = false;
		MenuManager.Instance.RequestMenu("room");
		findRoomButtonText.text = "Match Menu";
		roomNameText.text = PhotonNetwork.CurrentRoom.Name;
		statusText.text = "In Match";

		SetReadyState(false);

		// Replaces the list with the room's current players, so entries from before the join are
		// not kept.
		playerList = PhotonNetwork.CurrentRoom.Players.Values.ToList();

		foreach(Player p in playerList)
		{
			PlayerListItem pli = Instantiate(playerListItemPrefab, playerListContainer).GetComponent<PlayerListItem>();
			playerListItems.Add(pli);
			pli.AssignPlayer(p);
		}
	}

	public override void OnLeftRoom()
	{
		foreach (PlayerListItem pli in playerListItems)
		{
			// Each item is told to handle its player leaving before the tracking lists are
			// cleared.
			pli.OnPlayerLeft();
		}

		playerListItems.Clear();
		playerList.Clear();
		countingDown = false;
		createRoomButton.interactable = true;
		findRoomButtonText.text = "Find Match";
		MenuManager.Instance.RequestMenu("main");
	}

	public override void OnCreateRoomFailed(short returnCode, string message)
	{
		Debug.LogError("Create room failed " + message);
		statusText.text = "Matchmaking failed";
		MenuManager.Instance.RequestMenu("main");
	}

	public override void OnJoinRoomFailed(short returnCode, string message)
	{
		Debug.LogError("Join room failed " + message);
		statusText.text = "Matchmaking failed";
		MenuManager.Instance.RequestMenu("main");
	}

	public override void OnPlayerEnteredRoom(Player newPlayer)
	{
		playerList.Add(newPlayer);
		PlayerListItem pli = Instantiate(playerListItemPrefab, playerListContainer).GetComponent<PlayerListItem>();
		playerListItems.Add(pli);
		pli.AssignPlayer(newPlayer);

		OnPlayerCountChanged();
	}

	public override void OnPlayerLeftRoom(Player otherPlayer)
	{
		playerList.Remove(otherPlayer);

		OnPlayerCountChanged();

		foreach (PlayerListItem pli in playerListItems)
		{
			if (pli.player == otherPlayer)
			{
				pli.OnPlayerLeft();
				playerListItems.Remove(pli);
				// Returning right after Remove ends the loop, so the list is not iterated again
				// after being changed.
				return;
			}
		}
	}
}

/// <summary>
/// Stored in the room's lobby-visible "status" property.
/// </summary>
public enum RoomStatus
{
    WaitingForPlayers,
    InLobby,
    StartingSoon,
    Started,
    Ended
}

/// <summary>
/// Values match the indexes of the game mode dropdown (room setting "rs.gamemode").
/// </summary>
public enum GameMode
{
    FreeForAll,
    TeamDeathmatch
}

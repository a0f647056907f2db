/// <summary>
/// Each value indexes DebugConsole.typeColors: green, blue, red, yellow.
/// </summary>
public enum DebugType
{
    Success,
    Info,
    Error,
    Warning
}

/// <summary>
/// Index into the crosshair's left, right, up and down arrays.
/// </summary>
public enum CrosshairType
{
    Default,
    Shotgun
}

/// <summary>
/// Item kinds; every item that Prefabs builds is a Gun.
/// </summary>
public enum ItemType
{
    Gun
}

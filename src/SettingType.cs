/// <summary>
/// Which control a Setting carries, as returned by Setting.GetSettingType.
/// </summary>
public enum SettingType
{
    Slider,
    Toggle,
    Dropdown,
    Unknown
}

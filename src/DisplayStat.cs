/// <summary>
/// One line of the stats panel: format gets the PlayerPrefs int statName, or, with toTime, that
/// many minutes written as hours and minutes.
/// </summary>
[System.Serializable]
public class DisplayStat
{
    public string statName;
    public string format;
    public bool toTime;
}

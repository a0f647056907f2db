/// <summary>
/// One ratio line of the stats panel: statNameA / statNameB * multiplier, written with
/// toStringFormat into format.
/// </summary>
[System.Serializable]
public class DisplayDivideStat
{
    public string statNameA;
    public string statNameB;
    public float multiplier = 1f;
    public string format;
    public string toStringFormat;
}

/// <summary>
/// Health indicator styles, chosen by a DeathEffect and matched by HealthIndicator.target.
/// </summary>
public enum HealthIndicatorEnum
{
    Default,
    Drone,
    Pixel,
    Determination
}

/*
 * Build metadata fields. Each enum has only a None member, so every typed constant is None.
 */
using System;

public static class BuildConstants
{
    public const string version = "";

    public const ReleaseType releaseType = ReleaseType.None;
    public const Platform platform = Platform.None;
    public const Architecture architecture = Architecture.None;
    public const Distribution distribution = Distribution.None;

    /// <summary>
    /// This is static readonly rather than const, so it holds the time the class is first
    /// initialized at runtime.
    /// </summary>
    public static readonly DateTime buildDate = DateTime.Now;

    public enum ReleaseType
    {
        None = 0
    }

    public enum Platform
    {
        None = 0
    }

    public enum Architecture
    {
        None = 0
    }

    public enum Distribution
    {
        None = 0
    }
}

namespace TinyLife.Objects;

/// <summary>
/// An enum representing different voice inflictions people can have when talking.
/// </summary>
public enum VoiceStyle
{
    /// <summary>
    /// Used by adults and male teenagers.
    /// </summary>
    Low,
    /// <summary>
    /// Used by elders (seniors) and female teenagers.
    /// </summary>
    High,
    /// <summary>
    /// Used by children.
    /// </summary>
    Child,
    /// <summary>
    /// Used by babies.
    /// </summary>
    Baby
}

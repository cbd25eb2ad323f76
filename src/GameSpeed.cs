namespace TinyLife;

/// <summary>
/// The different speeds for the game to proceed at.
/// </summary>
public enum GameSpeed
{
    /// <summary>
    /// No progress in time at all.
    /// </summary>
    Paused,
    /// <summary>
    /// The regular speed.
    /// </summary>
    Regular = 1,
    /// <summary>
    /// The fast speed, double of the regular speed.
    /// </summary>
    Fast = 2,
    /// <summary>
    /// The very fast speed, three times of the regular speed.
    /// </summary>
    VeryFast = 3,
    /// <summary>
    /// The extremely fast speed, 20 times of the regular speed.
    /// </summary>
    ExtremelyFast = 20
}

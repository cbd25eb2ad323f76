using Microsoft.Xna.Framework;
using TinyLife.Utilities;

namespace TinyLife.Objects;

/// <summary>
/// An enum representing all possible poses a person can be in.
/// </summary>
public enum Pose
{
    /// <summary>
    /// Standing idle.
    /// </summary>
    Standing,
    /// <summary>
    /// Walking either between pose nodes inside an object or outside.
    /// </summary>
    Walking,
    /// <summary>
    /// Sitting down on a chair.
    /// </summary>
    Sitting,
    /// <summary>
    /// Lying on top of a bed or a floor.
    /// </summary>
    Laying,
    /// <summary>
    /// Sitting on the ground.
    /// </summary>
    SittingGround,
    
    /// <summary>
    /// Standing idle and working on something.
    /// </summary>
    WorkingStanding,
    /// <summary>
    /// Sitting and working on something.
    /// </summary>
    WorkingSitting,
    /// <summary>
    /// Sitting down on the ground and working on something.
    /// </summary>
    WorkingSittingGround,

    /// <summary>
    /// Running outside.
    /// </summary>
    Running,
    /// <summary>
    /// Standing with the arms held out.
    /// </summary>
    StandingArmsOut,
    /// <summary>
    /// Walking with the arms held out.
    /// </summary>
    WalkingArmsOut,
}

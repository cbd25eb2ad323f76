using System;
using Microsoft.Xna.Framework;

namespace TinyLife.Objects;

public interface IUpdatingObject
{
    /// <summary>
    /// The mode that this object should update in at this time.<br/>
    /// Defaults to <see cref="UpdateMode.MajorIfActive"/>
    /// </summary>
    UpdateMode CurrentMode => UpdateMode.MajorIfActive;

    /// <summary>
    /// Called through MapObject.DoUpdate, between the Pre and Post OnUpdate events.
    /// </summary>
    void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier);

    public enum UpdateMode
    {
        /// <summary>
        /// Updates with the default interval if the game is currently
        /// running at full speed, else doesn't update at all
        /// </summary>
        MajorIfActive,
        /// <summary>
        /// Always updates with the default interval,
        /// regardless of whether the game is running at full speed or not
        /// </summary>
        AlwaysMajor,
        /// <summary>
        /// Updates with the minor interval, regardless
        /// of whether the game is running at full speed or not
        /// </summary>
        Minor,
    }
}

using Microsoft.Xna.Framework;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;

namespace TinyLife.World;

/// <summary>
/// A delegate for methods called on an update. Has some parameters such as the elapsed time or the passed time in game.
/// </summary>
/// <param name="time">The elapsed time.</param>
/// <param name="passedInGame">The passed time in game.</param>
/// <param name="speedMultiplier">The speed multiplier.</param>
/// <param name="phase">The <see cref="EventPhase"/> this is in.</param>
public delegate void UpdateDelegate(GameTime time, TimeSpan passedInGame, float speedMultiplier, EventPhase phase);

/// <summary>
/// A delegate for methods called on an update. Has some parameters such as the elapsed time or the passed time in game.
/// </summary>
/// <param name="time">The elapsed time.</param>
/// <param name="passedInGame">The passed time in game.</param>
/// <param name="speedMultiplier">The speed multiplier.</param>
public delegate void UpdateDelegateNoPhase(GameTime time, TimeSpan passedInGame, float speedMultiplier);

/// <summary>
/// A delegate for methods called on an update. Requires a parameter with the type the delegate is used for.
/// </summary>
/// <param name="obj">The parameter for the object involved.</param>
/// <param name="time">The elapsed time.</param>
/// <param name="passedInGame">The passed time in game.</param>
/// <param name="speedMultiplier">The speed multiplier.</param>
/// <param name="phase">The <see cref="EventPhase"/> this is in.</param>
public delegate void ObjectUpdateDelegate<in T>(T obj, GameTime time, TimeSpan passedInGame, float speedMultiplier, EventPhase phase);

/// <summary>
/// A delegate for methods called on an update. Requires a parameter with the type the delegate is used for.
/// </summary>
/// <param name="obj">The parameter for the object involved.</param>
/// <param name="time">The elapsed time.</param>
/// <param name="passedInGame">The passed time in game.</param>
/// <param name="speedMultiplier">The speed multiplier.</param>
public delegate void ObjectUpdateDelegateNoPhase<in T>(T obj, GameTime time, TimeSpan passedInGame, float speedMultiplier);

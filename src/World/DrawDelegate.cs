using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.World;

/// <summary>
/// A delegate used for drawing overriding in certain cases, for example <see cref="Particle"/>.
/// </summary>
/// <param name="time">The game time.</param>
/// <param name="batch">The sprite batch.</param>
/// <param name="drawPos">The draw position, already scaled.</param>
/// <param name="overrideColor">The override color, if happening.</param>
public delegate void DrawDelegate(GameTime time, object batch, Vector2 drawPos, Color? overrideColor);

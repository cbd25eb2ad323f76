using Microsoft.Xna.Framework.Graphics;
using MLEM.Textures;

namespace TinyLife.Uis;

/// <summary>
/// An enum representing possible cursor types that can be set in the UI system.<br/>
/// You can change the appearance of cursors by changing <see cref="SpriteSheet"/>'s of <see cref="TinyLifeGame.WALL_CURSOR"/>, <see cref="TinyLifeGame.HELD_OBJECT_CURSOR"/>, and <see cref="TinyLifeGame.MANUAL_CONTROL_CURSOR"/>.<br/>
/// If you add custom cursor types, you don't need to change anything outside of this file.<br/>
/// The curors are natively drawn in <see cref="TinyLifeGame.Draw"/>, if you need to implement an override call <see cref="UiSystem.SetCursor"/> with a <see cref="CursorData.DrawCallback"/>.
/// </summary>
public enum CursorType
{
    /// <summary>
    /// No cursor, but invisible mouse.
    /// </summary>
    None,
	/// <summary>
	/// The default cursor, from the UI system.
	/// </summary>
	Default,
    /// <summary>
    /// Cursor from <see cref="TinyLifeGame.WALL_CURSOR"/>.
    /// </summary>
    Wall,
	/// <summary>
	/// Cursor from <see cref="TinyLifeGame.HELD_OBJECT_CURSOR"/>.
	/// </summary>
	Hammer,
	/// <summary>
	/// Cursor that has the shape of <see cref="TinyLifeGame.HELD_OBJECT_CURSOR"/> in some range around the object, based on how it accesses objects in a given range.
	/// </summary>
	Range,
	/// <summary>
	/// A cursor that indicates something is not possible. Can be combined with other cursor types.
	/// </summary>
	Disallowed,
	/// <summary>
	/// Cursor from <see cref="TinyLifeGame.ROTATING_CAMERA_CURSOR"/>.
	/// </summary>
	RotatingCamera,
	/// <summary>
	/// Cursor from <see cref="TinyLifeGame.MANUAL_CONTROL_CURSOR"/>.
	/// </summary>
	EditingActions,
	/// <summary>
	/// A needle-shaped cursor for text inputs.
	/// </summary>
	TextInput
}

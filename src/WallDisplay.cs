using TinyLife.Objects;

namespace TinyLife;

/// <summary>
/// An enum representing the different visibility modes for walls.
/// </summary>
public enum WallDisplay
{
	/// <summary>
	/// The wall is always visible, regardless of the rooms it is connected to.
	/// </summary>
	Up,
	/// <summary>
	/// The wall is visible from a room if:
	/// <para>- It surrounds only this room</para>
	/// <para>- All the rooms that it surrounds apart from this one have no clearance on their roof</para>
	/// </summary>
	Auto,
	/// <summary>
	/// The wall is never visible.
	/// </summary>
	Down
}

namespace TinyLife;

/// <summary>
/// All possible in-game item sets players can collect.
/// </summary>
public enum Set
{
	/// <summary>
	/// Each value is one collectable item set.
	/// </summary>
	Woodworking,
	Workout,
	ChildClothes,
	RetroFurniture
}

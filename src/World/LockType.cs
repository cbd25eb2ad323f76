using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;

namespace TinyLife.World;

/// <summary>
/// An enum restricting who can enter a given area.
/// </summary>
[Flags]
public enum LockType
{
	/// <summary>
	/// The area can only be modified by household members themselves and by forbidden ones from the <see cref="BuildMode"/> menu.
	/// </summary>
	Household = 1,

	/// <summary>
	/// Household members, like in <see cref="Household"/>, and any friends currently on the lot. Cannot be modified from the <see cref="BuildMode"/> menu.<br/>
	/// This feature is designed for tempoarary situations and cannot be manually enabled by the player, because of that. For example it's used for diploma ceremonies, where the school is temporarily locked to household, their friends and employees.
	/// </summary>
	HouseholdFriends = 2,

	/// <summary>
	/// Household members, like in <see cref="Household"/>, and employees of the location. Cannot be modified from the <see cref="BuildMode"/> menu.
	/// </summary>
	Employees = 4,

	/// <summary>
	/// Lets anyone enter the given area. Forbidden objects are for all intents and purposes removed from the object map.
	/// </summary>
	Others = 8,
}

/// <summary>
/// Combinations of <see cref="LockType"/> flags. They are not enum members, so listing the lock types offers only the real ones.
/// </summary>
public static class LockTypeCombinations
{
	extension(LockType)
	{
		/// <summary>
		/// Not locked for anyone.
		/// </summary>
		public static LockType None => 0;
	}
}

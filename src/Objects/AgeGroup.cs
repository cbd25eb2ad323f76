namespace TinyLife.Objects;

/// <summary>
/// Represents what age groups objects can be usable to. Used for clothes, and object settings.
/// </summary>
[Flags]
public enum AgeGroup
{
	/// <summary>
	/// Babies.
	/// </summary>
	Baby = 1 << 0,
	/// <summary>
	/// Children.
	/// </summary>
	Child = 1 << 2,
	/// <summary>
	/// Adults.
	/// </summary>
	Adult = 1 << 5
}

/// <summary>
/// Combinations of <see cref="AgeGroup"/> flags. They are not enum members, so <see cref="Person.AgeGroups"/> lists only the real age groups.
/// </summary>
public static class AgeGroupCombinations
{
	extension(AgeGroup)
	{
		/// <summary>
		/// No age group.
		/// </summary>
		public static AgeGroup None => 0;
		/// <summary>
		/// Every age group.
		/// </summary>
		public static AgeGroup All => AgeGroup.Baby | AgeGroup.Child | AgeGroup.Adult;
	}
}

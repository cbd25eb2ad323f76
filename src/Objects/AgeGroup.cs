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

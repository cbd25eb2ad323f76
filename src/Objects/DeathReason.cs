namespace TinyLife.Objects;

/// <summary>
/// An enum representing different ways a person could have died.
/// </summary>
public enum DeathReason
{
	/// <summary>
	/// Each value is one way a person can die.
	/// </summary>
	Starvation,
	InexplicableReasons,
	Electrocution,
	TooMuchProtein,
	TooMuchBrew,
}

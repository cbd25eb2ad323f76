namespace TinyLife;

/// <summary>
/// Different possible states for romantic relationships.
/// </summary>
public enum RomanceType
{
	/// <summary>
	/// The two people are in no romantic interest to each other.
	/// </summary>
	NoRomance,
	/// <summary>
	/// One person is interested in the other.
	/// </summary>
	Interested,
	/// <summary>
	/// The two people are in a romantic relationship.
	/// </summary>
	Sweethearts,
	/// <summary>
	/// The two people are in a romantic relationship and are very fond of each other.
	/// </summary>
	Soulmates
}

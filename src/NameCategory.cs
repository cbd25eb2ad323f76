using TinyLife.Objects;

namespace TinyLife;

/// <summary>
/// Different categories of names.
/// </summary>
public enum NameCategory
{
	/// <summary>
	/// Each value selects its own list of names.
	/// </summary>
	ModNames,
	AppNames,
	MasculineFirstNames,
	FeminineFirstNames,
	LastNames
}

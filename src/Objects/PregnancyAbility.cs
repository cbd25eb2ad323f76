namespace TinyLife.Objects;

/// <summary>
/// An enum representing whether a person can get pregnant or other people.
/// </summary>
public enum PregnancyAbility
{
	/// <summary>
	/// Values are exclusive states, not flags, so a person cannot have both abilities.
	/// </summary>
	Neither,
	GetOthersPregnant,
	GetPregnant
}

namespace TinyLife.Objects;

/// <summary>
/// An enum making it easier to set the amount of logical days an animal will live through.<br />
/// Use <see cref="LifeSpanHandler.GetLifeSpanDays"/> to get the amount of days for each life span.
/// </summary>
public enum LifeSpan
{
	/// <summary>
	/// Day counts come from LifeSpanHandler.GetLifeSpanDays, not from these values.
	/// </summary>
	VeryShort,
	Short,
	Normal,
	Long,
	VeryLong,
	Infinite
}

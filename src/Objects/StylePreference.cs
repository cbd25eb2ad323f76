/*
 * Enumerates three style preferences: neutral, masculine and feminine.
 */
namespace TinyLife.Objects;

public enum StylePreference
{
	Neutral,
	Masculine,
	Feminine
}

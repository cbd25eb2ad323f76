namespace TinyLife;

/// <summary>
/// The categories used in the <see cref="LocalizationHandler"/> lang files.
/// </summary>
public enum LnCategory
{
	/// <summary>
	/// The names must match the category names used in the lang files.
	/// </summary>
	Ui,
	Actions,
	BuildMode,
	Clothes,
	Food,
	Personalities,
	Skills,
	Jobs,
	Emotions,
	Hints,
	InGameHints,
	Goals,
	Names,
	ChoicePrompts,
	Achievements,
	Overrides
}

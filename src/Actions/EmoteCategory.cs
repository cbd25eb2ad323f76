namespace TinyLife.Actions;

/// <summary>
/// Categories of emotes that can happen, the settings for which can be changed in the journal menu.
/// </summary>
[Flags]
public enum EmoteCategory
{
	/// <summary>
	/// No emote category.
	/// </summary>
	None = 0,
	/// <summary>
	/// A few general-purpose emotes like waving.
	/// </summary>
	General = 1 << 0,
	/// <summary>
	/// Emotes relating to traveling on the lot.
	/// </summary>
	Travel = 1 << 1,
	/// <summary>
	/// Emotes relating to negative situations, like starving.
	/// </summary>
	Negative = 1 << 2,
	/// <summary>
	/// Emotes relating to flirting with someone and related positive situations.
	/// </summary>
	Flirty = 1 << 3,
	/// <summary>
	/// Emotes relating to being unable to perform a task.
	/// </summary>
	Unable = 1 << 4,
	/// <summary>
	/// Emotes relating to food being prepared or eaten.
	/// </summary>
	Food = 1 << 5,
	/// <summary>
	/// Emotes relating to interactions with certain objects.
	/// </summary>
	Object = 1 << 6,
	/// <summary>
	/// Emotes triggered by nearby or other people's emotions.
	/// </summary>
	Emotion = 1 << 7
}

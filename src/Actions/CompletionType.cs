namespace TinyLife.Actions;

/// <summary>
/// The different possible results that can happen from executing an action.
/// </summary>
public enum CompletionType
{
	/// <summary>
	/// Currently happening.
	/// </summary>
	Active,
	/// <summary>
	/// Completed normally.
	/// </summary>
	Completed,
	/// <summary>
	/// Failed to happen without the user specifically wanting to cancel it.
	/// </summary>
	Failed,
	/// <summary>
	/// Manually canceled by the user.
	/// </summary>
	Canceled
}

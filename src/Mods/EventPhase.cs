namespace TinyLife.Mods;

/// <summary>
/// Used to determine whether an event (like an "update") should happen before or after the vanilla code.
/// </summary>
public enum EventPhase
{
	/// <summary>
	/// The event is called before the vanilla code.
	/// </summary>
	Pre,
	
	/// <summary>
	/// The event is called after the vanilla code.
	/// </summary>
	Post
}

namespace TinyLife.Uis;

/// <summary>
/// An enum representing different types fo notifs that can show up.
/// </summary>
public enum NotifType
{
	/// <summary>
	/// Each value is a separate kind of notification.
	/// </summary>
	Info,
	Warning,
	VeryImportant,
	VeryPositive,
	Debug
}

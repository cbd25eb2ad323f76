namespace TinyLife.Emotions;

/// <summary>
/// Used for <see cref="DynamicEmotionSource"/> to serialize the source, along with <see cref="DynamicEmotion.Info"/>.
/// </summary>
public interface IEmotionSource
{
	/// <summary>
	/// The string to serialize another emotion source with.
	/// </summary>
	public string SourceString { get; }
}

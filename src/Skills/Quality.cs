using TinyLife.Emotions;

namespace TinyLife.Skills;

/// <summary>
/// An enum representing all possible qualities an object can have when crafted.
/// </summary>
public enum Quality
{
	/// <summary>
	/// Values run from worst to best, so ordering comparisons follow quality.
	/// </summary>
	Terrible,
	Average,
	Good,
	Great,
	Perfect,
	Masterpiece
}

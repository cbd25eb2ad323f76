using TinyLife.Objects;

namespace TinyLife.World;

/// <summary>
/// An enum representing different options for building roofs.
/// </summary>
public enum RoofStyle
{
	/// <summary>
	/// The roof is fully flat, good for a more modern look.
	/// </summary>
	Flat,
	/// <summary>
	/// The roof is built as a flat roof with two gable ends, good for a rustic look.
	/// </summary>
	Gable,
	/// <summary>
	/// No roof tiles are built automatically, and you can place them manually to create your desired roof style.
	/// </summary>
	Custom
}

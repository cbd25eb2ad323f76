using MLEM.Misc;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// An enum representing different occasions one might have to wear clothes.
/// </summary>
[Flags]
public enum ClothesIntention
{
    /// <summary>
    /// Zero value used for no intention; as a flag it matches nothing when tested with HasFlag.
    /// </summary>
    None = 0,
    
    /// <summary>
    /// The person feels bored/settled and wants comfortable clothes.
    /// </summary>
    Everyday = 1 << 0,
    /// <summary>
    /// The person is having a party.
    /// </summary>
    Party = 1 << 1,
    /// <summary>
    /// The person is having a formal social interaction or something along the lines.
    /// </summary>
    Formal = 1 << 2,
    /// <summary>
    /// The person wants to have a workout.
    /// </summary>
    Workout = 1 << 3,
    /// <summary>
    /// The person desires to go to the beach.
    /// </summary>
    Swimwear = 1 << 4,
    /// <summary>
    /// The person desires to go to bed.
    /// </summary>
    Sleep = 1 << 5,
    /// <summary>
    /// The person wants to wear summer clothes.
    /// </summary>
    Summer = 1 << 6,
    /// <summary>
    /// The person wants to wear winter clothes.
    /// </summary>
    Winter = 1 << 7,
    /// <summary>
    /// The person wants to wear their work uniform.
    /// </summary>
    Work = 1 << 8,
    /// <summary>
    /// The person's clothes must not flammable or be able to catch hold of something.
    /// </summary>
    Safety = 1 << 9
}

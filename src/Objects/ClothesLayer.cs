using MLEM.Misc;

namespace TinyLife.Objects;

/// <summary>
/// A bitwise enum representing different possible layers of clothes.
/// </summary>
[Flags]
public enum ClothesLayer
{
    /// <summary>
    /// The layer for the person's body.
    /// </summary>
    Body = 1 << 0,
    /// <summary>
    /// The layer for eyes.
    /// </summary>
    Eyes = 1 << 1,
    /// <summary>
    /// The layer for pants to be worn on.
    /// </summary>
    Pants = 1 << 2,
    /// <summary>
    /// The layer for arms to be shown on or worn on.
    /// </summary>
    Arms = 1 << 3,
    /// <summary>
    /// The layer for shirts and jackets.
    /// </summary>
    Shirt = 1 << 4,
    /// <summary>
    /// The layer for neck accessories.
    /// </summary>
    Accessories = 1 << 5,
    /// <summary>
    /// The layer for facial hair.
    /// </summary>
    FacialHair = 1 << 6,
    /// <summary>
    /// The layer for a person's hair.
    /// </summary>
    Hair = 1 << 7,
    /// <summary>
    /// The layer for hat-like clothing to be worn on.
    /// </summary>
    HeadAccessories = 1 << 8,
    /// <summary>
    /// The layer for stuff worn over the face.
    /// </summary>
    FaceAccessories = 1 << 9,
    /// <summary>
    /// The layer for arm accessories (watches, bracelets)
    /// </summary>
    ArmAccessories = 1 << 10,
    /// <summary>
    /// The layer for shoes, flip flops, socks and whatnot.
    /// </summary>
    Shoes = 1 << 11
}

/// <summary>
/// Combinations of <see cref="ClothesLayer"/> flags. They are not enum members, so <see cref="Clothes.Layers"/> lists only the real layers.
/// </summary>
public static class ClothesLayerCombinations
{
    extension(ClothesLayer)
    {
        /// <summary>
        /// No layer.
        /// </summary>
        public static ClothesLayer None => 0;
    }
}

/*
 * Keeps a name-keyed registry of painting kinds, each with a minimum skill level, a sale markup
 * and a texture. The static constructor fills it with eleven built-in kinds through Register, and
 * the public Types view reads the same dictionary, so kinds registered later also appear there.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using JetBrains.Annotations;
using Newtonsoft.Json;
using MLEM.Data.Json;
using MLEM.Textures;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Skills;

[JsonConverter(typeof(StaticJsonConverter<PaintingType>), typeof(PaintingType), nameof(PrivateTypes))]
[PublicAPI]
public class PaintingType {

    /// <summary>
    /// Field initializers run before the static constructor body, so this dictionary already exists
    /// when the built-in registrations use it.
    /// </summary>
    private static readonly Dictionary<string, PaintingType> PrivateTypes = new Dictionary<string, PaintingType>();
    public static readonly ReadOnlyDictionary<string, PaintingType> Types = new ReadOnlyDictionary<string, PaintingType>(PrivateTypes);

    public readonly string Name;
    public readonly int MinLevel;
    public readonly TextureRegion Texture;

    /// <summary>
    /// Base money markup that this painting can be sold for
    /// </summary>
    public readonly float BaseMarkup;

    static PaintingType() {
        Register(new PaintingType("House", 0, 0.75f));
        Register(new PaintingType("Kelp", 2, 1f));
        Register(new PaintingType("Tree", 3, 1.1f));
        Register(new PaintingType("FlowerField", 4, 1.1f));
        Register(new PaintingType("StarryNight", 8, 1.25f));
        Register(new PaintingType("Mountains", 7, 1.25f));
        Register(new PaintingType("Sunset", 8, 1.25f));
        Register(new PaintingType("TheYell", 9, 1.5f));
        Register(new PaintingType("Clocks", 7, 1.5f));
        Register(new PaintingType("Waves", 8, 1.5f));
        Register(new PaintingType("Bridge", 4, 1.5f));
    }

    public PaintingType(string name, int minLevel, float baseMarkup) {
        this.Name = name;
        this.MinLevel = minLevel;
        this.BaseMarkup = baseMarkup;
        // The texture name is the painting name with a Painting prefix, so Kelp looks up
        // PaintingKelp.
        this.Texture = FurnitureType.GetTexture($"Painting{name}", true);
    }

    public static PaintingType Register(PaintingType type) {
        SaveHandler.EnsureModdedName(type.Name);
        // Dictionary.Add throws on a name that is already registered, so each painting name can be
        // registered only once.
        PrivateTypes.Add(type.Name, type);
        return type;
    }
}

/*
 * Defines a registry of named emotion kinds, each pairing an icon, a color and a negative,
 * positive or neutral category. Built-in kinds are created as static fields and go through
 * Register, which stores them by name in a private dictionary shown read-only through Types.
 * Further kinds can be added at runtime the same way.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MLEM.Data.Json;
using TinyLife.Utilities;

namespace TinyLife.Emotions {
    /// <summary>
    /// The converter finds the PrivateTypes field by this name string, so renaming that field means
    /// changing this argument too.
    /// </summary>
    [JsonConverter(typeof(StaticJsonConverter<EmotionType>), typeof(EmotionType), "PrivateTypes")]
    public class EmotionType {

        /// <summary>
        /// Must stay declared above the built-in fields, because static initializers run in textual
        /// order and Register would otherwise add to a dictionary that does not exist yet.
        /// </summary>
        private static readonly Dictionary<string, EmotionType> PrivateTypes = new();
        /// <summary>
        /// Wraps PrivateTypes rather than copying it, so kinds registered later still show up here.
        /// </summary>
        public static readonly ReadOnlyDictionary<string, EmotionType> Types = new(PrivateTypes);

        public readonly string Name;
        public readonly TextureRegion Icon;
        public readonly Color Color;
        public readonly TypeCategory Category;

        /// <summary>
        /// Each built-in kind is registered as its field is initialized, in the order listed. Their
        /// icons use indices 0 to 16 in turn, with the second index fixed at 12.
        /// </summary>
        public static readonly EmotionType
            Fine = Register(new("Fine", TextureHandler.UiTexture[0, 12], Color.Gray, TypeCategory.Neutral)),
            Uncomfortable = Register(new("Uncomfortable", TextureHandler.UiTexture[1, 12], ColorHelper.FromHexRgb(0xF0533E), TypeCategory.Negative)),
            Asleep = Register(new("Asleep", TextureHandler.UiTexture[2, 12], ColorHelper.FromHexRgb(0x3945), TypeCategory.Neutral)),
            Happy = Register(new("Happy", TextureHandler.UiTexture[3, 12], ColorHelper.FromHexRgb(0x208A08), TypeCategory.Positive)),
            Embarrassed = Register(new("Embarrassed", TextureHandler.UiTexture[4, 12], ColorHelper.FromHexRgb(0xFAE01E), TypeCategory.Negative)),
            Sad = Register(new("Sad", TextureHandler.UiTexture[5, 12], ColorHelper.FromHexRgb(0x0D417A), TypeCategory.Negative)),
            Bored = Register(new("Bored", TextureHandler.UiTexture[6, 12], Color.DimGray, TypeCategory.Negative)),
            Frisky =  Register(new("Frisky", TextureHandler.UiTexture[7, 12], Color.HotPink, TypeCategory.Positive)),
            Creative = Register(new("Creative", TextureHandler.UiTexture[8, 12], ColorHelper.FromHexRgb(0xFF8C00), TypeCategory.Positive)),
            Focused = Register(new("Focused", TextureHandler.UiTexture[9, 12], ColorHelper.FromHexRgb(0x19BFE0), TypeCategory.Positive)),
            Stunned = Register(new("Stunned", TextureHandler.UiTexture[10, 12], ColorHelper.FromHexRgb(0x03FC66), TypeCategory.Negative)),
            Angry = Register(new("Angry", TextureHandler.UiTexture[11, 12], ColorHelper.FromHexRgb(0xD40007), TypeCategory.Negative)),
            Energetic = Register(new("Energetic", TextureHandler.UiTexture[12, 12], ColorHelper.FromHexRgb(0xDDFF00),TypeCategory.Positive)),
            Uneasy = Register(new("Uneasy", TextureHandler.UiTexture[13, 12], ColorHelper.FromHexRgb(0x647514), TypeCategory.Negative)),
            Relaxed = Register(new("Relaxed", TextureHandler.UiTexture[14, 12], ColorHelper.FromHexRgb(0xA959FF), TypeCategory.Positive)),
            Confident = Register(new("Confident", TextureHandler.UiTexture[15, 12], ColorHelper.FromHexRgb(0x1FFFB8), TypeCategory.Positive)),
            Goofy = Register(new("Goofy", TextureHandler.UiTexture[16, 12], ColorHelper.FromHexRgb(0xC800FF), TypeCategory.Positive))
            ;

        public EmotionType(string name, TextureRegion icon, Color color, TypeCategory category) {
            this.Name = name;
            this.Icon = icon;
            this.Color = color;
            this.Category = category;
        }

        public enum TypeCategory {
            Negative,
            Positive,
            Neutral,
        }

        public static EmotionType Register(EmotionType type) {
            // The name goes to SaveHandler.EnsureModdedName before anything is stored, so if that
            // call throws, the registry stays unchanged.
            SaveHandler.EnsureModdedName(type.Name);
            // Dictionary.Add throws when the name is already present, so each name can be
            // registered only once and the first registration stays in place.
            PrivateTypes.Add(type.Name, type);
            return type;
        }
    }
}

/*
 * Personality traits live in a static registry: each public field builds one trait and passes it
 * through Register, which adds it to a private dictionary keyed by name. Types exposes that
 * dictionary read-only, and the JSON converter is pointed at the same field. Each trait carries an
 * icon, optional skill multipliers, allowed ages, a category and a deferred list of traits it
 * excludes. FillRandomly draws non-hidden traits until a person reaches the major-trait cap for
 * their age. The Thrifty helpers work out a price factor that is stable per object and day, and
 * randomly add an emotion after a purchase.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife;

/// <summary>
/// The converter is given the name of the private registry field, so it works against the same
/// dictionary that Register fills.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<PersonalityType>), typeof(PersonalityType), nameof(PrivateTypes))]
public class PersonalityType : IEmotionSource {
    /// <summary>
    /// Static initializers run in textual order, so this dictionary must stay above every trait
    /// field; otherwise Register would call Add on a null dictionary.
    /// </summary>
    private static readonly Dictionary<string, PersonalityType> PrivateTypes = new Dictionary<string, PersonalityType>();
    private static readonly Random Random = new Random();
    /// <summary>
    /// ReadOnlyDictionary wraps rather than copies, so traits registered later, such as through
    /// Register from outside this class, still appear here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, PersonalityType> Types = new ReadOnlyDictionary<string, PersonalityType>(PrivateTypes);
    /// <summary>
    /// FillRandomly indexes this table with person.Age, so an age value without an entry here
    /// throws KeyNotFoundException there.
    /// </summary>
    public static readonly Dictionary<AgeGroup, int> MaxMajorsPerPerson = new Dictionary<AgeGroup, int> {
        {
            AgeGroup.Baby, 1
        }, {
            AgeGroup.Child, 1
        }, {
            AgeGroup.Adult, 2
        }
    };
    
    /// <summary>
    /// Multipliers may be negative, as for Lazy; a trait that never sets BoostedSkills keeps the
    /// default tuple with multiplier 0.
    /// </summary>
    public static readonly PersonalityType Lazy = Register(new PersonalityType("Lazy", TextureHandler.UiTexture[new Point(0, 9)]) {
        BoostedSkills = (SkillCategory.Physical, -0.15f),
    });
    
    /// <summary>
    /// An exclusion only needs to be listed on one side: IsCompatible checks both traits' lists, so
    /// Lazy does not list Energetic.
    /// </summary>
    public static readonly PersonalityType Energetic = Register(new PersonalityType("Energetic", TextureHandler.UiTexture[new Point(1, 9)]) {
        BoostedSkills = (SkillCategory.Physical, 0.1f),
        Incompatible = () => new[] { Lazy }
    });
    
    public static readonly PersonalityType Creative = Register(new PersonalityType("Creative", TextureHandler.UiTexture[new Point(2, 9)]) {
        BoostedSkills = (SkillCategory.Creative, 0.2f),
    });
    
    public static readonly PersonalityType Likeable = Register(new PersonalityType("Likeable", TextureHandler.UiTexture[new Point(3, 9)]) {
        BoostedSkills = (SkillCategory.Social, 0.1f),
    });
    
    public static readonly PersonalityType Mean = Register(new PersonalityType("Mean", TextureHandler.UiTexture[new Point(4, 9)]) {
        BoostedSkills = (SkillCategory.Social, -0.1f),
        Incompatible = () => new[] { Likeable }
    });
    
    /// <summary>
    /// Setting AllowedAges replaces the default Child | Adult, so this trait is adult-only.
    /// </summary>
    public static readonly PersonalityType Ambitious = Register(new PersonalityType("Ambitious", TextureHandler.UiTexture[new Point(5, 9)]) {
        AllowedAges = AgeGroup.Adult,
        Incompatible = () => new[] { Lazy }
    });
    
    public static readonly PersonalityType Thinker = Register(new PersonalityType("Thinker", TextureHandler.UiTexture[new Point(6, 9)]) {
        BoostedSkills = (SkillCategory.Logical, 0.2f),
    });
    
    public static readonly PersonalityType Introverted = Register(new PersonalityType("Introverted", TextureHandler.UiTexture[new Point(7, 9)]));
    
    public static readonly PersonalityType Extroverted = Register(new PersonalityType("Extroverted", TextureHandler.UiTexture[new Point(8, 9)]) {
        BoostedSkills = (SkillCategory.Social, 0.2f),
        Incompatible = () => new[] { Introverted }
    });

    /// <summary>
    /// HatesChildren is declared further down and is still null at this point in static
    /// initialization. Wrapping the list in a lambda defers the lookup until IsCompatible runs.
    /// </summary>
    public static readonly PersonalityType FamilyFocused = Register(new PersonalityType("FamilyFocused", TextureHandler.UiTexture[new Point(13, 10)]) {
        BoostedSkills = (SkillCategory.Social, 0.1f),
        AllowedAges = AgeGroup.Adult,
        Incompatible = () => new[] { HatesChildren }
    });

    /// <summary>
    /// BoostedSkillTypes targets individual skills instead of a whole category; this trait leaves
    /// BoostedSkills at its default.
    /// </summary>
    public static readonly PersonalityType Foodie = Register(new PersonalityType("Foodie", TextureHandler.UiTexture[new Point(11, 10)]) {
        BoostedSkillTypes = new[] {
            (SkillType.Cooking, 0.4f),
            (SkillType.Baking, 0.4f),
        }
    });

    public static readonly PersonalityType Outdoorsy = Register(new PersonalityType("Outdoorsy", TextureHandler.UiTexture[new Point(10, 10)]));
    
    public static readonly PersonalityType Techie = Register(new PersonalityType("Techie", TextureHandler.UiTexture[new Point(9, 10)]) {
        BoostedSkillTypes = new[] {
            (SkillType.Gaming, 0.25f),
            (SkillType.Programming, 0.25f),
            (SkillType.Repair, 0.25f),
        },
        AllowedAges = AgeGroup.Adult,
    });
    
    public static readonly PersonalityType Thrifty = Register(new PersonalityType("Thrifty", TextureHandler.UiTexture[new Point(8, 10)]) {
        BoostedSkillTypes = new[] {
            (SkillType.Repair, 0.25f),
        },
        AllowedAges = AgeGroup.Adult,
    });
    
    /// <summary>
    /// The default AllowedAges leaves out Baby, so each baby trait must set it explicitly.
    /// </summary>
    public static readonly PersonalityType Independent = Register(new PersonalityType("Independent", TextureHandler.UiTexture[new Point(19, 9)]) {
        AllowedAges = AgeGroup.Baby,
        Incompatible = () => new[] { Clingy }
    });
    
    public static readonly PersonalityType FastLearner = Register(new PersonalityType("FastLearner", TextureHandler.UiTexture[new Point(20, 9)]) {
        AllowedAges = AgeGroup.Baby,
        BoostedSkills = (SkillCategory.All, 0.75f),
    });
    
    public static readonly PersonalityType Clingy = Register(new PersonalityType("Clingy", TextureHandler.UiTexture[new Point(21, 9)]) {
        AllowedAges = AgeGroup.Baby,
        BoostedSkills = (SkillCategory.Social, 0.25f),
    });
    
    public static readonly PersonalityType AfraidOfStrangers = Register(new PersonalityType("AfraidOfStrangers", TextureHandler.UiTexture[new Point(22, 9)]) {
        AllowedAges = AgeGroup.Baby,
        BoostedSkills = (SkillCategory.Social, -0.25f),
    });
    
    /// <summary>
    /// Minor traits do not count toward MaxMajorsPerPerson, but FillRandomly can still draw them.
    /// </summary>
    public static readonly PersonalityType Asexual = Register(new PersonalityType("Asexual", TextureHandler.UiTexture[new Point(9, 9)]) {
        Category = TypeCategory.Minor,
        AllowedAges = AgeGroup.Adult,
    });
    
    public static readonly PersonalityType Aromantic = Register(new PersonalityType("Aromantic", TextureHandler.UiTexture[new Point(10, 9)]) {
        Category = TypeCategory.Minor,
        AllowedAges = AgeGroup.Adult,
    });
    
    public static readonly PersonalityType HatesChildren = Register(new PersonalityType("HatesChildren", TextureHandler.UiTexture[new Point(12, 10)]) {
        Category = TypeCategory.Minor,
        AllowedAges = AgeGroup.Adult,
    });
    
    /// <summary>
    /// The three diet traits each list the other two, so a person can hold at most one of them.
    /// </summary>
    public static readonly PersonalityType Pescetarian = Register(new PersonalityType("Pescetarian", TextureHandler.UiTexture[new Point(16, 9)]) {
        Category = TypeCategory.Minor,
        Incompatible = () => new[] { Vegetarian, Vegan }
    });
    
    public static readonly PersonalityType Vegetarian = Register(new PersonalityType("Vegetarian", TextureHandler.UiTexture[new Point(17, 9)]) {
        Category = TypeCategory.Minor,
        Incompatible = () => new[] { Pescetarian, Vegan }
    });
    
    public static readonly PersonalityType Vegan = Register(new PersonalityType("Vegan", TextureHandler.UiTexture[new Point(18, 9)]) {
        Category = TypeCategory.Minor,
        Incompatible = () => new[] { Pescetarian, Vegetarian }
    });

    #region Hidden

    /// <summary>
    /// Hidden traits are never drawn by FillRandomly; they are only ever added directly.
    /// </summary>
    public static readonly PersonalityType MasterChef = Register(new PersonalityType("MasterChef", TextureHandler.UiTexture[new Point(11, 9)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType SmartKid = Register(new PersonalityType("SmartKid", TextureHandler.UiTexture[new Point(12, 9)]) {
        BoostedSkills = (SkillCategory.All, 0.15f),
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType GymRat = Register(new PersonalityType("GymRat", TextureHandler.UiTexture[new Point(13, 9)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType HouseholdHero = Register(new PersonalityType("HouseholdHero", TextureHandler.UiTexture[new Point(14, 9)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType ComputerAddict = Register(new PersonalityType("ComputerAddict", TextureHandler.UiTexture[new Point(15, 9)]) {
        Category = TypeCategory.Hidden,
    });

    public static readonly PersonalityType FriendOfEveryone = Register(new PersonalityType("FriendOfEveryone", TextureHandler.UiTexture[new Point(15, 10)]) {
        BoostedSkills = (SkillCategory.Social, 0.1f),
        Category = TypeCategory.Hidden,
    });

    public static readonly PersonalityType Millionaire = Register(new PersonalityType("Millionaire", TextureHandler.UiTexture[new Point(14, 10)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType CapableCarpenter = Register(new PersonalityType("CapableCarpenter", TextureHandler.UiTexture[new Point(16, 10)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType PerfectPainter = Register(new PersonalityType("PerfectPainter", TextureHandler.UiTexture[new Point(17, 10)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType CreativeChild = Register(new PersonalityType("CreativeChild", TextureHandler.UiTexture[new Point(19, 10)]) {
        BoostedSkills = (SkillCategory.Creative, 0.2f),
        Category = TypeCategory.Hidden,
    });

    public static readonly PersonalityType ReadBaby = Register(new PersonalityType("ReadBaby", TextureHandler.UiTexture[new Point(17, 4)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType CommunicativeBaby = Register(new PersonalityType("CommunicativeBaby", TextureHandler.UiTexture[new Point(18, 4)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType Writer = Register(new PersonalityType("Writer", TextureHandler.UiTexture[new Point(20, 10)]) {
        Category = TypeCategory.Hidden,
    });
    
    public static readonly PersonalityType CityNative = Register(new PersonalityType("CityNative", TextureHandler.UiTexture[new Point(18, 10)]) {
        Category = TypeCategory.Hidden,
    });

    #endregion

    /// <summary>
    /// Used both as the registry key and as the localization key for the trait's display name.
    /// </summary>
    public readonly string Name;
    public readonly TextureRegion Texture;

    /// <summary>
    /// Puts the localized trait name into the UI "PersonalitySource" template when this trait is
    /// shown as an emotion's cause.
    /// </summary>
    public string SourceString => Localization.Get(LnCategory.Ui, "PersonalitySource", Localization.Get(LnCategory.Personalities, Name));
    /// <summary>
    /// A null value means this trait excludes nothing on its own side. The function runs on every
    /// IsCompatible call and builds a new array each time.
    /// </summary>
    public Func<PersonalityType[]> Incompatible { get; init; }
    public (SkillCategory Category, float Multiplier) BoostedSkills { get; init; }
    public (SkillType Type, float Multiplier)[] BoostedSkillTypes { get; init; }
    public AgeGroup AllowedAges { get; init; } = AgeGroup.Child | AgeGroup.Adult;
    public TypeCategory Category { get; init; }

    /// <summary>
    /// Building an instance does not register it; only Register makes it visible through Types.
    /// </summary>
    public PersonalityType(string name, TextureRegion texture) {
        this.Name = name;
        this.Texture = texture;
    }

    /// <summary>
    /// A trait is never compatible with itself. For Energetic against Lazy, Energetic's list
    /// contains Lazy, so the first check fails. For Lazy against Energetic, Lazy's null list yields
    /// null and `?? true` passes, but Energetic's list still rejects it.
    /// </summary>
    public bool IsCompatible(PersonalityType other) {
        // ReSharper disable once SimplifyConditionalTernaryExpression
        return other != this
             && (!this.Incompatible?.Invoke().Contains(other) ?? true)
            && (!other.Incompatible?.Invoke().Contains(this) ?? true);
    }

    /// <summary>
    /// Lays out a 30 by 25 box scaled by scale, with a 16-pixel icon at the top centre and the
    /// localized name centred at the bottom.
    /// </summary>
    public Group CreateInfoGroup(Anchor anchor, float scale) {
        Group group = new Group(anchor, new Vector2(30f, 25f) * scale, false);
        group.AddChild(new Image(Anchor.TopCenter, Vector2.One * 16f * scale, this.Texture) {  });

        Paragraph p = group.AddChild(new Paragraph(Anchor.BottomCenter, 1f, Localization.Get(LnCategory.Personalities, this.Name), true) {
            TextScaleMultiplier = scale,
            Alignment = MLEM.Formatting.TextAlignment.Center,
        });

        return group;
    }

    /// <summary>
    /// Dictionary.Add throws ArgumentException on a repeated name, so each name can be registered
    /// only once. Returning the same instance lets Register be used directly in a field
    /// initializer.
    /// </summary>
    public static PersonalityType Register(PersonalityType type) {
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }

    /// <summary>
    /// The candidate array is rebuilt on every pass, so CanApplyPersonality sees traits added
    /// earlier in the same loop. A minor draw does not raise the major count. For example, an adult
    /// who draws Vegan and then two major traits ends up with three traits and then stops.
    /// </summary>
    public static void FillRandomly(Person person, Random random) {
        while (person.PersonalityTypes.Count(t => t.Category == TypeCategory.Major) < MaxMajorsPerPerson[person.Age]) {
            person.PersonalityTypes.Add(random.GetRandomEntry(
                Types.Values.Where(t => t.Category != TypeCategory.Hidden && person.CanApplyPersonality(t)).ToArray()));
        }
    }

    /// <summary>
    /// The seed combines the object name and the day number, so one person sees the same result for
    /// one object all day. If the first roll is at or below 0.35, a second value from the rotated
    /// seed, between 0.65 and 0.95, becomes the price factor; otherwise the price is unchanged.
    /// </summary>
    internal static float GetThriftyModifier(Person person, string objectName) {
        if (person.HasPersonality(PersonalityType.Thrifty)) {
            SeedSource randSource = default(SeedSource).Add(objectName).Add(person.Map.Time.Days);
            if (SingleRandom.Single(randSource) <= 0.35f) {
                return SingleRandom.Single(0.65f, 0.95f, randSource.Rotate());
            }
        }

        return 1f;
    }

    /// <summary>
    /// This uses the shared Random instead of a seed, so the 75 percent chance is rolled fresh on
    /// every call. A non-null customPrice picks the cheap-item emotion, and a null one picks the
    /// expensive-item emotion. The emotion lasts four hours and names both Thrifty and the caller's
    /// source.
    /// </summary>
    internal static void AddThriftyEmotions(Person person, float? customPrice, IEmotionSource emotionSource) {
        if (person.HasPersonality(PersonalityType.Thrifty) && PersonalityType.Random.NextSingle() <= 0.75f) {
            EmotionModifier mod = customPrice != null
                ? EmotionModifier.ThriftyBoughtCheapItem
                : EmotionModifier.ThriftyBoughtExpensiveItem;
            person.AddEmotion(mod, 2, TimeSpan.FromHours(4), new CombinedEmotionSource(PersonalityType.Thrifty, emotionSource));
        }
    }

    /// <summary>
    /// Major is the first member and so the default value: any trait that does not set Category
    /// counts as major.
    /// </summary>
    public enum TypeCategory {
        Major,
        Minor,
        Hidden
    }
}

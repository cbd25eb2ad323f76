/*
 * Defines the skill kinds and a registry of them keyed by name, filled as each static field at the
 * end of the class calls Register. Each kind carries a base maximum level, category flags and
 * optional delegates: an age multiplier that GetMaxLevel applies, rewards mapping a skill and two
 * ages to a personality or extra skill levels, and unlock entries that Skill.Gain lists in its
 * level-up notification. GetRandomQuality turns a person's progress in a skill into a weighted
 * draw of a creation quality, lets handlers adjust the weights and may add an emotion.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicEnums;
using JetBrains.Annotations;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Textures;
using Newtonsoft.Json;
using MLEM.Data.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Skills;

[JsonConverter(typeof(StaticJsonConverter<SkillType>), typeof(SkillType), nameof(PrivateTypes))]
[PublicAPI]
public class SkillType {

    public static readonly SkillCategory[] AllCategories = EnumHelper.GetValues<SkillCategory>();

    /// <summary>
    /// Static fields are initialized in text order, so this dictionary must stay above the
    /// registered skill fields at the end of the class; below them, their Register calls would find
    /// it still null.
    /// </summary>
    private static readonly Dictionary<string, SkillType> PrivateTypes = new Dictionary<string, SkillType>();
    public static readonly ReadOnlyDictionary<string, SkillType> Types = new ReadOnlyDictionary<string, SkillType>(PrivateTypes);

    public readonly string Name;
    public readonly TextureRegion Texture;
    public readonly int MaxLevel;
    public readonly SkillCategory Categories;

    /// <summary>Multipliers that are applied to <see cref="MaxLevel"/>. Default depends upon person age and is 1 for adults, and lower for children</summary>
    public Func<AgeGroup, float> MaxLevelMultipliers { get; init; }

    public Func<(Skill skill, AgeGroup oldAge, AgeGroup newAge), PersonalityType> RewardPersonality { get; init; }
    public Func<(Skill skill, AgeGroup oldAge, AgeGroup newAge), IEnumerable<(SkillType skill, int levels)>> RewardSkills { get; init; }
    /// <summary>Actions that should be displayed in the skill earned notification as newly unlocked actions. Formatted as level+new action</summary>
    public Func<Person, Skill, IEnumerable<(int level, string action)>> AdditionalEarnedActions { get; init; }
    /// <summary>Allows you to override the <see cref="AgeGroup"/>s that this skill works for</summary>
    public AgeGroup RequiredAges { get; init; } = AgeGroup.Child | AgeGroup.Adult;

    public SkillType(string name, TextureRegion texture, int maxLevel, SkillCategory categories) {
        this.Name = name;
        this.Texture = texture;
        this.MaxLevel = maxLevel;
        this.Categories = categories;
        // Default multiplier gives a child a third of MaxLevel and every other age the full value;
        // an init assignment in an object initializer replaces it, since that runs after the
        // constructor.
        this.MaxLevelMultipliers = age => age == AgeGroup.Child ? 1f / 3 : 1f;
    }

    public static event Action<(Person person, SkillType skill, Random random, bool modifyEmotions, Dictionary<Quality, float> weights)> OnGetRandomQuality;
    public static event Action<(Person person, SkillType skill, bool modifyEmotions, IEmotionSource source, Quality quality)> OnRandomQuality;
    
    /// <summary>Gets a random quality for the given person.</summary>
    /// <param name="person">The person to get the quality for</param>
    /// <param name="random">The random number generator used to determine the quality</param>
    /// <param name="modifyEmotions">Whether this operation should modify the emotions of the given person (adding creative emotions)</param>
    /// <param name="source">An optional <see cref="IEmotionSource"/> for the emotions</param>
    /// <param name="alwaysAllowAverage">If true, the <see cref="Quality.Average"/> will not depend on skill progress but is instead always allowed, with a standard chance</param>
    public Quality GetRandomQuality(Person person, Random random, bool modifyEmotions = true, IEmotionSource source = null, bool alwaysAllowAverage = false) {
        var skillPerc = person.GetSkillTotalPercentage(this);

        // Weights shift with total progress. At 0.3 they are Terrible 5, Average 150, Good 80,
        // Great 2, Perfect 1, Masterpiece 0, a total of 238, so Average comes up with chance
        // 150/238. Average gets 150 only inside the 0.15 to 0.9 band; outside it
        // alwaysAllowAverage gives 50 and otherwise 0.
        var weights = new Dictionary<Quality, float> {
            {Quality.Terrible, skillPerc < 0.25f ? 100 : 5},
            {Quality.Average, skillPerc is >= 0.15f and < 0.9f ? 150 : alwaysAllowAverage ? 50 : 0},
            {Quality.Good, skillPerc >= 0.25f ? 80 : 5},
            {Quality.Great, skillPerc >= 0.35f ? 50 : 2},
            {Quality.Perfect, skillPerc >= 0.5f ? 20 : 1},
            {Quality.Masterpiece, skillPerc >= 0.9f ? 10 : 0},
        };

        // creative children! RAHHHH!
        if (this.Categories.HasFlag(SkillCategory.Creative) && person.HasPersonality(PersonalityType.CreativeChild)) {
            // Only the three top qualities are doubled, and only for a creative skill used by a
            // person with the CreativeChild personality; at 0.3 progress Great goes from 2 to 4
            // and Perfect from 1 to 2, while a zero Masterpiece stays zero.
            foreach (var key in new[]{Quality.Great, Quality.Perfect, Quality.Masterpiece}) {
                weights[key] *= 2;
            }
        }
        
        // Handlers get the same dictionary that the draw below reads, so changing or adding
        // entries changes the odds.
        OnGetRandomQuality?.Invoke((person, this, random, alwaysAllowAverage, weights));

        // Picks a quality key with chance proportional to its weight, drawing from the caller's
        // Random instance.
        var quality = random.GetRandomWeightedEntry(weights, e => e.Value).Key;

        if (modifyEmotions) {
            switch (quality) {
                case Quality.Terrible:
                    // A Terrible result uses the angry variant when the person already feels angry
                    // and the plain one otherwise; either is added at strength 3 for three hours.
                    EmotionModifier mod = person.Emotion == EmotionType.Angry ? EmotionModifier.BadCreationAngry : EmotionModifier.BadCreation;
                    person.AddEmotion(mod, 3, TimeSpan.FromHours(3), source);
                    break;
                // A relational pattern on the enum's value, matching Perfect and any quality
                // numerically above it.
                case >= Quality.Perfect:
                    person.AddEmotion(EmotionModifier.PerfectCreation, 3, TimeSpan.FromHours(3), source);
                    break;
            }
        }

        OnRandomQuality?.Invoke((person, this, modifyEmotions, source, quality));

        return quality;
    }

    /// <summary>
    /// Floors the scaled maximum: a 10-level skill gives a child 10 × 1/3 = 3.33, so 3, and the
    /// 5-level Cleaning gives a child 1.
    /// </summary>
    public int GetMaxLevel(AgeGroup age) => (this.MaxLevel * this.MaxLevelMultipliers(age)).Floor();

    public static SkillType Register(SkillType type) {
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }

    /// <summary>
    /// Lists every food that needs this skill with its required level and a localized cook label;
    /// persons whose age is Adult or above only see foods with some source other than the child
    /// stove, while lower ages see all of them.
    /// </summary>
    public static readonly SkillType Cooking = Register(new SkillType("Cooking", TextureHandler.UiTexture[0, 3], 10, SkillCategory.Creative) {
        AdditionalEarnedActions = (p, s) => FoodType.Types.Values.Where(t => t.RequiredSkill == s.Type && (p.Age < AgeGroup.Adult || t.Sources.Any(ts => ts != FoodType.IngredientSource.ChildStove))).Select(t => (t.RequiredSkillLevel, Localization.Get(LnCategory.Ui, "Cook", t.DisplayName))),
    });
    public static readonly SkillType Painting = Register(new SkillType("Painting", TextureHandler.UiTexture[1, 3], 10, SkillCategory.Creative));
    public static readonly SkillType Charisma = Register(new SkillType("Charisma", TextureHandler.UiTexture[2, 3], 10, SkillCategory.Social));
    public static readonly SkillType Humor = Register(new SkillType("Humor", TextureHandler.UiTexture[3, 3], 10, SkillCategory.Social));
    public static readonly SkillType Programming = Register(new SkillType("Programming", TextureHandler.UiTexture[4, 3], 10, SkillCategory.Logical));
    public static readonly SkillType Repair = Register(new SkillType("Repair", TextureHandler.UiTexture[5, 3], 10, SkillCategory.Logical|SkillCategory.Physical));
    public static readonly SkillType Writing = Register(new SkillType("Writing", TextureHandler.UiTexture[6, 3], 10, SkillCategory.Creative));
    public static readonly SkillType Gaming = Register(new SkillType("Gaming", TextureHandler.UiTexture[7, 3], 10, SkillCategory.Logical));
    public static readonly SkillType Fitness = Register(new SkillType("Fitness", TextureHandler.UiTexture[8, 3], 10, SkillCategory.Physical));
    public static readonly SkillType Cleaning = Register(new SkillType("Cleaning", TextureHandler.UiTexture[9, 3], 5, SkillCategory.Physical));
    public static readonly SkillType Baking = Register(new SkillType("Baking", TextureHandler.UiTexture[8, 4], 10, SkillCategory.Creative) {
        AdditionalEarnedActions = (p, s) => FoodType.Types.Values.Where(t => t.RequiredSkill == s.Type && (p.Age < AgeGroup.Adult || t.Sources.Any(ts => ts != FoodType.IngredientSource.ChildStove))).Select(t => (t.RequiredSkillLevel, Localization.Get(LnCategory.Ui, "Bake", t.DisplayName))),
    });
    public static readonly SkillType Reasoning = Register(new SkillType("Reasoning", TextureHandler.UiTexture[16, 4], 10, SkillCategory.Logical));
    /// <summary>
    /// Lists every registered woodworking recipe with its required level; Skill.Gain keeps only the
    /// entries whose level equals the newly reached one.
    /// </summary>
    public static readonly SkillType Woodworking = Register(new SkillType("Woodworking", TextureHandler.UiTexture[9, 4], 10, SkillCategory.Creative|SkillCategory.Physical) {
        AdditionalEarnedActions = (p, s) => WoodworkingRecipe.Recipes.Values.Select(r => (r.RequiredLevel, Localization.Get(LnCategory.Ui, "CreateWoodwork", r.Output.GetDisplayName(null)))),
    });
    /// <summary>
    /// Unlike cooking and baking, drink entries are not filtered by the person's age.
    /// </summary>
    public static readonly SkillType DrinkMixing = Register(new SkillType("DrinkMixing", TextureHandler.UiTexture[20, 4], 10, SkillCategory.Creative|SkillCategory.Physical) {
        AdditionalEarnedActions = (p, s) => FoodType.Types.Values.Where(t => t.RequiredSkill == s.Type).Select(t => (t.RequiredSkillLevel, Localization.Get(LnCategory.Ui, "Mix", t.DisplayName))),
    });
    /// <summary>
    /// Baby-only skill: below level 3 neither reward applies; from level 3 it grants the ReadBaby
    /// personality and Writing levels equal to the level minus 2, so level 5 gives 3 Writing
    /// levels.
    /// </summary>
    public static readonly SkillType Reading = Register(new SkillType("Reading", TextureHandler.UiTexture[17, 4], 5, SkillCategory.Logical) {
        RequiredAges = AgeGroup.Baby,
        RewardPersonality = kv => kv.skill.Level < 3 ? null : PersonalityType.ReadBaby,
        RewardSkills = kv => kv.skill.Level < 3 ? null : new[]{(Writing, kv.skill.Level-2)},
    });
    /// <summary>
    /// From level 3 it grants Charisma at the level minus 2 and Humor at the level minus 3, so
    /// level 4 gives 2 and 1, and level 3 gives Humor 0.
    /// </summary>
    public static readonly SkillType Communication = Register(new SkillType("Communication", TextureHandler.UiTexture[18, 4], 5, SkillCategory.Social) {
        RequiredAges = AgeGroup.Baby,
        RewardPersonality = kv => kv.skill.Level < 3 ? null : PersonalityType.CommunicativeBaby,
        RewardSkills = kv => kv.skill.Level < 3 ? null : new[]{(Charisma, kv.skill.Level-2), (Humor, kv.skill.Level-3)},
    });
    public static readonly SkillType Potty = Register(new SkillType("Potty", TextureHandler.UiTexture[19, 4], 5, SkillCategory.Physical) {
        RequiredAges = AgeGroup.Baby,
    });
}

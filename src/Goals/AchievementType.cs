/*
 * Defines the catalog of achievement kinds. Each one pairs a name and an icon with an optional
 * goal set definition, and Register files it in a private dictionary keyed by name that Types
 * exposes read-only. Two kinds are registered through static fields and the rest in the static
 * constructor, all before any other static member can be used. Construct turns a kind into an
 * Achievement holding freshly built goals. OpenMenu reads the game's Achievement instances and
 * lists them by display name under completed and not-completed headings.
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
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Goals;

/// <summary>
///     Represents a specific type of achievement, also containing functionality, name and icon for that achievement.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<AchievementType>), typeof(AchievementType), nameof(PrivateTypes))]
public class AchievementType
{
    /// <summary>
    /// This must stay above the registering static fields. Field initializers run in textual order,
    /// so moving it below them would make Register add into a null dictionary.
    /// </summary>
    private static readonly Dictionary<string, AchievementType> PrivateTypes = new();
    /// <summary>
    /// This wraps PrivateTypes rather than copying it, so types registered later still appear here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, AchievementType> Types = new(PrivateTypes);

    /// <summary>
    /// Static field initializers run before the static constructor body, so this kind and the next
    /// are registered first.
    /// </summary>
    public static readonly AchievementType SomeoneDiesOnYourLot =
        Register(new AchievementType(nameof(SomeoneDiesOnYourLot), TextureHandler.UiTexture[31, 14]));

    public static readonly AchievementType DieOnPublicLot =
        Register(new AchievementType(nameof(DieOnPublicLot), TextureHandler.UiTexture[30, 14]));

    /// <summary>
    ///     The set of goals that has to be completed for this achievement, or null if it has none.
    /// </summary>
    public readonly GoalSetInfo Goals;

    /// <summary>
    ///     The icon used for this achievement.
    /// </summary>
    public readonly TextureRegion Icon;

    /// <summary>
    ///     The name of this achievement.
    /// </summary>
    public readonly string Name;

    static AchievementType()
    {
        // The goal item names are copied into a set when this line runs. Food types registered
        // afterwards are therefore not required. Repeat creations of the same food type count
        // once.
        Register(new AchievementType("CreateEveryFood", TextureHandler.UiTexture[30, 15],
            AutoGoalInfo.Distinct<FoodTypedItem>("Create", FoodType.Types.Values.Where(f => !f.Container.IsDrink)
                .Select(t => t.Name),
                f => f.FoodType.Name, triggers: GoalTrigger.FurnitureCreated)));
        Register(new AchievementType("CreateEveryPainting", TextureHandler.UiTexture[29, 15],
            AutoGoalInfo.Distinct<Painting>("Create", TinyLife.Skills.PaintingType.Types.Values.Select(p => p.Name),
                f => f.PaintingType.Name, triggers: GoalTrigger.FurnitureCreated)));
        // Each FoodEaten trigger adds its value to a running sum, which has to reach 100. Only
        // food whose sources include the sink passes the condition.
        Register(new AchievementType("DrinkLotsOfWater", TextureHandler.UiTexture[28, 15],
            AutoGoalInfo.Amount<Food>("Drink", 100, f => f.FoodType.Sources.Contains(FoodType.IngredientSource.Sink)
                , triggers: GoalTrigger.FoodEaten)));
        Register(new AchievementType("CompleteManyBooks", TextureHandler.UiTexture[27, 15],
            AutoGoalInfo.Amount<Project>("Complete", 25, p => p.Type == "Book",
                triggers: GoalTrigger.ProjectCompleted)));
        Register(new AchievementType("PassOutOften", TextureHandler.UiTexture[26, 15],
            AutoGoalInfo.Amount<PassOutAction>("PassOut", 50, triggers: GoalTrigger.ActionCompleted)));
        // When HomeLot is null the count is a null int?, and null >= 10 is false. A person without
        // a home lot never meets this goal.
        Register(new AchievementType("HaveManyBrokenObjects", TextureHandler.UiTexture[25, 15],
            AutoGoalInfo.Conditioned<Person>("HaveObjects", f => f.HomeLot?.GetObjects<BreakableFurniture>().Count(f => f.Broken) >= 10,
                GoalTrigger.PersonUpdate)));
        // The required count is the number of skill types whose RequiredAges differs from
        // AgeGroup.Baby. With 12 such types, a person needs at least 12 entries in Skills.
        Register(new AchievementType("HaveEverySkill", TextureHandler.UiTexture[24, 15],
            AutoGoalInfo.Conditioned<Person>("Have", p => p.Skills.Count >= SkillType.Types.Values.Count(t => t.RequiredAges != AgeGroup.Baby),
                GoalTrigger.PersonUpdate)));
        // Only skills at or above their own type's MaxLevel are counted, and that count must reach
        // the same non-Baby type count.
        Register(new AchievementType("MaxEverySkill", TextureHandler.UiTexture[23, 15],
            AutoGoalInfo.Conditioned<Person>("Max",
                p => p.Skills.Values.Count(s => s.Level >= s.Type.MaxLevel) >= SkillType.Types.Values.Count(t => t.RequiredAges != AgeGroup.Baby),
                GoalTrigger.PersonUpdate)));
        Register(new AchievementType("CreateEveryWoodwork", TextureHandler.UiTexture[31, 15],
            AutoGoalInfo.Distinct<Furniture>("Create",
                WoodworkingRecipe.Recipes.Values.Select(r => r.Output.Settings.Name),
                f => f.Type.Settings.Name, triggers: GoalTrigger.FurnitureCreated)));
        // If there is no Slept memory the result is null, and null >= 24 is false, so the goal
        // stays unmet.
        Register(new AchievementType(
            "StayAwake24Hours", TextureHandler.UiTexture[29, 14],
            AutoGoalInfo.Conditioned<Person>("StayAwake",
                p => p.GetTimeSinceMemory<Memory>(MemoryType.Slept)?.TotalHours >= 24, GoalTrigger.PersonUpdate)
        ));
        Register(new AchievementType(
            "Befriend25People", TextureHandler.UiTexture[28, 14],
            AutoGoalInfo.Conditioned<Person>("Befriend",
                p => p.Relationships.Count(r => r.Type >= RelationshipType.Friends) >= 25, GoalTrigger.PersonUpdate)
        ));
    }

    /// <summary>
    ///     This achievements display name.
    /// </summary>
    public string DisplayName => Localization.Get(LnCategory.Achievements, this.Name);

    /// <summary>
    /// A single goal is wrapped in a GoalSetInfo with one entry, keyed by that goal's name.
    /// </summary>
    public AchievementType(string name, TextureRegion icon, GoalInfo goal) : this(name, icon, new GoalSetInfo(goal))
    {
    }

    /// <summary>
    /// With goals left null, Construct yields an Achievement whose Goals are null, so its Update
    /// never completes it.
    /// </summary>
    public AchievementType(string name, TextureRegion icon, GoalSetInfo goals = null)
    {
        this.Name = name;
        this.Icon = icon;
        this.Goals = goals;
    }

    /// <summary>
    /// Every call builds a new GoalSet, so no two Achievement instances share goal progress.
    /// </summary>
    public virtual Achievement Construct()
    {
        return new Achievement(this, this.Goals?.Construct());
    }

    /// <summary>
    /// Dictionary.Add throws on a duplicate name. The same instance is returned so the call can
    /// initialize a static field directly.
    /// </summary>
    public static AchievementType Register(AchievementType type)
    {
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }

    internal static void OpenMenu()
    {
        var cov = new CoveringGroup(true, null, true, true);
        var panel = cov.AddChild(new Panel(Anchor.Center, new(180, 150), Vector2.Zero, false, true));
        panel.AddGamepadScrolling();

        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "Achievements"), true){TextScale = 0.07F});
        panel.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "AchievementInfo")){PositionOffset = new(0, 1), TextScale = 0.055F});
        panel.AddChild(new VerticalSpace(4));

        var unlocked = new Group(Anchor.AutoLeft, Vector2.One);
        var locked = new Group(Anchor.AutoLeft, Vector2.One){PositionOffset = new(0, 4)};

        // Instances are sorted by localized name, and each one is routed to a group by its
        // Completed flag.
        foreach (Achievement a in GameImpl.Instance.Achievements.OrderBy(a => a.Type.DisplayName))
        {
            (a.Completed ? unlocked : locked).AddChild(a.CreateElement());
        }

        if (unlocked.GetChildren().Any())
        {
            // The heading is inserted at index 0 after the group is filled, so it sits above the
            // entries. A group with no entries is never added, so no empty heading appears.
            unlocked.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "CompletedAchievements")), 0);
            panel.AddChild(unlocked);
        }
        if (locked.GetChildren().Any())
        {
            locked.AddChild(new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Ui, "NotCompletedAchievements")), 0);
            panel.AddChild(locked);
        }

        // The covering group is registered under the name "Achievements".
        GameImpl.Instance.UiSystem.Add("Achievements", cov).CanBeActive = true;
    }
}

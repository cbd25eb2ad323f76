/*
 * Registers furniture that can be crafted at a given woodworking skill level, keyed by the output
 * furniture's name, each with a price multiplier and a crafting time. The static constructor adds
 * the built-in recipes, including one per tree stump kind, and GetVarieties turns every registered
 * recipe into a selectable action argument that checks money and skill, draws a preview and shows
 * the price.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using Newtonsoft.Json;
using MLEM.Data.Json;
using MLEM.Misc;
using MLEM.Ui.Elements;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Skills;

[JsonConverter(typeof(StaticJsonConverter<WoodworkingRecipe>), typeof(WoodworkingRecipe), nameof(PrivateRecipes))]
[PublicAPI]
public class WoodworkingRecipe {

    /// <summary>
    /// Field initializers run before the static constructor, so this dictionary exists when the
    /// built-in recipes are registered; Recipes is a read-only view over the same dictionary.
    /// </summary>
    private static readonly Dictionary<string, WoodworkingRecipe> PrivateRecipes = new Dictionary<string, WoodworkingRecipe>();
    public static readonly ReadOnlyDictionary<string, WoodworkingRecipe> Recipes = new ReadOnlyDictionary<string, WoodworkingRecipe>(PrivateRecipes);

    public readonly FurnitureType Output;
    public readonly int RequiredLevel;
    public readonly float PriceMultiplier;
    public readonly TimeSpan CraftingTime;
    /// <summary>
    /// The registry key comes from the output furniture's settings, so two recipes for the same
    /// furniture would collide.
    /// </summary>
    public string Name => this.Output.Settings.Name;

    public WoodworkingRecipe(FurnitureType output, int requiredLevel, float priceMultiplier, TimeSpan craftingTime) {
        this.Output = output;
        this.RequiredLevel = requiredLevel;
        this.PriceMultiplier = priceMultiplier;
        this.CraftingTime = craftingTime;
    }

    public static WoodworkingRecipe Register(WoodworkingRecipe recipe) {
        SaveHandler.EnsureModdedName(recipe.Name);
        // Dictionary.Add throws if a recipe with this output name is already registered.
        PrivateRecipes.Add(recipe.Name, recipe);
        return recipe;
    }

    static WoodworkingRecipe() {
        // Arguments are required level, price multiplier and crafting time; a ModernBed needs
        // level 7, costs 0.75 of the furniture price and takes eight hours.
        Register(new WoodworkingRecipe(FurnitureType.ModernBed, 7, 0.75f, TimeSpan.FromHours(8)));
        Register(new WoodworkingRecipe(FurnitureType.ModernSingleBed, 5, 0.75f, TimeSpan.FromHours(6)));
        Register(new WoodworkingRecipe(FurnitureType.LongDinnerTable, 4, 0.75f, TimeSpan.FromHours(4)));
        Register(new WoodworkingRecipe(FurnitureType.SquareDinnerTable, 3, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.TinyDinnerTable, 2, 0.75f, TimeSpan.FromHours(2.5)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleChair, 1, 0.75f, TimeSpan.FromHours(2)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleCounter, 2, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleBar, 2, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleBench, 4, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleNightstand, 2, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.WoodenStool, 1, 0.75f, TimeSpan.FromHours(1)));
        Register(new WoodworkingRecipe(FurnitureType.SmallOpenShelf, 5, 0.75f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.LargeOpenShelf, 6, 0.75f, TimeSpan.FromHours(4)));
        Register(new WoodworkingRecipe(FurnitureType.ModernCrib, 7, 0.75f, TimeSpan.FromHours(8)));
        Register(new WoodworkingRecipe(FurnitureType.SimpleChangingStation, 4, 0.75f, TimeSpan.FromHours(3)));

        // This group uses a lower multiplier than the first, so crafting costs half the furniture
        // price rather than three quarters.
        Register(new WoodworkingRecipe(FurnitureType.OrnateBed, 7, 0.5f, TimeSpan.FromHours(8)));
        Register(new WoodworkingRecipe(FurnitureType.OrnateFlowerBed, 7, 0.5f, TimeSpan.FromHours(8)));
        Register(new WoodworkingRecipe(FurnitureType.OrnateSingleBed, 5, 0.5f, TimeSpan.FromHours(6)));
        Register(new WoodworkingRecipe(FurnitureType.FourPostBed, 7, 0.5f, TimeSpan.FromHours(8)));
        Register(new WoodworkingRecipe(FurnitureType.TraditionalCounter, 2, 0.5f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.TraditionalBar, 2, 0.5f, TimeSpan.FromHours(3)));
        Register(new WoodworkingRecipe(FurnitureType.CushionedWoodworkingSofa, 4, 0.5f, TimeSpan.FromHours(6)));
        Register(new WoodworkingRecipe(FurnitureType.FullyCushionedWoodworkingSofa, 4, 0.5f, TimeSpan.FromHours(6)));
        Register(new WoodworkingRecipe(FurnitureType.LargeWoodworkingSofa, 6, 0.5f, TimeSpan.FromHours(7)));
        Register(new WoodworkingRecipe(FurnitureType.WoodworkingChairArmrests, 1, 0.5f, TimeSpan.FromHours(2)));
        Register(new WoodworkingRecipe(FurnitureType.WoodworkingChair, 1, 0.5f, TimeSpan.FromHours(2)));
        Register(new WoodworkingRecipe(FurnitureType.WoodworkingCloset, 8, 0.5f, TimeSpan.FromHours(8)));
        
        // Each tree stump kind gets its own recipe, all at level 0 and one hour; how many are
        // added follows the length of TreeStumps.
        foreach (var treeStump in FurnitureType.TreeStumps) {
            Register(new WoodworkingRecipe(treeStump, 0, 0.5f, TimeSpan.FromHours(1)));
        }
        
        Register(new WoodworkingRecipe(FurnitureType.EdisonWoodworkingLamp, 0, 0.5f, TimeSpan.FromHours(2)));
        Register(new WoodworkingRecipe(FurnitureType.DecorativeLogPile, 0, 0.5f, TimeSpan.FromHours(1)));
    }

    internal static IEnumerable<ActionArgument> GetVarieties(ActionInfo info) {
        // Select is deferred: previews and arguments are built each time the result is enumerated,
        // one per recipe registered at that moment.
        return Recipes.Values.Select(r => {
            // Built once per argument and captured by both the layout and the display name
            // delegates, so they share the same instance.
            var preview = r.Output.Construct<Furniture>(r.Output.Settings.DefaultColors, info.GoalMap, new Vector2(-1), -1);
            // Money is checked before skill, so a person lacking both gets NotEnoughMoney. The
            // cost is PriceMultiplier times the furniture price: a price of 200 at 0.75 needs 150.
            return new ActionArgument(r.Name, r) {
                CanExecute = (i, _) => i.Person.Money < r.PriceMultiplier * r.Output.Settings.Price ? CanExecuteResult.NotEnoughMoney : i.Person.HasSkillLevel(SkillType.Woodworking, r.RequiredLevel) ? CanExecuteResult.Valid : CanExecuteResult.NotEnoughSkill,
                CustomLayout = ActionArgument.ImageLayout(70, (e, time, batch, _) => preview.DrawUi(time, batch, e, 2, preview.Colors), new Padding(0, 0, 30, 0)),
                DisplayName = () => $"{preview.DisplayName}\n({r.PriceMultiplier * r.Output.Settings.Price:C})"
            };
        });
    }
}

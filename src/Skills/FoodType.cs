/*
 * Defines the dishes and drinks people can make and eat as FoodType instances, which the static
 * constructor registers by name into one static table before any other use of the class. Pricing,
 * creation checks, eating checks and eaten effects each combine three layers: the type's own
 * values and optional delegates, the ingredient sources in its Sources set, and static events that
 * outside code may subscribe to. GetPossibleArguments turns the table into menu entries for one
 * ingredient source and wires those price and creation checks into each entry. The nested
 * IngredientSource and ContainerType values supply a food's default skill, the furniture it is
 * served in and its textures.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Skills;

/// <summary>
/// Serialized through the named static dictionary, so a saved food type is resolved by its
/// registered name and must be registered before data that refers to it is read.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<FoodType>), typeof(FoodType), nameof(PrivateTypes))]
public class FoodType : IEmotionSource
{
    /// <summary>
    /// Keyed by Name. Only Register adds to it, and Dictionary.Add throws on a duplicate key, so
    /// every registered name is unique.
    /// </summary>
    private static readonly Dictionary<string, FoodType> PrivateTypes = new();

    /// <summary>
    /// A read-only wrapper around PrivateTypes rather than a copy, so types registered later,
    /// including outside the static constructor, appear here too.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, FoodType> Types = new(PrivateTypes);

    /// <summary>
    /// Fired whenever any <see cref="FoodType"/> is eaten.
    /// </summary>
    public static event Action<Action, FoodTypedItem, FoodType> OnFoodEaten;

    /// <summary>
    /// Fired when determining a food's price.
    /// </summary>
    public static event GetPriceDelegate OnGetPrice;
    
    /// <summary> The <see cref="SkillType"/> that is required to make this food type. Defaults to <see cref="SkillType.Cooking"/>. </summary>
    public SkillType RequiredSkill { get; init; }

    /// <summary> The name of this food type. </summary>
    public readonly string Name;

    /// <summary>
    /// Compared against the person's level in RequiredSkill inside CanCreate. For baked goods this
    /// is a Baking level, and for mixology-kit drinks it is a DrinkMixing level.
    /// </summary>
    public readonly int RequiredSkillLevel;
    /// <summary>
    /// Base price for up to two servings, which GetPrice scales by serving pairs and markup. A
    /// price of 0, as for Water, stays 0 for any serving size.
    /// </summary>
    public readonly int Price;
    public readonly float SaturationModifier;

    /// <summary>
    /// Multiplied into the food texture's tint when menu entries are drawn. The default of white
    /// leaves the texture unchanged.
    /// </summary>
    public readonly Color Color;

    /// <summary> If not null, an object that is required alongside the food to be created. This is most prominently used for baking.</summary>
    public ObjectCategory AdditionalObject { get; init; }

    /// <summary> The container that this food is served in. </summary>
    public ContainerType Container { get; init; }

    /// <summary>
    /// The constructor fills this with exactly one source. Initializers such as Sources =
    /// {IngredientSource.CafeDisplayCase} are collection initializers on this read-only field, so
    /// they add to that source rather than replacing it, and GrilledCheese ends up with both Fridge
    /// and CafeDisplayCase.
    /// </summary>
    public readonly ISet<IngredientSource> Sources;

    /// <summary>
    /// The flags are nested (see FoodIntolerance), so HasFlag reports NotVegetarian and NotVegan
    /// for a NotPescetarian food as well.
    /// </summary>
    public readonly FoodIntolerance Intolerances;

    public string DisplayName => Localization.Get(LnCategory.Food, this.Name);
    public string SourceString => Localization.Get(LnCategory.Ui, "FoodSource", new object[] { this.DisplayName });

    /// <summary>
    /// An extra action that is executed when a person eats a food of this type.
    /// </summary>
    public Action<Action, FoodTypedItem> OnEaten { get; init; }

    /// <summary>
    /// An extra test to see if a food may be eaten.
    /// </summary>
    public Func<(Person person, FoodTypedItem food, bool automatic), CanExecuteResult> CanEatFunc { get; init; } = null;

    /// <summary>
    /// An extra test to see if a food can be created.
    /// </summary>
    public Func<(ActionInfo info, bool automatic, int servingSize, float priceMarkup), CanExecuteResult> CanCreateFunc { get; init; }

    /// <summary>
    /// An optional function that returns the texture for a given serving size, to allow for cutting cakes and so on.
    /// If it is <c>null</c> or returns <c>null</c>, the container's default texture is used.
    /// </summary>
    public Func<int, TextureRegion> CustomTextureFunc { get; init; }

    /// <summary>
    /// A test to determine if a candle can be placed on a finished food item.
    /// </summary>
    public Func<Food, bool> CanHaveCandle;

    /// <summary>
    /// Static field initializers, including PrivateTypes and AllIntolerances further down, run
    /// before this body, so Register can already add to the dictionary here.
    /// </summary>
    static FoodType()
    {
        // The arguments are name, required skill level, price, saturation modifier and
        // intolerances. With no source given, the type uses the Fridge, the Plate container and
        // the Cooking skill. AdditionalObject makes CanCreate require a free stove.
        Register(new FoodType("GrilledCheese", 0, 5, 0.8f, FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("MacAndCheese", 0, 10, 1, FoodIntolerance.NotVegan) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("Pancakes", 1, 12, 1.1f, FoodIntolerance.None) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("Waffles", 4, 12, 1.5f, FoodIntolerance.None) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("Spaghetti", 1, 15, 1.2f, FoodIntolerance.NotPescetarian) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("ChickenParm", 5, 20, 1.8f, FoodIntolerance.NotPescetarian) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("GnocchiChickenPesto", 5, 20, 1.8f, FoodIntolerance.NotPescetarian) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("StuffedPeppers", 6, 15, 1.5f, FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove});
        // With no AdditionalObject, CanCreate checks only money, any CanCreateFunc and skill, and
        // needs no extra furniture.
        Register(new FoodType("GreekSalad", 4, 10, 0.85f, FoodIntolerance.NotVegan));
        Register(new FoodType("CaesarSalad", 0, 8, 0.75f, FoodIntolerance.None));
        Register(new FoodType("CapreseSalad", 2, 15, 0.8f, FoodIntolerance.NotVegan));
        Register(new FoodType("ChineseChickenSalad", 7, 20, 1.5f, FoodIntolerance.NotPescetarian) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("FruitSalad", 1, 15, 1, FoodIntolerance.None) {Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("Oatmeal", 0, 3, 0.5f, FoodIntolerance.None) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("FrenchToast", 6, 12, 1.2f, FoodIntolerance.NotVegan | FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("Omelette", 7, 15, 1.4f, FoodIntolerance.NotVegan | FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("ScrambledEggs", 2, 10, 1, FoodIntolerance.NotVegan) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("EggsBenedict", 9, 20, 1.5f, FoodIntolerance.NotVegan | FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove, Sources = {IngredientSource.CafeDisplayCase}});
        Register(new FoodType("MakiRolls", 6, 20, 1.4f, FoodIntolerance.NotForBabies));
        Register(new FoodType("Sashimi", 4, 20, 1.2f, FoodIntolerance.NotVegetarian | FoodIntolerance.NotForBabies));
        Register(new FoodType("TunaMelt", 2, 15, 1, FoodIntolerance.NotVegetarian | FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove});
        Register(new FoodType("Ceviche", 5, 20, 1.2f, FoodIntolerance.NotVegetarian | FoodIntolerance.NotForBabies));
        Register(new FoodType("Hummus", 3, 15, 1.2f, FoodIntolerance.None));
        Register(new FoodType("FishAndChips", 5, 20, 1.5f, FoodIntolerance.NotVegetarian | FoodIntolerance.NotForBabies) {AdditionalObject = ObjectCategory.Stove});

        // CreateBaked switches the skill to Baking and requires an oven. The final true marks a
        // cake, which adds slice textures and candle support.
        Register(CreateBaked("ChocolateCake", 0, 6, 0.4f, FoodIntolerance.NotForBabies, true));
        Register(CreateBaked("BlackForestCake", 5, 10, 0.4f, FoodIntolerance.NotForBabies, true));
        Register(CreateBaked("UbeCake", 3, 10, 0.4f, FoodIntolerance.NotForBabies, true));
        // Extra sources after the cake flag are added on top of the default Fridge source.
        Register(CreateBaked("CarrotCake", 3, 10, 0.5f, FoodIntolerance.NotForBabies, true, IngredientSource.CafeDisplayCase));
        Register(CreateBaked("Croissant", 8, 5, 0.8f, FoodIntolerance.NotForBabies, false, IngredientSource.CafeDisplayCase));
        Register(CreateBaked("PainAuChocolat", 8, 5, 0.8f, FoodIntolerance.NotForBabies, false, IngredientSource.CafeDisplayCase));
        Register(CreateBaked("ChocolateChipCookie", 0, 5, 0.5f, FoodIntolerance.None, false, IngredientSource.CafeDisplayCase));

        // Passing a source replaces the Fridge default, so these types are offered only for the
        // barbecue. Barbecue sets no RequiredSkill of its own and uses the default Plate
        // container, so these types get Cooking and Plate.
        Register(new FoodType("CrispyPotatoes", 4, 10, 1.5f, FoodIntolerance.NotForBabies, IngredientSource.Barbecue));
        Register(new FoodType("Burgers", 0, 15, 1.8f, FoodIntolerance.NotPescetarian | FoodIntolerance.NotForBabies, IngredientSource.Barbecue));
        Register(new FoodType("VeggieBurgers", 0, 15, 1.8f, FoodIntolerance.NotForBabies, IngredientSource.Barbecue));
        Register(new FoodType("ChickenSkewers", 2, 12, 1.6f, FoodIntolerance.NotPescetarian | FoodIntolerance.NotForBabies, IngredientSource.Barbecue));
        Register(new FoodType("Sausages", 0, 8, 1, FoodIntolerance.NotPescetarian, IngredientSource.Barbecue));
        Register(new FoodType("VeganSausages", 0, 8, 1, FoodIntolerance.None, IngredientSource.Barbecue));
        Register(new FoodType("ChickenWings", 2, 10, 1.6f, FoodIntolerance.NotPescetarian | FoodIntolerance.NotForBabies, IngredientSource.Barbecue));
        Register(new FoodType("FriedFish", 1, 15, 1.4f, FoodIntolerance.NotVegetarian | FoodIntolerance.NotForBabies, IngredientSource.Barbecue));

        Register(new FoodType("ChildMixedSauce", 0, 3, 0.2f, FoodIntolerance.None, IngredientSource.ChildStove));
        Register(new FoodType("ChildMacAndCheese", 1, 5, 0.4f, FoodIntolerance.NotVegan, IngredientSource.ChildStove));
        Register(new FoodType("ChildPizza", 2, 5, 0.5f, FoodIntolerance.None, IngredientSource.ChildStove));
        // Init setters run after the constructor, so this overrides the Cooking skill the
        // constructor chose, since ChildStove has no skill of its own.
        Register(new FoodType("ChildCookie", 0, 5, 0.35f, FoodIntolerance.NotVegan, IngredientSource.ChildStove) {RequiredSkill = SkillType.Baking});
        Register(new FoodType("ChildSpaghetti", 3, 5, 0.6f, FoodIntolerance.NotVegan, IngredientSource.ChildStove));

        // CoffeeMachine serves in a Mug, and every mug drink shares one contents texture. The
        // color passed last is what tells these drinks apart when drawn.
        Register(new FoodType("BlackCoffee", 0, 5, 0.2f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0x1F1513)));
        Register(new FoodType("MilkCoffee", 0, 5, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0xA37145)));
        Register(new FoodType("Cappuccino", 2, 10, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0xBF895A)));
        Register(new FoodType("FlatWhite", 2, 10, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0x8C6342)));
        Register(new FoodType("HazelnutCoffee", 3, 12, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0x170202)));
        Register(new FoodType("Mocha", 4, 12, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0x583520)));
        Register(new FoodType("Latte", 5, 15, 0.35f, FoodIntolerance.NotForBabies, IngredientSource.CoffeeMachine, ColorHelper.FromHexRgb(0xE3C7AF)));

        // The tea colors are built with an alpha of 0.5, while the latte-style drinks from the
        // same kit further down use opaque colors.
        Register(new FoodType("Chai", 0, 8, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0xA06605), 0.5f)));
        Register(new FoodType("EnglishBreakfast", 0, 8, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0x422B23), 0.5f)));
        Register(new FoodType("EarlGrey", 0, 8, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0x7A3D16), 0.5f)));
        Register(new FoodType("GreenTea", 0, 5, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0xBEDE4B), 0.5f)));
        Register(new FoodType("Rooibos", 0, 8, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0x9E2915), 0.5f)));
        Register(new FoodType("ChamomileTea", 0, 5, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0x9E7E15), 0.5f)));
        Register(new FoodType("PeppermintTea", 0, 10, 0.25f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, new Color(ColorHelper.FromHexRgb(0x542D25), 0.5f)));
        Register(new FoodType("MatchaLatte", 3, 12, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, ColorHelper.FromHexRgb(0x5BC775)));
        Register(new FoodType("BlackMilkTea", 3, 12, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, ColorHelper.FromHexRgb(0x7A675D)));
        Register(new FoodType("VanillaChaiLatte", 5, 15, 0.3f, FoodIntolerance.NotForBabies, IngredientSource.TeaKit, ColorHelper.FromHexRgb(0xDBBBA4)));

        // MixologyKit sets DrinkMixing as the required skill, so the level argument here is a
        // DrinkMixing level. Its CanEat hides these drinks from automatic choice for people who
        // are very drunk.
        Register(new FoodType("Lemonade", 0, 4, 0.1f, FoodIntolerance.None, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0xFFCD12)));
        Register(new FoodType("Cola", 0, 4, 0.1f, FoodIntolerance.NotForBabies, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0x170C0B)));
        // NotForChildren contains the NotForBabies bit, so CanEat refuses babies with the
        // NotForBabies reason and older children with NotForChildren.
        Register(new FoodType("JustBrew", 0, 6, 0.1f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0xFFCA57)));
        Register(new FoodType("BrewWithLemonade", 0, 5, 0.15f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0xFFC038)));
        Register(new FoodType("FoolOnTheShore", 2, 10, 0.2f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0xFC5044)));
        Register(new FoodType("PineappleMix", 5, 12, 0.25f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0xFFE77A)));
        Register(new FoodType("ShortIslandIcedTea", 3, 25, 0.15f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0x8C3100)));
        Register(new FoodType("RocksOnTheRocks", 4, 15, 0.15f, FoodIntolerance.NotForChildren, IngredientSource.MixologyKit, ColorHelper.FromHexRgb(0x454545)));

        // Every shake's OnEaten handler captures this same array and passes it whole to
        // MixProteinShakeAction.OnDrink, together with the single modifier that shake belongs to.
        var shakes = new[] {
            EmotionModifier.ProteinShakeEnergetic, EmotionModifier.ProteinShakeFrisky, EmotionModifier.ProteinShakeFocused,
            EmotionModifier.ProteinShakeFine, EmotionModifier.ProteinShakeRelaxed, EmotionModifier.ProteinShakeCreative
        };
        // Registers one type per modifier, named "ProteinShake" followed by the emotion's Name and
        // tinted with the emotion's color. Each foreach iteration declares a fresh mod, so each
        // lambda keeps its own modifier.
        foreach (var mod in shakes)
        {
            Register(new FoodType("ProteinShake" + mod.Emotion.Name, 0, 30, 0.65f, FoodIntolerance.NotForBabies, IngredientSource.ProteinShakeMaker, mod.Emotion.Color)
            {
                CanEatFunc = i => i.automatic && i.person.HasEmotionModifier(EmotionModifier.TooMuchProtein) ? CanExecuteResult.Hidden : CanExecuteResult.Valid,
                OnEaten = (a, _) => MixProteinShakeAction.OnDrink(shakes, mod, a)
            });
        }

        // A price of 0 makes GetPrice return 0 for any serving size and markup.
        Register(new FoodType("Water", 0, 0, .1f, FoodIntolerance.None, IngredientSource.Sink, ColorHelper.FromHexRgb(0x89AAE0)));
    }

    /// <summary>
    /// Init properties set in an object initializer are applied after this body and can override
    /// the skill and container chosen here.
    /// </summary>
    public FoodType(string name, int requiredSkillLevel, int price, float saturationModifier,
        FoodIntolerance intolerances, IngredientSource source = null, Color? color = null)
    {
        this.Name = name;
        this.RequiredSkillLevel = requiredSkillLevel;
        this.Price = price;
        this.SaturationModifier = saturationModifier;
        this.Intolerances = intolerances;
        // The source given is the only initial entry, and a null source becomes the Fridge.
        this.Sources = new HashSet<IngredientSource>() { source ?? IngredientSource.Fridge };

        // A source with no RequiredSkill of its own, such as Fridge or Barbecue, yields Cooking,
        // while MixologyKit yields DrinkMixing.
        this.RequiredSkill = source?.RequiredSkill ?? SkillType.Cooking;
        // IngredientSource already defaults its own container to Plate, so this fallback only
        // matters when no source was passed. Sources declared with Mug or Glass pass that
        // container on to the food.
        this.Container = source?.Container ?? ContainerType.Plate;
        this.Color = color ?? Color.White;
    }

    /// <summary>
    /// Produces the list price and an optional reduced price for a purchase. CanCreate checks the
    /// person's money against the reduced price when there is one and against the original price
    /// otherwise.
    /// </summary>
    public void GetPrice(Person person, int servingSize, float markup, out float originalPrice, out float? modifiedPrice)
    {
        // Starts as null, so no discount is reported unless the CityNative rule or a handler sets
        // one. For example, Price 15 with servingSize 3 and markup 1 gives 15 * ceil(1.5) * 1 =
        // 30.
        modifiedPrice = null;
        
        // 1 -> 1, 2 -> 1, 3 -> 2, 4 -> 2, 5 -> 3, ...
        originalPrice = this.Price * (servingSize / 2f).Ceil() * markup;
        
        // Applies only to marked-up purchases. With Price 10, one serving and markup 1.5, the
        // original price is 15 and a CityNative person gets a modified price of 3.75.
        if (markup > 1 && person.HasPersonality(PersonalityType.CityNative))
            modifiedPrice = originalPrice * 0.25f;

        // Handlers run after the built-in rules and receive both prices by ref. They can change
        // either price or set or clear the discount, and with several handlers each one sees the
        // previous handler's result.
        OnGetPrice?.Invoke(this, person, servingSize, markup, ref originalPrice, ref modifiedPrice);
    }

    /// <summary> Constructs a finished <see cref="Food"/> object. </summary>
    public Food Construct(Map map, Quality quality, TimeSpan expirationTime, int servingSize = 1, Person creator = null, Guid? id = null, bool triggerGoals = true)
    {
        // The filled furniture depends on serving size. For plate dishes, more than one serving
        // gives a platter.
        var container = this.Container.GetFilled(servingSize);
        // Builds the item with no creator and no goal triggers, then sets the real creator after
        // the quality. The cast requires the filled furniture to construct a Food.
        var food = (Food)this.ConstructUnfinished(container, map, expirationTime, servingSize, null, id);
        food.Quality = quality;
        // Finished food triggers goals by default, unlike ConstructUnfinished. The creator may be
        // null here.
        food.SetCreator(creator, triggerGoals);
        return food;
    }
        
    /// <summary> Constructs an unfinished <see cref="FoodTypedItem"/> object. </summary>
    public FoodTypedItem ConstructUnfinished(FurnitureType container, Map map, TimeSpan expirationTime, int servingSize, Person creator = null, Guid? id = null, bool triggerGoals = false)
    {
        // Built with the container's default colors. The food type, expiration time and serving
        // size are set afterward, and SetCreator is called last.
        var food = container.Construct<FoodTypedItem>(container.Settings.DefaultColors, map, new Vector2(-1), -1, id);
        food.FoodType = this;
        food.ExpirationTime = expirationTime;
        food.ServingSize = servingSize;
        food.SetCreator(creator, triggerGoals);
        return food;
    }

    /// <summary> Checks if the given food can be eaten by the given person. </summary>
    public CanExecuteResult CanEat(Person person, FoodTypedItem food, bool automatic = false)
    {
        // Checks run in a fixed order, and the first result that is not Valid is returned: the
        // type's own delegate, then each source's CanEat, then the age rules, then the diet check.
        if (this.CanEatFunc is { } func) 
        {
            var r = func((person, food, automatic));
            if (r.Type != CanExecuteResult.ResultType.Valid)
                return r;
        }
            
        foreach (var stuff in this.Sources)
        {
            // A source with no CanEat delegate counts as Valid.
            var r = stuff.CanEat?.Invoke((person, food, automatic)) ?? CanExecuteResult.Valid;
            if (r.Type != CanExecuteResult.ResultType.Valid)
                return r;
        }

        // Babies, anyone younger than Child, are refused. NotForChildren raises the limit to Adult
        // below.
        if (this.Intolerances.HasFlag(FoodIntolerance.NotForBabies) && person.Age < AgeGroup.Child)
            return new CanExecuteResult("NotForBabies", CanExecuteResult.ResultType.Invalid);
        
        // NotForChildren foods have already failed above for babies, because that flag contains
        // NotForBabies. This branch therefore only refuses people who are at least Child but
        // younger than Adult.
        if (this.Intolerances.HasFlag(FoodIntolerance.NotForChildren) && person.Age < AgeGroup.Adult)
            return new CanExecuteResult("NotForChildren", CanExecuteResult.ResultType.Invalid);

        // A food that conflicts with the person's diet is only hidden from automatic choice. When
        // chosen directly it stays Valid, and InvokeOnEaten then adds the matching negative
        // emotion.
        return automatic && this.Intolerances.GetPersonality(person) != null ? CanExecuteResult.Hidden : CanExecuteResult.Valid;
    }
        
    /// <summary>
    /// Returns the first failure, checking money first, so a person short of money sees
    /// NotEnoughMoney even if they also lack the skill or the furniture.
    /// </summary>
    public CanExecuteResult CanCreate(ActionInfo info, bool automatic, int servingSize, float priceMarkup, bool onlyCheckPrice = false)
    {
        this.GetPrice(info.Person, servingSize, priceMarkup, out var price, out var modified);
        // A discount from GetPrice lowers the money needed. Without one, the original price is
        // used.
        if (info.Person.Money < (modified ?? price))
            return CanExecuteResult.NotEnoughMoney;

        // Returns before the delegate, furniture and skill checks, so callers that pass
        // onlyCheckPrice learn only whether the food is affordable.
        if (onlyCheckPrice)
            return CanExecuteResult.Valid;

        if (this.CanCreateFunc is { } func)
        {
            var r = func((info, automatic, servingSize, priceMarkup));
            if (r.Type != CanExecuteResult.ResultType.Valid)
                return r;
        }

        // Requires a free object of the category reachable from the action location, such as a
        // stove for GrilledCheese. The failure key is "No", then the category's string form, then
        // "Around".
        if (this.AdditionalObject is not null && Action.FindFreeFurniture(info.Person, this.AdditionalObject, null, info.GoalMap, info.ActionLocation, false, true) is null)
            return new CanExecuteResult($"No{this.AdditionalObject}Around", CanExecuteResult.ResultType.Invalid);

        // RequiredSkill comes from the source or from an init override, so this level is checked
        // against Cooking, Baking or DrinkMixing.
        if (!info.Person.HasSkillLevel(this.RequiredSkill, this.RequiredSkillLevel))
            return CanExecuteResult.NotEnoughSkill;

        return CanExecuteResult.Valid;
    }

    /// <summary>
    /// Yields one line for each intolerance flag the food does not carry, each naming a diet or age
    /// group the food suits.
    /// </summary>
    public IEnumerable<string> GetIntolerancesDescription(bool includeIcon = true)
    {
        // AllIntolerances also contains None, but HasFlag(None) is always true, so None is always
        // skipped.
        foreach (var flag in FoodType.AllIntolerances)
        {
            // HasFlag needs every bit of the flag. Sashimi has bits 1, 2 and 8, so it skips
            // NotVegan, NotVegetarian and NotForBabies and yields lines for NotPescetarian, which
            // needs bit 4, and NotForChildren, which needs bit 16.
            if (this.Intolerances.HasFlag(flag)) continue;

            // The icon tag uses the personality linked to the flag, or the flag's own name when no
            // personality is linked.
            var srt = includeIcon ? "<i " + (flag.GetPersonality()?.Name ?? flag.ToString()) + "> " : string.Empty;
            // Cutting off the first three characters removes "Not" from each non-None flag name,
            // giving keys such as "VeganFriendly" or "ForBabiesFriendly".
            yield return srt + Localization.Get(LnCategory.Ui, flag.ToString()[3..] + "Friendly");
        }
    }

    /// <summary>
    /// Runs the eaten effects in order: the diet emotion, each source's OnEaten, this type's
    /// OnEaten, the static OnFoodEaten event, and finally goal triggers for FoodEaten.
    /// </summary>
    public void InvokeOnEaten(Action action, FoodTypedItem food)
    {
        // The same diet lookup that CanEat uses to hide food. A non-null personality means the
        // food breaks this person's diet.
        var personality = this.Intolerances.GetPersonality(action.Person);
        if (personality != null)
        {
            // The emotion is attributed to the food type and the personality together.
            var source = new CombinedEmotionSource(food.FoodType, personality);
            // Each of the three diets gets its own modifier, all with the value 6 and a duration
            // of three hours. Any other personality adds no emotion.
            if (personality == PersonalityType.Pescetarian)
                action.Person.AddEmotion(EmotionModifier.AteNonPescetarianFood, 6, TimeSpan.FromHours(3), source, true);
            else if (personality == PersonalityType.Vegetarian)
                action.Person.AddEmotion(EmotionModifier.AteNonVegetarianFood, 6, TimeSpan.FromHours(3), source, true);
            else if (personality == PersonalityType.Vegan)
                action.Person.AddEmotion(EmotionModifier.AteNonVeganFood, 6, TimeSpan.FromHours(3), source, true);
        }

        // Coffee from the CoffeeMachine, for example, runs BrewCoffeeAction.OnEaten here, and tea
        // from the TeaKit runs MakeTeaAction.OnEaten.
        foreach (var stuff in this.Sources)
            stuff.OnEaten?.Invoke(action, food);
        this.OnEaten?.Invoke(action, food);
        OnFoodEaten?.Invoke(action, food, this);
        // Triggers the eating person's current goals, passing the food item.
        IGoalTriggerable.Trigger(action.Person.GetCurrentGoals(), food, GoalTrigger.FoodEaten, true, food, 1f);
    }

    /// <summary> Returns the texture for a serving size. </summary>
    public TextureRegion GetTexture(int servingSize)
        => this.CustomTextureFunc?.Invoke(servingSize) ?? this.Container.GetDefaultTexture(this);

    /// <summary> Registers the given type to the game. </summary>
    public static FoodType Register(FoodType type)
    {
        // Dictionary.Add throws for a name that is already registered, so an existing type cannot
        // be replaced through this method.
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }

    /// <summary> Gets a list of all created foods from the given food source, with optional restrictions to the required skill. </summary>
    public static IEnumerable<ActionArgument> GetPossibleArguments(Person person, int servingSize, IngredientSource source, float priceMarkup = 1, SkillType requiredSkill = null, bool onlyCheckPrice = false)
        => FoodType.Types.Values.Where(f => f.Sources.Contains(source) && (requiredSkill == null || f.RequiredSkill == requiredSkill)).Select(f =>
            new ActionArgument(f.Name, f)
            {
                PassivePriority = p =>
                {
                    // A group meal is ranked low when anyone in the household is younger than
                    // Child and the food is NotForBabies.
                    if (servingSize > 1 && f.Intolerances.HasFlag(FoodIntolerance.NotForBabies)
                        && p.Household?.Members.Any(m => m.Age < AgeGroup.Child) is true)
                        return 1;
                    
                    // Apart from the group-meal case above, foods that conflict with the person's
                    // diet get priority 1 and all others get 10.
                    return f.Intolerances.GetPersonality(p) != null ? 1 : 10;
                },
                CanExecute = (i, a) => f.CanCreate(i, a, servingSize, priceMarkup, onlyCheckPrice),
                DisplayName = () =>
                {
                    // Uses the person passed to GetPossibleArguments, so any CityNative discount
                    // shown is that person's, not the one given to PassivePriority.
                    f.GetPrice(person, servingSize, priceMarkup, out var price, out var modified);
                    // Without a discount, the price is shown once in currency format. With a
                    // discount, the original price is wrapped in the <st> tag and followed by the
                    // reduced price.
                    return f.DisplayName + "\n(" + (modified == null ? $"{price:C}" : $"<st>{price:C} </st> {modified:C}") + ")";
                },
                Description = () => string.Join('\n', f.GetIntolerancesDescription()),
                CustomLayout = ActionArgument.ImageLayout(60, (e, _, batch, _) =>
                {
                    // Both layers are drawn at the same origin and scale, so the contents line up
                    // over the container.
                    var scale = e.Scale * 2.5f;
                    // A disabled button grays both layers, and the food's own Color is multiplied
                    // with that tint.
                    var color = ((Button) e.Parent).IsDisabled ? Color.Gray : Color.White;
                    // The container uses the same serving size as the food, so a multi-serving
                    // plate dish shows a platter behind it.
                    var container = f.Container.GetFilled(servingSize).GetReferenceTexture();
                    var food = f.GetTexture(servingSize);
                    batch.Draw(container.Texture, e.DisplayArea.Location, container.Area, color, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                    batch.Draw(food.Texture, e.DisplayArea.Location, food.Area, f.Color.Multiply(color), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
                }, new Padding(0, 0, 20, 2))
            });

    /// <summary> Flags of most common food intolerances. </summary>
    [Flags]
    public enum FoodIntolerance
    {
        None = 0,

        /// <summary>
        /// Each wider diet restriction includes the narrower ones, giving the values 1, 3 and 7. A
        /// NotPescetarian food therefore also has NotVegetarian and NotVegan.
        /// </summary>
        NotVegan = 1,

        NotVegetarian = NotVegan | 2,

        NotPescetarian = NotVegetarian | 4,

        /// <summary>
        /// Shares no bits with the diet flags, so it combines freely with any of them.
        /// </summary>
        NotForBabies = 8,

        /// <summary>
        /// Has the value 24. It contains NotForBabies, so every check for NotForBabies also matches
        /// these foods.
        /// </summary>
        NotForChildren = 16 | NotForBabies,
    }

    /// <summary>
    /// Static field initializers run before the static constructor body, so this array is filled
    /// before any type is registered. It includes None.
    /// </summary>
    public static readonly FoodIntolerance[] AllIntolerances = EnumHelper.GetValues<FoodIntolerance>();

    /// <summary> A source of food or drink ingredients. </summary>
    public class IngredientSource
    {
        /// <summary>
        /// Each source is one shared instance. Sources sets and GetPossibleArguments compare
        /// sources by reference, since this class defines no equality of its own.
        /// </summary>
        public static readonly IngredientSource
            Fridge = new("Fridge"),
            Barbecue = new("Barbecue"),
            ChildStove = new("ChildStove"),
            CoffeeMachine = new("CoffeeMachine", ContainerType.Mug) {OnEaten = BrewCoffeeAction.OnEaten},
            Sink = new("Sink", ContainerType.Glass),
            CafeDisplayCase = new("CafeDisplayCase"),
            TeaKit = new("TeaKit", ContainerType.Mug) {OnEaten = MakeTeaAction.OnEaten},
            ProteinShakeMaker = new("ProteinShakeMaker", ContainerType.Glass),
            MixologyKit = new("MixologyKit", ContainerType.Glass) {CanEat = i => i.automatic && i.person.HasEmotionModifier(EmotionModifier.VeryDrunk) ? CanExecuteResult.Hidden : CanExecuteResult.Valid, RequiredSkill = SkillType.DrinkMixing, OnEaten = MakeDrinksAction.OnEaten};

        public readonly string Name;
        /// <summary>
        /// The constructor defaults this to Plate, so it is never null for sources built through
        /// that constructor.
        /// </summary>
        public readonly ContainerType Container;
        /// <summary> Optional function to test if a food type can be eaten from this ingredient source. </summary>
        public Func<(Person person, FoodTypedItem food, bool automatic), CanExecuteResult> CanEat { get; init; } = null;

        /// <summary> Optional skill type that is required to prepare food using this ingredient source. </summary>
        public SkillType RequiredSkill { get; init; } = null;

        /// <summary> Optional extra function that gets invoked when a food made from this ingredient source is eaten. </summary>
        public Action<Action, FoodTypedItem> OnEaten { get; init; } = null;

        public IngredientSource(string name, ContainerType container = null)
        {
            this.Name = name;
            this.Container = container ?? ContainerType.Plate;
        }
    }

    /// <summary> Defines the serving container of a food type. </summary>
    public class ContainerType
    {
        /// <summary>
        /// Plate picks a platter for more than one serving and a single plate otherwise. Its empty
        /// form depends on whether several were held, and its contents texture is named "Food"
        /// followed by the food's Name.
        /// </summary>
        public static readonly ContainerType Plate = new("Plate", false, s => s > 1 ? FurnitureType.FoodPlatter : FurnitureType.FoodPlate, m => m ? FurnitureType.EmptyPlatter : FurnitureType.EmptyPlate, t => FurnitureType.GetTexture($"Food{t.Name}"));
        /// <summary>
        /// Glass and Mug ignore serving size and share one contents texture across all their
        /// drinks, which is why those food types carry a Color.
        /// </summary>
        public static readonly ContainerType Glass = new("Glass", true, _ => FurnitureType.FoodGlass, _ => FurnitureType.EmptyGlass, _ => FurnitureType.GetTexture("GlassContents"));
        public static readonly ContainerType Mug = new("Mug", true, _ => FurnitureType.FoodMug, _ => FurnitureType.EmptyMug, _ => FurnitureType.GetTexture("MugContents"));

        public readonly string Name;
        public readonly bool IsDrink;
        /// <summary>
        /// Supplied per container. If a delegate is null, the matching method returns null.
        /// </summary>
        private readonly Func<int, FurnitureType> filled;
        private readonly Func<bool, FurnitureType> empty;
        private readonly Func<FoodType, TextureRegion> texture;

        public ContainerType(string name, bool isDrink, Func<int, FurnitureType> filled, Func<bool, FurnitureType> empty, Func<FoodType, TextureRegion> texture)
        {
            this.Name = name;
            this.IsDrink = isDrink;
            this.filled = filled;
            this.empty = empty;
            this.texture = texture;
        }

        public virtual FurnitureType GetFilled(int servingSize)
            => this.filled?.Invoke(servingSize);
        public virtual FurnitureType GetEmpty(bool heldMultiple = false)
            => this.empty?.Invoke(heldMultiple);
        public virtual TextureRegion GetDefaultTexture(FoodType type)
            => this.texture?.Invoke(type);
    }

    /// <summary>
    /// Signature of OnGetPrice. Both prices are passed by ref so handlers can change them.
    /// </summary>
    public delegate void GetPriceDelegate(FoodType type, Person person, int servingSize, float markup, ref float originalPrice, ref float? modifiedPrice);

    /// <summary>
    /// Returns one variation per food type served in the given container, each of which applies that food type and the given serving size to a food furniture item.
    /// </summary>
    internal static Action<Furniture>[] GetBuyableVariations(int servingSize, ContainerType container)
        => FoodType.Types.Values.Where(t => t.Container == container).Select(t => new Action<Furniture>(f =>
        {
            // The cast requires the furniture to be a Food. Each variation sets only the food type
            // and the serving size.
            var food = (Food) f;
            food.FoodType = t;
            food.ServingSize = servingSize;
        })).ToArray();

    /// <summary>
    /// Cache for GetAllContainers, holding one array per serving size.
    /// </summary>
    private static readonly Dictionary<int, FurnitureType[]> AllContainers = new();

    /// <summary>
    /// Returns a array of all unique serving type <see cref="FurnitureType"/> used in enabled <see cref="FoodType"/>s.
    /// </summary>
    public static FurnitureType[] GetAllContainers(int servingSize = 1)
    {
        // The array for a serving size is built on the first request, and the same array is
        // returned on later requests.
        if (!FoodType.AllContainers.TryGetValue(servingSize, out var list))
        {
            // Distinct collapses types that share a container. With the types registered above,
            // one serving gives FoodPlate, FoodGlass and FoodMug, and four servings give
            // FoodPlatter, FoodGlass and FoodMug.
            list = FoodType.Types.Values.Select(t => t.Container.GetFilled(servingSize)).Distinct().ToArray();
            FoodType.AllContainers.Add(servingSize, list);
        }

        return list;
    }

    /// <summary>
    /// Constructs a <see cref="FoodType"/> that uses all base game properties for baked goods.
    /// </summary>
    public static FoodType CreateBaked(string name, int requiredCookingLevel, int price, float saturationModifier,
        FoodIntolerance intolerances, bool cake = false, params IngredientSource[] additionalSources)
    {
        // The level argument becomes RequiredSkillLevel. Once the initializer below sets
        // RequiredSkill, it is checked against Baking, not Cooking.
        var t = new FoodType(name, requiredCookingLevel, price, saturationModifier, intolerances)
        {
            RequiredSkill = SkillType.Baking,
            AdditionalObject = ObjectCategory.Oven,
            CanHaveCandle = f => cake && f.ServingSize >= 8,
            CustomTextureFunc = s => FurnitureType.GetTexture("Food" + name + (cake ? s switch
            {
                1 => "Slice",
                < 8 => "Cut",
                _ => string.Empty,
            } : s > 1 ? "Platter" : string.Empty))
        };

        // Adds the extra sources to the default Fridge entry. When none are passed, the set is
        // unchanged.
        t.Sources.UnionWith(additionalSources);

        return t;
    }
}

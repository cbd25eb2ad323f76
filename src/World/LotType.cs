/*
 * Defines the kinds of lot, each with a name, an icon, a residential flag, a visit-priority
 * function, visit hours, required furniture and optional staff jobs and action rules. Register
 * stores every type in a private dictionary, and the built-in types are registered as static
 * fields when the class initializes. GetCurrentVisitPriority multiplies a type's priority function
 * by 1 inside VisitHours and by 0.05 outside, using the map's time unless a time is given. Every
 * built-in priority function routes through GetScalingVisitPriority, which grows with the visitors
 * and household members present.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using MLEM.Data.Json;
using MLEM.Textures;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Tools;
using TinyLife.Utilities;

namespace TinyLife.World;

/// <summary>
/// The converter is given PrivateTypes, the same dictionary Register fills, so lot types are looked
/// up in the registered set when converted.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<LotType>), typeof(LotType), nameof(PrivateTypes))]
public class LotType {

    private static readonly Dictionary<string, LotType> PrivateTypes = new Dictionary<string, LotType>();
    /// <summary>
    /// A read-only wrapper over PrivateTypes, so types registered later still show up here.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, LotType> Types = new ReadOnlyDictionary<string, LotType>(PrivateTypes);

    public readonly string Name;
    public string DisplayName => $"<i {this.Name}> {Localization.Get(LnCategory.Ui, this.Name)}";
    public readonly TextureRegion Icon;
    public LotEmployment[] Employments { get; init; }
    public readonly Func<Lot, Person, float> GetVisitPriority;
    /// <summary>
    /// Types override the default with init, such as KidsPlayground (8, 18) and Bar (13, 1), whose
    /// start hour is later than its end hour.
    /// </summary>
    public (int StartHour, int EndHour) VisitHours { get; init; } = (6, 23);
    public Func<ActionType, ActionInfo, bool, CanExecuteResult> CanExecuteAction { get; init; }
    public readonly bool IsResidential;
    /// <summary>
    /// Each entry pairs a furniture predicate with a required count and a translation key; Cafe,
    /// for example, asks for 4 chairs and 2 tables.
    /// </summary>
    public readonly (Predicate<Furniture> Furniture, int Count, string Translation)[] RequiredFurniture;

    public LotType(string name, TextureRegion icon, bool isResidential, Func<Lot, Person, float> getVisitPriority, params (Predicate<Furniture> Furniture, int Count, string Translation)[] requiredFurniture) {
        this.Name = name;
        this.Icon = icon;
        this.IsResidential = isResidential;
        this.GetVisitPriority = getVisitPriority;
        this.RequiredFurniture = requiredFurniture;
    }

    /// <returns>How willing a person is to go to a lot.</returns>
    public float GetCurrentVisitPriority(Lot lot, Person person, TimeSpan? time = null)
        => this.GetVisitPriority(lot, person) * (Extensions.IsBetween(this.VisitHours, (time ?? lot.Map.Time).Hours) ? 1 : 0.05f);

    /// <summary>
    /// Dictionary.Add throws on a name that is already present, so each name can be registered only
    /// once. The same instance is returned so that it can initialize a static field.
    /// </summary>
    public static LotType Register(LotType type) {
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);
        return type;
    }

    /// <summary>
    /// Visitors are persons on the lot whose HomeLot is a different lot, and members are persons on
    /// the lot in the current household. For example, base 200 with 2 visitors and 1 member gives
    /// 200 × 1.5 × 3 = 900. Once visitors reach maxVisitors, the result is 0.
    /// </summary>
    public static float GetScalingVisitPriority(Lot lot, float basePriority, int maxVisitors = 50) {
        var visitors = lot.GetObjects<Person>().Count(p => p.HomeLot != lot);
        var members = lot.GetObjects<Person>().Count(p => p.IsCurrentHousehold);

        if (visitors >= maxVisitors)
            return 0;

        return basePriority *
            (1 + visitors * 0.25f) *
            (1 + members * 2);
    }

    /// <summary>
    /// The base is 50 × (1 + average friendship / 100000 × 2). A friendship of 50000 gives 100, and
    /// a lot with no household keeps 50. Only up to 5 visitors are allowed.
    /// </summary>
    public static readonly LotType Residential = Register(new LotType("Residential", TextureHandler.UiTexture[2, 2], true, (l, p) => LotType.GetScalingVisitPriority(l, 50 * (1 + (l.Household?.GetAverageFriendshipTo(p) ?? 0) / 100000f * 2), 5),
            (f => f.Type.HasCategory(ObjectCategory.Mailbox), 1, "Mailbox"),
            (f => f.Type.HasCategory(ObjectCategory.TrashCan) && f.CurrentRoom == null, 1, "OutdoorTrashCan")
        ));
    public static readonly LotType Park = Register(new LotType("Park", TextureHandler.UiTexture[19, 2], false, (l, _) => GetScalingVisitPriority(l, 200, 40),
            (f => f.Type.HasCategory(ObjectCategory.Chair) && f.Type.Settings.Tab.HasFlag(FurnitureTool.Tab.Outside), 2, "Benches")
        ));
    /// <summary>
    /// Hungry persons, with a need percentage of 0.5 or less, get base 600 instead of 300.
    /// </summary>
    public static readonly LotType Cafe = Register(new LotType("Cafe", TextureHandler.UiTexture[16, 2], false, (l, p) => GetScalingVisitPriority(l, p.GetNeedPercentage(NeedType.Hunger) <= 0.5f ? 600 : 300, 30),
            (f => f.Type.HasCategory(ObjectCategory.Chair), 4, "Chairs"),
            (f => f.Type.HasCategory(ObjectCategory.Table), 2, "Tables"),
            (f => f.Type.HasCategory(ObjectCategory.Toilet), 1, "Toilet"),
            (f => f.Type.HasCategory(ObjectCategory.Sink), 1, "Sink"),
            (f => f.Type.HasCategory(ObjectCategory.CoffeeMachine), 1, "CoffeeMachine"),
            (f => f.Type.HasCategory(ObjectCategory.CafeDisplayCase), 1, "FoodDisplayCase")
        ) {
        // The baristas work 8 to 18 and run the cleaning actions plus Repair. The CanExecuteAction
        // below allows any action except the listed coffee, tea, ingredient and cooking ones,
        // which return LotStaffOnly unless the person is employed at this lot.
        Employments = new LotEmployment[]{
            new LotEmployment("Barista", (8, 18), () => CleanEverythingAction.CleaningActions.Append(ActionType.Repair).ToArray()) {
                IdleObjects = ObjectCategory.CoffeeMachine | ObjectCategory.CafeDisplayCase,
            },
        },
        CanExecuteAction = (a, i, wasForced) => i.Person.LotEmployment?.Lot == i.Lot || a != ActionType.BrewCoffee && a != ActionType.MakeTea && a != ActionType.GetIngredientsSingle && a != ActionType.GetIngredientsFamily && a != ActionType.GetBakingIngredients && a != ActionType.CookFood && a != ActionType.BakeFood && a != ActionType.PrepareFood ? CanExecuteResult.Valid : CanExecuteResult.LotStaffOnly
    });
    /// <summary>
    /// Persons of child age or younger weigh 800, older ones 100.
    /// </summary>
    public static readonly LotType KidsPlayground = Register(new LotType("KidsPlayground", TextureHandler.UiTexture[17, 2], false, (l, p) => GetScalingVisitPriority(l, p.Age > AgeGroup.Child ? 100 : 800, 50),
        (f => f.Type.HasCategory(ObjectCategory.Sandbox), 1, "AnySandbox"),
        (f => f.Type.HasCategory(ObjectCategory.JungleGym), 1, "JungleGym"),
        (f => f.Type.HasCategory(ObjectCategory.Chair) && f.Type.Settings.Tab.HasFlag(FurnitureTool.Tab.Outside), 2, "Benches")
    ) {
        VisitHours = (8, 18)
    });
    /// <summary>
    /// The librarians put away books and repair, and they idle at bookshelves for 15 minutes.
    /// </summary>
    public static readonly LotType Library = Register(new LotType("Library", TextureHandler.UiTexture[20, 2], false, (l, p) => GetScalingVisitPriority(l, p.Age <= AgeGroup.Child ? 100 : 150, 30),
            (f => f.Type.HasCategory(ObjectCategory.Bookshelf), 4, "Bookshelves"),
            (f => f.Type.HasCategory(ObjectCategory.Toilet), 1, "Toilet"),
            (f => f.Type.HasCategory(ObjectCategory.Table), 2, "Tables"),
            (f => f.Type.HasCategory(ObjectCategory.Chair), 8, "Chairs")
        ) {
        Employments = new LotEmployment[] {
            new LotEmployment("Librarian", (10, 21), () => new ActionType[] { ActionType.PutAway, ActionType.Repair }) {
                IdleObjects = ObjectCategory.Bookshelf,
                IdleTime = TimeSpan.FromMinutes(15),
            },
        },
        VisitHours = (9, 20)
    });
    /// <summary>
    /// Lists no required furniture, so the requirements are empty.
    /// </summary>
    public static readonly LotType GenericPublicLot = Register(new LotType("GenericPublicLot", TextureHandler.UiTexture[11, 4], false, (l, _) => GetScalingVisitPriority(l, 50, 50)));
    /// <summary>
    /// Lazy persons weigh 10 instead of 100. The WorkoutEquipment entry passes both categories
    /// combined to HasCategory.
    /// </summary>
    public static readonly LotType Gym = Register(new LotType("Gym", TextureHandler.UiTexture[18, 2], false, (l, p) => GetScalingVisitPriority(l, p.HasPersonality(PersonalityType.Lazy) ? 10 : 100, 50),
        (f => f.Type.HasCategory(ObjectCategory.DumbbellHolder | ObjectCategory.Treadmill), 4, "WorkoutEquipment"),
        (f => f.Type.HasCategory(ObjectCategory.Shower), 2, "Showers"),
        (f => f.Type.HasCategory(ObjectCategory.Toilet), 2, "Toilets")
    ) {
        Employments = new LotEmployment[] {
            new LotEmployment("GymTrainer", (11, 23), () => new ActionType[] { ActionType.HelpWithTraining }) {
                IdleObjects = ObjectCategory.Treadmill | ObjectCategory.DumbbellHolder
            },
        }
    });
    /// <summary>
    /// Only adults get a nonzero base: 500 when the hour is 17 or later or 3 or earlier, and 200
    /// otherwise. The bartender hours (15, 4) start later than they end. Only MakeDrinks is limited
    /// to staff of this lot.
    /// </summary>
    public static readonly LotType Bar = Register(new LotType("Bar", TextureHandler.UiTexture[20, 4], false, (l, p) => GetScalingVisitPriority(l, p.Age >= AgeGroup.Adult ? l.Map.Time.Hours is >= 17 or <= 3 ? 500 : 200 : 0, 30),
            (f => f.Type.HasCategory(ObjectCategory.Chair), 4, "Chairs"),
            (f => f.Type.HasCategory(ObjectCategory.Counter), 4, "Counters"),
            (f => f.Type.HasCategory(ObjectCategory.Toilet), 1, "Toilet"),
            (f => f.Type.HasCategory(ObjectCategory.Sink), 1, "Sink"),
            (f => f.Type.HasCategory(ObjectCategory.BartendingObject), 1, "MixologyKit")
        ) {
        Employments = new LotEmployment[]{
            new LotEmployment("Bartender", (15, 4), () => CleanEverythingAction.CleaningActions.Append(ActionType.Repair).ToArray()) {
                IdleObjects = ObjectCategory.BartendingObject,
            },
        },
        VisitHours = (13, 1),
        CanExecuteAction = (a, i, wasForced) => i.Person.LotEmployment?.Lot == i.Lot || a != ActionType.MakeDrinks ? CanExecuteResult.Valid : CanExecuteResult.LotStaffOnly
    });
}

/*
 * Defines the game's object categories as an extensible flag set built on the DynamicEnums
 * library, with BigInteger values instead of a fixed-width integer. Every category is a static
 * field created when the class initializes: Nothing is the zero value, and every other field gets
 * its own flag through AddFlag, so categories can be combined and tested with bitwise operators.
 * The operator overloads at the end route those operations and the BigInteger conversions to the
 * DynamicEnum helpers, so callers can write combinations such as Chair | Table directly.
 */
using System.Numerics;
using DynamicEnums;

namespace TinyLife.Objects;

/// <summary>
/// DynamicEnum subclass whose values are registered through the static Add and AddFlag helpers.
/// Because the values are BigIntegers, the set is not capped at 32 or 64 flags.
/// </summary>
public class ObjectCategory : DynamicEnum {

    /// <summary>
    /// Registered through Add with an explicit value of 0 rather than through AddFlag. It therefore
    /// sets no bit and serves as the empty combination.
    /// </summary>
    public static readonly ObjectCategory Nothing = Add<ObjectCategory>(nameof(Nothing), 0);

    /// <summary>
    /// Static field initializers run in declaration order, and each AddFlag call takes the next
    /// free flag. Inserting or reordering a field changes the numeric value of every field after
    /// it.
    /// </summary>
    public static readonly ObjectCategory Ground = AddFlag<ObjectCategory>(nameof(Ground));
    public static readonly ObjectCategory Chair = AddFlag<ObjectCategory>(nameof(Chair));
    public static readonly ObjectCategory BabySittable = AddFlag<ObjectCategory>(nameof(BabySittable));
    public static readonly ObjectCategory Toilet = AddFlag<ObjectCategory>(nameof(Toilet));
    public static readonly ObjectCategory SingleBed = AddFlag<ObjectCategory>(nameof(SingleBed));
    public static readonly ObjectCategory DoubleBed = AddFlag<ObjectCategory>(nameof(DoubleBed));
    public static readonly ObjectCategory Fridge = AddFlag<ObjectCategory>(nameof(Fridge));
    public static readonly ObjectCategory Shower = AddFlag<ObjectCategory>(nameof(Shower));
    public static readonly ObjectCategory Counter = AddFlag<ObjectCategory>(nameof(Counter));
    public static readonly ObjectCategory Stove = AddFlag<ObjectCategory>(nameof(Stove));
    public static readonly ObjectCategory Oven = AddFlag<ObjectCategory>(nameof(Oven));
    public static readonly ObjectCategory SmallObject = AddFlag<ObjectCategory>(nameof(SmallObject));
    public static readonly ObjectCategory NonBuyable = AddFlag<ObjectCategory>(nameof(NonBuyable));
    public static readonly ObjectCategory Table = AddFlag<ObjectCategory>(nameof(Table));
    public static readonly ObjectCategory Holdable = AddFlag<ObjectCategory>(nameof(Holdable));
    public static readonly ObjectCategory DeskObject = AddFlag<ObjectCategory>(nameof(DeskObject));
    public static readonly ObjectCategory DisallowedOnGround = AddFlag<ObjectCategory>(nameof(DisallowedOnGround));
    public static readonly ObjectCategory Computer = AddFlag<ObjectCategory>(nameof(Computer));
    public static readonly ObjectCategory Sink = AddFlag<ObjectCategory>(nameof(Sink));
    public static readonly ObjectCategory CounterObject = AddFlag<ObjectCategory>(nameof(CounterObject));
    public static readonly ObjectCategory Cleanable = AddFlag<ObjectCategory>(nameof(Cleanable));
    public static readonly ObjectCategory People = AddFlag<ObjectCategory>(nameof(People));
    public static readonly ObjectCategory Mailbox = AddFlag<ObjectCategory>(nameof(Mailbox));
    public static readonly ObjectCategory Wardrobe = AddFlag<ObjectCategory>(nameof(Wardrobe));
    public static readonly ObjectCategory NaturalGroundRequired = AddFlag<ObjectCategory>(nameof(NaturalGroundRequired));
    public static readonly ObjectCategory WaterRequired = AddFlag<ObjectCategory>(nameof(WaterRequired));
    public static readonly ObjectCategory AllowedOnWater = AddFlag<ObjectCategory>(nameof(AllowedOnWater));
    public static readonly ObjectCategory Self = AddFlag<ObjectCategory>(nameof(Self));
    public static readonly ObjectCategory WallHanging = AddFlag<ObjectCategory>(nameof(WallHanging));
    public static readonly ObjectCategory ForceGridPlacement = AddFlag<ObjectCategory>(nameof(ForceGridPlacement));
    public static readonly ObjectCategory Easel = AddFlag<ObjectCategory>(nameof(Easel));
    public static readonly ObjectCategory Mirror = AddFlag<ObjectCategory>(nameof(Mirror));
    public static readonly ObjectCategory Bookshelf = AddFlag<ObjectCategory>(nameof(Bookshelf));
    public static readonly ObjectCategory NonColliding = AddFlag<ObjectCategory>(nameof(NonColliding));
    public static readonly ObjectCategory Gravestone = AddFlag<ObjectCategory>(nameof(Gravestone));
    public static readonly ObjectCategory NonSellable = AddFlag<ObjectCategory>(nameof(NonSellable));
    public static readonly ObjectCategory NonMovable = AddFlag<ObjectCategory>(nameof(NonMovable));
    public static readonly ObjectCategory Tree = AddFlag<ObjectCategory>(nameof(Tree));
    public static readonly ObjectCategory Television = AddFlag<ObjectCategory>(nameof(Television));
    public static readonly ObjectCategory BartendingObject = AddFlag<ObjectCategory>(nameof(BartendingObject));
    public static readonly ObjectCategory Walls = AddFlag<ObjectCategory>(nameof(Walls));
    public static readonly ObjectCategory LargeSurfaceObject = AddFlag<ObjectCategory>(nameof(LargeSurfaceObject));
    public static readonly ObjectCategory StandingDesk = AddFlag<ObjectCategory>(nameof(StandingDesk));
    public static readonly ObjectCategory Lamp = AddFlag<ObjectCategory>(nameof(Lamp));
    public static readonly ObjectCategory CeilingHanging = AddFlag<ObjectCategory>(nameof(CeilingHanging));
    public static readonly ObjectCategory CanCoverWindow = AddFlag<ObjectCategory>(nameof(CanCoverWindow));
    public static readonly ObjectCategory CanCoverDoor = AddFlag<ObjectCategory>(nameof(CanCoverDoor));
    public static readonly ObjectCategory Barbecue = AddFlag<ObjectCategory>(nameof(Barbecue));
    public static readonly ObjectCategory TrashCan = AddFlag<ObjectCategory>(nameof(TrashCan));
    public static readonly ObjectCategory CanBeThrownAway = AddFlag<ObjectCategory>(nameof(CanBeThrownAway));
    public static readonly ObjectCategory CanBeScrapped = AddFlag<ObjectCategory>(nameof(CanBeScrapped));
    public static readonly ObjectCategory ObstructedByRoofs = AddFlag<ObjectCategory>(nameof(ObstructedByRoofs));
    public static readonly ObjectCategory RoofAttached = AddFlag<ObjectCategory>(nameof(RoofAttached));
    public static readonly ObjectCategory FireLight = AddFlag<ObjectCategory>(nameof(FireLight));
    public static readonly ObjectCategory ToyBox = AddFlag<ObjectCategory>(nameof(ToyBox));
    public static readonly ObjectCategory ChildStove = AddFlag<ObjectCategory>(nameof(ChildStove));
    public static readonly ObjectCategory Sandbox = AddFlag<ObjectCategory>(nameof(Sandbox));
    public static readonly ObjectCategory JungleGym = AddFlag<ObjectCategory>(nameof(JungleGym));
    public static readonly ObjectCategory Newspaper = AddFlag<ObjectCategory>(nameof(Newspaper));
    public static readonly ObjectCategory CoffeeMachine = AddFlag<ObjectCategory>(nameof(CoffeeMachine));
    public static readonly ObjectCategory CafeDisplayCase = AddFlag<ObjectCategory>(nameof(CafeDisplayCase));
    public static readonly ObjectCategory GroundItem = AddFlag<ObjectCategory>(nameof(GroundItem));
    public static readonly ObjectCategory TreeDecor = AddFlag<ObjectCategory>(nameof(TreeDecor));
    public static readonly ObjectCategory OpeningHoursSign = AddFlag<ObjectCategory>(nameof(OpeningHoursSign));
    public static readonly ObjectCategory TeaKit = AddFlag<ObjectCategory>(nameof(TeaKit));
    public static readonly ObjectCategory LandlinePhone = AddFlag<ObjectCategory>(nameof(LandlinePhone));
    public static readonly ObjectCategory Potty = AddFlag<ObjectCategory>(nameof(Potty));
    public static readonly ObjectCategory Treadmill = AddFlag<ObjectCategory>(nameof(Treadmill));
    public static readonly ObjectCategory DumbbellHolder = AddFlag<ObjectCategory>(nameof(DumbbellHolder));
    public static readonly ObjectCategory WoodworkingItem = AddFlag<ObjectCategory>(nameof(WoodworkingItem));
    public static readonly ObjectCategory ChangingStation = AddFlag<ObjectCategory>(nameof(ChangingStation));
    public static readonly ObjectCategory Crib = AddFlag<ObjectCategory>(nameof(Crib));
    /// <summary>
    /// Adding new categories after this line leaves the values of all earlier fields unchanged.
    /// </summary>
    public static readonly ObjectCategory BabyBathtub = AddFlag<ObjectCategory>(nameof(BabyBathtub));

    /// <summary>
    /// Protected, so code outside this class and its subclasses cannot construct instances
    /// directly. Values come from the Add and AddFlag registrations above.
    /// </summary>
    protected ObjectCategory(string name, BigInteger value) : base(name, value) { }
    /// <summary>
    /// Exposes a category's underlying BigInteger through GetValue, so it can be used in numeric
    /// bit arithmetic.
    /// </summary>
    public static implicit operator BigInteger(ObjectCategory category) => GetValue(category);
    /// <summary>
    /// Converts a BigInteger back into a category through GetEnumValue. This lets the results of
    /// the bitwise helpers be used as ObjectCategory again.
    /// </summary>
    public static implicit operator ObjectCategory(BigInteger value) => GetEnumValue<ObjectCategory>(value);
    /// <summary>
    /// Each bitwise operator forwards to the matching DynamicEnum helper, so a test like (a &amp;
    /// Chair) works on the combined BigInteger values.
    /// </summary>
    public static ObjectCategory operator |(ObjectCategory left, ObjectCategory right) => Or(left, right);
    public static ObjectCategory operator &(ObjectCategory left, ObjectCategory right) => And(left, right);
    public static ObjectCategory operator ^(ObjectCategory left, ObjectCategory right) => Xor(left, right);
    public static ObjectCategory operator ~(ObjectCategory value) => Neg(value);
}

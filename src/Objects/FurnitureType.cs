using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>
/// A type of <see cref="Furniture"/>: its settings, textures and geometry, and the registry of all furniture types.
/// Furniture types are saved by their <see cref="FurnitureSettings.Name"/>.
/// </summary>
[JsonConverter(typeof(Converter))]
public class FurnitureType : IEmotionSource
{
    private class Converter : StaticJsonConverter<FurnitureType>
    {
        /// <summary>
        /// The live registry is passed, so types registered after the converter was created are still found.
        /// </summary>
        public Converter() : base(PrivateTypes) { }
    }

    /// <summary>
    /// All registered furniture types, by their name
    /// </summary>
    private static readonly Dictionary<string, FurnitureType> PrivateTypes = new();
    /// <summary>
    /// All registered furniture types, by their name. This is a read-only view into the registry, so later registrations show up in it.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, FurnitureType> Types = new(PrivateTypes);

    /// <summary>
    /// The books that teach a skill, one for every skill that isn't only for babies.
    /// </summary>
    public static readonly Dictionary<FurnitureType, SkillType> SkillBooks = SkillType.Types.Values.Where(s => s.RequiredAges != AgeGroup.Baby)
        .ToDictionary(s => Register(BookSettings("SkillBook" + s.Name)), s => s);

    // Items that are only ever made by actions (held tools, food, books, puddles …) are NonBuyable, so build mode lists them in its Debug tab only.
    public static readonly FurnitureType
        Book = Register(BookSettings(nameof(Book))),
        StudyBook = Register(BookSettings(nameof(StudyBook))),
        StudyBookChild = Register(BookSettings(nameof(StudyBookChild))),
        HomeworkBook = Register(BookSettings(nameof(HomeworkBook))),
        BabyBook = Register(BookSettings(nameof(BabyBook))),
        Newspaper = Register(new FurnitureSettings(nameof(Newspaper), ObjectCategory.SmallObject | ObjectCategory.Holdable | ObjectCategory.Newspaper | ObjectCategory.CanBeThrownAway | ObjectCategory.NonBuyable, typeof(Newspaper), 5, ColorScheme.White) { ActionSpots = AnySide() }),

        Spanner = Register(ToolSettings(nameof(Spanner), ColorScheme.Grays)),
        Sponge = Register(ToolSettings(nameof(Sponge), ColorScheme.Pastel)),
        Mop = Register(ToolSettings(nameof(Mop), ColorScheme.Pastel)),
        PaintBrush = Register(ToolSettings(nameof(PaintBrush), ColorScheme.SimpleWood)),
        Pen = Register(ToolSettings(nameof(Pen), ColorScheme.Modern)),
        SmallShovel = Register(ToolSettings(nameof(SmallShovel), ColorScheme.Modern)),
        Dumbbell = Register(ToolSettings(nameof(Dumbbell), ColorScheme.Grays)),
        CocktailShaker = Register(ToolSettings(nameof(CocktailShaker), ColorScheme.Grays)),
        MobilePhone = Register(new FurnitureSettings(nameof(MobilePhone), ObjectCategory.NonBuyable, typeof(ScreenObject), 100, ColorScheme.Modern, ColorScheme.Grays)),

        BottledSunlight = Register(new FurnitureSettings(nameof(BottledSunlight), ObjectCategory.SmallObject | ObjectCategory.Holdable | ObjectCategory.NonBuyable, typeof(Furniture), 50, ColorScheme.White) { ActionSpots = AnySide() }),
        TrashBag = Register(new FurnitureSettings(nameof(TrashBag), ObjectCategory.Holdable | ObjectCategory.CanBeThrownAway | ObjectCategory.NonBuyable, typeof(TrashBag), 0, ColorScheme.Grays) { ActionSpots = AnySide() }),
        Puddle = Register(new FurnitureSettings(nameof(Puddle), ObjectCategory.NonColliding | ObjectCategory.NonBuyable | ObjectCategory.NonSellable, typeof(Puddle), 0, ColorScheme.Water) { ActionSpots = AnySide() }),
        Gravestone = Register(new FurnitureSettings(nameof(Gravestone), ObjectCategory.Gravestone | ObjectCategory.NonBuyable, typeof(Gravestone), 100, ColorScheme.Grays) { ActionSpots = AnySide() }),
        CustomPainting = Register(new FurnitureSettings(nameof(CustomPainting), ObjectCategory.WallHanging | ObjectCategory.NonColliding | ObjectCategory.Holdable | ObjectCategory.NonBuyable, typeof(Painting), 20, ColorScheme.SimpleWood) { ActionSpots = AnySide() }),
        UnfinishedWoodwork = Register(new FurnitureSettings(nameof(UnfinishedWoodwork), ObjectCategory.WoodworkingItem | ObjectCategory.NonBuyable, typeof(UnfinishedWoodwork), 0, ColorScheme.SimpleWood)),

        // cooking: the stove's spots take PreparedFood and Pot, the counter's take small and counter objects
        UnpreparedFood = Register(FoodSettings(nameof(UnpreparedFood), typeof(FoodTypedItem), ObjectCategory.CounterObject, ColorScheme.CardboardBoxes)),
        PreparedFood = Register(FoodSettings(nameof(PreparedFood), typeof(FoodTypedItem), ObjectCategory.CounterObject, ColorScheme.Ceramics)),
        Pot = Register(new FurnitureSettings(nameof(Pot), ObjectCategory.CounterObject | ObjectCategory.NonBuyable, typeof(FoodTypedItem), 0, ColorScheme.Grays)),
        GrillingFood = Register(new FurnitureSettings(nameof(GrillingFood), ObjectCategory.NonBuyable, typeof(GrillingFood), 0, ColorScheme.Grays)),
        // served food: a filled container draws the food on top of the container's own texture, which the empty one shares
        FoodPlate = Register(FoodSettings(nameof(FoodPlate), typeof(Food), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Plate", BuyableVariations = FoodType.GetBuyableVariations(1, FoodType.ContainerType.Plate) }),
        FoodPlatter = Register(FoodSettings(nameof(FoodPlatter), typeof(Food), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Platter", BuyableVariations = FoodType.GetBuyableVariations(8, FoodType.ContainerType.Plate) }),
        FoodGlass = Register(FoodSettings(nameof(FoodGlass), typeof(Food), ObjectCategory.Cleanable, ColorScheme.White) with { TextureName = "Glass", BuyableVariations = FoodType.GetBuyableVariations(1, FoodType.ContainerType.Glass) }),
        FoodMug = Register(FoodSettings(nameof(FoodMug), typeof(Food), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Mug", BuyableVariations = FoodType.GetBuyableVariations(1, FoodType.ContainerType.Mug) }),
        EmptyPlate = Register(FoodSettings(nameof(EmptyPlate), typeof(Furniture), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Plate" }),
        EmptyPlatter = Register(FoodSettings(nameof(EmptyPlatter), typeof(Furniture), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Platter" }),
        EmptyGlass = Register(FoodSettings(nameof(EmptyGlass), typeof(Furniture), ObjectCategory.Cleanable, ColorScheme.White) with { TextureName = "Glass" }),
        EmptyMug = Register(FoodSettings(nameof(EmptyMug), typeof(Furniture), ObjectCategory.Cleanable, ColorScheme.Ceramics) with { TextureName = "Mug" }),

        // small buyable objects
        ToyCar = Register(new FurnitureSettings(nameof(ToyCar), ObjectCategory.SmallObject | ObjectCategory.Holdable, typeof(Furniture), 15, ColorScheme.Modern) { ActionSpots = AnySide(), Tab = FurnitureTool.Tab.KidsRoom }),
        Puzzle = Register(new FurnitureSettings(nameof(Puzzle), ObjectCategory.SmallObject | ObjectCategory.DeskObject | ObjectCategory.Holdable, typeof(Puzzle), 20, ColorScheme.Pastel) { ActionSpots = AnySide(), Tab = FurnitureTool.Tab.LivingRoom }),
        ProteinShakeKit = Register(new FurnitureSettings(nameof(ProteinShakeKit), ObjectCategory.SmallObject | ObjectCategory.CounterObject, typeof(Furniture), 40, ColorScheme.Modern) { ActionSpots = AnySide() }),
        CoffeeMachine = Register(new FurnitureSettings(nameof(CoffeeMachine), ObjectCategory.CoffeeMachine | ObjectCategory.CounterObject, typeof(Furniture), 150, ColorScheme.Grays) { ActionSpots = AnySide(), ElectricityRating = 1 }),
        Teapot = Register(new FurnitureSettings(nameof(Teapot), ObjectCategory.TeaKit | ObjectCategory.SmallObject | ObjectCategory.CounterObject, typeof(Furniture), 40, ColorScheme.Ceramics) { ActionSpots = AnySide() }),
        Microwave = Register(new FurnitureSettings(nameof(Microwave), ObjectCategory.CounterObject, typeof(Furniture), 120, ColorScheme.Grays) { ActionSpots = AnySide(), ElectricityRating = 1 }),
        ModernLandlinePhone = Register(new FurnitureSettings(nameof(ModernLandlinePhone), ObjectCategory.LandlinePhone | ObjectCategory.SmallObject, typeof(ScreenObject), 80, ColorScheme.Modern) { ActionSpots = AnySide(), ElectricityRating = 1 }),

        // screens
        Computer = Register(new FurnitureSettings(nameof(Computer), ObjectCategory.Computer | ObjectCategory.DeskObject, typeof(ScreenObject), 800, ColorScheme.Grays) { ActionSpots = Front(), ElectricityRating = 3 }),
        OldComputer = Register(new FurnitureSettings(nameof(OldComputer), ObjectCategory.Computer | ObjectCategory.DeskObject, typeof(ScreenObject), 400, ColorScheme.RetroAppliances) { ActionSpots = Front(), ElectricityRating = 3 }),
        Laptop = Register(new FurnitureSettings(nameof(Laptop), ObjectCategory.Computer | ObjectCategory.DeskObject | ObjectCategory.SmallObject, typeof(ScreenObject), 1000, ColorScheme.Grays) { ActionSpots = Front(), ElectricityRating = 2 }),
        RetroTv = Register(new FurnitureSettings(nameof(RetroTv), ObjectCategory.Television, typeof(ScreenObject), 300, ColorScheme.RetroTv) { ActionSpots = Front(), ElectricityRating = 3 }),

        // desks, stoves and work surfaces
        Desk = Register(new FurnitureSettings(nameof(Desk), ObjectCategory.Table, typeof(Furniture), 150, ColorScheme.SimpleWood) { Size = new Point(2, 1), ObjectSpots = ObjectSpot.DeskSpots(), ActionSpots = ActionSpot.AllSpots(new Point(2, 1)), Tab = FurnitureTool.Tab.Office }),
        ChildStudyDesk = Register(new FurnitureSettings(nameof(ChildStudyDesk), ObjectCategory.Table, typeof(Furniture), 100, ColorScheme.Pastel) { Size = new Point(2, 1), ObjectSpots = ObjectSpot.DeskSpots(-8f / 16f), ActionSpots = ActionSpot.AllSpots(new Point(2, 1)), Tab = FurnitureTool.Tab.KidsRoom }),
        ChildStove = Register(new FurnitureSettings(nameof(ChildStove), ObjectCategory.ChildStove, typeof(Furniture), 80, ColorScheme.Pastel) { ObjectSpots = [new ObjectSpot(Vector2.Zero, t => t == Pot, -8f / 16f)], ActionSpots = Front(), Tab = FurnitureTool.Tab.KidsRoom }),
        BarbeQue = Register(new FurnitureSettings(nameof(BarbeQue), ObjectCategory.Barbecue, typeof(Furniture), 250, ColorScheme.Grays) { ObjectSpots = [new ObjectSpot(Vector2.Zero, t => t == GrillingFood, -12f / 16f)], ActionSpots = Front(), Tab = FurnitureTool.Tab.Outside }),
        WoodworkingTable = Register(new FurnitureSettings(nameof(WoodworkingTable), ObjectCategory.WoodworkingItem, typeof(Furniture), 400, ColorScheme.SimpleWood) { Size = new Point(2, 1), ObjectSpots = [new ObjectSpot(new Vector2(0.5f, 0), t => t == UnfinishedWoodwork, -12f / 16f)], ActionSpots = Front(), Tab = FurnitureTool.Tab.Other }),

        // trees shed leaves in the colour of their Plants scheme
        MapleTree = Register(TreeSettings(nameof(MapleTree))),
        BirchTree = Register(TreeSettings(nameof(BirchTree))),
        OakTree = Register(TreeSettings(nameof(OakTree))),
        TrashBin = Register(new FurnitureSettings(nameof(TrashBin), ObjectCategory.TrashCan, typeof(TrashCan), 50, ColorScheme.TrashCanTypes) { ActionSpots = AnySide(), Tab = FurnitureTool.Tab.Kitchen | FurnitureTool.Tab.Outside }),

        // woodworking recipes: their first colour scheme is SimpleWood, which the unfinished woodwork takes on
        ModernBed = Register(WoodworkSettings(nameof(ModernBed), ObjectCategory.DoubleBed | ObjectCategory.Chair, 700, new Point(2, 2), ActionSpot.BedSpots(), ColorScheme.Pastel)),
        OrnateBed = Register(WoodworkSettings(nameof(OrnateBed), ObjectCategory.DoubleBed | ObjectCategory.Chair, 900, new Point(2, 2), ActionSpot.BedSpots(), ColorScheme.Pastel)),
        OrnateFlowerBed = Register(WoodworkSettings(nameof(OrnateFlowerBed), ObjectCategory.DoubleBed | ObjectCategory.Chair, 950, new Point(2, 2), ActionSpot.BedSpots(), ColorScheme.Pastel)),
        FourPostBed = Register(WoodworkSettings(nameof(FourPostBed), ObjectCategory.DoubleBed | ObjectCategory.Chair, 1000, new Point(2, 2), ActionSpot.BedSpots(), ColorScheme.Pastel)),
        ModernSingleBed = Register(WoodworkSettings(nameof(ModernSingleBed), ObjectCategory.SingleBed | ObjectCategory.Chair, 400, new Point(1, 2), ActionSpot.BedSpots(true), ColorScheme.Pastel)),
        OrnateSingleBed = Register(WoodworkSettings(nameof(OrnateSingleBed), ObjectCategory.SingleBed | ObjectCategory.Chair, 500, new Point(1, 2), ActionSpot.BedSpots(true), ColorScheme.Pastel)),
        ModernCrib = Register(WoodworkSettings(nameof(ModernCrib), ObjectCategory.Crib, 300, new Point(1, 2), ActionSpot.CribSpots())),
        LongDinnerTable = Register(TableSettings(nameof(LongDinnerTable), 300, new Point(3, 1))),
        SquareDinnerTable = Register(TableSettings(nameof(SquareDinnerTable), 250, new Point(2, 2))),
        TinyDinnerTable = Register(TableSettings(nameof(TinyDinnerTable), 120, new Point(1, 1))),
        SimpleChair = Register(WoodworkSettings(nameof(SimpleChair), ObjectCategory.Chair, 60, new Point(1, 1), ActionSpot.ChairSpots())),
        WoodworkingChair = Register(WoodworkSettings(nameof(WoodworkingChair), ObjectCategory.Chair, 80, new Point(1, 1), ActionSpot.ChairSpots())),
        WoodworkingChairArmrests = Register(WoodworkSettings(nameof(WoodworkingChairArmrests), ObjectCategory.Chair, 100, new Point(1, 1), ActionSpot.ChairSpots())),
        WoodenStool = Register(WoodworkSettings(nameof(WoodenStool), ObjectCategory.Chair, 40, new Point(1, 1), ActionSpot.ChairSpots())),
        SimpleBench = Register(WoodworkSettings(nameof(SimpleBench), ObjectCategory.Chair, 150, new Point(2, 1), ActionSpot.BenchSpots()) with { Tab = ObjectCategory.Chair.GetDefaultTab() | FurnitureTool.Tab.Outside }),
        CushionedWoodworkingSofa = Register(WoodworkSettings(nameof(CushionedWoodworkingSofa), ObjectCategory.Chair, 350, new Point(2, 1), ActionSpot.BenchSpots(), ColorScheme.Pastel) with { Tab = FurnitureTool.Tab.LivingRoom }),
        FullyCushionedWoodworkingSofa = Register(WoodworkSettings(nameof(FullyCushionedWoodworkingSofa), ObjectCategory.Chair, 400, new Point(2, 1), ActionSpot.BenchSpots(), ColorScheme.Pastel) with { Tab = FurnitureTool.Tab.LivingRoom }),
        LargeWoodworkingSofa = Register(WoodworkSettings(nameof(LargeWoodworkingSofa), ObjectCategory.Chair, 550, new Point(3, 1), ActionSpot.BenchSpots(true), ColorScheme.Pastel) with { Tab = FurnitureTool.Tab.LivingRoom }),
        SimpleCounter = Register(WoodworkSettings(nameof(SimpleCounter), ObjectCategory.Counter, 150, new Point(1, 1), Front(), ColorScheme.Ceramics) with { ConstructedType = typeof(CornerFurniture.Counter), ObjectSpots = ObjectSpot.CounterSpots() }),
        TraditionalCounter = Register(WoodworkSettings(nameof(TraditionalCounter), ObjectCategory.Counter, 200, new Point(1, 1), Front(), ColorScheme.Ceramics) with { ConstructedType = typeof(CornerFurniture.Counter), ObjectSpots = ObjectSpot.CounterSpots() }),
        SimpleBar = Register(WoodworkSettings(nameof(SimpleBar), ObjectCategory.Counter | ObjectCategory.Table, 150, new Point(1, 1), Front()) with { ObjectSpots = ObjectSpot.BarSpots() }),
        TraditionalBar = Register(WoodworkSettings(nameof(TraditionalBar), ObjectCategory.Counter | ObjectCategory.Table, 200, new Point(1, 1), Front()) with { ObjectSpots = ObjectSpot.BarSpots() }),
        SimpleNightstand = Register(WoodworkSettings(nameof(SimpleNightstand), ObjectCategory.Nothing, 70, new Point(1, 1), AnySide()) with { ObjectSpots = ObjectSpot.SingleShelfSpots(), Tab = FurnitureTool.Tab.Bedroom }),
        SmallOpenShelf = Register(WoodworkSettings(nameof(SmallOpenShelf), ObjectCategory.Nothing, 120, new Point(1, 1), Front()) with { ObjectSpots = ObjectSpot.DoubleShelfSpots(), Tab = FurnitureTool.Tab.LivingRoom }),
        LargeOpenShelf = Register(WoodworkSettings(nameof(LargeOpenShelf), ObjectCategory.Bookshelf, 250, new Point(1, 1), Front()) with { ObjectSpots = ObjectSpot.ThreeLayerShelfSpots(Vector2.Zero) }),
        SimpleChangingStation = Register(WoodworkSettings(nameof(SimpleChangingStation), ObjectCategory.ChangingStation, 200, new Point(1, 1), Front())),
        WoodworkingCloset = Register(WoodworkSettings(nameof(WoodworkingCloset), ObjectCategory.Wardrobe, 450, new Point(1, 1), Front())),
        EdisonWoodworkingLamp = Register(WoodworkSettings(nameof(EdisonWoodworkingLamp), ObjectCategory.Lamp, 90, new Point(1, 1), AnySide()) with { ConstructedType = typeof(LightFurniture), ElectricityRating = 1, LightSettings = ElectricalLight() }),
        DecorativeLogPile = Register(WoodworkSettings(nameof(DecorativeLogPile), ObjectCategory.Nothing, 50, new Point(1, 1), []) with { DecorativeRating = _ => 2, Tab = FurnitureTool.Tab.Decoration | FurnitureTool.Tab.Outside });

    public static readonly FurnitureType[] TreeStumps =
    {
        Register(WoodworkSettings("TreeStumpChair", ObjectCategory.Chair, 30, new Point(1, 1), ActionSpot.ChairSpots()) with { Tab = FurnitureTool.Tab.Outside }),
        Register(WoodworkSettings("TreeStumpTable", ObjectCategory.Table, 40, new Point(1, 1), ActionSpot.AllSpots(new Point(1, 1))) with { ObjectSpots = ObjectSpot.TableSpots(new Point(1, 1)), Tab = FurnitureTool.Tab.Outside })
    };

    public static readonly FurnitureType[] LgbtFlags =
    {
        Register(new FurnitureSettings("LgbtFlag", ObjectCategory.WallHanging | ObjectCategory.NonColliding, typeof(Furniture), 30, ColorScheme.White) { ActionSpots = Front(), DecorativeRating = _ => 1 })
    };

    /// <summary>
    /// What a household needs to live on a lot that no code names: a mailbox (a residential lot requires one), toilet, shower, sink, fridge, stove, a lamp and an easel to paint on.
    /// </summary>
    private static readonly FurnitureType[] Essentials =
    {
        Register(new FurnitureSettings("Mailbox", ObjectCategory.Mailbox, typeof(Furniture), 50, ColorScheme.Grays) { ActionSpots = Front(), Tab = FurnitureTool.Tab.Outside }),
        Register(new FurnitureSettings("SimpleToilet", ObjectCategory.Toilet, typeof(Furniture), 200, ColorScheme.White) { ActionSpots = [new ActionSpot(Vector2.Zero, -4f / 16f / 2f, Direction2.Up)], WaterRating = 1 }),
        Register(new FurnitureSettings("SimpleShower", ObjectCategory.Shower, typeof(Furniture), 400, ColorScheme.White) { ActionSpots = [new ActionSpot(Vector2.Zero, Direction2.Up)], WaterRating = 2 }),
        Register(new FurnitureSettings("SimpleSink", ObjectCategory.Sink, typeof(Furniture), 150, ColorScheme.White) { ActionSpots = ActionSpot.SinkSpots(), WaterRating = 1 }),
        Register(new FurnitureSettings("SimpleFridge", ObjectCategory.Fridge, typeof(Fridge), 500, ColorScheme.Modern) { ActionSpots = Front(), ElectricityRating = 2 }),
        Register(new FurnitureSettings("SimpleStove", ObjectCategory.Stove, typeof(Furniture), 400, ColorScheme.Modern) { ObjectSpots = ObjectSpot.CounterSpots(true), ActionSpots = Front(), ElectricityRating = 2 }),
        Register(new FurnitureSettings("SimpleLamp", ObjectCategory.Lamp, typeof(LightFurniture), 60, ColorScheme.Modern) { ActionSpots = AnySide(), ElectricityRating = 1, LightSettings = ElectricalLight() }),
        Register(new FurnitureSettings("SimpleEasel", ObjectCategory.Easel, typeof(Furniture), 150, ColorScheme.SimpleWood) { ObjectSpots = [new ObjectSpot(Vector2.Zero, t => t == CustomPainting, -0.75f)], ActionSpots = Front(), Tab = FurnitureTool.Tab.LivingRoom })
    };

    /// <summary>
    /// The settings of this furniture type
    /// </summary>
    public readonly FurnitureSettings Settings;
    /// <summary>
    /// The rotations this type can be placed in. Every furniture type can take all four.
    /// </summary>
    public readonly Direction2[] Rotations = Direction2Helper.Adjacent;
    /// <summary>
    /// The texture layers of this type for each of its <see cref="Rotations"/>, the regions <c>{TextureName}{Rotation}{layer}</c>.
    /// They are looked up on first use, so types can be registered before the furniture textures are packed.
    /// </summary>
    public Dictionary<Direction2, TextureRegion[]> Textures => this.textures ??= GetTextures(this.Settings.TextureName, this.Settings.ColorMap.Length, this.Rotations.Contains);
    /// <summary>
    /// The overlay drawn over dirty furniture of this type, or <see langword="null"/> if this type can't get dirty.
    /// The overlay is chosen by category (see <see cref="TinyLife.Utilities.Extensions.GetDefaultDirtyOverlayTextureName"/>).
    /// </summary>
    public Dictionary<Direction2, TextureRegion[]> DirtyTextures => this.dirtyTextureName == null ? null : this.dirtyTextures ??= GetTextures(this.dirtyTextureName, 1, this.Rotations.Contains);
    /// <inheritdoc />
    public string SourceString => Localization.Get(LnCategory.Ui, "FurnitureSource", this.GetDisplayName());

    private readonly string dirtyTextureName;
    private Dictionary<Direction2, TextureRegion[]> textures;
    private Dictionary<Direction2, TextureRegion[]> dirtyTextures;

    /// <summary>
    /// Creates a new furniture type, filling in the settings left unset: the texture name defaults to the name, the default colours to the first colour of every scheme,
    /// the colour map to one texture layer per colour scheme, the build mode tabs to those of the categories, and the default rotation to <see cref="Direction2.Down"/>.
    /// </summary>
    public FurnitureType(FurnitureSettings settings)
    {
        settings.TextureName ??= settings.Name;
        settings.ColorSchemes ??= [];
        settings.DefaultColors ??= new int[settings.ColorSchemes.Length];
        settings.ColorMap ??= Enumerable.Range(0, settings.ColorSchemes.Length).ToArray();
        settings.ActionSpots ??= [];
        settings.ObjectSpots ??= [];
        settings.ConstructedType ??= typeof(Furniture);
        settings.DecorativeRating ??= _ => 0;
        if (settings.Tab == FurnitureTool.Tab.All)
            settings.Tab = settings.Categories.GetDefaultTab();
        if (settings.DefaultRotation == Direction2.None)
            settings.DefaultRotation = Direction2.Down;
        this.Settings = settings;
        this.dirtyTextureName = settings.Categories.GetDefaultDirtyOverlayTextureName();
    }

    /// <summary>
    /// Whether this type has any of the given categories
    /// </summary>
    public bool HasCategory(ObjectCategory categories) => this.Settings.Categories.HasAnyFlags(categories);

    /// <summary>
    /// The type of <see cref="Furniture"/> that <see cref="Construct{T}"/> creates
    /// </summary>
    public Type GetConstructedType() => this.Settings.ConstructedType;

    /// <summary>
    /// Creates a new piece of furniture of this type, of the class <see cref="GetConstructedType"/>, using its constructor <c>(Guid, FurnitureType, int[], Map, Vector2, float)</c>.
    /// The piece is not added to the map. The colour array is used as it is, not copied.
    /// </summary>
    public T Construct<T>(int[] colors, Map map, Vector2 pos = default, float floor = 0, Guid? id = null) where T : Furniture
    {
        const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
        return (T) Activator.CreateInstance(this.Settings.ConstructedType, flags, null, [id ?? Guid.NewGuid(), this, colors, map, pos, floor], null);
    }

    /// <summary>
    /// The tiles this type covers in the given rotation: its size, with width and height swapped for <see cref="Direction2.Left"/> and <see cref="Direction2.Right"/>.
    /// </summary>
    public Point GetSize(Direction2 rotation) => rotation is Direction2.Left or Direction2.Right ? new Point(this.Settings.Size.Y, this.Settings.Size.X) : this.Settings.Size;

    /// <summary>
    /// The given rotation if this type can take it, otherwise its default rotation
    /// </summary>
    public Direction2 GetBestRotation(Direction2 rotation) => this.Rotations.Contains(rotation) ? rotation : this.Settings.DefaultRotation;

    /// <summary>
    /// Turns an offset given for rotation <see cref="Direction2.Up"/>, where the type covers <c>[0, size)</c> from its position, into one for the given rotation,
    /// and adds the offset from the tile at the type's position to the tile that is top left when seen with the given camera rotation.
    /// With both rotations the same, the result is where the offset lies in the world, relative to the furniture's position (spots use this);
    /// with a zero offset, it is how far the furniture's position lies from the top left of its visual footprint (drawing uses this, without camera rotation).
    /// </summary>
    public Vector2 GetRotatedOffset(Vector2 offset, Direction2 rotation, Direction2 cameraRotation)
    {
        var size = this.GetSize(rotation);
        var rotated = rotation switch
        {
            Direction2.Right => new Vector2(-offset.Y, offset.X),
            Direction2.Down => -offset,
            Direction2.Left => new Vector2(offset.Y, -offset.X),
            _ => offset
        };
        return rotated + cameraRotation switch
        {
            Direction2.Right => new Vector2(size.X - 1, 0),
            Direction2.Down => new Vector2(size.X - 1, size.Y - 1),
            Direction2.Left => new Vector2(0, size.Y - 1),
            _ => Vector2.Zero
        };
    }

    /// <summary>
    /// The first texture layer of the given rotation, or of the default rotation if none is given
    /// </summary>
    public TextureRegion GetReferenceTexture(Direction2 rotation = Direction2.None) => this.Textures[this.GetBestRotation(rotation)][0];

    /// <summary>
    /// The colour of the given texture layer for the given colour indices
    /// </summary>
    public Color GetColor(int[] colors, int layer = 0)
    {
        var index = this.Settings.ColorMap[layer];
        var scheme = this.Settings.ColorSchemes[index];
        return scheme[Math.Clamp(colors[index], 0, scheme.Count - 1)];
    }

    /// <summary>
    /// The localized name of this type. Food types fill in the name of the food that the given piece holds.
    /// </summary>
    public string GetDisplayName(Furniture furniture = null)
    {
        var name = Localization.Get(LnCategory.BuildMode, this.Settings.Name);
        return this.Settings.ConstructedType.IsAssignableTo(typeof(FoodTypedItem)) ? Food.GetDisplayName(name, furniture) : name;
    }

    /// <summary>
    /// Draws all of the given texture layers, each in the colour of its layer unless an override colour is given
    /// </summary>
    public void DrawLayers(Map map, Vector2 pos, float floor, object batch, Vector2 drawPos, Direction2 rotation, TextureRegion[] textures, int[] colors, float drawScale, List<StaticSpriteBatch.Item> items, bool pivot, ParentInfo parent, Color? overrideColor, float depthOffset)
    {
        // each layer is drawn a little above the previous one so that the layers keep their order
        for (var i = 0; i < textures.Length; i++)
            this.DrawColumns(map, pos, floor, batch, drawPos, rotation, textures[i], overrideColor ?? this.GetColor(colors, i), drawScale, items, pivot, parent, depthOffset + i * 1E-3f);
    }

    /// <summary>
    /// Draws a texture cut into columns that match the tiles this type covers in the given rotation (see <see cref="MapObject.DrawColumns"/>).
    /// A <see langword="null"/> texture, such as an optional texture that doesn't exist, draws nothing.
    /// </summary>
    public void DrawColumns(Map map, Vector2 pos, float floor, object batch, Vector2 drawPos, Direction2 rotation, TextureRegion texture, Color color, float drawScale, List<StaticSpriteBatch.Item> items, bool pivot, ParentInfo parent, float depthOffset, SpriteEffects effects = SpriteEffects.None)
    {
        if (texture != null)
            MapObject.DrawColumns(map, pos, floor, batch, drawPos, texture, color, drawScale, this.GetSize(rotation), items, pivot, parent, depthOffset, effects);
    }

    /// <summary>
    /// Draws this type's dirty overlay, if it has one for the given rotation. Like other overlays, it is placed relative to the reference texture's pivot.
    /// </summary>
    public void DrawDirtyOverlay(Map map, Vector2 pos, float floor, object batch, Vector2 drawPos, Direction2 rotation, float drawScale, List<StaticSpriteBatch.Item> items, Color? overrideColor, bool pivot, ParentInfo parent, float depthOffset)
    {
        if (this.DirtyTextures == null || !this.DirtyTextures.TryGetValue(rotation, out var overlay))
            return;
        if (pivot)
            drawPos -= this.GetReferenceTexture(rotation).PivotPixels;
        foreach (var texture in overlay)
            this.DrawColumns(map, pos, floor, batch, drawPos, rotation, texture, overrideColor ?? Color.White, drawScale, items, pivot, parent, depthOffset + 0.01f);
    }

    /// <inheritdoc />
    public override string ToString() => this.Settings.Name;

    /// <summary>
    /// Adds the given type to the registry under its name, which has to be unique (and start with a mod's name or id while that mod registers it).
    /// </summary>
    public static FurnitureType Register(FurnitureType type)
    {
        SaveHandler.EnsureModdedName(type.Settings.Name);
        PrivateTypes.Add(type.Settings.Name, type);
        return type;
    }

    /// <summary>
    /// The furniture texture region with the given name. Later atlases (mods) take precedence over earlier ones.
    /// </summary>
    /// <param name="name">The region's name.</param>
    /// <param name="optional">Whether a missing region returns <see langword="null"/> instead of throwing.</param>
    /// <exception cref="KeyNotFoundException">No atlas has a region of that name and it isn't optional.</exception>
    public static TextureRegion GetTexture(string name, bool optional = false)
    {
        for (var i = TextureHandler.FurnitureTextures.Count - 1; i >= 0; i--)
        {
            if (TextureHandler.FurnitureTextures[i][name] is { } region)
                return region;
        }
        return optional ? null : throw new KeyNotFoundException($"There is no furniture texture called {name}");
    }

    /// <summary>
    /// The texture layers <c>{name}{rotation}{layer}</c> (such as <c>SimpleChairDown0</c>) for every rotation that passes the filter and has all of its layers.
    /// Rotations without textures are left out.
    /// </summary>
    public static Dictionary<Direction2, TextureRegion[]> GetTextures(string name, int layers = 1, Func<Direction2, bool> rotations = null)
    {
        var ret = new Dictionary<Direction2, TextureRegion[]>();
        foreach (var rotation in Direction2Helper.Adjacent)
        {
            if (rotations != null && !rotations(rotation))
                continue;
            var regions = Enumerable.Range(0, layers).Select(i => GetTexture($"{name}{rotation}{i}", true)).ToArray();
            if (regions.All(r => r != null))
                ret.Add(rotation, regions);
        }
        return ret;
    }

    /// <summary>
    /// The tiles covered by furniture of the given size whose top left tile holds the given position
    /// </summary>
    public static Rectangle GetCoveredTiles(Vector2 pos, Point size) => new((int) MathF.Floor(pos.X), (int) MathF.Floor(pos.Y), size.X, size.Y);

    private static FurnitureType Register(FurnitureSettings settings) => Register(new FurnitureType(settings));

    // a spot from which the furniture is used from every side, or only from its front (the side it faces)
    private static ActionSpot[] AnySide() => [new ActionSpot(Vector2.Zero)];
    private static ActionSpot[] Front() => [new ActionSpot(Vector2.Zero, Direction2.Up)];

    private static FurnitureSettings BookSettings(string name) => new(name, ObjectCategory.SmallObject | ObjectCategory.Holdable | ObjectCategory.NonBuyable, typeof(Book), 20, ColorScheme.Pastel) { TextureName = nameof(Book), ActionSpots = AnySide() };

    private static FurnitureSettings ToolSettings(string name, ColorScheme color) => new(name, ObjectCategory.NonBuyable, typeof(Furniture), 5, color);

    private static FurnitureSettings FoodSettings(string name, Type type, ObjectCategory categories, ColorScheme color) => new(name, categories | ObjectCategory.SmallObject | ObjectCategory.Holdable | ObjectCategory.CanBeThrownAway | ObjectCategory.NonBuyable, type, 10, color) { ActionSpots = AnySide() };

    private static FurnitureSettings TreeSettings(string name) => new(name, ObjectCategory.Tree | ObjectCategory.NaturalGroundRequired | ObjectCategory.ObstructedByRoofs, typeof(Furniture), 150, ColorScheme.SimpleWood, ColorScheme.Plants) { ObjectSpots = ObjectSpot.TreeSpots(), ActionSpots = AnySide() };

    private static FurnitureSettings TableSettings(string name, float price, Point size) => WoodworkSettings(name, ObjectCategory.Table, price, size, ActionSpot.AllSpots(size)) with { ObjectSpots = ObjectSpot.TableSpots(size) };

    private static FurnitureSettings WoodworkSettings(string name, ObjectCategory categories, float price, Point size, ActionSpot[] actionSpots, params ColorScheme[] moreColors) =>
        new(name, categories, typeof(Furniture), price, [ColorScheme.SimpleWood, ..moreColors]) { Size = size, ActionSpots = actionSpots, Icon = Set.Woodworking.Icon() };

    private static LightFurniture.Settings ElectricalLight() => new()
    {
        IsElectrical = true,
        CreateLights = f => [new Light(f.Map, f.Position, f.Floor, Light.CircleTexture, new Vector2(4), Color.LightGoldenrodYellow)]
    };

    /// <summary>
    /// The settings of a <see cref="FurnitureType"/>. Settings left <see langword="null"/> (or <see cref="FurnitureTool.Tab.All"/>, <see cref="Direction2.None"/>) get their defaults when the type is created.
    /// </summary>
    public struct FurnitureSettings
    {
        public string Name;
        /// <summary>The prefix of this type's texture regions, see <see cref="FurnitureType.Textures"/>. Types that look alike share one.</summary>
        public string TextureName;
        public ObjectCategory Categories;
        public Type ConstructedType;
        /// <summary>The tiles covered in rotation <see cref="Direction2.Up"/></summary>
        public Point Size;
        public float Price;
        public FurnitureTool.Tab Tab;
        public ColorScheme[] ColorSchemes;
        public int[] DefaultColors;
        /// <summary>For each texture layer, the index of the colour scheme it is drawn with</summary>
        public int[] ColorMap;
        public Direction2 DefaultRotation;
        public ActionSpot[] ActionSpots;
        public ObjectSpot[] ObjectSpots;
        public Visibility Visibility;
        public TextureRegion Icon;
        public int ElectricityRating;
        public int WaterRating;
        public float EfficiencyModifier;
        public float RestoreNeedModifier;
        public Func<Furniture, float> DecorativeRating;
        public float DistanceFromObstructions;
        /// <summary>How reliable a <see cref="BreakableFurniture"/> is, or <see langword="null"/> if it never breaks</summary>
        public float? Reliability;
        public BreakableFurniture.BrokenBehavior BrokenBehavior;
        public bool HeldPivot;
        public bool HeldArmsOut;
        public LightFurniture.Settings LightSettings;
        /// <summary>Variations that build mode offers as separate items, each applied to a newly created piece</summary>
        public System.Action<Furniture>[] BuyableVariations;
        public System.Action<List<string>, bool> OnDescription;
        public Func<(ActionType action, ActionInfo info, bool automatic, bool isAuxiliary), CanExecuteResult> CanExecuteAction;
        public Func<(Furniture furniture, ObjectSpot spot), bool> IsAllowedInSpot;

        public FurnitureSettings(string name, ObjectCategory categories, Type constructedType, float price, params ColorScheme[] colorSchemes) : this()
        {
            this.Name = name;
            this.Categories = categories;
            this.ConstructedType = constructedType;
            this.Price = price;
            this.ColorSchemes = colorSchemes;
            this.Size = new Point(1, 1);
            this.EfficiencyModifier = 1;
            this.RestoreNeedModifier = 1;
        }
    }
}

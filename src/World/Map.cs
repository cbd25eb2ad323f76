/*
 * Keeps a map's grid of sections, households, lots, outgoing mail and updating objects, and
 * advances them once per frame through Update. Updating objects sit in one list per update mode:
 * AlwaysMajor runs every frame, MajorIfActive runs every frame on an active map or after five
 * accumulated in-game minutes otherwise, and Minor runs after fifteen accumulated minutes. Time
 * and speed that pile up between runs are handed over as one lump, and batches in StaggeredUpdates
 * are spread across frames. AccessLock guards the object lists, and mode changes queued in
 * UpdatingObjectsToMove are applied only at the end of Update.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Pathfinding;
using MLEM.Pooling;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using TinyLife.Mods;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.World;

[DataContract]
public partial class Map : JsonTypeSafeGenericDataHolder {

    public const int RoadRadius = 2;
    public const int MaxFloor = 4;

    /// <summary>
    /// Both thresholds are in in-game minutes and are compared against the TotalMinutes of the
    /// accumulated passedInGame values in Update.
    /// </summary>
    public const float MinorUpdateMinutes = 15;
    public const float PassiveUpdateMinutes = 5;

    [DataMember]
    private MapSection[,] sections;

    public static event Action<Map> OnEventsAttachable;

    public event UpdateDelegate OnUpdate;
    public event Action<MapObject> OnObjectAdded;
    public event Action<MapObject> OnObjectRemoved;
    public event PathfindingNodeConstructDelegate OnPathfindingNodeConstruct;

    private Dictionary<(Point, int), PathfindingNode> pathfindingNodes;

    [DataMember]
    public readonly List<Mail> MailToSend = new();
    [DataMember, Obsolete]
    internal readonly HashSet<Person> DeadPeople = new();
    [DataMember]
    private readonly List<Household> households = new();
    private readonly ISet<Point> roadPoints = new HashSet<Point>();
    [DataMember]
    private readonly Dictionary<Guid, Lot> lots = new();
    [DataMember]
    private readonly List<Person> adoptableChildren = new();

    /// <summary>
    /// Reading this tops the saved list up to 12 by creating new people, so a plain read can add
    /// Person objects; callers get the live list.
    /// </summary>
    public List<Person> AdoptableChildren {
        get {
            while (this.adoptableChildren.Count < 12) {
                this.adoptableChildren.Add(Person.Create(this, Random, AgeGroup.Baby | AgeGroup.Child, true, true, true, true, null));
            }

            return this.adoptableChildren;
        }
    }

    [DataMember]
    public Point SizeInSections { get; private set; }
    public Point Size { get; private set; }

    [DataMember]
    public int StaticVersion { get; internal set; }

    public TimeSpan Time => GameImpl.Instance.CurrentGlobalTime;

    public PerSaveOptions.MapInfo Info { get; private set; }
    public Dictionary<string, Map> Neighborhood { get; private set; }

    public bool IsCurrent => this == GameImpl.Instance.CurrentMap;
    /// <summary>
    /// True for the current map, or when any member of the current household stands on this map;
    /// false when there is no current household.
    /// </summary>
    public bool IsActive {
        get {
            if (this.IsCurrent)
                return true;

            var household = GameImpl.Instance.CurrentHousehold;
            return household != null && household.Members.Any(m => m.Map == this);
        }
    }

    // runtime stuff:
    // internal stuff to keep track of map state

    internal readonly HashSet<MapSection> VisibleSections = new();
    internal readonly HashSet<MapSection> VisibleSectionsExtended = new();
    internal readonly Dictionary<Point, HashSet<Point>> DirtyGroundTilesForDrawing = new();
    internal readonly Dictionary<Point, HashSet<(Guid, bool)>> DirtyGroundObjectsForDrawing = new();
    private readonly Dictionary<Point, List<StaticSpriteBatch.Item>> staticTileItems = new();
    private readonly Dictionary<Guid, List<StaticSpriteBatch.Item>> staticObjectItems = new();

    private RenderTarget2D lightmap, outline;

    internal static int DrawnObjects { get; private set; }
    internal static int DrawnWalls { get; private set; }
    internal static int DrawnTiles { get; private set; }
    internal static int DrawnRooms { get; private set; }
    internal static int DrawnLights { get; private set; }

    internal readonly HashSet<WallLike> DrawnInsideWalls = new();
    internal readonly HashSet<Stairs> DrawnInsideStairs = new();
    internal readonly HashSet<MapObject> DrawnInsideObjects = new();
    internal readonly HashSet<Particle> DrawnInsideParticles = new();
    internal readonly HashSet<Light> DrawnInsideLights = new();

    internal readonly Dictionary<Guid, MapObject> ObjectsById = new();
    internal readonly HashSet<Person> InternalPeople = new();

    internal readonly object AccessLock = new();
    /// <summary>
    /// Every UpdateMode value gets an empty list up front, so indexing by mode in Update never hits
    /// a missing key.
    /// </summary>
    internal readonly Dictionary<IUpdatingObject.UpdateMode, List<IUpdatingObject>> UpdatingObjects = DynamicEnums.EnumHelper.GetValues<IUpdatingObject.UpdateMode>().ToDictionary(m => m, _ => new List<IUpdatingObject>());
    /// <summary>
    /// The first item is the list the object sits in now, null if none yet; Update moves it to
    /// obj.CurrentMode once that mode's run allows it.
    /// </summary>
    internal readonly HashSet<(IUpdatingObject.UpdateMode? prev, IUpdatingObject obj)> UpdatingObjectsToMove = new();

    /// <summary>
    /// Each entry keeps the wait time and speed its objects are updated with, their mode, and the
    /// objects still waiting; objects are taken from the end.
    /// </summary>
    internal readonly List<(TimeSpan waitTime, float simSpeed, IUpdatingObject.UpdateMode mode, List<IUpdatingObject> objects)> StaggeredUpdates = new();

    internal bool RenderTargetsDirty = true;
    private bool redrawStaticBatch;

    /// <summary>
    /// Game time and speed summed since the last Minor run and since the last passive run of an
    /// inactive map.
    /// </summary>
    private TimeSpan minorUpdateTimeAccum;
    private float minorUpdateSpeedAccum;
    private TimeSpan passiveUpdateTimeAccum;
    private float passiveUpdateSpeedAccum;

    private readonly object pathfindingLock = new();

    private float depthSizeMultiplier;

    public Map(Point sizeInSections) {
        this.ChangeSize(sizeInSections);
    }

    /// <summary>
    /// The render targets are released here.
    /// </summary>
    ~Map() {
        this.lightmap?.Dispose();
        this.outline?.Dispose();
    }

    public void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        this.OnUpdate?.Invoke(time, passedInGame, speedMultiplier, EventPhase.Pre);

        // Decided before this frame's time is added, but it counts that time: 14 accumulated
        // minutes plus 2 gives 16, which reaches 15, so Minor runs this frame.
        var minorUpdate = (this.minorUpdateTimeAccum + passedInGame).TotalMinutes >= MinorUpdateMinutes;
        var activeUpdate = this.IsActive || (this.passiveUpdateTimeAccum + passedInGame).TotalMinutes >= PassiveUpdateMinutes;

        lock (this.AccessLock) {
            // process staggering updates
            for (var i = this.StaggeredUpdates.Count - 1; i >= 0; i--) {
                var (waitTime, simSpeed, mode, objects) = this.StaggeredUpdates[i];
                // Minutes left until the next run of this batch's mode; any mode other than Minor
                // is measured against the passive accumulator.
                var updateTime = mode == IUpdatingObject.UpdateMode.Minor ? MinorUpdateMinutes - (this.minorUpdateTimeAccum + passedInGame).TotalMinutes : PassiveUpdateMinutes - (this.passiveUpdateTimeAccum + passedInGame).TotalMinutes;

                // With 10 minutes left, 1/60 s frames and speed 1, perFrame is 600, so a batch of
                // 1200 objects updates 2 per frame; Ceil keeps at least one per frame while
                // perFrame is positive.
                var perFrame = updateTime / time.ElapsedGameTime.TotalSeconds / speedMultiplier;
                var count = (objects.Count / (float) perFrame).Ceil();
                // On an active map an AlwaysMajor batch is flushed in one frame.
                if (this.IsActive && mode == IUpdatingObject.UpdateMode.AlwaysMajor)
                    count = objects.Count;
                for (var o = 0; o < count; o++) {
                    // ReSharper disable once InvertIf
                    if (objects.Count > 0) {
                        var obj = objects[^1];
                        objects.RemoveAt(objects.Count - 1);
                        this.UpdateObject(time, waitTime, simSpeed, mode, obj);
                    }

                    // An emptied entry is removed at once and the inner loop stops, since its list
                    // is spent.
                    if (objects.Count <= 0) {
                        this.StaggeredUpdates.RemoveAt(i);
                        break;
                    }
                }
            }

            this.UpdateObjects(time, passedInGame, speedMultiplier, IUpdatingObject.UpdateMode.AlwaysMajor);
        }

        // An inactive map banks time and speed; when the five minute threshold is hit, this
        // frame's values become the sums and the banks reset. Speeds are added, not averaged.
        if (!this.IsActive) {
            this.passiveUpdateTimeAccum += passedInGame;
            this.passiveUpdateSpeedAccum += speedMultiplier;
            if (activeUpdate) {
                passedInGame = this.passiveUpdateTimeAccum;
                speedMultiplier = this.passiveUpdateSpeedAccum;
                this.passiveUpdateTimeAccum = TimeSpan.Zero;
                this.passiveUpdateSpeedAccum = 0;
            }
        } else if (this.passiveUpdateTimeAccum > TimeSpan.Zero) {
            passedInGame += this.passiveUpdateTimeAccum;
            speedMultiplier += this.passiveUpdateSpeedAccum;
            this.passiveUpdateTimeAccum = TimeSpan.Zero;
            this.passiveUpdateSpeedAccum = 0;
        }
        if (activeUpdate) {
            lock (this.AccessLock) {
                // passedInGame may already be a lump of passive time here, so the Minor bank grows
                // by that whole amount.
                this.minorUpdateTimeAccum += passedInGame;
                this.minorUpdateSpeedAccum += speedMultiplier;
                if (minorUpdate) {
                    this.UpdateObjects(time, this.minorUpdateTimeAccum, this.minorUpdateSpeedAccum, IUpdatingObject.UpdateMode.Minor, true);
                    this.minorUpdateTimeAccum = TimeSpan.Zero;
                    this.minorUpdateSpeedAccum = 0;
                }

                this.UpdateObjects(time, passedInGame, speedMultiplier, IUpdatingObject.UpdateMode.MajorIfActive, !this.IsActive);
            }

            // Households advance only on frames with an active update, using the same possibly
            // lumped time.
            foreach (var h in this.households)
                h.Update(time, passedInGame, speedMultiplier);

            // Subtracting the passed time and comparing day numbers detects a midnight crossing:
            // at day 1 00:03 with 5 minutes passed, the earlier time is day 0 23:58, so the daily
            // block runs. A lump spanning several days still runs it once.
            if ((this.Time - passedInGame).Days != this.Time.Days) {
                // every day

                if (this.Time.Weekday() == DayOfWeek.Friday) {
                    // bill mail on friday

                    foreach (var household in this.households) {
                        var bills = household.Lot.GetWeeklyBills();
                        // Bill mail is only queued when the week's bills add up to more than zero.
                        if (bills.Values.Sum() > 0)
                            this.MailToSend.Add(new BillsMail(this, household.Lot.Id, bills));
                    }

                    ProgramConfig.Logger.Info("Adding bills for household s in " + this.Info.Name);
                }

                // emergency food for every household that has no more food
                foreach (var household in this.households)
                    if (household.Money < 100 && !household.Lot.GetObjects<FoodTypedItem>().Any()) {
                        this.MailToSend.Add(new EmergencyFoodMail(household.Lot.Id, EmergencyFoodMail.CreateFoodItem(this)));
                        ProgramConfig.Logger.Info("Sending emergency food to " + household.Name + " household");
                    }
            }
        }

        this.OnUpdate?.Invoke(time, passedInGame, speedMultiplier, EventPhase.Post);

        // move objects whose update mode changed
        lock (this.AccessLock)
            this.UpdatingObjectsToMove.RemoveWhere(kv => {
                var (currentMode, obj) = kv;

                var newMode = obj.CurrentMode;
                if (newMode == currentMode)
                    return true;

                // Moves into or out of the Minor list wait for a frame on which Minor ran, and
                // MajorIfActive moves wait for an active update.
                if (!minorUpdate && (currentMode == IUpdatingObject.UpdateMode.Minor || newMode == IUpdatingObject.UpdateMode.Minor))
                    return false; // no minor updates on this frame

                if (!activeUpdate && (currentMode == IUpdatingObject.UpdateMode.MajorIfActive || newMode == IUpdatingObject.UpdateMode.MajorIfActive))
                    return false; // no active updates on this frame

                // An object with no previous list is added directly; if removal from the old list
                // fails, it is not added, yet the entry is still dropped.
                if (!currentMode.HasValue || this.UpdatingObjects[currentMode.Value].Remove(obj))
                    this.UpdatingObjects[newMode].Add(obj);
                return true;
            });
    }

}

/*
 * Records where and on what a person's action takes place: a goal map name, a location and floor,
 * an optional main object and action spot index, a wall, and extra auxiliary objects and
 * locations. Fields marked DataMember are serialized, while Person is not and is set again through
 * Validate. Maps are kept by name and resolved through the current map's neighborhood, and objects
 * are kept by Guid. The auxiliary collections are created lazily and accessed under accessLock.
 * Factory methods build instances from a location, an object, the person itself, or a copy of
 * another info.
 */
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

[DataContract]
public partial class ActionInfo : JsonTypeSafeGenericDataHolder {
    public Person Person { get; private set; }
    [DataMember]
    public readonly Vector2 ActionLocation;
    [DataMember]
    public readonly float ActionFloor;
    [DataMember(EmitDefaultValue = false)]
    private readonly Point[] actionWall;
    [DataMember]
    private Guid actionObject;
    /// <summary>
    /// Index into the main furniture's ActionSpots; -1 means no spot.
    /// </summary>
    [DataMember]
    private int actionSpotId;
    [DataMember(EmitDefaultValue = false)]
    private Dictionary<Guid, int> auxiliaryObjects;
    [DataMember(EmitDefaultValue = false)]
    private HashSet<(string map, Vector2 pos, float floor)> auxiliaryLocations;
    /// <summary>
    /// Null means the goal map is the person's current map.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private string goalMapName;

    public ActionSpot ActionSpot {
        get => this.actionSpotId < 0 ? null : this.GetActionObject<Furniture>()?.Type.Settings.ActionSpots[this.actionSpotId];
        // IndexOf yields -1 when the value is not found or there is no furniture action object,
        // and the getter treats -1 as no spot.
        set => this.actionSpotId = Array.IndexOf(this.GetActionObject<Furniture>()?.Type.Settings.ActionSpots ?? Array.Empty<ActionSpot>(), value);
    }

    public Map CurrentMap => this.Person.Map;

    public Map GoalMap {
        // A name missing from the neighborhood gives a null goal map.
        get => this.goalMapName == null ? this.CurrentMap : this.CurrentMap.Neighborhood.GetValueOrDefault(this.goalMapName);
        set => this.goalMapName = value?.Info.Name;
    }

    /// <summary>
    /// Prefers the action object's lot, otherwise the lot at the action location on the goal map.
    /// </summary>
    public Lot Lot => this.GetActionObject<MapObject>()?.CurrentLot ?? this.GoalMap?.GetLot(this.ActionLocation.ToPoint());

    private readonly object accessLock = new();

    [JsonConstructor]
    internal ActionInfo(Person person, string goalMap, Vector2 actionLocation, float actionFloor, Guid actionObject = default, int actionSpotId = -1, Point[] actionWall = null, Dictionary<Guid, int> auxiliaryObjects = null, HashSet<(string map, Vector2 pos, float floor)> auxiliaryLocations = null) {
        this.Person = person;
        this.goalMapName = goalMap;
        this.ActionLocation = actionLocation;
        this.ActionFloor = actionFloor;
        this.actionObject = actionObject;
        this.actionSpotId = actionSpotId;
        this.actionWall = actionWall;
        this.auxiliaryObjects = auxiliaryObjects;
        this.auxiliaryLocations = auxiliaryLocations;
    }

    /// <summary>
    /// Returns false if the same map name, position and floor are already recorded.
    /// </summary>
    public bool AddAuxiliaryLocation(Map map, Vector2 location, float floor = 0) {
        lock (this.accessLock) {
            this.auxiliaryLocations ??= new();
            return this.auxiliaryLocations.Add((map.Info.Name, location, floor));
        }
    }

    /// <summary>
    /// Tile coordinates become the tile center, e.g. (3, 4) becomes (3.5, 4.5).
    /// </summary>
    public bool AddAuxiliaryLocation(Map map, Point location, int floor = 0) => this.AddAuxiliaryLocation(map, location.ToVector2() + Vector2.One / 2, floor);

    /// <summary>
    /// Yields the goal location first, then the auxiliary ones; an auxiliary map name with no match
    /// in the neighborhood yields a null map.
    /// </summary>
    public IEnumerable<(Map map, Vector2 pos, float floor)> GetInvolvedLocations() {
        if (this.GoalMap != null)
            yield return (this.GoalMap, this.ActionLocation, this.ActionFloor);

        if (this.auxiliaryLocations != null)
            lock (this.accessLock)
                foreach (var (map, pos, floor) in this.auxiliaryLocations)
                    yield return (this.CurrentMap.Neighborhood.Values.FirstOrDefault(m => m.Info.Name == map), pos, floor);
    }

    public bool AddAuxiliaryObject(MapObject o, ActionSpot spot = null) {
        lock (this.accessLock) {
            this.auxiliaryObjects ??= new();
            // A spot index is stored only for furniture given a spot. TryAdd keeps the first entry
            // for an id and returns false on a duplicate.
            if (spot != null && o is Furniture f)
                return this.auxiliaryObjects.TryAdd(f.Id, Array.IndexOf(f.Type.Settings.ActionSpots, spot));
            return this.auxiliaryObjects.TryAdd(o.Id, -1);
        }
    }

    public IEnumerable<T> GetInvolvedObjects<T>(ObjectCategory category = default, bool includeIndirectly = true, bool allowFake = true) where T : MapObject {
        var ret = new List<T>();
        // Returning false from the callback keeps the walk going, so every match is collected.
        this.ForEachInvolvedObject<T>(o => {
            ret.Add(o);
            return false;
        }, category, includeIndirectly, allowFake);
        return ret;
    }

    public T GetInvolvedObject<T>(ObjectCategory category = default, bool includeIndirectly = true, bool allowFake = true, Func<T, bool> predicate = null) where T : MapObject {
        T ret = default;
        // Skips objects rejected by the predicate and stores the first accepted one, returning
        // true at that point.
        this.ForEachInvolvedObject<T>(o => {
            if (predicate != null && !predicate(o))
                return false;

            ret = o;
            return true;
        }, category, includeIndirectly, allowFake);
        return ret;
    }

    public ActionSpot GetInvolvedActionSpot(Furniture involved) {
        ArgumentNullException.ThrowIfNull(involved);
        // The main object's spot comes from actionSpotId; auxiliary furniture uses its stored
        // index, and -1 gives null.
        if (involved.Id == this.actionObject)
            return this.ActionSpot;

        if (this.auxiliaryObjects != null)
            lock (this.accessLock)
                if (this.auxiliaryObjects.TryGetValue(involved.Id, out var idx) && idx >= 0)
                    return involved.Type.Settings.ActionSpots[idx];

        return null;
    }

    /// <summary>
    /// Dispatches on what the action targets. With neither an object nor a wall, the info itself is
    /// returned only when the context includes Ground; otherwise the result is null.
    /// </summary>
    public ActionInfo ToFreeActionSpot(ObjectCategory context = null)
        => this.GetActionObject<object>(true) switch {
            MapObject o => o.GetFreeActionSpotInfo(this.Person, context),
            WallLike w => w.GetFreeActionSpotInfo(this.GoalMap, this.Person),
            _ => context != null && context.HasAllFlags(ObjectCategory.Ground) ? this : null,
        };

    public IEnumerable<Guid> GetInvolvedObjectIds() {
        // The main object id is yielded only when set, followed by every auxiliary id.
        if (this.actionObject != Guid.Empty) yield return this.actionObject;

        if (this.auxiliaryObjects != null)
            lock (this.accessLock)
                foreach (var id in this.auxiliaryObjects.Keys)
                    yield return id;
    }

    public bool Validate(Person person) {
        // Reattaches the person first, since Person is not serialized. Then fails if the goal map
        // or any auxiliary map name is missing from the neighborhood.
        this.Person = person;
        if (this.goalMapName != null && !person.Map.Neighborhood.ContainsKey(this.goalMapName))
            return false;

        return this.auxiliaryLocations?.All(l => person.Map.Neighborhood.ContainsKey(l.map)) ?? true;
    }

    internal void ChangeInvolvedObjectId(Func<Guid, bool> predicate, Guid newId) {
        if (predicate(this.actionObject))
            this.actionObject = newId;

        if (this.auxiliaryObjects != null)
            lock (this.accessLock)
                foreach (var (id, index) in this.auxiliaryObjects.ToArray()) {
                    if (!predicate(id)) continue;

                    this.auxiliaryObjects.Remove(id);
                    this.auxiliaryObjects.TryAdd(newId, index);
                }
    }

    /// <summary>
    /// No object: empty Guid, spot -1, and no wall or auxiliaries.
    /// </summary>
    public static ActionInfo FromLocation(Person person, Map map, Vector2 location, float floor = 0)
        => new(person, map.Info.Name, location, floor, Guid.Empty, -1, null, null, null);

    public static ActionInfo FromLocation(Person person, Map map, Point location, float floor = 0) => FromLocation(person, map, location.ToVector2() + Vector2.One / 2, floor);

    public static ActionInfo FromObjectGeneric(Person person, Map map, Guid objectId, Vector2 objectPosition, float objectFloor) => new(person, map.Info.Name, objectPosition, objectFloor, objectId, -1, null, null, null);

    public static ActionInfo FromObjectGeneric(Person person, MapObject obj) => FromObjectGeneric(person, obj.Map, obj.Id, obj.Position, obj.Floor);

    public static ActionInfo FromSelf(Person person) => FromObjectGeneric(person, person);

    /// <summary>
    /// Collections are copied so the new info's auxiliaries are independent. The goal map is stored
    /// by the resolved GoalMap name, so an implicit goal map becomes an explicit name. Optionally
    /// adds the original person as an auxiliary object with no spot.
    /// </summary>
    public static ActionInfo FromActionInfo(Person person, ActionInfo original, bool addOriginalPersonAsAuxiliary = false) {
        var ret = new ActionInfo(person, original.GoalMap.Info.Name, original.ActionLocation, original.ActionFloor, original.actionObject, original.actionSpotId, original.actionWall?.ToArray(), original.auxiliaryObjects != null ? new(original.auxiliaryObjects) : null, original.auxiliaryLocations != null ? new(original.auxiliaryLocations) : null);
        if (addOriginalPersonAsAuxiliary) ret.AddAuxiliaryObject(original.Person);
        return ret;
    }
}

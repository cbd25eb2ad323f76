using System;
using System.Collections.Generic;
using System.Linq;
using System.Numerics;
using System.Runtime.Serialization;
using DynamicEnums;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using MLEM.Ui.Elements;
using TinyLife.Actions;
using TinyLife.Goals;
using TinyLife.Skills;
using TinyLife.Tools;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;
using Vector2 = Microsoft.Xna.Framework.Vector2;

namespace TinyLife.Objects;

/// <summary>
/// Represents a map object that represents a piece of furniture.
/// </summary>
public class Furniture : MapObject
{
    #region Serialized Fields

    /// <summary>
    /// The furniture type of this instance.
    /// </summary>
    [DataMember]
    public readonly FurnitureType Type;

    /// <summary>
    /// The rotation of the furniture.
    /// </summary>
    [DataMember]
    public Direction2 Rotation;

    /// <summary>
    /// The color scheme indices to use when drawing this instance.
    /// </summary>
    [DataMember]
    public int[] Colors;

    /// <summary>
    /// Whether this instance has been shown to be less desirable or valuable through use.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool DevaluedThroughUse;

    /// <summary>
    /// Whether this instance's state is considered static to save disk space.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public bool IsStatic;

    /// <summary>
    /// The quality of the furniture, or <see langword="null"/> if it has none.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public Quality? Quality;

    /// <summary>
    /// A custom price of this instance, or <see langword="null"/> to use the type's price.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public float? CustomPrice;

    /// <summary>
    /// A timer for when this piece of furniture becomes dirty.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private TimeSpan dirtyTimer;

    /// <summary>
    /// Whether this furniture piece is currently marked dirty.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    private bool dirty;

    /// <summary>
    /// The person who created this object.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public Guid CreatorId { get; internal set; }

    #endregion Serialized Fields

    /// <summary>
    /// An event that is triggered when a piece of furniture collects the lines of its description.
    /// </summary>
    public event Action<List<string>, bool> OnGetDescription;

    /// <summary>
    /// An event that is triggered when someone (or nobody, if <see langword="null"/>) is assigned as this object's creator.
    /// </summary>
    public event Action<Person, bool, Mods.EventPhase> OnSetCreator;

    /// <summary>
    /// An event that is triggered when the dirty timer ticks up.
    /// </summary>
    public event Action<Person, TimeSpan> OnGetDirty;

    /// <summary>
    /// An event that is triggered when this furniture's dirty state is set.
    /// </summary>
    public event System.Action OnDirty;

    /// <summary>
    /// The display name of this object.
    /// </summary>
    public virtual string DisplayName => this.Type.GetDisplayName(this);

    /// <inheritdoc />
    public override ParentInfo ParentInfo
    {
        get
        {
            if (this.ParentObjectSpot != null)
                return new ParentInfo(this.ParentFurniture, this.ParentObjectSpot);

            // Roof-attached objects take the roof as parent, and only non-colliding wall hangings
            // take the wall; an object spot parent always takes precedence.
            var roof = this.Type.HasCategory(ObjectCategory.RoofAttached) ? this.Map.GetRoof(this.Position.ToPoint(), this.Floor.Floor()) : null;
            if (roof != null)
                return new ParentInfo(roof);

            var wall = this.Type.HasCategory(ObjectCategory.WallHanging) && this.Type.HasCategory(ObjectCategory.NonColliding) ? this.AttachedWall : null;
            if (wall != null)
                return new(wall);

            if (this.HoldingPerson is Person person)
                return new(person);

            return default;
        }
    }

    /// <inheritdoc />
    public override Visibility Visibility => this.Type.Settings.Visibility;

    #region Pathfinding-related

    /// <summary>
    /// The spot index of the furniture this one is sitting on/inside of.
    /// If the referenced spot is of type <see cref="CategorySpot"/>, the gaps between spots are counted as well.<br />
    /// Use <see cref="SetParent"/> to change this value.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public int ParentObjectSpotId { get; private set; }

    /// <summary>
    /// The ID of the furniture this object is sitting on/inside of.<br />
    /// Use <see cref="SetParent"/> to change this value.
    /// </summary>
    [DataMember(EmitDefaultValue = false)]
    public Guid ParentFurnitureId { get; private set; }

    /// <summary>
    /// The furniture this one references as its parent.<br />
    /// This only returns a value if this instance is a child of another one, that is, if <see cref="ParentFurnitureId"/> is <em>not</em> <see cref="Guid.Empty"/>.<br />
    /// If you want to set this instance's parent, use <see cref="SetParent"/> instead.
    /// </summary>
    public Furniture ParentFurniture => this.ParentFurnitureId == Guid.Empty ? null : this.Map.GetObject<Furniture>(this.ParentFurnitureId);

    /// <summary>
    /// The object spot on this instance's <see cref="ParentFurniture">parent furniture</see> that we're occupying.<br />
    /// If no parent exists, this returns <see langword="null"/>.
    /// </summary>
    public ObjectSpot ParentObjectSpot
    {
        get
        {
            if (this.ParentFurnitureId == Guid.Empty) return null;
            var obj = this.ParentFurniture;
            // Returns null when the parent id is set but that object is not on this map.
            return obj?.Type.Settings.ObjectSpots[this.ParentObjectSpotId];
        }
    }

    /// <summary>
    /// The area this furniture takes up.
    /// </summary>
    public RectangleF Area => new(this.Position - Vector2.One / 2f, this.Type.GetSize(this.Rotation).ToVector2());

    #endregion Pathfinding-related

    /// <summary>
    /// Gets whether or not the electricity and water are currently disabled.
    /// </summary>
    public bool AreUtilitiesDisabled => this.CurrentLot?.Household?.AreUtilitiesDisabled() is true;

    #region Woodwork-related

    /// <summary>
    /// Whether this instance can get dirty at all because its type has <see cref="FurnitureType.DirtyTextures"/> defined.
    /// </summary>
    public bool CanBeDirty => this.Type.DirtyTextures != null;

    /// <summary>
    /// Whether this instance is currently marked as dirty.<br />
    /// Whenever this value is set, <see cref="OnDirty"/> is called.
    /// </summary>
    public bool Dirty
    {
        get => this.dirty;
        set {
            // The event fires on every set, even when the value does not change.
            this.dirty = value;
            this.OnDirty?.Invoke();
        }
    }

    /// <summary>
    /// The first person of all loaded maps that has an ID that equals <see cref="CreatorId"/>.
    /// </summary>
    public Person Creator => this.Map.Neighborhood.Values.Select(m => m.GetObject<Person>(this.CreatorId)).FirstOrDefault(p => p != null);

    #endregion Woodwork-related

    #region Wall-related

    /// <summary>
    /// The main <see cref="World.Wall"/> this piece of furniture is attached to, or <see langword="null"/> if none was found.<br />
    /// This getter should only be used if this furniture is not moved to an invalid position.
    /// </summary>
    public TinyLife.World.Wall AttachedWall => this.Map.GetWallBetween<World.Wall>(this.Position.ToPoint(), this.Position.ToPoint() + this.Rotation.Opposite().Offset(), this.Floor.Floor());

    #endregion Wall-related

    /// <summary>
    /// Gets whether this instance should be hidden from draw calls.
    /// </summary>
    public bool HideFromDraw
    {
        get {
            // Hanging objects are hidden only in play mode with the option on; ceiling hangers
            // hide whenever walls are not fully shown.
            if (Options.Instance.HideHangingObjects && GameImpl.Instance.CurrentTool is PlayModeTool) {
                // Is a wall hanging item that is non colliding
                if (this.Type.HasCategory(ObjectCategory.WallHanging) && this.Type.HasCategory(ObjectCategory.NonColliding) && this.AttachedWall is { } wall && wall.IsDown())
                    return true;

                if (this.Type.HasCategory(ObjectCategory.CeilingHanging) && Options.Instance.WallMode != WallDisplay.Up)
                    return true;
            }

            // Hide against roof floors
            if (this.Type.HasCategory(ObjectCategory.RoofAttached) && Options.Instance.CurrentFloor < this.Floor && !Map.IsLotHidden(this.CurrentLot))
                return true;

            return false;
        }
    }

    /// <summary>
    /// Gets the rotation that should be used for drawing this piece of furniture.<br />
    /// With movable camera rotation, this could be different than <see cref="Rotation"/>.
    /// </summary>
    public Direction2 VisualRotation => this.Type.GetBestRotation(this.Rotation.RotateBy(Options.Instance.CameraRotation));

    /// <summary>
    /// The constructor of Furniture.
    /// </summary>
    /// <param name="id">The ID of the object. Each ID has to be unique and cannot change. Two objects may return the same ID only if they are one and the same object.</param>
    /// <param name="type">The furniture type of this instance.</param>
    /// <param name="colors">The color scheme indices to use when drawing this instance.</param>
    /// <param name="map">The map that is the context of this object, or <see langword="null"/> to create the object for placement in unloaded maps only.</param>
    /// <param name="pos">The position of this object.</param>
    /// <param name="floor">The floor that this object is on.</param>
    public Furniture(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor)
        : base(id, map, pos, floor)
    {
        this.Type = type ?? throw new ArgumentNullException(nameof(type), "Furniture type cannot be null");
        this.Rotation = type.Settings.DefaultRotation;
        this.Colors = colors;
        // The check is skipped for a null map, so objects built for unloaded maps may use a
        // mismatched class.
        if (map != null && !type.GetConstructedType().IsAssignableTo(this.GetType()))
            throw new ArgumentException("Furniture's constructed type does not match type " + this.GetType());
    }

    /// <summary>
    /// Draws this object (and, in debug mode, its spots) using the given batch, at the given draw position.<br />
    /// Note that this function should never be overridden - doing so might cause graphics glitches when drawing into world caches. To draw additional components, use <see cref="Draw(GameTime, dynamic,Vector2,float,Vector2,Nullable{Color},Direction2,int[],float,bool,ParentInfo,float,List{StaticSpriteBatch.Item})"/>.<br />
    /// If <see cref="HideFromDraw"/> is set, nothing is drawn.
    /// </summary>
    /// <param name="time">The GameTime object passed to the game by MonoGame.</param>
    /// <param name="batch">The sprite batch to use.</param>
    /// <param name="drawPos">The position to draw the object at.</param>
    /// <param name="overrideColor">An override color to use when drawing the object, or <see langword="null"/> to use the default color.</param>
    /// <param name="items">A list of items to draw this furniture in; used to draw objects with pivot.</param>
    public sealed override void Draw(GameTime time, dynamic batch, Vector2 drawPos, Color? overrideColor, List<StaticSpriteBatch.Item> items)
    {
        if (this.HideFromDraw) return;

        // Offset position by our object offset (required for furniture larger than 1x1 tiles, to draw its full body)
        drawPos -= this.Type.GetRotatedOffset(Vector2.Zero, this.VisualRotation, Options.Instance.CameraRotation).ToScreenPos(0f);

        this.Draw(time, batch, this.Position, this.Floor, drawPos, overrideColor, this.VisualRotation, this.Colors, 1f, true, this.ParentInfo, 0f, items);

        // Draw additional spot information, if on
        if (batch is SpriteBatch sb) {
            if (Debug.ShowActionSpots) this.DrawSpots(sb, this.Type.Settings.ActionSpots, Color.Green);
            if (Debug.ShowObjectSpots) this.DrawSpots(sb, this.Type.Settings.ObjectSpots, Color.Yellow);
        }
    }

    /// <inheritdoc />
    public override bool Validate()
    {
        if (this.Type == null) return false;

        // A zero rotation comes from data that never stored one, so it falls back to the type
        // default like any rotation the type does not support.
        if (this.Rotation == 0)
            this.Rotation = this.Type.Settings.DefaultRotation;
        if (!this.Type.Rotations.Contains(this.Rotation))
            this.Rotation = this.Type.Settings.DefaultRotation;
        // Resizing pads new entries with zero or drops extra ones so there is exactly one index
        // per colour scheme; out-of-range indices are then replaced by the defaults.
        if (this.Colors.Length != this.Type.Settings.ColorSchemes.Length)
            Array.Resize(ref this.Colors, this.Type.Settings.ColorSchemes.Length);
        for (int i = 0; i < this.Colors.Length; i++) {
            if (this.Type.Settings.ColorSchemes[i].Count <= this.Colors[i])
                this.Colors[i] = this.Type.Settings.DefaultColors[i];
        }

        if (this.IsInWorld) {
            // Search for parent when not in build mode
            if (this.ParentFurniture != null) {
                // A child whose stored spot index no longer exists on the parent, or whose parent
                // id points to no loaded object, makes the object invalid.
                if (this.ParentObjectSpotId >= this.ParentFurniture.Type.Settings.ObjectSpots.Length) return false;
            } else if (this.ParentFurnitureId != Guid.Empty) return false;
        }

        // Move roofed furniture to the previous floor if no longer pointing at roof (for example after floors were changed)
        if (this.Type.HasCategory(ObjectCategory.RoofAttached)) {
            // If no roof exists at this floor any more, the object is moved down one floor; the
            // floor value falls, it does not rise.
            if (this.Map.GetRoof(this.Position.ToPoint(), this.Floor.Floor()) == null)
                this.Floor--;
        }

        return base.Validate();
    }

    /// <inheritdoc/>
    public override bool Intersects(RectangleF rectangle) => this.Area.Intersects(rectangle);

    /// <inheritdoc/>
    public sealed override ObjectCategory GetCategories(Person person) => this.Type.Settings.Categories;

    /// <inheritdoc/>
    public override void OnAdded()
    {
        base.OnAdded();

        // Neighbours and pathfinding are notified on both add and removal because the covered
        // tiles change either way.
        this.NotifyNeighbors();
        this.MarkDirtyForPathfinding(this.Position, this.Floor);
    }

    /// <inheritdoc/>
    public override void OnRemoved()
    {
        base.OnRemoved();

        this.NotifyNeighbors();
        this.MarkDirtyForPathfinding(this.Position, this.Floor);
    }

    /// <inheritdoc />
    public override int GetAiPriority(Person person, ObjectCategory categories)
    {
        var bedCategories = ObjectCategory.DoubleBed | ObjectCategory.SingleBed;
        // Bed preference applies only when the searched categories include a bed type, so other
        // uses of a bed keep the base priority.
        if (this.Type.HasCategory(bedCategories) && categories.HasAnyFlags(bedCategories)) {
            // Prefer last slept in bed
            if (person.LastBedSleptIn == this.Id)
                return 10;

            // Prefer double bed if in a relationship
            if (this.Type.HasCategory(ObjectCategory.DoubleBed) && person.Relationships.Any(r => r.RomancePercentage > 0 && r.Partner?.LastBedSleptIn == this.Id))
                return 8;

            // Potentially avoid bed that somebody else slept in (or could sleep in when a relationship exists)
            if (this.Map.Neighborhood.Values.Any(m => m.GetPeople().Any(p => p.LastBedSleptIn == this.Id)))
                return -10;
        }

        return base.GetAiPriority(person, categories);
    }

    /// <inheritdoc/>
    public override CanExecuteResult CanExecuteAction(ActionType action, ActionInfo info, bool automatic, bool isAuxiliary)
    {
        if (this.Type.Settings.ElectricityRating > 0 || this.Type.Settings.WaterRating > 0) {
            if (this.AreUtilitiesDisabled)
                return new CanExecuteResult("UtilitiesDisabled", CanExecuteResult.ResultType.Invalid);
        }

        return this.Type.Settings.CanExecuteAction?.Invoke((action, info, automatic, isAuxiliary)) ?? base.CanExecuteAction(action, info, automatic, isAuxiliary);
    }

    /// <inheritdoc/>
    public override void OnActionCompleted(Action action, CompletionType type, bool isAuxiliary)
    {
        base.OnActionCompleted(action, type, isAuxiliary);
        // Only the top-level action counts, and only once it is fully in progress; child actions
        // and ones still walking to the spot neither devalue the object nor give dirty emotions.
        if (!action.FullyInProgress || action.Parent != null) return;

        // Make old
        this.DevaluedThroughUse = true;

        // Emotions
        if (this.Dirty)
            action.Person.AddEmotion(Emotions.EmotionModifier.DirtyObject, 3, TimeSpan.FromHours(1), this.Type);
    }

    /// <inheritdoc/>
    public override void ActionUpdate(Action action, GameTime time, TimeSpan passedInGame, float speedMultiplier, bool isAuxiliary)
    {
        base.ActionUpdate(action, time, passedInGame, speedMultiplier, isAuxiliary);
        // Same guard as on completion, so hygiene loss, dirtying and memories only accrue while a
        // top-level action is actually running.
        if (!action.FullyInProgress || action.Parent != null) return;

        // Get dirty & Avoid dirty things
        if (this.Dirty) {
            action.Person.DepleteNeed(NeedType.Hygiene, 20, speedMultiplier);
        } else {
            this.GetDirty(action.Person, passedInGame);
        }

        // Add memories
        if (!isAuxiliary) {
            foreach (ObjectCategory category in DynamicEnum.GetValues<ObjectCategory>())
                if ((BigInteger) category != BigInteger.Zero && this.Type.HasCategory(category))
                    action.Person.AddMemory<Goals.Memory>(Goals.MemoryType.UsedFurniture[category], action.Info);
        }
    }

    /// <inheritdoc />
    public override ActionInfo GetFreeActionSpotInfo(Person person, ObjectCategory context = null)
    {
        var (spot, rotation) = this.GetFreeActionSpot(person, context);
        if (spot == null) return null;

        return this.GetActionSpotInfo(person, spot, rotation);
    }

    /// <inheritdoc/>
    public override void GetHoverInfo(Tooltip tooltip)
    {
        var description = new List<string>();
        this.GetDescription(description, true);
        foreach (var p in description)
            tooltip.AddParagraph(p);

        // Bed claiming info
        if (this.Type.HasCategory(ObjectCategory.SingleBed | ObjectCategory.DoubleBed)) {
            // Everyone on any loaded map whose last bed is this one is listed as claiming it.
            var claimedBy = string.Join(", ", this.Map.Neighborhood.Values.SelectMany(m => m.GetPeople()).Where(p => p.LastBedSleptIn == this.Id).Select(p => p.FullNamePronouns));
            if (claimedBy.Length > 0) {
                tooltip.AddParagraph(Localization.Get(LnCategory.Ui, "BedClaimedBy", claimedBy));
                tooltip.AddParagraph(Localization.Get(LnCategory.Ui, "BedClaimInfo")).TextScale = 0.05F;
            }
        }

        // Retail opening hours
        if (this.Type.HasCategory(ObjectCategory.OpeningHoursSign)) {
            var employments = this.CurrentLot?.Type.Employments;
            if (employments != null) {
                foreach (var employment in employments)
                    tooltip.AddParagraph(Localization.Get(LnCategory.Ui, "OpeningHours", employment.GetCurrentPerson(this.Map, this.CurrentLot)?.FullName ?? Localization.Get(LnCategory.Ui, "Nobody"),  Localization.Get(LnCategory.Ui, employment.Name), TimeSpan.FromHours(employment.WorkHours.Item1).ToTimestampString() + " - " + TimeSpan.FromHours(employment.WorkHours.Item2).ToTimestampString()));
            }
        }

        base.GetHoverInfo(tooltip);
    }

    /// <inheritdoc/>
    public override float GetEfficiencyModifier(Person person, ActionInfo info, bool isAuxiliary, SkillType skill, float levelModifier)
    {
        var modifier = base.GetEfficiencyModifier(person, info, isAuxiliary, skill, levelModifier) * this.Type.Settings.EfficiencyModifier;

        if (this.Type.HasCategory(ObjectCategory.Chair | ObjectCategory.BabySittable | ObjectCategory.Table)) {
            // A null quality compares false, so the carpenter bonus needs a masterpiece made by a
            // loaded creator with that personality.
            if (this.Quality >= TinyLife.Skills.Quality.Masterpiece) {
                if (this.Creator?.HasPersonality(PersonalityType.CapableCarpenter) ?? false)
                    modifier *= 1.25f;
            }
        }

        return modifier;
    }

    /// <inheritdoc />
    public override float GetRestoreNeedModifier(Person person, ActionInfo info, bool isAuxiliary, NeedType type)
    {
        var modifier = base.GetRestoreNeedModifier(person, info, isAuxiliary, type) * this.Type.Settings.RestoreNeedModifier;

        if (this.Type.HasCategory(ObjectCategory.Chair | ObjectCategory.BabySittable | ObjectCategory.Table)) {
            if (this.Quality >= TinyLife.Skills.Quality.Masterpiece) {
                // The same bonus condition as for efficiency, but the restore bonus is larger.
                if (this.Creator?.HasPersonality(PersonalityType.CapableCarpenter) ?? false)
                    modifier *= 1.5f;
            }
        }

        return modifier;
    }

    /// <inheritdoc />
    public override bool IsFreeSpot(Point position) => this.ParentFurnitureId != Guid.Empty || this.HoldingPerson != null || this.Type.HasCategory(ObjectCategory.NonColliding);

    /// <inheritdoc />
    public override bool ResetToStatic(bool thorough, bool custom)
    {
        // Only objects outside any lot are marked static.
        this.IsStatic = this.CurrentLot == null;
        return base.ResetToStatic(thorough, custom);
    }

    /// <inheritdoc/>
    public override void ModifyActionCategories(ActionType type, ActionInfo info, bool isAuxiliary, List<string> categories)
    {
        if (this.Type.HasCategory(ObjectCategory.LandlinePhone))
            _ = categories.Remove("Phone");
    }

    /// <inheritdoc />
    public override bool MoveToMap(Map map, Vector2 position, float floor)
    {
        // Children cannot follow across maps, so moving with any children attached throws instead
        // of leaving them behind.
        if (this.GetChildren<MapObject>().Any())
            throw new InvalidOperationException($"Cannot move furniture {this} that has children to a different map");

        return base.MoveToMap(map, position, floor);
    }

    /// <inheritdoc/>
    protected override void OnPositionChanged(Vector2 lastPosition, float lastFloor)
    {
        if (this.IsInWorld) {
            // Both the old and the new covered tiles are marked so paths through the vacated area
            // are recomputed too.
            this.MarkDirtyForPathfinding(lastPosition, lastFloor);
            this.MarkDirtyForPathfinding(this.Position, this.Floor);
        }
    }

    /// <summary>
    /// Draws an object at the given position, that can be a different one than this object currently has.<br />
    /// <b>This function should only be called from <see cref="Draw(GameTime,dynamic,Vector2,float,Vector2,Nullable{Color},Direction2,int[],float,bool,ParentInfo,float,List{StaticSpriteBatch.Item})"/> or other classes (like Emotion) that call this function with the same parameters.</b><br />
    /// If pivot is <see langword="true"/>, all draw calls are evaluated by their depth first before drawing. This causes a slight performance overhead (and is a bug in MonoGame causing NaN values when drawing with very small depth between calls).
    /// </summary>
    /// <param name="time">The GameTime object passed to the game by MonoGame.</param>
    /// <param name="batch">The sprite batch to use.</param>
    /// <param name="pos">The position of the base object (in 3D).</param>
    /// <param name="floor">The floor to draw the object at.</param>
    /// <param name="drawPos">The position to draw the object at.</param>
    /// <param name="overrideColor">An override color to use when drawing the object, or <see langword="null"/> to use the default color.</param>
    /// <param name="rotation">The rotation of the object.</param>
    /// <param name="colors">The color scheme to use.</param>
    /// <param name="drawScale">The draw scale to apply when drawing this object.</param>
    /// <param name="pivot">Whether the object should be pivot (if a parent exists) and respect 'hide when hidden' (if in world).</param>
    /// <param name="parent">Info about how this item is displayed.</param>
    /// <param name="depthOffset">An offset applied to the depth when drawing world objects.</param>
    /// <param name="items">A list of items to draw this furniture in; used to draw objects with pivot.</param>
    public virtual void Draw(GameTime time, dynamic batch, Vector2 pos, float floor, Vector2 drawPos, Color? overrideColor, Direction2 rotation, int[] colors, float drawScale, bool pivot, ParentInfo parent, float depthOffset, List<StaticSpriteBatch.Item> items = null)
    {
        var textures = this.Type.Textures[rotation];

        // Draw the textures of the furniture type
        this.Type.DrawLayers(this.Map, pos, floor, batch, drawPos, rotation, textures, colors, drawScale, items, pivot, parent, overrideColor, depthOffset);

        // Potentially draw dirty overlay
        if (this.CanBeDirty && this.Dirty)
            this.Type.DrawDirtyOverlay(this.Map, pos, floor, batch, drawPos, rotation, drawScale, items, overrideColor, pivot, parent, depthOffset);
    }

    /// <summary>
    /// Gets the price of this object.
    /// </summary>
    /// <returns>The price.</returns>
    public virtual float GetPrice()
    {
        // Multipliers stack: a base price of 100 that was used (0.6) and is dirty (0.75) gives 45
        // before the quality modifier is applied.
        return (this.CustomPrice ?? this.Type.Settings.Price) * (this.DevaluedThroughUse ? 0.6F : 1) * (this.Dirty ? 0.75F : 1) * (this.Quality?.GetPriceModifier() ?? 1F);
    }

    /// <summary>
    /// Gets an object's description that will be passed to the <see cref="OnGetDescription"/> event.
    /// </summary>
    /// <param name="description">The list to add lines to that will be displayed in the furniture's interaction menu.</param>
    /// <param name="forHoverInfo">A flag which signals whether it's for the hover info (<see langword="true"/>) or the Furniture menu only (<see langword="false"/>).</param>
    public virtual void GetDescription(List<string> description, bool forHoverInfo = false)
    {
        // Ratings, modifiers, dirt and woodworking notes appear only in the furniture menu, not in
        // the hover tooltip.
        if (!forHoverInfo) {
            if (this.Type.Settings.ElectricityRating > 0)
                description.Add(Localization.Get(LnCategory.Ui, "ElectricityRating", this.Type.Settings.ElectricityRating));
            if (this.Type.Settings.WaterRating > 0)
                description.Add(Localization.Get(LnCategory.Ui, "WaterRating", this.Type.Settings.WaterRating));
            if (this.Type.Settings.EfficiencyModifier != 1)
                description.Add(Localization.Get(LnCategory.Ui, "EfficiencyModifier", (int)(this.Type.Settings.EfficiencyModifier * 100)));
            if (this.Type.Settings.RestoreNeedModifier != 1)
                description.Add(Localization.Get(LnCategory.Ui, "RestoreNeedModifier", (int)(this.Type.Settings.RestoreNeedModifier * 100)));
            if (this.Dirty)
                description.Add(Localization.Get(LnCategory.Ui, "Dirty"));
            if (Skills.WoodworkingRecipe.Recipes.Values.Any(r => r.Output == this.Type))
                description.Add(Localization.Get(LnCategory.Ui, "CanBeWoodworked"));
        }

        // Who created the piece
        if (this.Creator != null)
            description.Add(this.Creator.ToCreatedByString());

        if (this.Quality != null)
            description.Add(this.Quality.Value.ToLocalizedString());

        // The type's handler runs before the instance event, so listeners see its lines.
        this.Type.Settings.OnDescription?.Invoke(description, forHoverInfo);
        this.OnGetDescription?.Invoke(description, forHoverInfo);
    }

    /// <summary>
    /// Gets the decorative rating for the given room of this furniture.
    /// The default implementation returns <see cref="FurnitureType.FurnitureSettings.DecorativeRating"/> and subtracts 5 if the item is dirty.
    /// </summary>
    /// <returns>The decorative rating.</returns>
    /// ReSharper disable once UnusedParameter.Global
    public virtual float GetDecorativeRating(Room room) => this.Type.Settings.DecorativeRating(this) + (this.Dirty ? -5 : 0);

    /// <summary>
    /// Gets this furniture dirty over time.<br />
    /// If not dirty yet, the <see cref="dirtyTimer"/> will start running. A random number based on how long the timer is running, is picked and checked if it's exceeded.<br />
    /// If so, <see cref="Dirty"/> is set to <see langword="true"/>.
    /// </summary>
    /// <param name="person">The person that is using the object and is causing it to get dirty.</param>
    /// <param name="passedInGame">The time that passed in game.</param>
    public virtual void GetDirty(Person person, TimeSpan passedInGame)
    {
        // Household heroes never add to the dirty timer and never raise the event.
        if (person.HasPersonality(PersonalityType.HouseholdHero)) return;

        this.OnGetDirty?.Invoke(person, passedInGame);
        // The event is raised before this check, so listeners hear about use even for types
        // without dirty textures or objects that are already dirty.
        if (!this.CanBeDirty || this.Dirty) return;

        // Babies dirty furniture six times and children three times as fast as other ages, so a
        // baby reaches the two-hour threshold after twenty real in-game minutes of use.
        this.dirtyTimer += passedInGame * (person.Age switch {
            AgeGroup.Baby => 6,
            AgeGroup.Child => 3,
            _ => 1
        });
        // The draw is a uniform value in [0, 2 - hours), so it can only be <= 0 once the weighted
        // timer reaches two hours; from then on every tick marks the object dirty.
        if (Random.NextSingle(2 - (float)this.dirtyTimer.TotalHours) <= 0) {
            // The timer restarts from zero so that, after the object is cleaned, it takes another
            // full two weighted hours before it can become dirty again.
            this.dirtyTimer = TimeSpan.Zero;
            this.Dirty = true;
        }
    }

    /// <summary>
    /// Sets the creator to the given person ID, or null.
    /// </summary>
    /// <param name="person">The person or null.</param>
    /// <param name="triggerGoals">If goals should get "furniture created" triggered.</param>
    public virtual void SetCreator(Person person, bool triggerGoals = true)
    {
        this.OnSetCreator?.Invoke(person, triggerGoals, Mods.EventPhase.Pre);
        this.CreatorId = person?.Id ?? Guid.Empty;
        if (person != null && triggerGoals)
            IGoalTriggerable.Trigger(person.GetCurrentGoals(), this, GoalTrigger.FurnitureCreated, true, this, 1F);
        this.OnSetCreator?.Invoke(person, triggerGoals, Mods.EventPhase.Post);
    }

    /// <summary>
    /// Called when this furniture piece was placed fresh in a building mode. Used to apply thrifty emotions when this piece is newly bought.
    /// </summary>
    /// <param name="placer">The furniture placer tool instance.</param>
    /// <param name="freshlyBought">Whether the furniture is newly bought.</param>
    public virtual void OnPlacedInBuildMode(FurniturePlacer placer, bool freshlyBought)
    {
        // Thrifty emotions go only to members of the lot's household, and only for freshly bought
        // pieces.
        if (this.CurrentLot?.Household is { } household && freshlyBought)
            foreach (var p in household.Members)
                PersonalityType.AddThriftyEmotions(p, this.CustomPrice, this.Type);
    }

    /// <summary>
    /// Gets the according walls that are in the way from this furniture to the given direction.
    /// </summary>
    /// <param name="pos">The position to test for walls at.</param>
    /// <param name="floor">The floor to test for walls at.</param>
    /// <param name="rotation">The rotation to test for walls at.</param>
    /// <param name="distanceFromObstructions">The distance to check.</param>
    /// <param name="possibleAdditionalWalls">An optional collection of possible additional walls that could exist. Use this for example in build mode while dragging out new walls from existing ones.</param>
    public virtual IEnumerable<T> GetWallsInTheWay<T>(Vector2 pos, float floor, Direction2 rotation, float distanceFromObstructions = 0, ICollection<WallLike> possibleAdditionalWalls = null) where T : WallLike
    {
        WallLike GetWallBetween(Point p1, Point p2)
        {
            var wall = this.Map.GetWallBetween<T>(p1, p2, floor.Floor());
            // Proposed walls only match if both tiles lie in their positions and they are on the
            // same whole floor.
            return wall ?? possibleAdditionalWalls?.OfType<T>().FirstOrDefault(w => w.Floor == floor.Floor() && w.Positions.Contains(p1) && w.Positions.Contains(p2));
        }

        var area = FurnitureType.GetCoveredTiles(pos, this.Type.GetSize(rotation));
        // Inflating by the distance also checks walls in a margin around the covered tiles.
        area.Inflate(distanceFromObstructions, distanceFromObstructions);

        for (int x = 0; x < area.Width; ++x) {
            for (int y = 0; y < area.Height; ++y) {
                // Only walls strictly between two tiles inside the area are found, never those on
                // its outer edge.
                if (x < area.Width - 1) {
                    if (GetWallBetween(area.Location + new Point(x, y), area.Location + new Point(x + 1, y)) is { } wall)
                        yield return (T)wall;
                }

                if (y < area.Height - 1) {
                    if (GetWallBetween(area.Location + new Point(x, y), area.Location + new Point(x, y + 1)) is { } wall)
                        yield return (T)wall;
                }
            }
        }
    }

    /// <summary>
    /// Gets the according roofs that are in the way of this furniture.
    /// </summary>
    /// <param name="pos">The position to test for roofs at.</param>
    /// <param name="floor">The floor to test for roofs at.</param>
    /// <param name="rotation">The rotation to test for roofs at.</param>
    /// <param name="distanceFromObstructions">The distance to check.</param>
    /// <param name="possibleAdditionalRoofs">An optional collection of possible additional roofs that could exist. Use this for example in build mode while dragging out new roofs from existing ones.</param>
    public virtual IEnumerable<Roof> GetRoofingInTheWay(Vector2 pos, int floor, Direction2 rotation, float distanceFromObstructions = 0, ICollection<Roof> possibleAdditionalRoofs = null)
    {
        // Roof attached furniture can always exist
        if (this.Type.HasCategory(ObjectCategory.RoofAttached))
            yield break;

        var area = FurnitureType.GetCoveredTiles(pos, this.Type.GetSize(rotation));
        area.Inflate(distanceFromObstructions, distanceFromObstructions);

        foreach (Point tile in area.GetPoints()) {
            // Types obstructed by roofs also collide with a roof one floor up, not only with one
            // on their own floor.
            if (this.Type.HasCategory(ObjectCategory.ObstructedByRoofs)) {
                if ((this.Map.GetRoof(tile, floor + 1) ?? possibleAdditionalRoofs?.FirstOrDefault(r => r.Area.Contains(tile) && r.Floor == floor + 1)) is {} roofAbove)
                    yield return roofAbove;
            }

            if ((this.Map.GetRoof(tile, floor) ?? possibleAdditionalRoofs?.FirstOrDefault(r => r.Area.Contains(tile) && r.Floor == floor)) is { } roof)
                yield return roof;
        }
    }

    /// <summary>
    /// Called after a neighbor of this furniture was changed.<br />
    /// Make sure to <see cref="NotifyNeighbors"/> after your change is completed!
    /// </summary>
    /// <param name="neighbor">The changed neighbor.</param>
    protected virtual void OnNeighborChanged(Furniture neighbor)
    {
    }

    /// <summary>
    /// Draws the furniture into the given UI.<br />
    /// The furniture's reference texture is scaled and drawn centered so that it fits within the element.
    /// </summary>
    /// <param name="time">The GameTime object passed to the game by MonoGame.</param>
    /// <param name="batch">The sprite batch used for drawing.</param>
    /// <param name="element">The element to draw into.</param>
    /// <param name="drawScale">The draw scale to apply when drawing this object.</param>
    /// <param name="colors">The color scheme indices to use when drawing.</param>
    public void DrawUi(GameTime time, SpriteBatch batch, Element element, float drawScale, int[] colors)
    {
        // We don't use the reference texture size directly here because furniture can have any size, as nice icons are necessary
        // Instead, we divide by the max of object width and height because that covers both the most generic 1x1x1 case (draw at tile size), as well as the fully rotatable case
        // Because the largest dimension represents the size of the drawn tile (assuming we can't draw something merged over two tiles), so this should scale everything in a way to look nice.
        var textureSize = this.Type.GetReferenceTexture().Size.ToVector2();
        // Dividing by the larger of width and height in tiles makes a one-tile texture draw at
        // tile size and keeps larger pieces within the element.
        float texScale = element.Scale * drawScale / (Math.Max(textureSize.X / Tile.Width, textureSize.Y / Tile.Height));
        // Centres the scaled texture inside the element's display area.
        var drawPos = element.DisplayArea.Location + (element.DisplayArea.Size - textureSize * texScale) / 2;

        var rotation = this.Type.Settings.DefaultRotation;
        this.Draw(time, batch, Vector2.Zero, 0, drawPos, null, rotation, colors, texScale, false, new ParentInfo(ParentInfo.AttachmentType.Ui), 0, null);
    }

    /// <summary>
    /// Gets the persons that are currently occupying this Furniture piece.
    /// </summary>
    /// <param name="context">The action context category.</param>
    /// <param name="visualOnly">Whether the returned occupants should only include occupants doing visible things.</param>
    /// <returns>The persons.</returns>
    public IEnumerable<Person> GetOccupants(ObjectCategory context = null, bool visualOnly = false) => this.Type.Settings.ActionSpots.Where(s => s.CategoryRestriction == null || s.CategoryRestriction.HasAnyFlags(context ?? ObjectCategory.Nothing)).SelectMany(s => s.GetOccupants(this, visualOnly));

    /// <summary>
    /// Gets all free action spots for the given person, if any anywhere on this furniture piece that match the given action spot categories.
    /// </summary>
    /// <param name="person">The person to check as. This function always returns an empty collection if the holding person is not the given person.</param>
    /// <param name="context">The action context category.</param>
    public IEnumerable<(ActionSpot spot, Direction2 rotation)> GetFreeActionSpots(Person person, ObjectCategory context = null)
    {
        // A held object only offers spots to the person holding it.
        var holder = this.HoldingPerson;
        if (holder != null && holder != person)
            yield break;

        foreach (var spot in this.Type.Settings.ActionSpots) {
            // Spots restricted to categories are skipped when no context is given, since nothing
            // matches the empty category.
            if (spot.CategoryRestriction != null && !spot.CategoryRestriction.HasAnyFlags(context ?? ObjectCategory.Nothing))
                continue;

            foreach (var rotation in spot.GetFreeDirections(this, person))
                yield return (spot, rotation);
        }
    }

    /// <summary>
    /// Gets a free action spot for the given person, if any anywhere on this furniture piece that match the given action spot categories.
    /// </summary>
    /// <param name="person">The person to check as.</param>
    /// <param name="context">The action context category.</param>
    public (ActionSpot spot, Direction2 rotation) GetFreeActionSpot(Person person, ObjectCategory context = null) => this.GetFreeActionSpots(person, context).OrderBy(s => Vector2.DistanceSquared(s.spot.GetLocation(this) + s.rotation.Offset().ToVector2(), person.Position)).FirstOrDefault();

    /// <summary>
    /// Gets the action spot info instance for a person, assuming they were occupying the given spot.
    /// </summary>
    /// <param name="person">The person.</param>
    /// <param name="spot">The spot.</param>
    /// <param name="direction">The direction.</param>
    public ActionInfo GetActionSpotInfo(Person person, ActionSpot spot, Direction2 direction = Direction2.None)
    {
        var position = spot.GetLocation(this) + direction.Offset().ToVector2();
        return new(person, this.Map.Info.Name, position, this.Floor, this.Id, Array.IndexOf(this.Type.Settings.ActionSpots, spot));
    }

    /// <summary>
    /// Gets the free object spot that is closest to the given position.
    /// </summary>
    /// <param name="type">The type of object to place on the object spot.</param>
    /// <param name="position">The position to search a spot by. Null means don't search specifically for one.</param>
    /// <returns>The object spot.</returns>
    public ObjectSpot GetFreeObjectSpot(FurnitureType type, Vector2? position = null)
    {
        // The spot must allow the type and hold no furniture already.
        var spots = this.Type.Settings.ObjectSpots.Where(s => s.IsContentAllowed(this, type) && !s.GetContents<Furniture>(this, true).Any());
        if (position.HasValue)
            spots = spots.OrderBy(s => Vector2.DistanceSquared(s.GetLocation(this), position.Value));
        return spots.FirstOrDefault();
    }

    /// <summary>
    /// Sets the parent of this object to the given parent (furniture).<br />
    /// The position is also changed to match the spot position, and the floor is changed accordingly.
    /// </summary>
    /// <param name="parent">The parent furniture to set. If this is <see langword="null"/>, the parent data is reset.</param>
    /// <param name="spot">The object spot that this child occupies. If this is <see langword="null"/>, the parent data is reset.</param>
    public void SetParent(Furniture parent, ObjectSpot spot)
    {
        // Resetting leaves position and floor where they are.
        if (parent == null) {
            this.ParentFurnitureId = Guid.Empty;
            this.ParentObjectSpotId = 0;
            return;
        }

        this.ParentFurnitureId = parent.Id;
        // The spot index is looked up on the given parent; it is -1 if the spot is not on the
        // parent.
        this.ParentObjectSpotId = Array.IndexOf(parent.Type.Settings.ObjectSpots, spot);
        this.Position = spot.GetLocation(parent, true);
        this.Floor = parent.Floor;
    }

    /// <summary>
    /// Unlinks our parent relation with our parent and all children.
    /// </summary>
    public void UnlinkParentsAndChildren()
    {
        // The holding person lets go first so the object is fully free once its links are cleared.
        this.HoldingPerson?.SetHeldObject(null, false);

        foreach (var child in this.GetChildren<Furniture>())
            child.SetParent(null, null);

        this.SetParent(null, null);
    }

    /// <summary>
    /// Removes this furniture from its map and unlinks it from its parent and children.
    /// </summary>
    public void RemoveAndUnlink()
    {
        // The object is removed from the map before the links are cleared, so removal still sees
        // its parent and children.
        this.Map.RemoveObject(this);
        this.UnlinkParentsAndChildren();
    }

    /// <summary>
    /// Gets all children objects within this furniture piece.
    /// </summary>
    /// <returns>The map objects.</returns>
    public IEnumerable<T> GetChildren<T>() where T : MapObject => this.Type.Settings.ObjectSpots.SelectMany(s => s.GetContents<Furniture>(this)).OfType<T>();

    /// <summary>
    /// Adds the given child into this object by creating and placing it the first fitting <see cref="ObjectSpot"/>.<br />
    /// This may be the ObjectSpot that this furniture type spawns on itself, or any other one that fits the category.<br />
    /// The child is also added to the map so that it can be displayed and used by running <see cref="Map.AddObject"/>.
    /// </summary>
    /// <param name="type">The type of object to create.</param>
    /// <param name="colors">The colors of the child.</param>
    /// <param name="rotation">The rotation of the child.</param>
    /// <param name="id">The ID of the new object.</param>
    /// <param name="position">See <see cref="GetFreeObjectSpot"/></param>
    /// <returns>The child.</returns>
    public T AddChild<T>(FurnitureType type, Direction2 rotation, int[] colors = null, Guid? id = null, Vector2? position = null) where T : Furniture
    {
        var child = type.Construct<T>(colors ?? type.Settings.DefaultColors, this.Map, this.Position, this.Floor, id);
        // Returns null without adding the constructed child to the map when no fitting spot is
        // free.
        if (!this.AddChild(child, rotation, position))
            return null;
        this.Map.AddObject(child);
        return child;
    }

    /// <summary>
    /// Adds the given child into this object by placing it the first fitting <see cref="ObjectSpot"/>.<br />
    /// This may be the <see cref="ObjectSpot"/> that this furniture type spawns on itself, or any other one that fits the category.
    /// </summary>
    /// <param name="item">The child to place.</param>
    /// <param name="rotation">The rotation of the child.</param>
    /// <param name="position">See <see cref="GetFreeObjectSpot"/></param>
    public bool AddChild(Furniture item, Direction2 rotation, Vector2? position = null)
    {
        if (this.GetFreeObjectSpot(item.Type, position) is not { } spot) return false;
        this.SetChild(spot, item, rotation);
        return true;
    }

    /// <summary>
    /// Sets the given type and colors as a child in the given spot of this furniture.
    /// </summary>
    /// <param name="spot">The object spot to occupy. See <see cref="ParentObjectSpot"/> and <see cref="ParentObjectSpotId"/>.</param>
    /// <param name="type">The type of the new furniture child. See <see cref="ParentInfo"/> and <see cref="ObjectInfo"/>.</param>
    /// <param name="colors">The man-made colors of the object - use Colors to reference this child instance's current color. If this is <see langword="null"/>, the defaults of the type are used.</param>
    /// <param name="rotation">The rotation of the child.</param>
    /// <param name="id">The ID of the new object.</param>
    public T SetChild<T>(ObjectSpot spot, FurnitureType type, Direction2 rotation, int[] colors = null, Guid? id = null) where T : Furniture
    {
        var child = type.Construct<T>(colors ?? type.Settings.DefaultColors, this.Map, this.Position, this.Floor, id);
        this.SetChild(spot, child, rotation);
        this.Map.AddObject(child);
        return child;
    }

    /// <summary>
    /// Sets the given item as a child inside of this furniture.
    /// </summary>
    /// <param name="spot">The object spot to occupy. See <see cref="ParentObjectSpot"/> and <see cref="ParentObjectSpotId"/>.</param>
    /// <param name="item">The furniture child to set.</param>
    /// <param name="rotation">The rotation of the child.</param>
    public void SetChild(ObjectSpot spot, Furniture item, Direction2 rotation)
    {
        item.SetParent(this, spot);
        // The rotation is snapped to one the child's type supports, and left alone when it already
        // matches.
        if (item.Rotation != rotation)
            item.Rotation = item.Type.GetBestRotation(rotation);
    }

    /// <summary>
    /// Might remove the given child from this furniture instance (that is, unlink them because <see cref="Furniture.ParentFurnitureId"/> is equal to this <see cref="Furniture.Id"/>. The child is also removed from its <see cref="Map"/>.
    /// </summary>
    /// <param name="child">The child.</param>
    /// <returns><see langword="true"/> if the child was valid and removed, <see langword="false"/> otherwise.</returns>
    public bool RemoveChild(Furniture child)
    {
        // Only a child whose parent resolves to this object is removed and unlinked.
        if (child.ParentFurniture == this) {
            child.Map.RemoveObject(child);
            child.SetParent(null, null);
            return true;
        }
        
        return false;
    }

    /// <summary>
    /// Notifies all neighbors of this furniture (e.g. using <see cref="Rectangle.Inflate(int,int)"/> +1) about a change.
    /// </summary>
    public void NotifyNeighbors()
    {
        var area = FurnitureType.GetCoveredTiles(this.Position, this.Type.GetSize(this.Rotation));
        // Inflating by one includes furniture touching any edge or corner; only those on the exact
        // same floor are notified.
        area.Inflate(1, 1);
        foreach (var furn in this.Map.GetObjects<Furniture>(area)) {
            if (furn.Floor == this.Floor)
                furn.OnNeighborChanged(this);
        }
    }

    /// <summary>
    /// Sets a new ID for this furniture, <b>changing any previous ID that other objects may have referenced!</b><br />
    /// Make sure to save the return value and update all other objects referencing the previous ID to the new one.
    /// </summary>
    /// <param name="possibleChildren">Any possible children that should be updated to the new ID - if this is <see langword="null"/>, no children will be updated.</param>
    public void SetNewId(IEnumerable<Furniture> possibleChildren = null)
    {
        var newId = Guid.NewGuid();
        if (possibleChildren != null) {
            foreach (var child in possibleChildren) {
                // Children are retargeted before this id changes, since the match compares against
                // the old id.
                if (child.ParentFurnitureId == this.Id)
                    child.ParentFurnitureId = newId;
            }
        }

        this.Id = newId;
    }

    #region Private Methods

    private void DrawSpots(SpriteBatch batch, IEnumerable<AbstractSpot> spots, Color color)
    {
        foreach (var spot in spots) {
            var drawLoc = spot.GetLocation(this);

            foreach (var d in spot.GetValidDirections(this.Rotation)) {
                // Draw where objects will be put
                batch.Draw(batch.GetBlankTexture(), TinyLife.Utilities.Extensions.ToScreenPos(drawLoc, this.Floor, false, true) - Vector2.One / 2f, null, color, 0f, Vector2.Zero, 2, SpriteEffects.None, 1f);
                // Draw where people can interact with furniture
                batch.Draw(batch.GetBlankTexture(), TinyLife.Utilities.Extensions.ToScreenPos(drawLoc + d.Offset().ToVector2() * 0.25f, this.Floor, false, true), null, color, 0f, Vector2.Zero, 1, SpriteEffects.None, 1f);
            }
        }
    }

    // Dirty-mark the tiles covered at the given position for all pathfinding jobs
    private void MarkDirtyForPathfinding(Vector2 position, float floor)
    {
        // Only mark if this is the top level parent
        if (this.ParentFurnitureId != Guid.Empty || this.HoldingPerson != null || this.Type == null)
            return;

        var area = FurnitureType.GetCoveredTiles(position, this.Type.GetSize(this.Rotation));

        for (int i = area.X; i < area.Right; i++) {
            for (int j = area.Y; j < area.Bottom; j++) {
                var p = new Point(i, j);
                // Tiles of large objects near the map edge can fall outside the map and are
                // skipped.
                if (this.Map.IsInBounds(p))
                    this.Map.MarkDirtyForPathfinding(p, floor.Floor());
            }
        }
    }

    #endregion

    /// <summary>
    /// The global random object for all static furniture purposes.
    /// </summary>
    protected static readonly Random Random = new();
}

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
using MLEM.Textures;
using MLEM.Ui.Elements;
using TinyLife.Actions;
using TinyLife.Mods;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Objects;

/// <summary>
/// Any object that can sit on a <see cref="Map"/>
/// </summary>
/// <remarks>
/// Any implementations need to be marked with <see cref="DataContractAttribute"/> and any serialized instance variables with <see cref="DataMemberAttribute"/>.
/// If any values can be <c>null</c>, they need to be marked as such. 
/// </remarks>
[DataContract]
public class MapObject : JsonTypeSafeGenericDataHolder
{
    private Vector2 position;
    private float floor;

    /// <summary> The id of this object </summary>
    [DataMember]
    public Guid Id { get; protected set; }

    /// <summary> The position of this object on the map </summary>
    [DataMember]
    public Vector2 Position
    {
        get => this.position;
        set
        {
            // Returning early on equal values skips section moves and the position-changed
            // callback.
            if (this.position == value)
                return;

            // NaN is rejected because it would break the section lookup and depth sorting.
            if (float.IsNaN(value.X) || float.IsNaN(value.Y))
                throw new InvalidOperationException($"Cannot set position of map object {this} to invalid value {value}");

            var lastPos = this.position;
            this.position = value;

            // Objects that are not yet on the map only store the value; section bookkeeping
            // applies to registered objects only.
            if (this.IsInWorld)
            {
                var section1 = this.Map.GetSection(lastPos.ToPoint());
                var section2 = this.Map.GetSection(this.position.ToPoint());
                if (section1 != section2)
                {
                    // The lock keeps the move between sections atomic for other map readers. The
                    // object is added to the new section only if it was actually found in the old
                    // one.
                    lock (this.Map.AccessLock)
                    {
                        if (section1.RemoveObject(this))
                            section2.AddObject(this);
                    }
                } 
                else if (this.Visibility == Visibility.Static)
                {
                    // Static objects are pre-batched, so moving within the same section needs a
                    // redraw of that section's cached sprites.
                    this.Map.MarkObjectDirtyForDrawing(this, section2);
                }
            }

            this.OnPositionChanged(lastPos, this.Floor);
        }
    }

    /// <summary> The floor that this object is on </summary>
    [DataMember]
    public float Floor
    {
        get => this.floor;
        set
        {
            if (this.floor == value)
                return;

            var lastFloor = this.floor;
            this.floor = value;
            // Floor changes affect depth, so cached static sprites have to be rebuilt.
            if (this.IsInWorld && this.Visibility == Visibility.Static)
                this.Map.MarkObjectDirtyForDrawing(this);
            this.OnPositionChanged(this.Position, lastFloor);
        }
    }

    /// <summary>
    /// The map that this object is currently on.<br/>
    /// <b>Use <see cref="MoveToMap"/> to change the value of this property and move the object!</b>
    /// </summary>
    public Map Map { get; internal set; }

    /// <summary> The lot that this object is currently on </summary>
    public Lot CurrentLot => this.Map.GetLot(this.Position.ToPoint());

    /// <summary> The room that this object is currently on </summary>
    public Room CurrentRoom => this.Map.GetRoom(this.Position.ToPoint(), this.Floor.Floor());

    /// <summary> The <see cref="ParentInfo"/> that indicates whether/which and where on this object another <see cref="MapObject"/> can be placed </summary>
    public virtual ParentInfo ParentInfo => default;

    /// <summary> The <see cref="Objects.Visibility"/> of this object </summary>
    public virtual Visibility Visibility => Visibility.WhenVisible;

    /// <summary> Whether, according to <see cref="Map.GetObject{T}(Guid)"/> for this <see cref="Id">id</see>, this object is in the world </summary>
    public bool IsInWorld => this.Map?.GetObject<MapObject>(this.Id) == this;

    public Person HoldingPerson
    {
        get
        {
            // This is a linear scan over all people under the map lock, and it returns null if
            // nobody holds the object.
            lock (this.Map.AccessLock)
            {
                foreach (var person in this.Map.InternalPeople)
                    if (person.HeldObjectId == this.Id)
                        return person;
            }

            return null;
        }
    }

    /// <param name="position"><inheritdoc cref="MapObject.Position" path="//summary/text()"/></param>
    /// <param name="floor"><inheritdoc cref="MapObject.Floor" path="//summary/text()"/></param>
    public MapObject(Guid id, Map map, Vector2 position, float floor)
    {
        this.Id = id;
        this.Map = map;
        // The property setters run here while the object is usually not yet in the world, so no
        // sections are touched. OnPositionChanged runs from the constructor, before derived
        // constructors.
        this.Position = position;
        this.Floor = floor;

        OnCreated?.Invoke(this);
        // Event attachment is only signalled for objects created with a map; others get it later
        // in Validate.
        if (map != null)
            OnEventsAttachable?.Invoke(this);
    }

    public static event Action<MapObject> OnCreated;
    public static event Action<MapObject> OnValidated;
    public static event Action<MapObject> OnValidatedEarly;
    public static event Action<MapObject> OnEventsAttachable;

    public event DrawDelegate OnDraw;
    public event UpdateDelegate OnUpdate;

    public event Action<Tooltip> OnGetHoverInfo;

    /// <summary>
    /// Draws this object
    /// </summary>
    /// <param name="time"> The GameTime instance </param>
    /// <param name="batch">
    /// The sprite batch used for drawing.
    /// It can be casted to either <see cref="SpriteBatch"/> (for instantly drawing sprites) or
    /// <see cref="StaticSpriteBatch"/>, if this object is <see cref="Visibility.Static">static</see>.
    /// </param>
    /// <param name="drawPos"> The position that the object should be drawn at </param>
    /// <param name="overrideColor">
    /// The color that the object should be drawn with. If <c>null</c>, the object defines its own color.
    /// Usually used when holding objects or drawing furniture preview
    /// </param>
    /// <param name="items">
    /// A <see cref="List{T}"/> to store all <see cref="StaticSpriteBatch.Item"/>s that are drawn by this method.
    /// Only relevant for <see cref="Visibility.Static">static</see> objects. Else, this is usually <c>null</c>
    /// </param>
    public virtual void Draw(GameTime time, object batch, Vector2 drawPos, Color? overrideColor, List<StaticSpriteBatch.Item> items)
    {
    }

    /// <returns> Whether this object is in the specified <see cref="RectangleF"/> </returns>
    public virtual bool Intersects(RectangleF rectangle) => rectangle.Contains(this.Position);

    /// <summary>
    /// Calls various initialization/validation methods right after the object gets its <see cref="Map"/> assigned and
    /// before it's actually added to it
    /// </summary>
    public virtual void ValidateEarly()
    {
        OnValidatedEarly?.Invoke(this);
    }

    /// <summary>
    /// Calls various initialization/validation methods during validation of the object
    /// (usually if the object is lost or about to be loaded from a save file)
    /// </summary>
    /// <returns> Whether validation was successful. If <c>false</c> is returned here, the object gets removed from the map </returns>
    public virtual bool Validate()
    {
        OnValidated?.Invoke(this);
        OnEventsAttachable?.Invoke(this);
        return true;
    }

    /// <returns> The interaction categories that this object provides for the specified person </returns>
    public virtual ObjectCategory GetCategories(Person person) => ObjectCategory.Nothing;

    public static readonly Direction2[] PersonRotationOrder = { Direction2.Right, Direction2.Down, Direction2.Left, Direction2.Up };

    /// <summary> Called when the object gets added to a <see cref="MapSection"/> </summary>
    public virtual void OnAdded()
    {
    }

    /// <summary> Called when the object gets removed from a <see cref="MapSection"/> </summary>
    public virtual void OnRemoved()
    {
    }

    /// <summary>
    /// Gets called when the object is being hovered over by the player.
    /// <paramref name="tooltip"/> is the tooltip that's shown for this object
    /// </summary>
    public virtual void GetHoverInfo(Tooltip tooltip)
    {
        OnGetHoverInfo?.Invoke(tooltip);
    }

    /// <summary> Gets the priority to perform a new action on this object, assuming the person is AI-controlled </summary>
    public virtual int GetAiPriority(Person person, ObjectCategory categories) => 0;

    /// <param name="action"> The action that's about to be (tried to be) performed </param>
    /// <param name="info"> The <see cref="ActionInfo"/> that's about to be (tried to be) performed with </param>
    /// <param name="automatic"> Whether the action was performed automatically </param>
    /// <param name="isAuxiliary"> Whether this is an auxiliary action for the <see cref="Person"/> instead of the main action </param>
    /// <returns> Whether the action can currently be performed </returns>
    public virtual CanExecuteResult CanExecuteAction(ActionType action, ActionInfo info, bool automatic, bool isAuxiliary) => CanExecuteResult.Valid;

    /// <summary> Allows modifying the given categories for the given action </summary>
    public virtual void ModifyActionCategories(ActionType type, ActionInfo info, bool isAuxiliary, List<string> categories)
    {
    }

    /// <summary> Called when the action has been completed (or failed) and performed its final, related tasks </summary>
    public virtual void OnActionCompleted(Action action, CompletionType type, bool isAuxiliary)
    {
    }

    /// <summary> Called every update frame when this object's action is currently being performed </summary>
    public virtual void ActionUpdate(Action action, GameTime time, TimeSpan passedInGame, float speedMultiplier, bool isAuxiliary)
    {
    }

    /// <summary> When this object needs to be used, this method finds the free spot to use it at </summary>
    public virtual ActionInfo GetFreeActionSpotInfo(Person person, ObjectCategory context = null) => null;

    /// <summary> Gets called when the camera is rotated, so that drawing-related caches can be invalidated </summary>
    public virtual void OnCameraRotationChanged(Direction2 oldRotation, Direction2 newRotation)
    {
    }

    /// <summary> Gets called when the current game map changes </summary>
    public virtual void OnCurrentGameMapChanged(Map oldMap, Map newMap)
    {
    }

    /// <summary>
    /// Sets the <see cref="Map"/> of this object and then calls <see cref="ValidateEarly"/> and <see cref="Validate"/>
    /// </summary>
    /// <returns> The result of the method call to <see cref="Validate"/> or <c>false</c> if those methods throw an exception </returns>
    public bool SetMapAndValidate(Map map)
    {
        // The map is assigned before validation so overrides can read it. Any exception counts as
        // failure, which the caller treats as a reason to drop the object.
        this.Map = map;
        try
        {
            this.ValidateEarly();
            return this.Validate();
        }
        catch (Exception e)
        {
            ProgramConfig.Logger.Warn($"Validating object {this} with id {this.Id} caused an exception", e);
            return false;
        }
    }

    /// <returns> Whether the specified <see cref="ObjectCategory"/> is provided by this object for the specified <see cref="Person"/> </returns>
    public bool HasCategory(Person person, ObjectCategory category) =>
        category == ObjectCategory.Nothing || this.GetCategories(person).HasAnyFlags(category);

    /// <summary>
    /// Gets the efficiency modifier for the specified action and skill,
    /// based on the specified persons skill level and other preferences
    /// </summary>
    /// <param name="person"> The person performing the action </param>
    /// <param name="info"> The <see cref="ActionInfo"/> that this action will be executed with </param>
    /// <param name="isAuxiliary"> Whether this is an auxiliary action for the <see cref="Person"/> instead of the main action </param>
    /// <param name="skill"> The <see cref="SkillType"/> that the efficiency should be calculated for </param>
    /// <param name="levelModifier"> The level modifier for the specified person/skill </param>
    /// <returns> The final resulting efficiency modifier </returns>
    public virtual float GetEfficiencyModifier(Person person, ActionInfo info, bool isAuxiliary, SkillType skill, float levelModifier) => 1;

    /// <summary>
    /// Gets the modifier for restoring the specified <see cref="NeedType"/> of the specified <see cref="Person"/>
    /// because of the specified action and info
    /// </summary>
    /// <param name="person"> The person that needs to be restored </param>
    /// <param name="info"> The <see cref="ActionInfo"/> that this action will be executed with </param>
    /// <param name="isAuxiliary"> Whether this is an auxiliary action for the <see cref="Person"/> instead of the main action </param>
    /// <param name="type"> The type of need that should be restored </param>
    /// <returns> The value that the need should be restored by. If set to 0, the need won't be restored at all </returns>
    public virtual float GetRestoreNeedModifier(Person person, ActionInfo info, bool isAuxiliary, NeedType type) => 1;

    /// <returns> Whether the specified position in this object represents a free spot for people to walk on or not </returns>
    public virtual bool IsFreeSpot(Point position) => true;

    /// <returns> Whether this object allows walking from the specified current position to the specified next position </returns>
    public virtual bool CanCrossBetween(Point currPos, Point nextPos) => true;

    /// <param name="position"> The position (in tiles) that the path would go to if this modifier were used </param>
    /// <returns> The path cost modifier </returns>
    public virtual float GetPathCostModifier(Point position) => 0;

    /// <summary>
    /// Resets pretty much all state to the state this object had when it was still static.<br/>
    /// Called e.g. before the object gets sold.
    /// </summary>
    /// <param name="thorough"> Whether values should be reset <u>thoroughly</u> </param>
    /// <param name="custom"> Whether a custom reset should be used instead of the default one </param>
    /// <returns> Whether the object is allowed to be reset at all </returns>
    public virtual bool ResetToStatic(bool thorough, bool custom) => true;

    /// <summary>
    /// Moves this object to another map
    /// </summary>
    public virtual bool MoveToMap(Map map, Vector2 position, float floor)
    {
        // Moving to the same map is a no-op and returns false. The object is removed before the
        // map is swapped, so removal happens on the old map and position updates do not touch
        // sections of either map.
        if (this.Map == map)
            return false;

        this.Map.RemoveObject(this);
        this.Map = map;
        this.Position = position;
        this.Floor = floor;

        map.AddObject(this);
        return true;
    }

    protected virtual void OnPositionChanged(Vector2 lastPosition, float lastFloor)
    {
    }

    public void DoDraw(GameTime time, object batch, Color? color, bool ignoreVisibility, List<StaticSpriteBatch.Item> items = null)
    {
        // HideZoomedOut objects are skipped below a camera scale of 1 unless the caller forces
        // drawing.
        if (!ignoreVisibility && this.Visibility == Visibility.HideZoomedOut && GameImpl.Instance.Camera.Scale < 1)
            return;

        var drawPos = this.Position.ToScreenPos(this.Floor);
        this.Draw(time, batch, drawPos, color, items);
        this.OnDraw?.Invoke(time, batch, drawPos, color);
    }

    public void DoUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        // Only objects implementing IUpdatingObject update; the Pre and Post events wrap the
        // Update call.
        if (this is not IUpdatingObject obj)
            return;

        this.OnUpdate?.Invoke(time, passedInGame, speedMultiplier, EventPhase.Pre);
        obj.Update(time, passedInGame, speedMultiplier);
        this.OnUpdate?.Invoke(time, passedInGame, speedMultiplier, EventPhase.Post);
    }

    /// <summary>
    /// Returns the existing flag with this name, or registers a new one, so repeated calls give the
    /// same flag.
    /// </summary>
    public static ObjectCategory GetModCategory(string name) => DynamicEnums.DynamicEnum.Parse<ObjectCategory>(name) ?? DynamicEnums.DynamicEnum.AddFlag<ObjectCategory>(name);

    /// <summary>
    /// Splits the texture into rows and columns of the parent's grid size so each piece gets its
    /// own depth. This lets objects overlap correctly with neighbours in isometric sorting. A
    /// negative grid size means the whole texture is drawn as one piece.
    /// </summary>
    public static void DrawColumns(Map map, Vector2 position, float floor, object batch, Vector2 drawPos, TextureRegion texture, Color color, float scale, Point size, List<StaticSpriteBatch.Item> items, bool pivot = true, ParentInfo parent = default, float depthOffset = 0, SpriteEffects effects = SpriteEffects.None, bool editDrawPos = true)
    {
        ArgumentNullException.ThrowIfNull(map, nameof(map));
        ArgumentNullException.ThrowIfNull(batch, nameof(batch));
        ArgumentNullException.ThrowIfNull(texture, nameof(texture));

        // Fully transparent colors and parents that suppress drawing produce nothing, and no items
        // are added.
        if (color.A <= 0 || !parent.ShouldDraw)
            return;

        if (parent.Type != ParentInfo.AttachmentType.None)
        {
            if (editDrawPos)
                drawPos += parent.GetDrawOffset(position);
            depthOffset += parent.GetDepthOffset(position);
        }

        var rowColSize = parent.GetRowColumnSize(size);
        var drawCoords = GetDrawCoords(texture.Size, texture.Pivot, drawPos, pivot);
        var firstRowColSize = GetFirstRowColumnSize(rowColSize, drawCoords);

        int rowIndex = 0;
        for (var i = 0; i < texture.Height;)
        {
            // The first row or column is shortened so later cuts line up with the world grid. It
            // is given in screen pixels and divided by scale to get texture pixels, and the last
            // piece is clipped to what remains of the texture.
            var height = rowColSize.Y < 0 ? texture.Height : Math.Min(rowIndex <= 0 ? (firstRowColSize.Y / scale).Floor() : rowColSize.Y, texture.Height - i);
            // When flipped, pieces are read from the opposite edge of the source while still being
            // placed from the start position.
            var v = (effects & SpriteEffects.FlipVertically) != 0 ? texture.Height - height - i : i;

            int columnIndex = 0;
            for (var j = 0; j < texture.Width;)
            {
                var width = rowColSize.X < 0 ? texture.Width : Math.Min(columnIndex <= 0 ? (firstRowColSize.X / scale).Floor() : rowColSize.X, texture.Width - j);
                var u = (effects & SpriteEffects.FlipHorizontally) != 0 ? texture.Width - width - j : j;
                // In column debug mode each piece is one pixel smaller, leaving visible gaps
                // between them.
                var sourceRectangle = new Rectangle(texture.U + u, texture.V + v, width - (Debug.ShowColumns ? 1 : 0), height - (Debug.ShowColumns ? 1 : 0));
                var origin = pivot ? texture.PivotPixels : Vector2.Zero;
                var colPos = new Vector2(drawPos.X + j * scale, drawPos.Y + i * scale);
                var drawRowColSize = new Point(columnIndex, rowIndex);
                var (outPos, outFloor) = parent.GetDepthPos(map, position, floor, size, drawCoords, new Point(j, i), firstRowColSize, texture.Size, texture.Pivot, pivot, drawRowColSize, rowColSize);
                var depth = map.GetDepth(outPos, outFloor, depthOffset);

                // Static batches record their items so cached drawing can later be removed. Other
                // batch types draw nothing.
                switch (batch)
                {
                    case StaticSpriteBatch b:
                        var item = b.Add(texture.Texture, colPos, sourceRectangle, color, 0f, origin, scale, effects, depth);
                        items?.Add(item);
                        break;

                    case SpriteBatch b:
                        b.Draw(texture.Texture, colPos, sourceRectangle, color, 0, origin, scale, effects, depth);
                        break;
                }

                if (Debug.ShowDepth)
                {
                    if (batch is SpriteBatch b2)
                        b2.Draw(b2.GetBlankTexture(), outPos.ToScreenPos(outFloor), null, parent.Type == ParentInfo.AttachmentType.None ? Color.Yellow : Color.Orange, 0, Vector2.Zero, 1, SpriteEffects.None, 1);
                }

                j += width;
                columnIndex++;
            }

            i += height;
            rowIndex++;
        }
    }

    internal static Point GetDrawCoords(Point textureSize, Vector2 pivotPercentage, Vector2 drawPos, bool pivot) => (drawPos - (pivot ? pivotPercentage * textureSize.ToVector2() : Vector2.Zero)).ToPoint();

    internal static Point GetFirstRowColumnSize(Point rowColSize, Point drawCoords)
    {
        var firstRowColSize = new Point(-1);
        if (rowColSize.X > 0)
        {
            // This is the distance from drawCoords to the next grid line. For example, with a size
            // of 16 and X = 37, 37 - 32 = 5, so the first piece is 11. For exact multiples the
            // first piece is a full 16. Negative coordinates can exceed the size, and the loop
            // brings them back into range.
            firstRowColSize.X = rowColSize.X - (drawCoords.X - (drawCoords.X / rowColSize.X) * rowColSize.X);
            while (firstRowColSize.X > rowColSize.X)
                firstRowColSize.X -= rowColSize.X;
        }

        if (rowColSize.Y > 0)
        {
            // Rows use the same remainder formula, but without the reduction loop.
            firstRowColSize.Y = rowColSize.Y - (drawCoords.Y - (drawCoords.Y / rowColSize.Y) * rowColSize.Y);
        }

        return firstRowColSize;
    }
}

/*
 * Lets the player choose a furniture type, or an existing piece, and place it on the current floor
 * of the map. Update runs each frame. It turns the cursor into a snapped world position, or snaps
 * the piece onto an object spot of nearby furniture. On a click it checks CanPlace and builds one
 * undoable action that sets position, rotation, parent and map membership, and charges money for
 * new pieces. Draw renders the preview at the same position, tinted when placement is refused.
 * GetCustomPrice applies household discounts and then lets event handlers override the price.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Direction2 = MLEM.Misc.Direction2;

namespace TinyLife.Tools;

public class FurniturePlacer
{
    private static Map Map => GameImpl.Instance.CurrentMap;
    private static InputHandler Input => MlemGame.Input;

    /// <summary>
    /// Reads and writes the game's live money, so the undo and redo closures built in Update change
    /// the actual balance.
    /// </summary>
    private static float Money { get => GameImpl.Instance.Money; set => GameImpl.Instance.Money = value; }
    private static int CurrentFloor => Options.Instance.CurrentFloor;

    public FurnitureType SelectedFurniture { get; private set; }
    public Furniture SelectedPreview { get; private set; }
    public int[] SelectedColors { get; private set; }

    /// <summary>
    /// The cursor's world position on the current floor, refreshed at the start of every Update.
    /// </summary>
    private Vector2 mousePos;
    /// <summary>
    /// Set together with objectSpot by UpdatePlacePosition when a small piece snaps to a spot on
    /// this furniture; both are null otherwise.
    /// </summary>
    private Furniture objectSpotHolder;
    private ObjectSpot objectSpot;
    /// <summary>
    /// The tile-snapped position, or spot position, where the piece would go; for larger pieces it
    /// is shifted so the footprint is centred on the cursor.
    /// </summary>
    private Vector2 placePos;
    private Direction2 rotation;
    /// <summary>
    /// Applied to each newly constructed piece before pricing, so a variation can change the price
    /// charged.
    /// </summary>
    private Action<Furniture> variation;
    /// <summary>
    /// True when an existing instance is being moved instead of a new one bought; moving is free
    /// and clears the selection after one placement.
    /// </summary>
    private bool isSelectedExact;
    /// <summary>
    /// Whether the exact instance was on the map when selected; undo removes it again only if it
    /// was not.
    /// </summary>
    private bool wasInWorld;

    private readonly Action<Furniture, UndoableAction> onPlaced;

    /// <summary>
    /// Handlers receive the computed price by ref, with null meaning no discount, and may replace
    /// it.
    /// </summary>
    public static event GetCustomPriceDelegate OnGetCustomPrice;
    public delegate void GetCustomPriceDelegate(Furniture furniture, ref float? customPrice);

    /// <summary>
    /// The callback gets the placed piece and the action before it runs, so it can add further
    /// steps that execute with it.
    /// </summary>
    public FurniturePlacer(Action<Furniture, UndoableAction> onPlaced = null)
    {
        this.onPlaced = onPlaced;
    }

    public void Update()
    {
        // Screen cursor to camera world coordinates, then adjusted to the tile grid of the current
        // floor.
        this.mousePos = GameImpl.Instance.Camera.ToWorldPos(GameImpl.Instance.CursorPosition).ToWorldPos(CurrentFloor, true);
        // Recomputed before click handling so the click uses this frame's cursor and spot.
        this.UpdatePlacePosition();

        if (Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton) && this.SelectedFurniture != null)
        {
            if (this.CanPlace())
            {
                // Each change is added as a do/undo pair; nothing happens until AddAndExecute
                // below runs the do halves.
                UndoableAction addAction = new UndoableAction(false);

                Furniture furniture;
                if (this.isSelectedExact)
                {
                    furniture = this.SelectedPreview;

                    // Old and new values are copied to locals so the closures replay these exact
                    // values, not whatever the fields hold later.
                    var lastPos = furniture.Position;
                    var newPos = this.placePos;
                    var lastFloor = furniture.Floor;
                    var newFloor = CurrentFloor;

                    addAction.Add(() =>
                    {
                        furniture.Position = newPos;
                        furniture.Floor = newFloor;
                    }, () =>
                    {
                        furniture.Position = lastPos;
                        furniture.Floor = lastFloor;
                    });
                }
                else
                {
                    // Colours are copied with ToArray so later edits to SelectedColors do not
                    // alter the placed piece.
                    furniture = this.SelectedFurniture.Construct<Furniture>(this.SelectedColors.ToArray(), Map, this.placePos, CurrentFloor);
                    this.variation?.Invoke(furniture);

                    // Example: base price 100 in a household with a ComputerAddict member, for an
                    // electric item, gives a custom price of 50, and 50 is charged.
                    var price = GetCustomPrice(furniture);
                    if (price != null)
                        furniture.CustomPrice = price;
                    var finalPrice = price ?? furniture.GetPrice();
                    addAction.Add(() => Money -= finalPrice, () => Money += finalPrice);
                }

                var lastRot = furniture.Rotation;
                var rot = this.rotation;
                addAction.Add(() => furniture.Rotation = rot, () => furniture.Rotation = lastRot);

                // newParent is null when no spot was found, so placing on the ground detaches a
                // moved piece from any previous parent.
                var prevParent = furniture.ParentFurniture;
                var prevSpot = furniture.ParentObjectSpot;
                var newParent = this.objectSpotHolder;
                var newSpot = this.objectSpot;

                addAction.Add(() => furniture.SetParent(newParent, newSpot), () => furniture.SetParent(prevParent, prevSpot));

                // Redo adds the piece only if it is not already on the map; undo removes it only
                // if it was not on the map before selection.
                var wasIn = this.wasInWorld;
                addAction.Add(() =>
                {
                    if (!furniture.IsInWorld)
                        Map.AddObject(furniture);
                }, () =>
                {
                    if (!wasIn)
                        Map.RemoveObject(furniture);
                });

                // Called before the action executes, with true for a newly bought piece.
                furniture.OnPlacedInBuildMode(this, !this.isSelectedExact);

                this.onPlaced?.Invoke(furniture, addAction);
                UndoRedoStack.AddAndExecute(addAction);

                // play a sound effect for a satisfying experience!
                var soundName = this.SelectedFurniture.HasCategory(ObjectCategory.NaturalGroundRequired | ObjectCategory.WaterRequired | ObjectCategory.AllowedOnWater) ? "NaturalPlace" : "PlaceGeneric";
                MlemGame.LoadContent<SoundEffect>("Sounds/" + soundName).Play(0.5f, 0, 0);

                // A moved instance is now placed, so the selection ends; a type selection stays
                // active for repeated placement.
                if (this.isSelectedExact)
                    this.UnselectFurniture();
            }
        }

        if (this.SelectedFurniture != null)
        {
            if (Tool.IsRotateCcwPressed)
            {
                this.rotation = this.rotation.RotateCcw();
                this.UpdatePlacePosition();
                // RotateIfInvalid keeps turning in the pressed direction, so one key press skips
                // rotations the current position does not allow.
                this.RotateIfInvalid(true);
            }
            else if (Tool.IsRotateCwPressed)
            {
                this.rotation = this.rotation.RotateCw();
                this.UpdatePlacePosition();
                this.RotateIfInvalid();
            }
            else
                this.RotateIfInvalid();
        }
    }

    public void Draw(GameTime time, SpriteBatch batch)
    {
        if (this.SelectedPreview != null)
        {
            // Refused placements are drawn lifted by five tile heights and tinted red.
            var waterOffset = 0f;
            Color? color = null;
            if (!this.CanPlace())
            {
                waterOffset = Tile.Height * 5;
                color = ColorHelper.FromHexRgb(0xff7f70);
            }

            // A snapped spot's location takes precedence over the grid position.
            var pos = this.objectSpot?.GetLocation(this.objectSpotHolder, true) ?? this.placePos;
            // The sprite rotation accounts for the camera rotation, while this.rotation stays in
            // world terms.
            var rot = this.SelectedFurniture.GetBestRotation(this.rotation.RotateBy(Options.Instance.CameraRotation));
            var screenPos = pos.ToScreenPos(CurrentFloor, false, true, false) - this.SelectedFurniture.GetRotatedOffset(Vector2.Zero, rot, Options.Instance.CameraRotation).ToScreenPos(0, false, false, false);

            // Only non-colliding wall-hanging pieces look up the wall behind them, the one on the
            // side opposite their rotation.
            var wallAt = this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging) && this.SelectedFurniture.HasCategory(ObjectCategory.NonColliding) ? Map.GetWallBetween<Wall>(this.placePos.ToPoint(), this.placePos.ToPoint() + this.rotation.Opposite().Offset(), CurrentFloor) : null;
            var roofAt = this.SelectedFurniture.HasCategory(ObjectCategory.RoofAttached) ? Map.GetRoof(this.placePos.ToPoint(), CurrentFloor) : null;
            // Parent priority for drawing: object spot, then roof, then wall, otherwise none.
            var parentInfo = this.objectSpot != null ? new ParentInfo(this.objectSpotHolder, this.objectSpot) : roofAt != null ? new ParentInfo(roofAt) : wallAt != null ? new ParentInfo(wallAt) : default;

            this.SelectedPreview.Draw(time, batch, pos, CurrentFloor, screenPos, color, rot, this.SelectedColors, 1, true, parentInfo, waterOffset);
        }
    }

    /// <summary>
    /// Other objects are highlighted only while nothing is selected.
    /// </summary>
    public bool ShouldHighlightSelectedObject(object obj) => this.SelectedFurniture == null;

    public CursorType GetMouseCursor()
    {
        if (this.SelectedFurniture != null && !this.CanPlace())
            return CursorType.Disallowed;
        return CursorType.Default;
    }

    /// <summary>
    /// Passing a null type clears the selection; exact mode requires a non-null preview because its
    /// map state is read.
    /// </summary>
    public void SelectFurniture(FurnitureType furniture, Furniture preview, Action<Furniture> variation, Direction2 rotation, int[] colors, bool exact = false)
    {
        this.SelectedFurniture = furniture;
        this.SelectedPreview = preview;
        this.SelectedColors = colors;
        this.variation = variation;
        this.rotation = rotation;
        this.isSelectedExact = exact;

        // The moved instance is taken off the map so it does not collide with itself in CanPlace
        // and GetObjects.
        if (this.isSelectedExact)
        {
            this.wasInWorld = preview.IsInWorld;
            if (this.wasInWorld)
                Map.RemoveObject(preview);
        }

        this.UpdatePlacePosition();
    }

    public void UnselectFurniture()
    {
        // exact defaults to false, so clearing never touches the map.
        this.SelectFurniture(null, null, null, default, null);
    }

    /// <summary>
    /// Rules run in order: affordability, ground restriction, debug bypass, wall, roof and stair
    /// obstructions for ground pieces, per-tile checks, then overlap with other furniture.
    /// </summary>
    private bool CanPlace()
    {
        // Only new purchases need money; the price uses the same discount logic charged in Update.
        if (!this.isSelectedExact && Money < (GetCustomPrice(this.SelectedPreview) ?? this.SelectedPreview.GetPrice()))
            return false;

        if (this.SelectedFurniture.HasCategory(ObjectCategory.DisallowedOnGround) && this.objectSpotHolder == null)
            return false;

        // The debug flag skips every rule below but not the money and DisallowedOnGround checks
        // above.
        if (Debug.IgnorePlacementRules)
            return true;

        var size = this.SelectedFurniture.GetSize(this.rotation);
        var coveredTiles = FurnitureType.GetCoveredTiles(this.placePos, size);

        // Wall, roof and stair checks apply only to pieces placed on the ground, not on an object
        // spot.
        if (this.objectSpotHolder == null)
        {
            var clearingRadius = this.SelectedPreview.Type.Settings.DistanceFromObstructions;
            if (this.SelectedPreview.GetWallsInTheWay<Wall>(this.placePos, CurrentFloor, this.rotation, clearingRadius).Any())
                return false;
            if (this.SelectedPreview.GetWallsInTheWay<FenceWall>(this.placePos, CurrentFloor, this.rotation).Any())
                return false;
            if (this.SelectedPreview.GetRoofingInTheWay(this.placePos, CurrentFloor, this.rotation, clearingRadius).Any())
                return false;

            if (!this.SelectedFurniture.HasCategory(ObjectCategory.NonColliding))
            {
                if (Map.GetStairs(coveredTiles).Any(s => s.Floor == CurrentFloor))
                    return false;
            }

            if (this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging))
            {
                // Walks along the wall edge of the footprint. With a horizontal rotation it steps
                // through the Height rows, otherwise through the Width columns, and needs a wall
                // behind every step. A 1x2 piece facing horizontally needs two walls.
                for (var i = (this.rotation.IsHorizontal() ? coveredTiles.Height : coveredTiles.Width) - 1; i >= 0; i--)
                {
                    var p = coveredTiles.Location + (this.rotation.IsHorizontal() ? new Point(0, i) : new Point(i, 0));
                    var wall = Map.GetWallBetween<Wall>(p, p + this.rotation.Opposite().Offset(), CurrentFloor);
                    if (wall == null)
                        return false;
                    if (wall.Opening != null && !wall.Opening.CanPlaceOn(this.SelectedFurniture))
                        return false;
                }
            }

            if (this.SelectedFurniture.HasCategory(ObjectCategory.CeilingHanging))
            {
                foreach (var p in coveredTiles.GetPoints())
                {
                    // Every covered tile needs a roof or a floor tile on the floor above to hang
                    // from.
                    if (Map.GetRoof(p, CurrentFloor + 1) == null && Map.GetTile(p, CurrentFloor + 1) == null)
                        return false;
                }
            }

            if (this.SelectedFurniture.HasCategory(ObjectCategory.RoofAttached))
            {
                foreach (var p in coveredTiles.GetPoints())
                {
                    var roof = Map.GetRoof(p, CurrentFloor);
                    // Every covered tile needs a gable roof on this floor.
                    if (roof == null || roof.Type.Style != RoofStyle.Gable)
                        return false;
                }
            }
        }

        // These per-tile checks also apply to pieces placed on object spots.
        for (var i = 0; i < coveredTiles.Width; i++)
        {
            for (var j = 0; j < coveredTiles.Height; j++)
            {
                var p = coveredTiles.Location + new Point(i, j);
                if (!Tool.IsOnLot(p)) // is object outside lot borders
                    return false;

                var tile = Map.GetTile(p, CurrentFloor);
                if (tile == null)
                {
                    // Pieces with these hanging or roof categories may sit over tiles with no
                    // floor.
                    if (!this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging | ObjectCategory.CeilingHanging | ObjectCategory.RoofAttached))
                        return false;
                }
                else if (!IsTileCompatible(this.SelectedFurniture, tile))
                    return false;

                if (Map.GetTile(p, CurrentFloor + 1) != null && this.SelectedFurniture.HasCategory(ObjectCategory.ObstructedByRoofs))
                    return false;
            }
        }

        // The query rectangle starts half a tile before placePos, matching how placePos was
        // centred in UpdatePlacePosition.
        foreach (var obj in Map.GetObjects<Furniture>(new RectangleF(this.placePos - Vector2.One / 2, size.ToVector2())))
        {
            if (obj.Floor != CurrentFloor)
                continue;
            // Ground pieces are only compared with ground pieces, and spot pieces only with spot
            // pieces.
            if ((this.objectSpotHolder != null) != (obj.ParentFurniture != null))
                continue;
            if (obj.HoldingPerson != null)
                continue;

            var otherNonColliding = obj.Type.HasCategory(ObjectCategory.NonColliding);

            if (!this.SelectedFurniture.HasCategory(ObjectCategory.NonColliding))
            {
                // A colliding piece may overlap non-colliding ones, its own holder, and siblings
                // on a different spot whose groups do not overlap; anything else blocks it.
                if (otherNonColliding || obj == this.objectSpotHolder || (obj.ParentFurniture == this.objectSpotHolder && obj.ParentObjectSpot != this.objectSpot && !obj.ParentObjectSpot.DoGroupsOverlap(this.objectSpot)))
                    continue;
                return false;
            }

            // A non-colliding piece is blocked only by other non-colliding pieces. Two such pieces
            // with the same rotation conflict unless a hanging or roof category is involved, or if
            // both hang on walls. Two ceiling pieces or two roof pieces always conflict.
            if (otherNonColliding)
            {
                var ourCeiling = this.SelectedFurniture.HasCategory(ObjectCategory.CeilingHanging);
                var ourRoof = this.SelectedFurniture.HasCategory(ObjectCategory.RoofAttached);
                var ourWall = this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging);
                var theirCeiling = obj.Type.HasCategory(ObjectCategory.CeilingHanging);
                var theirRoof = obj.Type.HasCategory(ObjectCategory.RoofAttached);
                var theirWall = obj.Type.HasCategory(ObjectCategory.WallHanging);

                if (this.rotation == obj.Rotation)
                {
                    if (!ourCeiling && !theirCeiling && !ourRoof && !theirRoof && !ourWall && !theirWall)
                        return false;
                    if (ourWall && theirWall)
                        return false;
                }

                if (ourCeiling && theirCeiling)
                    return false;
                if (ourRoof && theirRoof)
                    return false;
            }
        }

        return true;
    }

    private bool IsRotationValid()
    {
        if (!this.SelectedFurniture.Rotations.Contains(this.rotation))
            return false;

        if (this.objectSpot != null)
        {
            var validRots = this.objectSpot.GetValidDirections(this.objectSpotHolder.Rotation).ToArray();
            // If the spot allows none of the type's rotations, any supported rotation is accepted;
            // otherwise the rotation must be one the spot allows.
            return !validRots.Intersect(this.SelectedFurniture.Rotations).Any() || validRots.Contains(this.rotation);
        }

        var pos = this.placePos.ToPoint();

        if (this.SelectedFurniture.HasCategory(ObjectCategory.RoofAttached))
        {
            var roof = Map.GetRoof(pos, CurrentFloor);
            // A roof-attached piece must face opposite to the roof's own rotation.
            if (roof != null && roof.Rotation != this.rotation.Opposite())
                return false;
        }

        // Without a wall behind it, a wall-hanging piece is invalid only when some adjacent wall
        // exists, so RotateIfInvalid turns it until it backs onto that wall.
        if (this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging) && Map.GetWallBetween<Wall>(pos, pos + this.rotation.Opposite().Offset(), CurrentFloor) == null)
        {
            if (Direction2Helper.Adjacent.Any(d => Map.GetWallBetween<Wall>(pos, pos + d.Offset(), CurrentFloor) != null))
                return false;
        }

        return true;
    }

    private void UpdatePlacePosition()
    {
        // The spot is cleared every call and found again below, so a stale spot never survives a
        // cursor move.
        this.objectSpot = null;
        this.objectSpotHolder = null;

        // Holding Alt snaps to screen pixels instead of whole tiles, unless the type forces grid
        // placement.
        if (Input.IsModifierKeyDown(ModifierKey.Alt) && this.SelectedFurniture != null && !this.SelectedFurniture.HasCategory(ObjectCategory.ForceGridPlacement))
        {
            this.placePos = this.mousePos.ToScreenPos(0, false, true, false).FloorCopy().ToWorldPos(0, true);
            if (this.SelectedFurniture.HasCategory(ObjectCategory.WallHanging))
            {
                // A wall-hanging piece keeps one coordinate on a whole tile so it stays against
                // the wall while it slides along it.
                if (this.rotation.IsVertical())
                    this.placePos.Y = this.mousePos.Y.Floor();
                else
                    this.placePos.X = this.mousePos.X.Floor();
            }
        }
        else
            this.placePos = this.mousePos.FloorCopy();

        if (this.SelectedFurniture != null)
        {
            var size = this.SelectedFurniture.GetSize(this.rotation);
            // Example: a 2x2 piece shifts by one tile minus half a tile, so placePos moves half a
            // tile back on each axis and the footprint centres on the cursor.
            this.placePos -= size.Divide(2).ToVector2() - Vector2.One / 2f;

            // find potential object spots

            if (size.X <= 1 && size.Y <= 1)
            {
                var spotBounds = new RectangleF(this.mousePos - Vector2.One / 2f, size.ToVector2());
                var searchBounds = new RectangleF(this.mousePos, Vector2.Zero);
                searchBounds.Inflate(8, 8);

                foreach (var obj in Map.GetObjects<Furniture>(searchBounds))
                {
                    foreach (var spot in obj.Type.Settings.ObjectSpots)
                    {
                        var spotPos = spot.GetLocation(obj, false);
                        // The spot is compared where it appears on screen, raised by its YOffset,
                        // and only if the spot accepts this type.
                        if (spotBounds.Contains(spotPos + new Vector2(spot.YOffset).ToVisualY()) && spot.IsContentAllowed(obj, this.SelectedFurniture))
                        {
                            this.placePos = spotPos;
                            this.objectSpotHolder = obj;
                            this.objectSpot = spot;
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// The position is recomputed after each turn because the footprint and the chosen spot depend
    /// on the rotation.
    /// </summary>
    private void RotateIfInvalid(bool ccw = false)
    {
        while (!this.IsRotationValid())
        {
            this.rotation = ccw ? this.rotation.RotateCcw() : this.rotation.RotateCw();
            this.UpdatePlacePosition();
        }
    }

    public static float? GetCustomPrice(Furniture furniture)
    {
        var modifier = 1f;
        var household = GameImpl.Instance.CurrentHousehold;
        if (household != null)
        {
            if (furniture.Type.Settings.ElectricityRating > 0)
            {
                if (household.Members.Any(p => p.HasPersonality(PersonalityType.ComputerAddict)))
                    modifier *= 0.5f;
            }

            // The smallest thrifty modifier among members is used, so the strongest discount in
            // the household applies.
            modifier *= household.Members.Select(p => PersonalityType.GetThriftyModifier(p, furniture.Type.Settings.Name)).Min();
        }

        // Example: modifier 0.5 × 0.8 = 0.4 on a base price of 200 gives 80; an unchanged modifier
        // of 1 yields null, meaning the normal price.
        float? price = modifier == 1f ? null : furniture.GetPrice() * modifier;
        OnGetCustomPrice?.Invoke(furniture, ref price);
        return price;
    }

    /// <summary>
    /// Natural-ground pieces need a natural tile. Water pieces need a water tile, and other pieces
    /// may sit on water only with AllowedOnWater.
    /// </summary>
    internal static bool IsTileCompatible(FurnitureType furniture, Tile tile)
    {
        if (furniture.HasCategory(ObjectCategory.NaturalGroundRequired))
        {
            if (!tile.Categories.HasFlag(Tile.Category.Natural))
                return false;
        }

        if (furniture.HasCategory(ObjectCategory.WaterRequired))
        {
            if (!tile.Categories.HasFlag(Tile.Category.Water))
                return false;
        }
        else
        {
            // we can't put normal objects on water
            if (!furniture.HasCategory(ObjectCategory.AllowedOnWater) && tile.Categories.HasFlag(Tile.Category.Water))
                return false;
        }

        return true;
    }
}

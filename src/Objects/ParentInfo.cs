/*
 * Describes what a drawn map object is attached to and uses that to place it for drawing and depth
 * sorting. A single readonly struct acts as a tagged union: Type says which kind of parent it is,
 * and only the field matching that kind is set. GetDepthPos, GetDrawOffset, GetDepthOffset and
 * GetRowColumnSize each switch on Type. For furniture and person parents they recurse into the
 * parent's own ParentInfo, so an item held by a person or stacked on furniture resolves through
 * the whole chain. GetParentDepthPosFromColumn re-expresses one of the child's texture columns in
 * the parent's column coordinates before each step of that recursion.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Objects;

/// <summary>Helper struct to hold info on the parent object this object is attached to.</summary>
public readonly struct ParentInfo {

    /// <summary>The type of attachment this parent info describes.</summary>
    public readonly AttachmentType Type;

    /// <summary>If the draw depth is adapted to drawing that this object is on the ground, and if the parent is on the ground.</summary>
    public float LayerDepth => this.Type is not AttachmentType.Person && (this.Type is not AttachmentType.Furniture || this.spot.IsOnGround) ? .1F : .01F;

    /// <summary>If this object should be drawn. Always true, except for if this info is for a hold spot and is the child of a person holding it.</summary>
    public bool ShouldDraw => this.Type != AttachmentType.Person || this.holdingPerson.ShouldDrawHeldItem();

    /// <summary>
    /// Only the field that matches Type is assigned; the others stay null. The methods read a field
    /// only in the switch branch for its own type.
    /// </summary>
    private readonly Furniture furniture;
    private readonly AbstractSpot spot;
    private readonly Person holdingPerson;
    private readonly Wall wall;
    private readonly Roof roof;
    private readonly Stairs stairs;

    /// <summary>Creates a new furniture related parent info object, which describes the serialized furniture this object is attached to</summary>
    public ParentInfo(Furniture furniture, AbstractSpot spot) {
        this.holdingPerson = null;
        this.wall = null;
        this.roof = null;
        this.stairs = null;

        this.furniture = furniture;
        this.spot = spot;
        this.Type = AttachmentType.Furniture;
    }

    /// <summary>Creates a new person related parent info object, which describes a person who holds this object</summary>
    public ParentInfo(Person holdingPerson) {
        this.furniture = null;
        this.spot = null;
        this.wall = null;
        this.roof = null;
        this.stairs = null;

        this.holdingPerson = holdingPerson;
        this.Type = AttachmentType.Person;
    }

    /// <summary>
    /// Attaches to a wall; GetDepthPos and GetDepthOffset read the wall's two positions.
    /// </summary>
    public ParentInfo(Wall wall) {
        this.furniture = null;
        this.spot = null;
        this.holdingPerson = null;
        this.roof = null;
        this.stairs = null;

        this.wall = wall;
        this.Type = AttachmentType.Wall;
    }

    /// <summary>
    /// Attaches to a roof; the roof supplies both the draw offset and the depth offset.
    /// </summary>
    public ParentInfo(Roof roof) {
        this.furniture = null;
        this.spot = null;
        this.holdingPerson = null;
        this.wall = null;
        this.stairs = null;

        this.roof = roof;
        this.Type = AttachmentType.Roof;
    }

    /// <summary>
    /// Attaches to stairs, whose rotation and area drive the depth calculations.
    /// </summary>
    public ParentInfo(Stairs stairs) {
        this.furniture = null;
        this.spot = null;
        this.holdingPerson = null;
        this.wall = null;
        this.roof = null;

        this.stairs = stairs;
        this.Type = AttachmentType.Stairs;
    }

    /// <summary>
    /// Used for the kinds that need no parent reference (None, Ceiling, Ground, Ui). It throws for
    /// the five kinds that need a reference, so a ParentInfo of those kinds always has its field
    /// set through the specialized constructors.
    /// </summary>
    public ParentInfo(AttachmentType type) {
        this.furniture = null;
        this.spot = null;
        this.holdingPerson = null;
        this.wall = null;
        this.roof = null;
        this.stairs = null;

        if (type is AttachmentType.Furniture or AttachmentType.Person or AttachmentType.Wall or AttachmentType.Roof or AttachmentType.Stairs) {
            throw new ArgumentException($"Use specialized constructors for a parent info of type {type}");
        }

        this.Type = type;
    }

    /// <summary>
    /// Returns the world position and floor used to depth-sort one column of the object's texture
    /// against the rest of the map. drawCoords is the object's texture position on screen,
    /// rowsColsDrawn says which column is being drawn, and rowColSize is the width of each column.
    /// </summary>
    internal (Vector2, float) GetDepthPos(Map map, Vector2 position, float floor, Point size, Point drawCoords, Point widthHeightDrawn, Point firstRowColSize, Point textureSize, Vector2 pivotPercentage, bool pivot, Point rowsColsDrawn, Point rowColSize) {
        switch (this.Type) {
            // The guard lets furniture on a ground-level spot fall through to the default branch,
            // because no later case matches Furniture. Higher spots are resolved in the parent
            // furniture's texture instead, through the parent furniture's own ParentInfo.
            case AttachmentType.Furniture when !this.spot.IsOnGround: {
                var parentRotation = this.furniture.VisualRotation;
                var parentSize = this.furniture.Type.GetSize(parentRotation);
                var parentRegion = this.furniture.Type.GetReferenceTexture(parentRotation);
                var parentDrawPos = this.furniture.Position.ToScreenPos(this.furniture.Floor) - this.furniture.Type.GetRotatedOffset(Vector2.Zero, parentRotation, Options.Instance.CameraRotation).ToScreenPos(0f);
                return this.GetParentDepthPosFromColumn(map, drawCoords.X, firstRowColSize.X, pivot, rowsColsDrawn.X, rowColSize.X, this.furniture.Position, this.furniture.Floor, parentDrawPos, parentSize, parentRegion.Size, parentRegion.Pivot, this.furniture.ParentInfo);
            }
            case AttachmentType.Person: {
                // The holder counts as a 1×1 footprint with Person.DrawSize texture and no pivot.
                // Its draw position has the person's pivot removed so it lines up with how the
                // person is drawn.
                var parentDrawPos = this.holdingPerson.VisualPosition.ToScreenPos(this.holdingPerson.Floor) - this.holdingPerson.GetPivot();
                return this.GetParentDepthPosFromColumn(map, drawCoords.X, firstRowColSize.X, pivot, rowsColsDrawn.X, rowColSize.X, this.holdingPerson.VisualPosition, this.holdingPerson.Floor, parentDrawPos, new(1), Person.DrawSize, Vector2.Zero, this.holdingPerson.ParentInfo);
            }
            case AttachmentType.Wall:
                var wallRotation = WallLike.IsVertical(this.wall.Positions[0], this.wall.Positions[1]);
                var wallDrawPos = (int) WallLike.GetDrawPos(this.wall.Positions[0], this.wall.Positions[1], this.wall.Floor).X;
                if (!WallLike.IsVerticalForCamera(wallRotation)) {
                    // For walls that are not vertical on screen, the reference x is moved one
                    // column to the right before the column index is taken.
                    wallDrawPos += rowColSize.X;
                }
                // Finds which wall segment along the wall this column overlaps. For example,
                // drawCoords.X 100, widthHeightDrawn.X 32, wallDrawPos 100 and a column width of
                // 16 give column 2.
                var wallColumn = ((float) (drawCoords.X + widthHeightDrawn.X - wallDrawPos) / rowColSize.X).Floor();
                var wallOffset = wallRotation ? new Point(0, wallColumn) : new Point(wallColumn, 0);
                if (wallOffset != Point.Zero) {
                    // Whether to step in the negative direction depends on the camera: never for
                    // Right, always for Left, for vertical walls under Down, and for horizontal
                    // walls otherwise.
                    var flip = Options.Instance.CameraRotation switch {
                        Direction2.Right => false,
                        Direction2.Down => wallRotation,
                        Direction2.Left => true,
                        _ => !wallRotation
                    };
                    var getPos = flip ? wallOffset.Multiply(-1) : wallOffset;
                    // Looks up the neighbouring wall segment on the object's rounded-down floor,
                    // so each column sorts against the wall piece it overlaps. If there is no such
                    // wall, the object's own wall is used below.
                    var secondaryWall = map.GetWallBetween<Wall>(this.wall.Positions[0] - getPos, this.wall.Positions[1] - getPos, floor.Floor());
                    if (secondaryWall != null) {
                        return (WallLike.GetCenterBottomPos(secondaryWall.Positions[0], secondaryWall.Positions[1]), secondaryWall.Floor);
                    }
                }
                return (WallLike.GetCenterBottomPos(this.wall.Positions[0], this.wall.Positions[1]), this.wall.Floor);
            case AttachmentType.Roof:
                // Depth is taken at the center of the tile containing the position: (3.7, 2.2)
                // becomes (3.5, 2.5).
                return (position.FloorCopy() + Vector2.One / 2, floor);
            case AttachmentType.Stairs:
                // The camera-relative rotation gives the area size and draw position. The depth
                // tile comes from the unrotated area's corner.
                var rotationForDepthPos = this.stairs.Rotation.RotateBy(Options.Instance.CameraRotation, Direction2.Up);
                var depthPosArea = Stairs.GetArea(this.stairs.Position, rotationForDepthPos);
                var depthPosWidthHeight = depthPosArea.Size;
                var depthPosArea2 = Stairs.GetArea(this.stairs.Position, this.stairs.Rotation);
                var positionOfStatus = depthPosArea2.Location;
                var pos = positionOfStatus.ToVector2() + Vector2.One / 2;
                var depthDrawPos = Stairs.GetDrawPos(this.stairs.Position, this.stairs.Floor, rotationForDepthPos);
                var textureArea = this.stairs.Type.Textures[this.stairs.Type.TextureRegion];
                // Rounds up only when the fractional part is at least .75: 1.8 becomes 2, 1.5
                // becomes 1.
                var depthFloor = floor - (int) floor >= .75F ? floor.Ceil() : floor.Floor();
                // Passing default as the parent's parent gives it Type None, so the recursion ends
                // in the default branch.
                return this.GetParentDepthPosFromColumn(map, drawCoords.X, firstRowColSize.X, pivot, rowsColsDrawn.X, rowColSize.X, pos, depthFloor, depthDrawPos, depthPosWidthHeight, textureArea.Size, Vector2.Zero, default);
            case AttachmentType.Ground:
                var (grassX, grassY) = size.ToVector2() - new Vector2(1);
                // Picks, per camera rotation, which footprint edges the column and row fractions
                // run between. Both axes are interpolated here, unlike the default branch.
                var (grassRight, grassLeft, grassUp, grassDown) = Options.Instance.CameraRotation switch {
                    Direction2.Down => (new Vector2(grassX, 0), Vector2.Zero, new Vector2(0, grassY), Vector2.Zero),
                    Direction2.Left => (Vector2.Zero, new Vector2(grassY, 0), new Vector2(0, grassX), Vector2.Zero),
                    Direction2.Right => (new Vector2(grassY, 0), Vector2.Zero, Vector2.Zero, new Vector2(0, grassX)),
                    _ => (Vector2.Zero, new Vector2(grassX, 0), Vector2.Zero, new Vector2(0, grassY))
                };
                // Takes the fraction of the texture up to the middle of the current column or row.
                // For a first column of 16, columns of 32, rowsColsDrawn 2 and a texture width of
                // 96, that is (16 + 48) / 96 ≈ .67.
                var amount = new Vector2((firstRowColSize.X + rowColSize.X * (rowsColsDrawn.X - .5F)) / textureSize.X, (firstRowColSize.Y + rowColSize.Y * (rowsColsDrawn.Y - .5F)) / textureSize.Y);
                // The returned floor is a quarter lower than the object's actual floor.
                return (position + Vector2.Lerp(grassRight, grassLeft, amount.X) + Vector2.Lerp(grassUp, grassDown, amount.Y), floor - .25F);
            default: {
                // The 1.1 and .1 offsets keep the interpolation end points just inside the
                // footprint rather than on its edges.
                var (spotX, spotY) = size.ToVector2() - new Vector2(1.1F);
                var (right, left) = Options.Instance.CameraRotation switch {
                    Direction2.Down => (new Vector2(spotX + .1F, .1F), new Vector2(.1F, spotY + .1F)),
                    Direction2.Left => (new Vector2(.1F, 0), new Vector2(spotY + .1F, spotX)),
                    Direction2.Right => (new Vector2(spotY, spotX + .1F), new Vector2(0, .1F)),
                    _ => (new Vector2(0, spotY), new Vector2(spotX, 0))
                };
                var columnAmount = (firstRowColSize.X + rowColSize.X * (rowsColsDrawn.X - .5F)) / textureSize.X;
                // Moves the depth point from the footprint's right corner to its left corner as
                // columns advance, so wide objects sort per column.
                return (position + Vector2.Lerp(right, left, columnAmount), floor);
            }
        }
    }

    /// <summary>
    /// Screen-space offset applied when drawing. For a held item it adds the holder's own parent
    /// offset and the held-item offset, and removes the holder's pivot.
    /// </summary>
    internal Vector2 GetDrawOffset(Vector2 position) {
        switch (this.Type) {
            case AttachmentType.Furniture:
                // The spot's YOffset is in tiles; it is scaled by Tile.Height and floored to whole
                // pixels.
                return new Vector2(0, (this.spot.YOffset * Tile.Height).Floor());
            case AttachmentType.Person:
                return this.holdingPerson.ParentInfo.GetDrawOffset(position) + this.holdingPerson.GetHeldItemDrawOffset(true) - this.holdingPerson.GetPivot();
            case AttachmentType.Roof:
                var (offset, _) = this.roof.GetRoofAttachedFurnitureOffset(position);
                return offset;
            case AttachmentType.Ceiling:
                return new(0, -Tile.Height * 2);
            default:
                return Vector2.Zero;
        }
    }

    /// <summary>
    /// Extra depth added to the sort value. Nested parents add up, so a stack keeps a consistent
    /// draw order.
    /// </summary>
    internal float GetDepthOffset(Vector2 position) {
        switch (this.Type) {
            case AttachmentType.Furniture:
                var furnitureParent = this.furniture.ParentInfo;
                // For example, a furniture parent with Type None has offset 0 and LayerDepth .1,
                // so a spot draw layer of 2 gives .205. The .005 puts the child just above the
                // parent.
                return furnitureParent.GetDepthOffset(position) + furnitureParent.LayerDepth * this.spot.DrawLayer(this.furniture) + .005F;
            case AttachmentType.Person:
                return this.holdingPerson.ParentInfo.GetDepthOffset(position) + this.holdingPerson.GetHeldItemDepthOffset();
            case AttachmentType.Wall:
                // +1 when the object's tile is the wall's camera-side position, otherwise -1.
                return position.ToPoint() == WallLike.GetPositionForCamera(this.wall.Positions[0], this.wall.Positions[1]) ? 1 : -1;
            case AttachmentType.Roof:
                var (_, depth) = this.roof.GetRoofAttachedFurnitureOffset(position);
                return depth;
            case AttachmentType.Stairs:
                var direction = this.stairs.Rotation.RotateBy(Options.Instance.CameraRotation, Direction2.Up);
                // Depends on where the stairs face relative to the camera: -1 when they face Right
                // or Down, else 0.
                return (direction == Direction2.Right || direction == Direction2.Down) ? -1 : 0;
            case AttachmentType.Ceiling:
                return 0.25F;
            default:
                return 0F;
        }
    }

    /// <summary>
    /// Returns the column width and row height used to split a texture into depth-sorted strips.
    /// Furniture and person parents defer to their own parent, passing the parent's footprint in
    /// place of the object's own size.
    /// </summary>
    internal Point GetRowColumnSize(Point size) {
        switch (this.Type) {
            case AttachmentType.Furniture:
                var furnitureSize = this.furniture.Type.GetSize(this.furniture.VisualRotation);
                return this.furniture.ParentInfo.GetRowColumnSize(furnitureSize);
            case AttachmentType.Person:
                return this.holdingPerson.ParentInfo.GetRowColumnSize(new Point(1));
            case AttachmentType.Wall:
                return new Point(Tile.Width / 2, -1);
            case AttachmentType.Stairs:
                return new Point(Tile.Width / 2, -1);
            case AttachmentType.Ui:
                return new Point(-1);
            case AttachmentType.Ground:
                return new Point(Tile.Width, Tile.Height);
            default:
                // Footprints of at least 2 tiles in either direction use half-tile columns;
                // smaller ones use full-tile columns.
                return new Point(size.X >= 2 || size.Y >= 2 ? Tile.Width / 2 : Tile.Width, -1);
        }
    }

    /// <summary>
    /// Re-expresses the child's current column in the parent texture's column grid, then asks the
    /// parent's ParentInfo for the depth position of that column. The child's columns therefore
    /// sort as parts of the parent.
    /// </summary>
    private (Vector2, float) GetParentDepthPosFromColumn(Map map, int drawX, int firstColWidth, bool pivot, int columnsDrawn, int columnWidth, Vector2 parentPosition, float parentFloor, Vector2 parentDrawPos, Point parentSize, Point parentTextureSize, Vector2 parentTexturePivot, ParentInfo parentParent) {
        var parentCoords = MapObject.GetDrawCoords(parentTextureSize, parentTexturePivot, parentDrawPos, pivot);
        var parentWidth = MapObject.GetFirstRowColumnSize(new Point(columnWidth, 0), new Point(parentCoords.X, 0));
        // Aligns the parent's first column to the shared column grid by removing the unused part
        // of its first column.
        var parentFirstColX = parentCoords.X - (columnWidth - parentWidth.X);

        var widthHeightX = drawX - (columnWidth - firstColWidth);

        var firstColBackOffset = widthHeightX - parentFirstColX;
        // Integer division turns both x positions into column indices. Their difference moves the
        // child's column count into the parent's counting.
        var rowsColsDrawnOffset = widthHeightX / columnWidth - parentFirstColX / columnWidth + columnsDrawn;
        return parentParent.GetDepthPos(map, parentPosition, parentFloor, parentSize, new Point(parentCoords.X, 0), new Point(firstColBackOffset, 0), new Point(parentWidth.X, -1), parentTextureSize, parentTexturePivot, pivot, new Point(rowsColsDrawnOffset, 0), new Point(columnWidth, -1));
    }

    public enum AttachmentType {
        None,
        Furniture,
        Person,
        Wall,
        Roof,
        Stairs,
        Ceiling,
        Ground,
        Ui
    }

}

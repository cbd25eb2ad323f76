/*
 * Deletes map content as undoable, money-adjusting steps, either by clicking a single object or by
 * dragging out an area. Update records the start tile on a left-button or A-button press, and on
 * release chooses RemoveArea if the pointer moved or RemoveObject if it did not. The chosen path
 * fills one UndoableAction, which is then executed as a whole. Each removal helper adds paired
 * do/undo delegates that refund or re-charge Money. Furniture goes into the current household's
 * storage, or is deleted and refunded when there is no household. The particle and sound helpers
 * are public statics that only give visual and audio feedback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Tools;

public class RemoveTool : Tool
{
    /// <summary>
    /// One shared generator supplies particle counts, positions, texture patches, lifetimes and
    /// motion.
    /// </summary>
    private static readonly Random Random = new Random();

    /// <summary>
    /// Drag start point; null when no press is in progress. While set, undo/redo and object
    /// highlighting are turned off.
    /// </summary>
    private Point? firstPos;
    private Point hoveredTile;

    public RemoveTool() : base(TextureHandler.UiTexture[new Point(9, 1)], true)
    {
    }

    public override void Update(GameTime time)
    {
        base.Update(time);

        // Adding 0.5 before flooring rounds to the nearest grid point, which suits walls lying on
        // grid lines: 3.6 becomes 4.1, then 4.
        this.hoveredTile = (this.MousePos + new Vector2(0.5F)).FloorCopy().ToPoint();

        // The release branch is checked first, so the action is built and executed once, on the
        // frame the button is no longer down.
        if (this.firstPos.HasValue && !Input.IsAnyDown(MouseButton.Left, Options.Instance.AButton))
        {
            var action = new UndoableAction(false);

            // Equal start and end points count as a click on the selected object rather than an
            // area.
            if (this.firstPos.Value != this.hoveredTile)
                RemoveArea(action);
            else
                RemoveObject(action);

            UndoRedoStack.AddAndExecute(action);
            this.firstPos = null;
        }
        else if (!this.firstPos.HasValue && Input.IsAnyPressedAvailable(MouseButton.Left, Options.Instance.AButton))
            this.firstPos = this.hoveredTile;
    }

    public override void Draw(GameTime time, SpriteBatch batch)
    {
        base.Draw(time, batch);

        if (this.firstPos.HasValue)
        {
            // Previews exactly the rectangle that RemoveArea will compute from the same two
            // points.
            var area = RectangleF.FromCorners(this.firstPos.Value.ToVector2(), this.hoveredTile.ToVector2());
            batch.DrawIsoArea(area, CurrentFloor, Color.Orange, false);
        }
    }

    public override CursorType GetMouseCursor()
        => CursorType.Hammer;

    public override bool CanUndoRedo()
        => !this.firstPos.HasValue;

    public override bool ShouldHighlightSelectedObject(object obj)
        => !this.firstPos.HasValue;

    /// <summary>
    /// Fills the action with removals for the dragged rectangle, and plays a single destroy sound
    /// if anything was queued.
    /// </summary>
    private void RemoveArea(UndoableAction action)
    {
        var removed = false;

        var area = RectangleF.FromCorners(this.firstPos.Value.ToVector2(), this.hoveredTile.ToVector2());

        // A zero-width or zero-height rectangle is a line along the grid, so only walls between
        // its two end points are removed.
        if (area.Width == 0 || area.Height == 0)
            WallTool.IterateWalls(area.Location.ToPoint(), new Vector2(area.Right, area.Bottom).ToPoint(), (p, v) =>
            {
                var wall = Map.GetWallBetween<WallLike>(p, v, CurrentFloor);
                if (wall != null && WallTool.IsInBounds(wall))
                {
                    RemoveWall(wall, action);
                    SpawnDestroyParticles(wall);
                    removed = true;
                }
            });
        else
        {
            // Ground-floor tiles are never cleared, which matches the floor-0 refusal in
            // RemoveNonGroundTile.
            if (CurrentFloor > 0)
                foreach (var pos in ((Rectangle) area).GetPoints())
                {
                    // Reading the tile here is safe because the action has not run yet. If the
                    // tile is null, RemoveNonGroundTile returns false, so the particle line never
                    // touches it.
                    var tile = Map.GetTile(pos, CurrentFloor);

                    if (IsOnLot(pos) && RemoveNonGroundTile(pos, CurrentFloor, action))
                    {
                        // Each colour slot pairs the tile's first upward-facing texture with that
                        // slot's chosen colour.
                        SpawnDestroyParticles(new RectangleF(pos.ToVector2(), Vector2.One), CurrentFloor, tile.Colors.Length, tile.Colors.Select((c, i) => (tile.Textures[tile.Regions[Direction2.Up][0]], tile.ColorSchemes[i][c])).ToArray());
                        removed = true;
                    }
                }

            // In world-edit debug mode, a rectangle that matches an unoccupied lot exactly (and is
            // not the current lot) removes that lot. It returns at once, skipping furniture and
            // walls.
            if (Debug.EditWorld)
            {
                foreach (var l in Map.GetLots())
                {
                    if (l.Area == (Rectangle) area && l.Household == null && l != GameImpl.Instance.CurrentLot)
                    {
                        action.Add(() => Map.RemoveLot(l), () => Map.AddLot(l));
                        PlayDestroySound();
                        return;
                    }
                }
            }

            // Child furniture is skipped because RemoveFurniture already handles children through
            // their parent. ToArray snapshots the query before the action changes the map.
            foreach (var f in Map.GetObjects<Furniture>(area).ToArray())
            {
                if (IsOnLot(f.Position.ToPoint()) && f.Floor == CurrentFloor && f.ParentFurnitureId == Guid.Empty && RemoveFurniture(f, action))
                {
                    SpawnDestroyParticles(f);
                    removed = true;
                }
            }

            foreach (var section in Map.GetSections(area, 1).ToArray())
            {
                foreach (var wall in section.WallLikes.ToArray())
                {
                    // A wall is removed only if both of its end points lie inside the rectangle.
                    if (WallTool.IsInBounds(wall) && wall.Floor == CurrentFloor && area.Contains(wall.Positions[0].ToVector2()) && area.Contains(wall.Positions[1].ToVector2()))
                    {
                        RemoveWall(wall, action);
                        SpawnDestroyParticles(wall);
                        removed = true;
                    }
                }
            }
        }

        if (removed)
            PlayDestroySound();
    }

    /// <summary>
    /// Computes the roof price once so the refund and the undo charge always match. Furniture that
    /// intersects newRoof is kept. Otherwise, ceiling-hanging furniture one floor below and
    /// roof-attached furniture on the roof's own floor are stored or removed with it.
    /// </summary>
    public static void RemoveRoof(Roof roof, UndoableAction action, Rectangle? newRoof = null)
    {
        var cost = roof.Type.GetPrice(roof.Area);
        action.Add(() =>
        {
            Map.RemoveRoof(roof);
            Money += cost;
        }, () =>
        {
            Map.AddRoof(roof);
            Money -= cost;
        });

        foreach (var f in Map.GetObjects<Furniture>(roof.Area).ToArray())
        {
            if (newRoof != null && f.Intersects(newRoof.Value))
                continue;

            if (((f.Floor == roof.Floor - 1 && f.Type.HasCategory(ObjectCategory.CeilingHanging))
                || (f.Floor == roof.Floor && f.Type.HasCategory(ObjectCategory.RoofAttached))))
                StoreOrRemoveFurniture(f, action);
        }
    }

    /// <summary>
    /// The stairs' type price is refunded on execute and charged again on undo.
    /// </summary>
    public static void RemoveStairs(Stairs stairs, UndoableAction action)
    {
        action.Add(() =>
        {
            Map.RemoveStairs(stairs);
            Money += stairs.Type.Price;
        }, () =>
        {
            Map.AddStairs(stairs);
            Money -= stairs.Type.Price;
        });
    }

    public static void RemoveWall(WallLike wall, UndoableAction action)
    {
        // Searches a 2-by-2 area centred on the wall's first end point for wall-hanging furniture.
        foreach (var f in Map.GetObjects<Furniture>(new RectangleF(wall.Positions[0].ToVector2() - Vector2.One, new Vector2(2))).ToArray())
        {
            if (!f.Type.HasCategory(ObjectCategory.WallHanging))
                continue;

            var point = f.Position.ToPoint();
            // A hanging item belongs to this wall when its own tile and the tile opposite its
            // rotation are both wall end points.
            if (wall.Positions.Contains(point) && wall.Positions.Contains(point + f.Rotation.Opposite().Offset()))
                StoreOrRemoveFurniture(f, action);
        }

        action.Add(() =>
        {
            Map.RemoveWall(wall);
            Money += wall.GetPrice();
        }, () =>
        {
            Map.AddWall(wall);
            Money -= wall.GetPrice();
        });

        // Rooms at both end points are revalidated after both execute and undo, since either one
        // changes the enclosure.
        action.AddBothAfter(() =>
        {
            foreach (var p in wall.Positions)
                Map.ValidateRooms(p, wall.Floor);
        });
    }

    /// <summary>
    /// Returns true only when a tile existed on an upper floor. Furniture standing on that tile is
    /// stored or removed first, apart from the hanging and roof-attached kinds.
    /// </summary>
    public static bool RemoveNonGroundTile(Point pos, int floor, UndoableAction action)
    {
        if (floor == 0)
            return false;

        foreach (var f in Map.GetObjects<Furniture>(new RectangleF(pos.ToVector2(), Vector2.One)).ToArray())
        {
            if (f.Floor == floor && !f.Type.HasCategory(ObjectCategory.WallHanging | ObjectCategory.CeilingHanging | ObjectCategory.RoofAttached))
                StoreOrRemoveFurniture(f, action);
        }

        var rt = Map.GetTile(pos, floor);
        if (rt != null)
        {
            action.Add(() =>
            {
                Map.SetTile(pos, floor, null);
                Money += rt.GetPrice();
            }, () =>
            {
                Map.SetTile(pos, floor, rt);
                Money -= rt.GetPrice();
            });
            return true;
        }

        return false;
    }

    /// <summary>
    /// Returns false without queuing anything for non-sellable furniture. Otherwise it always
    /// returns true after queuing removal and refund.
    /// </summary>
    public static bool RemoveFurniture(Furniture furniture, UndoableAction action)
    {
        if (furniture.Type.HasCategory(ObjectCategory.NonSellable))
            return false;

        foreach (var child in furniture.GetChildren<Furniture>().ToArray())
            if (!StoreOrRemoveFurniture(child, action))
            {
                var parentSpot = child.ParentObjectSpot;
                action.Add(child.UnlinkParentsAndChildren, () => child.SetParent(furniture, parentSpot));
            }

        action.Add(() =>
        {
                   // The IsInWorld guards prevent removing or adding the object twice if it has
                   // already been moved by another queued step.
                   if (furniture.IsInWorld)
                       Map.RemoveObject(furniture);
                   }, () =>
        {
                   if (!furniture.IsInWorld)
                       Map.AddObject(furniture);
                   });

        action.Add(() => Money += furniture.GetPrice(), () => Money -= furniture.GetPrice());
        return true;
    }

    /// <summary>
    /// With a household, furniture goes into its storage with no money change, and the method
    /// always returns true. Without one, it falls back to selling through RemoveFurniture.
    /// </summary>
    public static bool StoreOrRemoveFurniture(Furniture furniture, UndoableAction action)
    {
        var household = GameImpl.Instance.CurrentHousehold;
        if (household == null)
            return RemoveFurniture(furniture, action);

        // Children are queued before their parent.
        foreach (var child in furniture.GetChildren<Furniture>().ToArray())
            StoreOrRemoveFurniture(child, action);

        // Parent and spot are captured now, before execution unlinks them, so undo can restore the
        // link.
        var parent = furniture.ParentFurniture;
        var parentSpot = furniture.ParentObjectSpot;
        action.Add(() =>
        {
            if (furniture.IsInWorld)
            {
                household.FurnitureStorage.Add(furniture);
                furniture.RemoveAndUnlink();
            }
        }, () =>
        {
            if (!furniture.IsInWorld)
            {
                household.FurnitureStorage.Remove(furniture);
                furniture.SetParent(parent, parentSpot);
                furniture.Map.AddObject(furniture);
            }
        });
        // Runs after both execute and undo.
        action.AddBothAfter(MoveTool.Reload);

        return true;
    }

    public static void PlayDestroySound()
        => MlemGame.LoadContent<SoundEffect>("Sounds/Destroy").Play(0.5F, 0, 0);

    public static void SpawnDestroyParticles(Furniture furniture)
    {
        // Builds one (region, colour) pair for every region of every texture, using colour index i
        // within each texture.
        SpawnDestroyParticles(
            furniture.Area, furniture.Floor, furniture.Colors.Length,
            furniture.Type.Textures.Values.SelectMany(t => t.Select((r, i) => (r, furniture.Type.GetColor(furniture.Colors, i)))).ToArray()
        );
    }

    public static void SpawnDestroyParticles(WallLike wall)
    {
        // Starts as a zero-size rectangle at the wall's bottom centre. It is then stretched half a
        // tile each way along the wall, giving a one-tile line.
        var vertical = WallLike.IsVertical(wall.Positions[0], wall.Positions[1]);
        var area = new RectangleF(WallLike.GetCenterBottomPos(wall.Positions[0], wall.Positions[1]), Vector2.Zero);
        area.Inflate(vertical ? 0 : 0.5F, vertical ? 0.5F : 0);

        switch (wall)
        {
            case FenceWall fence:
                // For each colour i, the fence texture is taken at column 3*i+2 when vertical or
                // 3*i+1 otherwise. Regions that are missing are filtered out.
                SpawnDestroyParticles(area, fence.Floor, fence.Colors.Length, fence.Colors.Select((c, i) => (fence.Type.Textures.GetValueOrDefault(fence.Type.TextureRegion + new Point(3 * i + (vertical ? 2 : 1), 0)), fence.Type.ColorSchemes[i][c])).Where(kv => kv.Item1 != null).ToArray());
                break;
            case World.Wall w:
            {
                // Uses the wallpaper on the side selected by GetIndexForCamera.
                var wp = w.Wallpapers[WallLike.GetIndexForCamera(w.Positions[0], w.Positions[1])];
                SpawnDestroyParticles(area, w.Floor, wp.Colors.Length, wp.Colors.Select((c, i) => (wp.Textures.GetValueOrDefault(WallMode.Full.OffsetTextureRegion(wp.TextureRegion + new Point(i, 0), vertical, false)), wp.ColorSchemes[i][c])).Where(kv => kv.Item1 != null).ToArray());
                break;
            }
        }
    }

    public static void SpawnDestroyParticles(RectangleF area, float floor, float amountMultiplier, params (TextureRegion texture, Color color)[] textures)
    {
        // These are the average texture width and height, measured in tiles.
        var area2 = textures.Average(kv => kv.texture.Size.X) / Tile.Width;
        var area3 = textures.Average(kv => kv.texture.Size.Y) / Tile.Height;

        // The count is a random 10 to 19, times both size ratios and the multiplier. For example,
        // textures averaging one tile square with a multiplier of 2 give 20 to 38 particles. A
        // fractional count rounds up, so 2.5 runs for 2.5, 1.5 and 0.5.
        for (var i = Random.Next(10, 20) * area2 * area3 * amountMultiplier; i > 0; i--)
        {
            // The spawn point is random inside the area, then shifted by a random amount passed
            // through ToVisualY.
            var pos = new Vector2(Random.NextSingle(area.X, area.Right), Random.NextSingle(area.Y, area.Bottom)) - new Vector2(Random.NextSingle()).ToVisualY();

            Particle.Spawn(Map, pos, p =>
            {
                var (texture, color) = Random.GetRandomEntry(textures);
                // Takes a random 2-by-2 pixel patch, starting far enough from the right and bottom
                // edges to stay inside the texture.
                var region = new TextureRegion(texture, Random.Next(texture.Width - 3), Random.Next(texture.Height - 3), 2, 2);
                var lifetime = TimeSpan.FromSeconds(Random.NextSingle(1, 5));

                return new Particle(region, lifetime, p, floor)
                {
                    CameraMotion = new Vector2(Random.NextSingle(-0.03F, -0.01F), Random.NextSingle(-0.03F, -0.01F)),
                    Gravity = 0.0025f,
                    Friction = Vector2.Zero,
                    ScaleFunction = Easings.ReverseInput(Easings.OutSine),
                    UpdateWhenPaused = true,
                    Color = color
                };
            });
        }
    }

    /// <summary>
    /// Handles a click in priority order: roof, then stairs, then furniture, then a wall opening.
    /// Each branch returns after queuing its removal. The roof branch is skipped when the selected
    /// furniture is roof-attached, so that furniture is removed instead.
    /// </summary>
    private static void RemoveObject(UndoableAction action)
    {
        var selectedFurniture = SelectedObject as Furniture;
        if (selectedFurniture == null || !selectedFurniture.Type.HasCategory(ObjectCategory.RoofAttached))
            if (SelectedRoof != null && IsOnLot(SelectedRoof.Area.Location))
            {
                RemoveRoof(SelectedRoof, action);
                PlayDestroySound();
                // The particle multiplier is half the roof's tile area.
                SpawnDestroyParticles(SelectedRoof.Area, SelectedRoof.Floor!.Value, SelectedRoof.Area.Width * SelectedRoof.Area.Height * 0.5F, SelectedRoof.Colors.Select((c, i) => (SelectedRoof.Type.Textures[SelectedRoof.Type.TextureRegion + new Point(SelectedRoof.Colors.Length * i, 0)], SelectedRoof.Type.Colors[i][c])).ToArray());
                return;
            }

        var selectedStairs = SelectedStairs;
        if (selectedStairs != null && IsOnLot(selectedStairs.Position))
        {
            RemoveStairs(selectedStairs, action);
            PlayDestroySound();
            SpawnDestroyParticles(new RectangleF(selectedStairs.Position.ToVector2(), Vector2.One), selectedStairs.Floor, 1, selectedStairs.Colors.Select((c, i) => (selectedStairs.Type.Textures[selectedStairs.Type.TextureRegion + new Point(selectedStairs.Colors.Length * i, 0)], selectedStairs.Type.ColorSchemes[i][c])).ToArray());
            return;
        }

        if (selectedFurniture != null && IsOnLot(selectedFurniture.Position.ToPoint()))
        {
            if (RemoveFurniture(selectedFurniture, action))
            {
                PlayDestroySound();
                SpawnDestroyParticles(selectedFurniture);
            }
            return;
        }

        var wall = SelectedWall;
        var opening = wall?.Opening;
        // Only the opening is cleared, and the wall stays. No particles are spawned for openings.
        if (opening != null && IsOnLot(wall!.Positions[0]))
        {
            action.Add(() =>
            {
                Money += opening.GetPrice();
                wall.SetOpening(Map, null);
            }, () =>
            {
                Money -= opening.GetPrice();
                wall.SetOpening(Map, opening);
            });
            PlayDestroySound();
        }
    }
}

/*
 * Gives the map its per-frame helpers and its loading and population logic. It flood-fills
 * enclosed rooms, computes the daylight tint from the in-game hour, and draws the outline target
 * and the build-mode grid. It runs object updates per update mode, either at once or queued as a
 * snapshot for staggered processing. It loads static maps from a custom folder or from game
 * content, and decides lot visibility and the map sampler. It rebalances regular visitors and lot
 * employees across all maps and converts a camera rectangle into the visible world area.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Cameras;
using MLEM.Data;
using MLEM.Data.Content;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Font;
using MLEM.Formatting.Codes;
using MLEM.Input;
using MLEM.Misc;
using MLEM.Textures;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;
using Newtonsoft.Json.Serialization;
using TinyLife.Actions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.World;

public partial class Map : JsonTypeSafeGenericDataHolder
{
    /// <summary>
    /// Recursive flood fill over tiles on one floor that have no wall between them, recording
    /// visited tiles and the sections they touch. It returns false as soon as a tile or neighbour
    /// is out of bounds, meaning the area is not enclosed; the sets then stay partly filled. The
    /// section of the starting position itself is not added here, only those of neighbours and
    /// walls.
    /// </summary>
    private bool CollectRoomTiles(Point pos, int floor, ISet<Point> checkedPositions, ISet<MapSection> coveredSections)
    {
        if (!this.IsInBounds(pos))
            return false;

        checkedPositions.Add(pos);
        foreach (var dir in Direction2Helper.Adjacent)
        {
            var next = pos + dir.Offset();
            // Reaching the map edge means the area leaks out, so the whole fill aborts.
            if (!this.IsInBounds(next))
                return false;
            var wall = this.GetWallBetween<Wall>(pos, next, floor);
            if (wall == null)
            {
                // Add returns false for tiles already visited, which stops the recursion from
                // looping back.
                if (checkedPositions.Add(next))
                {
                    coveredSections.Add(GetSection(next));
                    if (!this.CollectRoomTiles(next, floor, checkedPositions, coveredSections))
                        return false;
                }
            }
            else
            {
                // A bounding wall is not crossed, but the sections under all its positions still
                // count as covered.
                foreach (var wallPos in wall.Positions)
                    coveredSections.Add(GetSection(wallPos));
            }
        }

        return true;
    }

    /// <summary>
    /// Piecewise tint by hour: night (23 to 5) is the full base colour, 18 to 23 fades in from
    /// black, 10 to 18 is black, and 5 to 10 shifts toward blue while fading out.
    /// </summary>
    private Color GetDaylight()
    {
        var col = new Color(151, 151, 130);
        var hour = (float)this.Time.TotalHours % 24;
        if (hour is >= 23 or < 5)
            return col;

        if (hour >= 18)
        {
            // Example: hour 20.5 gives p = 0.5, so half the base colour; at 18 it is black and at
            // 23 the full colour, matching the night branch.
            var p = (hour - 18) / 5f;
            return col * p;
        }

        if (hour >= 10)
            return Color.Black;

        // Example: hour 7.5 gives percent 0.5, colour (136, 141, 180) scaled by 0.5; at hour 5
        // this equals the night colour and at 10 it reaches black.
        var percent = (hour - 5) / 5f;
        var invPercent = 1 - percent;
        return new Color(col.R - (int)(30 * percent), col.G - (int)(20 * percent), col.B + (int)(100 * percent)) * invPercent;
    }

    private void DrawOutlineTarget(SpriteBatch batch, SamplerState sampler, Camera camera, float pixelSizeFactor, Color color)
    {
        // One texel of the outline target in texture coordinates, scaled below by zoom so the
        // outline width follows the camera scale.
        var pixelSize = new Vector2(1f / this.outline.Width, 1f / this.outline.Height);
        OutlineEffect.Parameters["OutlineSize"].SetValue(camera.ActualScale * pixelSizeFactor * pixelSize);

        // Immediate mode applies the outline effect while the whole target is drawn at the origin.
        batch.Begin(SpriteSortMode.Immediate, null, sampler, null, null, OutlineEffect);
        batch.Draw(this.outline, Vector2.Zero, color);
        batch.End();
    }
    
    private void UpdateObjects(GameTime time, TimeSpan passedInGame, float speedMultiplier, IUpdatingObject.UpdateMode mode, bool stagger = false)
    {
        var objs = this.UpdatingObjects[mode];
        if (objs.Count == 0)
            return;

        // Staggered updates copy the current objects into a new list sized in advance and filled
        // through its span, so later changes to the live collection don't affect the queued batch.
        if (stagger)
        {
            var toStagger = new List<IUpdatingObject>(objs.Count);
            CollectionsMarshal.SetCount(toStagger, objs.Count);

            var span = CollectionsMarshal.AsSpan(toStagger);
            var i = 0;
            foreach (var o in objs)
            {
                span[i] = o;
                i++;
            }

            this.StaggeredUpdates.Add((passedInGame, speedMultiplier, mode, toStagger));
        }
        else
        {
            // Runs backwards with a bounds check because an update can remove objects and shrink
            // the collection mid-loop.
            for (var i = objs.Count - 1; i >= 0; i--)
            {
                if (i >= objs.Count)
                    continue;
                this.UpdateObject(time, passedInGame, speedMultiplier, mode, objs[i]);
            }
        }
    }
    
    private void UpdateObject(GameTime time, TimeSpan passedInGame, float speedMultiplier, IUpdatingObject.UpdateMode mode, IUpdatingObject obj)
    {
        ((MapObject)obj).DoUpdate(time, passedInGame, speedMultiplier);

        // An object whose mode changed is recorded with its old mode rather than moved here,
        // leaving the collection being iterated untouched.
        if (obj.CurrentMode != mode)
            this.UpdatingObjectsToMove.Add((mode, obj));
    }
    
    private void DrawBuildModeGrid(SpriteBatch batch, Point tile, int floor, bool darker)
    {
        // On upper floors the darker variant first shades the tile just below the floor's depth,
        // then a faint white area is drawn on top.
        if (floor > 0 & darker)
            batch.Draw(TextureHandler.TileTexture[new Point(0, 7)], tile.ToVector2().ToScreenPos(floor), Color.Black * 0.3f, 0, Vector2.Zero, 1, 0, Tile.GetDepth(this, tile.ToVector2(), floor - 0.01f, 0, false));
        batch.DrawIsoArea(new RectangleF(tile.ToVector2(), Vector2.One), floor, Color.White * 0.1f, false, Tile.GetDepth(this, tile.ToVector2(), floor, 0.01f));
    }
    
    public static Map LoadStaticMap(PerSaveOptions.MapInfo info)
    {
        ProgramConfig.Logger.Info($"Loading static map {info.Name}");

        // Errors on single items are marked handled and logged, so one broken object does not stop
        // the whole map from loading.
        var serializer = SaveHandler.CreateSerializer((_, args) =>
        {
            args.ErrorContext.Handled = true;
            ProgramConfig.Logger.Warn($"Error loading static map item {args.CurrentObject}", args.ErrorContext.Error);
        });

        if (info.Custom)
        {
            try
            {
                var files = GetCustomMapsFolder().GetFiles("*", SearchOption.AllDirectories);
                // Custom maps are searched in all subfolders; a plain JSON file wins over a zip
                // archive of the same name.
                var plain = files.FirstOrDefault(f => f.Name == info.Name + ".json");

                if (plain != null && plain.Exists)
                {
                    using var reader = new JsonTextReader(plain.OpenText());
                    return serializer.Deserialize<Map>(reader);
                }
                else
                {
                    var arch = files.FirstOrDefault(f => f.Name == info.Name + ".zip");

                    using var archive = new ZipArchive(arch.OpenRead());
                    // The archive must contain an entry named after the map; if it is missing, or
                    // no zip exists at all, the exception is caught below and null is returned.
                    using var reader = new JsonTextReader(new StreamReader((archive.GetEntry(info.Name + ".json") ?? throw new NullReferenceException($"Archive {arch} doesn't contain map file")).Open()));
                    return serializer.Deserialize<Map>(reader);
                }
            }
            catch (Exception e)
            {
                ProgramConfig.Logger.Warn($"There was an error loading static map {info.Name}", e);
                return null;
            }
        }
        // Built-in maps load from content; failures here are not caught by this method.
        return GameImpl.Instance.Content.LoadJson<Map>("Maps/" + info.Name, serializer: serializer);
    }

    public static bool IsLotHidden(Lot lot)
    {
        // if the lot doesn't belong to any map don't hide it, just in case
        if (lot == null)
            return false;

        // The debug flag reveals every lot regardless of household or editing state.
        if (Debug.ShowAllLots)
            return false;

        // when playing a household, respect their unlocked lots
        if (GameImpl.Instance.CurrentHousehold != null)
            return !GameImpl.Instance.IsLotVisible(lot);

        // when editing, make only the edited lot visible
        if (GameImpl.Instance.CurrentLot == lot)
            return false;

        // With no household played and the lot not being edited, the lot stays hidden.
        return true;
    }

    /// <summary>
    /// Linear filtering is used only when the blur option is on and the camera is zoomed to scale 1
    /// or below; otherwise pixels stay sharp.
    /// </summary>
    public static SamplerState GetMapSampler() => Options.Instance.BlurZoomedOut && GameImpl.Instance.Camera.ActualScale <= 1 ? SamplerState.LinearClamp : SamplerState.PointClamp;

    /// <summary>
    /// Runs in phases: drop visitors and auto-assigned employees that duplicate other people, trim
    /// visitors above the limit, then fill missing visitors and vacant employments. The callbacks
    /// report a state key and a 0 to 1 progress value.
    /// </summary>
    public static void UpdateExternalPeople(ICollection<Map> maps, Action<string> setState = null, Action<float> setProgress = null)
    {
        var max = PerSaveOptions.Instance.MaxRegularVisitors;
        var regularVisitors = maps.SelectMany(m => m.GetRegularVisitors()).ToList();

        // remove duplicated imported regular visitors
        setState?.Invoke("RemovingCustomAddedPeople");
        setProgress?.Invoke(0);
        // Everyone on the maps, alive or stored dead, who is not a regular visitor; a visitor
        // matching one of them by ID is removed.
        var globalRegularPeople = maps.SelectMany(m => m.GetPeople().Concat(m.GetStoredDeadPeople().Select(s => s.Item2))).Except(regularVisitors).ToList();
        // Iterates an indexed copy because matching visitors are removed from the list during the
        // loop.
        foreach (var (p, i) in regularVisitors.Select((p, i) => (p, i)).ToList())
        {
            if (globalRegularPeople.Any(p.IsIdMatch))
            {
                p.PrepareForPermanentRemoval();
                p.Map.RemoveObject(p);
                regularVisitors.Remove(p);
                ProgramConfig.Logger.Info($"Removing regular visitor {p.FullName} from {p.Map.Info.Name} because they were imported");
            }
            setProgress?.Invoke(i / (float)regularVisitors.Count * 0.5f);
        }

        // deduplicate lot employments
        var employedPeople = maps.SelectMany(m => m.GetAllLotEmployments().Select(e => e.Item1.GetCurrentPerson(m, e.Item2))).Where(p => p != null).ToList();
        var regularPeople = maps.SelectMany(m => m.GetPeople().Concat(m.GetStoredDeadPeople().Select(s => s.Item2))).Except(employedPeople).ToList();
        for (var i = 0; i < employedPeople.Count; i++)
        {
            var p = employedPeople[i];
            // Manually assigned employments are kept even when the person duplicates someone else.
            if (!p.LotEmployment.SetManually && regularPeople.Any(p.IsIdMatch))
            {
                p.PrepareForPermanentRemoval();
                p.Map.RemoveObject(p);
                ProgramConfig.Logger.Info($"Removing {p.FullName} from lot employment {p.LotEmployment.Type.Name} on lot {p.LotEmployment.Lot?.Name ?? "global"} in {p.Map.Info.Name}");
            }
            setProgress?.Invoke(0.5f + i / (float)employedPeople.Count * 0.5f);
        }

        setState?.Invoke("RemovingOverflowingPeople");
        setProgress?.Invoke(0);
        // Example: a limit of 10 with 13 visitors removes 3.
        var overflow = regularVisitors.Count - max;
        if (overflow > 0)
        {
            // Sorted by total absolute friend and romance levels, highest first, so removing from
            // the end drops the visitors with the weakest relationships.
            regularVisitors =
                regularVisitors.OrderByDescending(p =>
                        p.Relationships.Sum(r => Math.Abs(r.FriendLevel) + Math.Abs(r.RomanceLevel))).ToList();
            for (var i = 0; i < overflow; i++)
            {
                var p = regularVisitors[^1];
                p.PrepareForPermanentRemoval();
                p.Map.RemoveObject(p);
                regularVisitors.Remove(p);
                ProgramConfig.Logger.Info($"Removing regular visitor {p.FullName} from {p.Map.Info.Name} because there were too many");
                setProgress?.Invoke(i / (float)overflow);
            }
        }

        setState?.Invoke("AddingNewPeople");
        setProgress?.Invoke(0);

        // find all vacated lot employments
        var vacatedEmployments = new Queue<(Map, LotEmployment, Lot)>(maps.SelectMany(m =>
            m.GetAllLotEmployments()
                .Where(kv => kv.Item1.GetCurrentPerson(m, kv.Item2) == null)
                .Select(kv => (m, kv.Item1, kv.Item2))));

        // add random people as child/adult visitors/employees
        if (regularVisitors.Count < max || vacatedEmployments.Count > 0)
        {
            // Exported household members aged child or older who are not already on any map, alive
            // or stored dead, form the pool of people to import.
            var householdPeople = Household.GetExportedHouseholds().SelectMany(h => h.Item2.Members).Where(p => p != null && p.Age >= AgeGroup.Child && !maps.Any(m => m.GetPeople().Any(p.IsIdMatch) || m.GetStoredDeadPeople().Any(s => p.IsIdMatch(s.Item2)))).ToList();

            // Can be zero or negative when only employments are vacant, in which case no visitors
            // are added.
            var addCount = max - regularVisitors.Count;
            for (var i = 0; i < addCount; i++)
            {
                var map = Random.GetRandomEntry(maps);

                // When the pool is empty a random child or adult is generated for a random map
                // instead.
                Person p = householdPeople.Count <= 0 ? Person.Create(map, Random, AgeGroup.Child | AgeGroup.Adult) : Random.GetRandomEntry(householdPeople);

                p.ImportAtExitRoad(map);
                p.EnqueueAction<TinyLife.Actions.Action>(ActionType.VisitorGoHome, ActionInfo.FromSelf(p), true);

                regularVisitors.Add(p);
                // Taken people leave the pool so nobody is picked twice.
                householdPeople.Remove(p);

                ProgramConfig.Logger.Info("Adding regular visitor " + p.FullName + " to " + map.Info.Name);

                setProgress?.Invoke(i / (float)addCount * 0.5f);
            }

            // Only adults take employments.
            var adults = householdPeople.Where(p => p.Age >= AgeGroup.Adult).ToList();
            var vacatedCount = vacatedEmployments.Count;
            for (var i = 0; i < vacatedCount; i++)
            {
                var (map, employment, lot) = vacatedEmployments.Dequeue();
                // Employments are filled only from adults in the remaining pool, or by generating
                // a new adult.
                Person p = adults.Count <= 0 ? Person.Create(map, Random, AgeGroup.Adult) : Random.GetRandomEntry(adults);
                employment.SetCurrentPerson(map, lot, p);
                adults.Remove(p);
                ProgramConfig.Logger.Info($"Adding {p.FullName} to lot employment {employment.Name} on lot {lot?.Name ?? "global"} in {map.Info.Name}");

                setProgress?.Invoke(0.5f + i / (float)vacatedCount * 0.5f);
            }
        }
    }

    public static RectangleF GetVisibleWorldArea(RectangleF cameraArea)
    {
        // Converts each screen corner to world space; in the last three deconstructions the first
        // name receives the world X and the second the world Y.
        var (x1, y1) = new Vector2(cameraArea.X, cameraArea.Y).ToWorldPos(); //   top left
        var (y2, x2) = new Vector2(cameraArea.Right, cameraArea.Bottom).ToWorldPos(); // bottom right
        var (y3, x3) = new Vector2(cameraArea.Right, cameraArea.Y).ToWorldPos(); //    top right
        var (y4, x4) = new Vector2(cameraArea.X, cameraArea.Bottom).ToWorldPos(); //  bottom left

        // Under east or west rotation the world extremes come from different corners than under
        // north or south, so each case builds the rectangle from its own pairs of converted
        // components.
        if (Options.Instance.CameraRotation is Direction2.Right or Direction2.Left)
            // if E/W
            // +---+
            // \\//
            // //\\ 
            // +---+
            return RectangleF.FromCorners(new Vector2(y3, y1), new Vector2(y4, x2));

        // if N/S
        // +---+
        // \\//
        // //\\
        // +---+
        return RectangleF.FromCorners(new Vector2(x1, x3), new Vector2(y2, x4));
    }
}

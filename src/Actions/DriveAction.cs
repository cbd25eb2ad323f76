/*
 * Drives a person over roads to a single goal tile. FindPath starts from a road within 3 tiles,
 * runs an A* search on a background task in which only in-bounds road tiles are passable, and
 * turns the tiles into a stack of positions offset to one side and trimmed at turns. When the path
 * is ready, the person is placed at its start. If no vehicle is involved yet, one is spawned and
 * the outfit is switched, after the current index is saved. Updates keep the vehicle on the
 * person, and completion removes it, restores the outfit and moves the person beside the road.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Coroutine;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Pathfinding;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

public class DriveAction : PathfindAction
{
    private static readonly AStar2 Pathfinder = new(null, false, 1, 10000);

    [DataMember]
    private int lastOutfit;

    private Direction2 startRotation;

    public DriveAction(ActionInfo info) : base(info)
    {
    }

    protected override async Task<Stack<(Vector2, float)>> FindPath(ICollection<(Point, int)> goals)
    {
        // No road within 3 tiles yields a null path. Single requires exactly one goal.
        var start = (Point?)this.Person.Map.GetClosestRoads(this.Person.Position.ToPoint(), 3).Cast<Point?>().FirstOrDefault();
        if (start is null) return null;

        var buffer = await Task.Run(() =>
        {
            var result = Pathfinder.FindPath(start.Value, goals.Single().Item1,
                (_, n) => this.Person.Map.IsInBounds(n) && this.Person.Map.IsRoad(n) ? 1 : float.PositiveInfinity);
            return result is null ? null : new List<Point>(result);
        });
        if (buffer is null) return null;

        var path = new Stack<(Vector2, float)>();
        var lastDir = Direction2.None;
        // The tiles are walked from the end back to the start, so the first tile ends up on top of
        // the stack. lastDir holds the direction of the following segment.
        for (var i = buffer.Count - 1; i >= 0; i--)
        {
            if (i > 0)
            {
                var dir = (buffer[i] - buffer[i - 1]).ToVector2().To90Direction();
                if (dir != lastDir)
                {
                    // On a clockwise change, up to two pushed points are dropped and two tiles are
                    // skipped, cutting the corner. On a counter-clockwise change, the direction is
                    // derived from lastDir instead.
                    if (dir.RotateCw() == lastDir)
                    {
                        for (var j = 0; j < 2 && path.Count > 0; j++)
                            path.Pop();
                        i -= 2;
                        if (i < 0) break;
                    }
                    else if (dir.RotateCcw() == lastDir)
                    {
                        dir = lastDir.RotateCw(true);
                    }

                    lastDir = dir;
                }
            }

            // Each point is shifted two tiles clockwise of the travel direction and centred with
            // half a tile.
            path.Push((((buffer[i] + lastDir.RotateCw().Offset().Multiply(2)).ToVector2() + Vector2.One/2), 0));
        }

        // The last direction processed belongs to the first segment. A diagonal is turned back
        // counter-clockwise by a half step.
        this.startRotation = lastDir.IsDiagonal() ? lastDir.RotateCcw(true) : lastDir;
        return path;
    }

    /// <summary>
    /// Without a vehicle, the speed is zero.
    /// </summary>
    protected override float GetSpeed() => this.Info.GetInvolvedObject<Vehicle>()?.GetSpeed() ?? 0;

    protected override void OnPathReady()
    {
        if (this.Path is not null && this.Path.TryPeek(out var entry))
        {
            this.Person.Position = entry.Item1;
            this.Person.Rotation = this.startRotation;
            if (this.Info.GetInvolvedObject<Vehicle>() is not {})
            {
                var type = Vehicle.VehicleType.EScooter;
                // Adults and older groups get a car; younger people get an e-scooter.
                if (this.Person.Age >= AgeGroup.Adult)
                {
                    type = Vehicle.VehicleType.Car;
                }

                var vehicle = new Vehicle(Guid.NewGuid(), this.Person.Map, this.Person.Position, 0, type)
                {
                    Rotation = this.Person.Rotation,
                    Driver = this.Person.Id,
                    Action = this.Id,
                };
                this.Person.Map.AddObject(vehicle);
                this.Info.AddAuxiliaryObject(vehicle);

                this.lastOutfit = this.Person.CurrentOutfitIndex;
                // The outfit change runs on a later update.
                CoroutineHandler.InvokeLater(CoroutineEvents.Update, () => this.Person.SetCurrentOutfit(ClothesIntention.Safety));
            }
        }
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        var vehicle = this.Info.GetInvolvedObject<Vehicle>();
        if (vehicle is not null)
        {
            vehicle.Position = this.Person.Position;
            vehicle.Rotation = this.Person.Rotation;

            switch (vehicle.Type)
            {
                case Vehicle.VehicleType.Car:
                    this.Person.WornLayers = (ClothesLayer)0;
                    break;
                case Vehicle.VehicleType.EScooter:
                    this.Person.CurrentPose = Pose.StandingArmsOut;
                    break;
            }
        }
    }

    public override CompletionType IsCompleted()
    {
        if (this.PathReady)
        {
            // Once the path is ready, a missing vehicle means failure. For example, a null path
            // never spawns one in OnPathReady.
            if (this.Info.GetInvolvedObject<Vehicle>() is null)
            {
                return CompletionType.Failed;
            }

            if (this.Path is null || this.Path.Count <= 0)
            {
                return CompletionType.Completed;
            }
        }
        
        return CompletionType.Active;
    }

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);
        this.Person.SetCurrentOutfit(this.lastOutfit);
        var vehicle = this.Info.GetInvolvedObject<Vehicle>();
        if (vehicle is not null)
        {
            this.Person.Map.RemoveObject(vehicle);
            // The person is placed at a roadside position near the nearest road to where the
            // vehicle stopped, if one exists.
            if (this.Person.Map.GetClosestRoads(vehicle.Position.ToPoint(), 3).Cast<Point?>().FirstOrDefault() is
                    { } start &&
                this.Person.Map.GetClosestRoadsidePosition(start, this.Person.Position) is { } pos)
            {
                this.Person.Position = pos.ToVector2() + Vector2.One / 2F;
            }
        }
    }
}

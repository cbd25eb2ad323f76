using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An abstract <see cref="Action"/> that requires a <see cref="Person"/> to walk to a specific location.
/// </summary>
public abstract class PathfindAction : Action
{
    /// <summary> The current path stack. </summary>
    /// <remarks>
    /// The first item in the <see cref="Stack{T}"/> is the first position to walk to in the current path
    /// You can check if the <see cref="Person"/> is ready, because this is <see langword="null"/> until the path has been calculated.
    /// </remarks>
    public Stack<(Vector2, float)> Path { get; private set; }

    /// <summary> Gets whether the path finding is ready, and the sim is walking the path. </summary>
    public bool PathReady { get; private set; }

    /// <summary> The sim's multiplier to how fast they walk. </summary>
    [DataMember]
    public float SpeedMultiplier = 1;

    /// <summary> Creates a new walk action. </summary>
    public PathfindAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public PathfindAction(ActionInfo info) : base(info)
    {
    }

    protected abstract Task<Stack<(Vector2, float)>> FindPath(ICollection<(Point, int)> goals);

    protected abstract float GetSpeed();

    protected virtual void OnPathReady()
    {
    }

    public override void Initialize()
    {
        // If the person is already within 0.25 of any goal location, the path is empty and the
        // action completes right away without pathfinding.
        if (this.Info.GetInvolvedLocations()
                 .Any(l => this.Person.Position.Equals(l.Item2, 0.25f)))
        {
            this.Path = [];
            this.PathReady = true;
        }
        else
        {
            this.FindPath();
        }
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        // FindPath runs asynchronously, so updates do nothing until it has finished.
        if (!this.PathReady || this.Path == null || this.Path.Count <= 0)
            return;

        var speed = this.GetSpeed() * this.SpeedMultiplier * speedMultiplier;

        var targetPos = this.GetNextPosition();

        // Several waypoints may be consumed in one update when speed covers them, which keeps fast
        // movement from overshooting.
        while (Vector2.DistanceSquared(this.Person.Position, targetPos.Item1) <= speed * speed &&
               this.Person.Floor.Equals(targetPos.Item2, speed))
        {
            this.Person.Position = targetPos.Item1;
            this.Person.Floor = targetPos.Item2;
            this.Path.Pop();

            if (this.Path.Count <= 0)
                return;

            targetPos = this.GetNextPosition();
        }

        // Direction is computed in 3D so moving between floors takes distance in the same way as
        // flat ground.
        var targetV3 = Vector3.Normalize(new Vector3(targetPos.Item1.X - this.Person.Position.X,
            targetPos.Item2 - this.Person.Floor, targetPos.Item1.Y - this.Person.Position.Y));
        var directionV2 = new Vector2(targetV3.X, targetV3.Z);
        this.Person.Position += directionV2 * speed;
        this.Person.Floor += targetV3.Y * speed;

        this.Person.Rotation = Direction2Helper.To90Direction(Vector2.Round(directionV2));

        if (this.Info.ActionSpot != null)
            this.Person.OccupyActionSpot(this.Info.GetActionObject<Furniture>(), this.Info.ActionSpot);
    }

    public override CompletionType IsCompleted()
    {
        if (this.PathReady)
        {
            // A null path after pathfinding finishes means no route was found.
            if (this.Path == null)
                return CompletionType.Failed;
            if (this.Path.Count <= 0)
                return CompletionType.Completed;
        }

        return CompletionType.Active;
    }

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);

        var mapObj = this.Info.GetActionObject<MapObject>();
        if (mapObj != null)
        {
            var dir = Direction2Helper.To90Direction(mapObj.Position - this.Person.Position);
            if (dir != Direction2.None)
                this.Person.Rotation = dir;
        }
    }

    public override bool Validate(Person person)
    {
        if (base.Validate(person))
        {
            // A loaded action that had already started recomputes its path, because the path
            // itself is not stored.
            if (this.ElapsedTime > TimeSpan.Zero)
                this.Initialize();
            return true;
        }

        return false;
    }

    private (Vector2, float) GetNextPosition()
    {
        // A child action with a single goal ends on the exact location instead of the tile-rounded
        // last waypoint; this does not apply to driving.
        if (this.Path.Count == 1 && this.Parent != null && this.Info.GetInvolvedLocations().Count() == 1 && this is not DriveAction
        )
            return (this.Info.ActionLocation, this.Info.ActionFloor);

        return this.Path.Peek();
    }

    private async void FindPath() {
        var path = await this.FindPath(this.Info.GetInvolvedLocations()
                                           .Select(l => (l.Item2.ToPoint(), l.Item3.Floor()))
                                           .ToList()
        );

        this.Path = path;
        // The first entry is the current tile, so it is dropped when more than one entry remains.
        if (this.Path != null && this.Path.Count > 1)
        {
            this.Path.Pop();
            this.OnPathReady();
        }

        this.PathReady = true;
    }
}

/*
 * Walks a person toward a target person through a GoHere walk run by an UnderlyingActionHandler. A
 * new walk is started whenever the old one is missing, finished or aimed far from the current free
 * spot. It succeeds once the walk is complete and the target is close enough to talk. It fails
 * without a target, after a time limit, when other actions run alongside, or when no free spot
 * exists.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using Newtonsoft.Json;
using TinyLife.Actions.Handlers;
using TinyLife.Goals;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An <see cref="Action"/> that requests a person to walk to another person.
/// </summary>
public class PathfindToPersonAction : Action
{
    /// <summary>
    /// The target is the involved person not marked as Self, or null.
    /// </summary>
    protected Person Target => this.Info.GetInvolvedObject<Person>(~ObjectCategory.Self);

    /// <summary>
    /// Holds the current walk and forwards update, validation, completion checks and completion to
    /// it.
    /// </summary>
    [DataMember]
    private readonly UnderlyingActionHandler underlyingWalk;

    /// <summary>
    /// Copied into each newly created walk, so changes apply from the next replanned walk onward.
    /// </summary>
    [DataMember]
    public float WalkSpeedMultiplier = 1f;
    [DataMember]
    public float DriveSpeedMultiplier = 1f;
    
    public PathfindToPersonAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.underlyingWalk = new UnderlyingActionHandler(this);
    }

    [JsonConstructor]
    public PathfindToPersonAction(ActionInfo info) : base(info)
    {
        this.underlyingWalk = new UnderlyingActionHandler(this);
    }

    protected virtual TimeSpan GetMaxPathfindTime()
    {
        // Fifteen in-game minutes if started automatically, otherwise sixty.
        return TimeSpan.FromMinutes(15) * (this.StartedAutomatically ? 1 : 4);
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        if (this.Target == null) return;

        // The existing walk is advanced before distance is checked.
        this.underlyingWalk.Update(time, passedInGame, speedMultiplier);

        if (this.Target.Map != this.Person.Map || !this.Target.IsCloseForTalking(this.Person.Position, this.Person.Floor))
        {
            // With any other current action running, the approach fails.
            if (this.Person.CurrentActions.Count > 1)
            {
                this.ForceResult = CompletionType.Failed;
                return;
            }

            var spot = this.Info.ToFreeActionSpot();
            if (spot == null)
            {
                this.ForceResult = CompletionType.Failed;
                return;
            }

            var action = this.underlyingWalk.Action;
            // A new walk starts when there is none, the old one finished, or all its locations lie
            // more than five tiles from the spot. A spot 6 tiles away gives 36 > 25, so the walk
            // is replaced.
            if (action == null ||
                action.IsCompleted() == CompletionType.Completed ||
                action.Info.GetInvolvedLocations().All(l => Vector2.DistanceSquared(spot.ActionLocation, l.Item2) > 25))
            {
                var walk = ActionType.GoHere.Construct<GoHereAction>(spot);
                walk.WalkSpeedMultiplier = WalkSpeedMultiplier;
                walk.DriveSpeedMultiplier = DriveSpeedMultiplier;
                this.underlyingWalk.InitializeExact(walk);
                
            }
        }
    }

    public override bool Validate(Person person)
    {
        return base.Validate(person) &&
               this.underlyingWalk.Validate(this, person);
    }

    public override CompletionType IsCompleted()
    {
        var res = base.IsCompleted();
        if (res != CompletionType.Active)
            return res;

        if (this.Target == null)
            return CompletionType.Failed;

        // ElapsedTime is compared against the limit, so a slow walk fails even if still moving.
        if (this.ElapsedTime > this.GetMaxPathfindTime())
            return CompletionType.Failed;

        var walk = this.underlyingWalk.IsCompleted();
        // Any non-completed walk state, including failure, is passed on unchanged.
        if (walk != CompletionType.Completed)
            return walk;

        // A finished walk with the target still out of range stays active, so the next Update
        // replaces the completed walk.
        if (!this.Target.IsCloseForTalking(this.Person.Position, this.Person.Floor))
            return CompletionType.Active;
        
        return CompletionType.Completed;
    }
    
    public override void OnCompleted(CompletionType type)
    {
        // Passes the completion type to the underlying walk.
        this.underlyingWalk.OnCompleted(type);
    }
}

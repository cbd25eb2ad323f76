/*
 * Walks the person to one of several candidate positions. It picks a random candidate, runs a
 * GoHere action for it through an UnderlyingActionHandler, and when that action ends without
 * completing, tries another candidate. The action fails once the list runs out. Validation,
 * completion and OnCompleted are all delegated to the handler as well.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Actions.Handlers;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

public class TryGoHereAction : Action
{
    [DataMember]
    public readonly List<(Point Pos, int Floor)> PositionsToTry;

    [DataMember]
    private readonly UnderlyingActionHandler underlying;

    public TryGoHereAction(ActionInfo info, List<(Point Pos, int Floor)> positionsToTry) : base(info)
    {
        this.PositionsToTry = positionsToTry;
        this.underlying = new UnderlyingActionHandler(this);
    }

    public override void Initialize()
    {
        // An empty list fails immediately.
        if (!this.TryRandomPoint())
            this.ForceResult = CompletionType.Failed;
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        this.underlying.Update(time, passedInGame, speedMultiplier);

        // Any underlying result other than Active or Completed triggers a retry with the next
        // random candidate.
        if (this.underlying.IsCompleted() is not (CompletionType.Active or CompletionType.Completed) && !this.TryRandomPoint())
            this.ForceResult = CompletionType.Failed;
    }

    public override bool Validate(Person person) => base.Validate(person) && this.underlying.Validate(this, person);

    public override CompletionType IsCompleted() => base.IsCompleted().AnyInactive(this.underlying.IsCompleted);

    public override void OnCompleted(CompletionType type) => this.underlying.OnCompleted(type);

    /// <summary>
    /// Returns false only when no candidates remain. Otherwise it starts a new GoHere for a random
    /// position and returns true.
    /// </summary>
    private bool TryRandomPoint()
    {
        if (this.PositionsToTry.Count > 0)
        {
            // Picked positions are removed, so the same spot is not tried again.
            var pos = Random.GetRandomEntry(this.PositionsToTry);
            this.PositionsToTry.Remove(pos);
            var info = ActionInfo.FromLocation(this.Person, this.Info.GoalMap, pos.Pos, pos.Floor);
            this.underlying.Initialize<Action>(ActionType.GoHere, info, true);
            return true;
        }
        return false;
    }
}

/*
 * Restores the Toilet need at rate 80 until it is full and can run alongside any other action.
 * Once fully in progress, it cannot be canceled and marks the diaper dirty when it ends.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class UseDiaperAction : Action
{
    public UseDiaperAction(ActionType type, ActionInfo info) : base(type, info) { }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        this.Person.RestoreNeed(NeedType.Toilet, 80, this.Info, speedMultiplier);
    }

    public override CompletionType IsCompleted() => this.CompleteIfNeedFull(NeedType.Toilet);

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);

        if (this.FullyInProgress)
            this.Person.DiaperDirty = true;
    }

    /// <summary>
    /// Cancelling is allowed only before the action is fully in progress.
    /// </summary>
    public override bool CanCancel(Action cancelSource) => !this.FullyInProgress;

    public override bool CanMultitask(Action other) => true;
}

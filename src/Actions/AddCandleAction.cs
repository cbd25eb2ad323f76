/*
 * Moves to the action location, works there for one in-game minute, then puts a candle on the
 * food. The working pose is set on every update after the walk. HasCandle is set only when the
 * action finishes normally and its action object is Food.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class AddCandleAction(ActionType type, ActionInfo info) : MultiAction(type, info)
{
    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() => CompleteIfTimeUp(TimeSpan.FromMinutes(1));

    protected override void AndThenOnCompleted(CompletionType type) {
        if (type == CompletionType.Completed && this.Info.GetActionObject<Food>() is { } f) {
            f.HasCandle = true;
        }
    }
}

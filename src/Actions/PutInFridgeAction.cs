/*
 * Picks up food and carries it to a fridge, then works there for two minutes. On completion it
 * moves the held food out of its current place and into the fridge's item list.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for putting food in the fridge
/// </summary>
internal class PutInFridgeAction : MultiAction {

    public PutInFridgeAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions() {
        // The destination must be a Fridge and the picked-up item must be Food.
        return PickUpAndGoTo(this.Info, i => i is Fridge, o => o is Food, false);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(2), true);
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        // Interrupted runs leave the food in the person's hands.
        if (type != CompletionType.Completed)
            return;

        var food = this.Person.GetHeldObject<Food>();
        var fridge = this.Info.GetInvolvedObject<Fridge>();

        if (food != null && fridge != null) {
            // Unlinks the food from its current place before the fridge list takes it.
            food.RemoveAndUnlink();
            fridge.Items.Add(food);
        }
    }
}

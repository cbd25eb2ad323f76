/*
 * Moves to the food, works on it with a slowed animation, then raises its quality by one. The
 * first actions walk the person to a small object. Each update keeps the working pose, and the
 * action finishes after five in-game minutes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class AddALittleSomethingAction(ActionType type, ActionInfo info) : MultiAction(type, info)
{
    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation(ObjectCategory.SmallObject);

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
        this.Person.AnimationSpeed = 0.75f;
    }

    protected override CompletionType AndThenIsCompleted() => CompleteIfTimeUp(TimeSpan.FromMinutes(5), true, SkillType.Cooking);

    protected override void AndThenOnCompleted(CompletionType type) {
        // Only a finished action on Food whose Quality has a value changes anything; a null
        // Quality is left alone. For example, Quality 2 becomes 3, and the food is flagged with
        // "AddedALittleSomething".
        if (type == CompletionType.Completed && this.Info.GetActionObject<Food>() is {Quality: { } q} f) {
            f.Quality = q + 1;
            f.SetData("AddedALittleSomething", true);
        }
    }
}

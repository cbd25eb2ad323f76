/*
 * Moves to the action location, looks for three in-game minutes, then feels inspired. The
 * InspiredByPride emotion is added only on normal completion, with strength 2 for thirty minutes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;

namespace TinyLife.Actions;

internal class AdmireLgbtFlagAction : MultiAction
{
    public AdmireLgbtFlagAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation();

    protected override CompletionType AndThenIsCompleted() => CompleteIfTimeUp(TimeSpan.FromMinutes(3));

    protected override void AndThenOnCompleted(CompletionType type) {
        if (type == CompletionType.Completed)
            this.Person.AddEmotion(EmotionModifier.InspiredByPride, 2, TimeSpan.FromMinutes(30), this.Type);
    }
}

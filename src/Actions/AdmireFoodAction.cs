/*
 * Moves to a small object, stands there for five in-game minutes, then feels admiration. The
 * AdmiredFood emotion is added only on normal completion, with strength 3 for one hour.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class AdmireFoodAction(ActionType type, ActionInfo info) : MultiAction(type, info)
{
    protected override IEnumerable<Action> CreateFirstActions() => GoToActionLocation(ObjectCategory.SmallObject);

    protected override CompletionType AndThenIsCompleted() =>
        this.CompleteIfTimeUp(TimeSpan.FromMinutes(5));

    protected override void AndThenOnCompleted(CompletionType type) {
        if (type == CompletionType.Completed)
            this.Person.AddEmotion(EmotionModifier.AdmiredFood, 3, TimeSpan.FromHours(1), this.Type);
    }
}

/*
 * Quits a job through a twenty-minute phone call instead of a computer session. On completion it
 * hands off to the same confirmation prompt helper used by the computer variant.
 */
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using MLEM.Extensions;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace TinyLife.Actions;

/// <summary>
/// An action for quitting a job, by calling your boss on the phone
/// </summary>
internal class QuitJobPhoneAction : BehaviorAction<PhoneBehavior> {

    public QuitJobPhoneAction(ActionType type, ActionInfo info) : base(type, info) {
        this.Behavior = new PhoneBehavior(this, true, "Call");
    }

    protected override CompletionType AndThenIsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(20), true);
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        // Only a normally completed call leads to the prompt.
        if (type == CompletionType.Completed)
            QuitJobAction.QuitJob(this);
    }

}

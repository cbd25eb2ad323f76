/*
 * Defines a plain practice session. The programming base supplies skill gain 10, the need
 * restoring and the discomfort cancel, and this class only adds a 45-minute time limit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for practice programming
/// </summary>
internal class PracticeProgrammingAction : ProgrammingAction {

    public PracticeProgrammingAction(ActionType type, ActionInfo info) : base(type, info, 10) { }

    protected override CompletionType AndThenIsCompleted() {
        // The timer is evaluated only while the inherited discomfort check leaves the action
        // active.
        return base.AndThenIsCompleted().AnyInactive(() =>
            this.CompleteIfTimeUp(TimeSpan.FromMinutes(45), false, null, 0.1f, true));
    }

}

/*
 * Runs a thirty-minute programming research session that gains skill at rate 15 through the base.
 * On completion it has a 75% chance to give a positive emotion.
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
/// An action for researching programming patterns at a computer
/// </summary>
internal class ResearchProgrammingPatternsAction : ProgrammingAction {

    public ResearchProgrammingPatternsAction(ActionType type, ActionInfo info) : base(type, info, 15) { }

    protected override CompletionType AndThenIsCompleted() {
        // The timer is evaluated only while the inherited discomfort check leaves the action
        // active.
        return base.AndThenIsCompleted().AnyInactive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), true));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        // NextSingle returns values in [0, 1), so <= .75 passes about three times in four.
        if (type == CompletionType.Completed && Random.NextSingle() <= .75f)
            this.Person.AddEmotion(EmotionModifier.UsefulProgrammingResearch, 5, TimeSpan.FromHours(2), this.Type);
    }
}

/*
 * Runs a computer session that trains Reasoning each update and lasts 45 in-game minutes, with
 * Reasoning passed to CompleteIfTimeUp.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ResearchBusinessPlansAction : BehaviorAction<ComputerBehavior>
{
    public ResearchBusinessPlansAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new ComputerBehavior(this, "Text");
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.GainSkill(SkillType.Reasoning, 30, this.Info, speedMultiplier);
    }

    /// <summary>
    /// AnyInactive combines the timer with an emotional check, so becoming uncomfortable can end
    /// the session before the time is up.
    /// </summary>
    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(45), true, SkillType.Reasoning).AnyInactive(this.CancelIfEmotional(EmotionType.Uncomfortable));
}

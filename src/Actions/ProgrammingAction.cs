/*
 * Base for computer programming actions. It sets up a computer behavior, and each update grants
 * programming skill at the subclass's rate and restores entertainment at a fixed rate. Its
 * completion check only cancels on discomfort, so subclasses add their own end conditions.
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
/// A default class for everything related to programming, at a computer
/// </summary>
internal abstract class ProgrammingAction : BehaviorAction<ComputerBehavior> {

    /// <summary>
    /// Skill gain per update, fixed by each subclass constructor, for example 20 for hacking.
    /// </summary>
    private readonly int skillGain;

    public ProgrammingAction(ActionType type, ActionInfo info, int skillGain) : base(type, info) {
        this.skillGain = skillGain;
        this.Behavior = new ComputerBehavior(this, "Text");
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.GainSkill(SkillType.Programming, this.skillGain, this.Info, speedMultiplier);
        this.Person.RestoreNeed(NeedType.Entertainment, 20f, this.Info, SkillType.Programming, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted() {
        // Only cancellation comes from here; subclasses chain their own checks with AnyInactive.
        return this.CancelIfEmotional(EmotionType.Uncomfortable);
    }

}

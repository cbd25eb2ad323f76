/*
 * Walks to the action location and practices jokes by speaking alone. Each update trains Humor and
 * restores Entertainment, with the Humor skill passed to the restore call. The action runs until
 * the 20 minute time-up check passes.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Action that lets a person practice their jokes.
/// </summary>
class PracticeJokesAction : MultiAction
{
    public PracticeJokesAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => this.GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.GainSkill(SkillType.Humor, 50, this.Info, speedMultiplier);
        this.Person.RestoreNeed(NeedType.Entertainment, 10, this.Info, SkillType.Humor, speedMultiplier);
        this.SpeakAlone(time, speedMultiplier, EmoteCategory.General, SpeakStyle.Childish | SpeakStyle.Confident | SpeakStyle.Excited | SpeakStyle.Thinking);
    }

    /// <summary>
    /// Uses the same time-up arguments as PracticeSpeechAction, unlike the plain 45 minute check in
    /// PracticeSalesPitchAction.
    /// </summary>
    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(20), false, null, .1f, true);
}

/*
 * Walks to the action location, then each update trains Charisma at rate 40 while the person
 * speaks alone in affirmative, confident, neutral or questioning styles. The action completes
 * after 45 minutes.
 */
using System;
using System.Collections.Generic;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Action that lets somebody practice their sales pitch.
/// </summary>
class PracticeSalesPitchAction : MultiAction
{
    public PracticeSalesPitchAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => this.GoToActionLocation();

    protected override void AndThenUpdate(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.GainSkill(SkillType.Charisma, 40, this.Info, speedMultiplier);
        this.SpeakAlone(time, speedMultiplier, EmoteCategory.General, SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Neutral | SpeakStyle.Questioning);
    }

    /// <summary>
    /// Twice as long as speech practice, with a lower Charisma rate of 40 against 50.
    /// </summary>
    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(45));
}

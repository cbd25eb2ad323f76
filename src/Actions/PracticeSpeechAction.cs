/*
 * Walks to the action location and rehearses a speech by speaking alone, drawing emotes from the
 * General and Travel categories and training Charisma at rate 50 each update.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

/// <summary>
/// Action that lets a person practice their speech.
/// </summary>
class PracticeSpeechAction : MultiAction
{
    public PracticeSpeechAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override IEnumerable<Action> CreateFirstActions()
        => this.GoToActionLocation();

    protected override void AndThenUpdate(GameTime time, System.TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.GainSkill(SkillType.Charisma, 50, this.Info, speedMultiplier);
        this.SpeakAlone(time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel,
                        SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Neutral | SpeakStyle.Questioning | SpeakStyle.Thinking);
    }

    /// <summary>
    /// Ends after 20 minutes, passing the same extra time-up arguments as PracticeJokesAction.
    /// </summary>
    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(System.TimeSpan.FromMinutes(20), false, null, .1f, true);
}

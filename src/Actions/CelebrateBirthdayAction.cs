/*
 * Guest side of a birthday. The guest walks to the birthday person, speaks excitedly while there,
 * and takes a working pose on even in-game minutes. It keeps going while the birthday person's
 * CurrentAgeDays is above zero and fails if that person is missing.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CelebrateBirthdayAction : MultiAction
{
    /// <summary>
    /// In-game time since the celebration started, used only to alternate the pose.
    /// </summary>
    private TimeSpan danceTime;

    public CelebrateBirthdayAction(ActionType type, ActionInfo info) : base(type, info) { }

    protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation(ObjectCategory.People);

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.SpeakAlone(time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel, SpeakStyle.Excited | SpeakStyle.Happy, int.MaxValue, 1, 3, -0.5F, 1);
        
        this.danceTime += passedInGame;
        // This uses the Minutes component. For example, at 2 minutes the working pose is set; at 3
        // minutes it is left unchanged.
        if (this.danceTime.Minutes % 2 == 0)
        {
            this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
            this.Person.AnimationSpeed = 0.75F;
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        if (this.Info.GetActionObject<Person>() is not {} birthday)
            return CompletionType.Failed;
        
        if (birthday.CurrentAgeDays > 0)
            return CompletionType.Active;

        return CompletionType.Completed;
    }
}

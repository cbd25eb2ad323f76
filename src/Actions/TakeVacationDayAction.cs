/*
 * Takes a vacation day on a computer over five minutes. The shared TakeVacationDay helper does the
 * work and is also used by the phone variant.
 */
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakeVacationDayAction : BehaviorAction<ComputerBehavior>
{
    public TakeVacationDayAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new(this, "Text");
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5), true);

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed)
        {
            TakeVacationDay(this.Person, this.Type);
        }
    }

    /// <summary>
    /// Each job that has vacation days left and is not already on vacation starts a one-day
    /// vacation, spends one day, and adds an emotion. Example: with 3 days available, the
    /// notification shows 2, because it is sent after the decrement.
    /// </summary>
    public static void TakeVacationDay(Person person, IEmotionSource source)
    {
        foreach (var job in person.Jobs)
        {
            if (job.VacationDaysAvailable > 0 && job.DaysOnVacation <= 0)
            {
                job.StartVacation(1, 1);
                job.VacationDaysAvailable -= 1;
                person.AddEmotion(EmotionModifier.OnVacation, 3, TimeSpan.FromHours(8), source);

                if (person.IsCurrentHousehold)
                    Notifications.Add("Job", Localization.Get(LnCategory.Ui, "StartedVacation", person.FirstName, job.Type.GetDisplayName(), job.VacationDaysAvailable), NotifType.Info);
            }
        }
    }
}

/*
 * Requests parental leave on a computer over five minutes. If it completes and the person had a
 * child within the last seven days, every job not already on vacation starts a one-day leave, adds
 * an emotion and, for the current household, posts a notification.
 */
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakeParentalLeaveAction : BehaviorAction<ComputerBehavior>
{
    public TakeParentalLeaveAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new(this, "Text");
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5), true);

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed && CanTake(this.Person))
        {
            foreach (var job in this.Person.Jobs)
            {
                // Jobs that are already on vacation are skipped.
                if (job.DaysOnVacation <= 0)
                {
                    job.StartVacation(1, 0.5f);
                    this.Person.AddEmotion(EmotionModifier.ParentalLeave, 3, TimeSpan.FromHours(8), this.Type);

                    if (this.Person.IsCurrentHousehold)
                        Notifications.Add("Job", Localization.Get(LnCategory.Ui, "StartedParentalLeave", this.Person.FirstName, job.Type.GetDisplayName()), NotifType.Info);
                }
            }
        }
    }

    /// <summary>
    /// Example: a child born three days ago gives true; eight days ago, or no such memory at all,
    /// gives false.
    /// </summary>
    public static bool CanTake(Person person)
    {
        var time = person.GetTimeSinceMemory<Memory>(MemoryType.HadChild);
        return time is { } resultTime && resultTime <= TimeSpan.FromDays(7);
    }
}

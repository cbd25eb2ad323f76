/*
 * Takes a vacation day through a ten-minute phone call. On completion it delegates to
 * TakeVacationDayAction.TakeVacationDay.
 */
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class TakeVacationDayPhoneAction : BehaviorAction<PhoneBehavior>
{
    public TakeVacationDayPhoneAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new(this, true, "Call");
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10), true);

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed)
        {
            TakeVacationDayAction.TakeVacationDay(this.Person, this.Type);
        }
    }
}

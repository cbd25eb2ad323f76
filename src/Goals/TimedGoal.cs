using System;
using System.Runtime.Serialization;
using TinyLife.Utilities;

namespace TinyLife.Goals;

public class TimedGoal : AutoTriggerGoal<TimeSpan>
{
    [DataMember] private TimeSpan time;

    public TimedGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
        // the only case where info might be null is when this instance is constructed when deserializing, meaning the json will override this anyways
        if (info != null && info.GoalTime <= TimeSpan.Zero)
            throw new ArgumentException("Cannot use configuration " + info.Name + " for timed goal since it has no goal time");
    }

    public override float GetProgress()
    {
        // Goes above 1 once more time than needed has passed.
        return (float) (this.time / this.Info.GoalTime);
    }

    public override void Reset()
    {
        this.time = TimeSpan.Zero;
    }

    public override string GetDisplayedProgress()
    {
        TimeSpan remaining = this.Info.GoalTime - this.time;
        // Once no time remains, a check icon is shown in place of a countdown.
        return remaining > TimeSpan.Zero ? Localization.Get(LnCategory.Ui, "TimeRemaining", remaining.ToSimpleLocalizedString()) : "<i check>";
    }

    public override void Trigger(TimeSpan value)
    {
        this.time += value;
    }
}

/*
 * Connects untyped trigger calls to typed goals. The base class requires the trigger to be in the
 * info's list and the object to pass its condition. The generic class also requires the value to
 * be a T, then casts it to T for Trigger.
 */
using System.Linq;

namespace TinyLife.Goals;

public abstract class AutoTriggerGoal : Goal<AutoGoalInfo>
{
    protected AutoTriggerGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
    }

    public abstract void Trigger(object value);

    public virtual bool CanTrigger(object obj, GoalTrigger trigger, object value)
    {
        return this.Info.Triggers.Contains(trigger) && this.Info.Condition(obj);
    }
}

public abstract class AutoTriggerGoal<T> : AutoTriggerGoal
{
    protected AutoTriggerGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
    }

    public abstract void Trigger(T value);

    /// <summary>
    /// This cast depends on CanTrigger having confirmed that the value is a T.
    /// </summary>
    public sealed override void Trigger(object value)
    {
        this.Trigger((T)value);
    }

    public override bool CanTrigger(object obj, GoalTrigger trigger, object value)
    {
        return base.CanTrigger(obj, trigger, value) && value is T;
    }
}

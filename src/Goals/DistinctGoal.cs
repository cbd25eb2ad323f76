/*
 * Counts distinct item names. Each triggered value is turned into a string by the info's name
 * selector and added to a set, so repeats add no progress. The target is the size of the item list
 * when there is one, otherwise the goal amount truncated to int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace TinyLife.Goals;

public class DistinctGoal<T> : AutoTriggerGoal<T>
{
    [DataMember]
    private readonly HashSet<string> objects = new();

    public DistinctGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
        if (info != null && this.GoalItemAmount <= 0)
        {
            throw new ArgumentException($"Cannot use configuration {info.Name} for distinct goal since it has no goal item amount");
        }
    }

    /// <summary>
    /// With a list of 5 items the target is 5, whatever GoalAmount holds.
    /// </summary>
    private int GoalItemAmount => this.Info.GoalItems?.Count ?? (int)this.Info.GoalAmount;

    public override float GetProgress()
    {
        return (float)this.objects.Count / this.GoalItemAmount;
    }

    public override void Reset()
    {
        this.objects.Clear();
    }

    public override string GetDisplayedProgress()
    {
        return $"{this.objects.Count} / {this.GoalItemAmount}";
    }

    public override bool Validate(GoalSet set)
    {
        if (!base.Validate(set))
        {
            return false;
        }

        if (this.Info.GoalItems != null)
        {
            // After the base check rebinds Info, saved names that are no longer in the list are
            // dropped. This keeps the count from exceeding the target.
            this.objects.IntersectWith(this.Info.GoalItems);
        }

        return true;
    }

    public override void Trigger(T value)
    {
        var str = this.Info.GoalItemNameSelector(value);
        // Names outside a fixed list are ignored.
        if (this.Info.GoalItems != null && !this.Info.GoalItems.Contains(str))
        {
            return;
        }

        this.objects.Add(str);
    }

    public override bool CanTrigger(object obj, GoalTrigger trigger, object value)
    {
        // The selector returns null for values that are not a T, and such triggers are refused.
        return base.CanTrigger(obj, trigger, value) && this.Info.GoalItemNameSelector(value) != null;
    }
}

[Obsolete("Legacy compat for new generic DistinctGoal")]
internal class DistinctGoal : DistinctGoal<object>
{
    public DistinctGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
    }
}

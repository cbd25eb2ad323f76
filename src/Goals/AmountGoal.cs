/*
 * Adds each triggered float value to a stored sum. Progress is that sum divided by the goal
 * amount, so 30 of 100 gives 0.3 and displays "30 / 100".
 */
using System;
using System.Runtime.Serialization;

namespace TinyLife.Goals;

public class AmountGoal : AutoTriggerGoal<float>
{
    [DataMember]
    private float amount;

    public AmountGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
        // A zero or negative goal amount is rejected because GetProgress divides by it.
        if (info != null && info.GoalAmount <= 0)
        {
            throw new ArgumentException($"Cannot use configuration {info.Name} for amount goal since it has no goal amount");
        }
    }

    public override float GetProgress()
    {
        return this.amount / this.Info.GoalAmount;
    }

    public override void Reset()
    {
        this.amount = 0;
    }

    public override string GetDisplayedProgress()
    {
        return $"{MathF.Round(this.amount, 2)} / {MathF.Round(this.Info.GoalAmount, 2)}";
    }

    public override void Trigger(float value)
    {
        this.amount += value;
    }
}

/*
 * Stores a single flag that each trigger overwrites, so a later false value clears an earlier
 * success. Progress is 1 or 0, displayed as a check or x icon tag.
 */
using System.Runtime.Serialization;

namespace TinyLife.Goals;

public class ConditionedGoal : AutoTriggerGoal<bool>
{
    [DataMember]
    private bool achieved;

    public ConditionedGoal(GoalSet set, AutoGoalInfo info) : base(set, info)
    {
    }

    public override float GetProgress()
    {
        return this.achieved ? 1 : 0;
    }

    public override void Reset()
    {
        this.achieved = false;
    }

    public override string GetDisplayedProgress()
    {
        return "<i " + (this.achieved ? "check" : "x") + ">";
    }

    public override void Trigger(bool value)
    {
        this.achieved = value;
    }
}

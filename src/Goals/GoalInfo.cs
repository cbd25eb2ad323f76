using System;
using MLEM.Misc;

namespace TinyLife.Goals;

/// <summary>
///     Class containing the static information for a specific goal.
///     More specific data is stored in the classes that extend this one, like <see cref="AutoGoalInfo" />.
/// </summary>
public class GoalInfo : GenericDataHolder
{
    public readonly string Name;
    /// <summary>
    /// Factory that creates the runtime goal for this info, letting each info choose its goal
    /// class.
    /// </summary>
    private readonly Func<GoalSet, GoalInfo, Goal> constructor;

    public GoalInfo(string name, Func<GoalSet, GoalInfo, Goal> constructor)
    {
        this.Name = name;
        this.constructor = constructor;
    }

    public virtual Goal Construct(GoalSet set)
    {
        return this.constructor(set, this);
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using MLEM.Data;
using MLEM.Data.Json;
using MLEM.Misc;

namespace TinyLife.Goals;

/// <summary>
///     A <see cref="GoalSetInfo" /> is a static definition of a set of goals and a goal info is a static definition of a
///     single, specific goal.
///     An <see cref="GoalSet" /> is an instance of a <see cref="GoalSetInfo"/> configuration, with each goal being an instance
///     itself.
///     A <see cref="Goal" /> is linked to it's respective <see cref="GoalSet"/>, but also holds a reference directly to it's goal info,
///     where the <see cref="GoalSet" /> only has the config, to save on memory space.
///     One instance of a <see cref="GoalSetInfo" /> and thus of a <see cref="GoalSet" /> is often used multiple times,
///     for example by level and relationship goals.
/// </summary>
public class GoalSetInfo : GenericDataHolder
{
    public readonly Dictionary<string, GoalInfo> Configurations;

    public GoalSetInfo(params GoalInfo[] configurations)
    {
        // Keyed by goal name; ToDictionary throws if two configurations share a name.
        this.Configurations = configurations.ToDictionary(c => c.Name);
    }

    public GoalSet Construct()
    {
        return new(this);
    }
}

/// <summary>
///     A goal info whose goal is updated automatically whenever one of its <see cref="Triggers" /> fires for an object
///     that matches its <see cref="Condition" />.
/// </summary>
public class AutoGoalInfo : GoalInfo
{
    /// <summary>
    /// Already wrapped to accept any object: returns false for objects of the wrong type, true if
    /// no condition was given.
    /// </summary>
    public readonly Func<object, bool> Condition;

    /// <summary>
    ///     What triggers this goal, like <see cref="GoalTrigger.FurnitureCreated" />. This is important to avoid unnecessary updating, since
    ///     without this, all existing goals would be updated every time any trigger fires.
    /// </summary>
    public readonly GoalTrigger[] Triggers;

    /// <summary>
    /// Adapts the typed constructor to the base signature by casting the info back to AutoGoalInfo.
    /// </summary>
    protected AutoGoalInfo(string name, GoalTrigger[] triggers, Func<object, bool> condition, Func<GoalSet, AutoGoalInfo, Goal> constructor) : base(name, (s, i) => constructor(s, (AutoGoalInfo)i))
    {
        this.Condition = condition;

        this.Triggers = triggers;
        // A goal with no triggers could never progress, so it is rejected.
        if (triggers.Length <= 0)
        {
            throw new ArgumentException($"Auto goal info {name} has no triggers");
        }
    }

    internal TimeSpan GoalTime { get; private init; }
    internal float GoalAmount { get; private init; }
    internal ISet<string> GoalItems { get; private init; }
    internal Func<object, string> GoalItemNameSelector { get; private init; }

    public static AutoGoalInfo Timed<T>(string name, TimeSpan goalTime, Func<T, bool> condition = null, params GoalTrigger[] triggers)
    {
        // Fails at definition time if a trigger cannot supply objects of type T.
        EnsureCompatible<T>(triggers);

        return new(name, triggers, ConvertCondition(condition), (s, i) => new TimedGoal(s, i))
        {
            GoalTime = goalTime
        };
    }

    public static AutoGoalInfo Amount<T>(string name, float goalAmount, Func<T, bool> condition = null, params GoalTrigger[] triggers)
    {
        EnsureCompatible<T>(triggers);

        return new(name, triggers, ConvertCondition(condition), (s, i) => new AmountGoal(s, i))
        {
            GoalAmount = goalAmount
        };
    }

    public static AutoGoalInfo Distinct<T>(string name, int goalItemAmount, Func<T, string> goalItemNameSelector,
        Func<T, bool> condition = null, params GoalTrigger[] triggers)
    {
        EnsureCompatible<T>(triggers);

        return new(name, triggers, ConvertCondition(condition), (s, i) => new DistinctGoal<T>(s, i))
        {
            GoalAmount = goalItemAmount, GoalItemNameSelector = o => o is T t ? goalItemNameSelector(t) : null
        };
    }

    public static AutoGoalInfo Distinct<T>(string name, IEnumerable<string> goalItems, Func<T, string> goalItemNameSelector,
        Func<T, bool> condition = null, params GoalTrigger[] triggers)
    {
        EnsureCompatible<T>(triggers);

        return new(name, triggers, ConvertCondition(condition), (s, i) => new DistinctGoal<T>(s, i))
        {
            GoalItems = goalItems.ToHashSet(), GoalItemNameSelector = o => o is T t ? goalItemNameSelector(t) : null
        };
    }

    public static AutoGoalInfo Conditioned<T>(string name, Func<T, bool> condition = null, params GoalTrigger[] triggers)
    {
        EnsureCompatible<T>(triggers);

        return new(name, triggers, ConvertCondition(condition), (s, i) => new ConditionedGoal(s, i));
    }

    private static Func<object, bool> ConvertCondition<T>(Func<T, bool> condition)
    {
        // Type check comes first, so the typed condition only ever sees objects of type T.
        return o => o is T t && (condition == null || condition(t));
    }

    private static void EnsureCompatible<T>(GoalTrigger[] triggers)
    {
        foreach (GoalTrigger trigger in triggers)
        {
            if (trigger.IsObjectCompatible(typeof(T)))
            {
                continue;
            }

            throw new ArgumentException($"Trigger {trigger.Name} does not support object type {typeof(T)}", nameof(triggers));
        }
    }
}

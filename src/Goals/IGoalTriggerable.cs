/*
 * Lets goal holders receive triggers through static helpers. These check the object and every
 * value against the trigger, then call the protected TryTrigger once per value.
 */
using System;
using System.Collections.Generic;

namespace TinyLife.Goals;

public interface IGoalTriggerable
{
    protected bool TryTrigger(object obj, GoalTrigger trigger, object value);

    public static bool Trigger(IGoalTriggerable set, object obj, GoalTrigger trigger, params object[] values)
	{
		if (values.Length == 0)
			throw new ArgumentException("No values", nameof(values));
		if (!trigger.IsObjectCompatible(obj.GetType()))
			throw new ArgumentException($"Trigger {trigger.Name} does not support object type {obj.GetType()}", nameof(trigger));
		var any = false;
		foreach (var value in values)
		{
			// A value of an unsupported type throws only after earlier values were already passed
			// to TryTrigger.
			if (!trigger.IsValueCompatible(value.GetType()))
				throw new ArgumentException($"Trigger {trigger.Name} does not support value type {value.GetType()}", nameof(values));
			any |= set.TryTrigger(obj, trigger, value);
		}

		return any;
	}

    public static bool Trigger(IEnumerable<IGoalTriggerable> sets, object obj, GoalTrigger trigger,
		params object[] values)
	{
		var any = false;
		foreach (var set in sets)
			any |= IGoalTriggerable.Trigger(set, obj, trigger, values);

		return any;
	}
}

/*
 * Defines the named kinds of events that can advance goals. Each kind lists the object types
 * allowed to raise it and the value types it may carry. The constructor derives those value types
 * from goal types. Equality and hashing use only Name, so two instances with the same name count
 * as the same trigger.
 */
using System;
using System.Linq;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Goals;

public class GoalTrigger : IEquatable<GoalTrigger>
{
	public static readonly GoalTrigger PersonUpdate = new(nameof(PersonUpdate), new[] {typeof(Person)}, new[] {typeof(TimedGoal), typeof(ConditionedGoal)});
	public static readonly GoalTrigger FurnitureCreated = new(nameof(FurnitureCreated), new[] {typeof(Furniture)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<Furniture>), typeof(AmountGoal)});
	public static readonly GoalTrigger ActionCompleted = new(nameof(ActionCompleted), new[] {typeof(Action)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<Action>), typeof(AmountGoal)});
	public static readonly GoalTrigger ActionEnded = new(nameof(ActionEnded), new[] {typeof(Action)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<Action>), typeof(AmountGoal)});
	public static readonly GoalTrigger ActionUpdate = new(nameof(ActionUpdate), new[] {typeof(Action)}, new[] {typeof(TimedGoal)});
	public static readonly GoalTrigger EarnMoney = new(nameof(EarnMoney), new[] {typeof(Project), typeof(Furniture), typeof(Action), typeof(Job)}, new[] {typeof(ConditionedGoal), typeof(AmountGoal)});
	public static readonly GoalTrigger EmotionGained = new(nameof(EmotionGained), new[] {typeof(EmotionModifier.Instance)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<EmotionModifier.Instance>), typeof(AmountGoal)});
	public static readonly GoalTrigger EmotionLost = new(nameof(EmotionLost), new[] {typeof(EmotionModifier.Instance)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<EmotionModifier.Instance>), typeof(AmountGoal)});
	/// <summary>
	/// Its Name is "FoodConsumed", not the field name, so comparisons by name use that string.
	/// </summary>
	public static readonly GoalTrigger FoodEaten = new("FoodConsumed", new[] {typeof(FoodTypedItem)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<FoodTypedItem>), typeof(AmountGoal)});
	public static readonly GoalTrigger ProjectCompleted = new(nameof(ProjectCompleted), new[] {typeof(Project)}, new[] {typeof(ConditionedGoal), typeof(DistinctGoal<Project>), typeof(AmountGoal)});
	
	public readonly string Name;
	public readonly Type[] ValidObjects;
	public readonly Type[] ValidValues;

	public GoalTrigger(string name, Type[] validObjects, Type[] validGoals)
	{
		this.Name = name;
		this.ValidObjects = validObjects;
		// Each goal type becomes the value type it accepts. For an AutoTriggerGoal subclass the
		// base chain is walked to the first type with a generic argument, so
		// DistinctGoal<Furniture> yields Furniture. A subclass with no generic type on its chain
		// ends as AutoTriggerGoal itself, and any other type is kept as it is.
		this.ValidValues = Array.ConvertAll(validGoals, t => {
			// if valid goal is an AutoTriggerGoal, look for the goal type parameters
			if (t.IsSubclassOf(typeof(AutoTriggerGoal)))
				do
				{
					// SingleOrDefault throws if a type in the chain has more than one generic
					// argument.
					if (t.GenericTypeArguments.SingleOrDefault() is { } triggerType)
						return triggerType;
					t = t.BaseType;
				} while (t != typeof(AutoTriggerGoal));
			return t;
		});
	}

	public bool IsObjectCompatible(Type objType)
	{
		foreach (var type in this.ValidObjects)
		{
			// The check runs in both directions, so a base or a derived type of any listed type is
			// accepted.
			if (type.IsAssignableFrom(objType) || objType.IsAssignableFrom(type))
				return true;
		}
		return false;
	}

	public bool IsValueCompatible(Type valueType)
	{
		foreach (var type in this.ValidValues)
		{
			if (type.IsAssignableFrom(valueType) || valueType.IsAssignableFrom(type))
				return true;
		}
		return false;
	}

	public bool Equals(GoalTrigger other) => this.Name == other?.Name;
	public override bool Equals(object obj) => obj is GoalTrigger other && this.Equals(other);
	public override int GetHashCode() => this.Name?.GetHashCode() ?? 0;
}

/*
 * Builds a named collection of goals from a GoalSetInfo, averages their progress, lays them out as
 * UI rows, and passes goal triggers on to its auto-triggered goals. Only the goal dictionary is
 * serialized, so Validate must be called after loading to set Info again and check each goal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace TinyLife.Goals;

[DataContract]
public class GoalSet : JsonTypeSafeGenericDataHolder, IGoalTriggerable
{
	public GoalSetInfo Info { get; private set; }
	
	[DataMember] private readonly Dictionary<string, Goal> goals;

	public GoalSet(GoalSetInfo info)
	{
		this.Info = info;
		// A null info leaves goals null, and two configurations sharing a Name make ToDictionary
		// throw.
		this.goals = info?.Configurations.Values.ToDictionary(
			g => g.Name, g => g.Construct(this));
	}

	public float GetProgress()
	{
		var progress = 0f;
		foreach (var goal in this.goals.Values)
			progress += goal.GetProgress();
		// This is a plain mean: goals at 1 and 0.5 give 0.75. With no goals it is 0/0, which is
		// NaN, so IsCompleted returns false.
		return progress / this.goals.Count;
	}

	public bool IsCompleted() => this.GetProgress() >= 1f;

	public void Reset()
	{
		foreach (var goal in this.goals.Values)
			goal.Reset();
	}

	public IEnumerable<T> GetGoals<T>() where T : Goal => this.goals.Values.OfType<T>();
	public T GetGoal<T>(string name) where T : Goal => this.goals.TryGetValue(name, out var goal) ? goal as T : null;
	/// <summary>
	/// Single throws unless exactly one goal of type T exists.
	/// </summary>
	public T GetGoal<T>() where T : Goal => this.GetGoals<T>().Single();

	public Group GetDisplay(Anchor anchor, bool descriptionAsChild = false)
	{
		var grp = new Group(anchor, Vector2.One);
		foreach (var goal in this.goals.Values)
		{
			var g = grp.AddChild(new Group(Anchor.AutoLeft, Vector2.One) {PositionOffset = new(0, 1)});
			g.AddChild(new Paragraph(Anchor.TopLeft, 1, "- " + Localization.Get(LnCategory.Goals, goal.Name)));
			// It takes a text function, so progress is read again rather than fixed when the row
			// is built.
			g.AddChild(new Paragraph(Anchor.TopRight, 1, _ => goal.GetDisplayedProgress(), true) {Padding = new Padding(2, 0)});
			var desc = new Paragraph(Anchor.AutoLeft, 1, Localization.Get(LnCategory.Goals, goal.Name + "Description")) {TextScale = 0.05f};
			if (descriptionAsChild)
			{
				desc.Padding = new Padding(3, 0, 0, 0);
				g.AddChild(desc);
			}
			else
				g.AddTooltip(new()).AddParagraph(desc);
		}

		return grp;
	}

	public bool Validate(GoalSetInfo info)
	{
		this.Info = info;
		return this.goals.Count > 0 && this.goals.Values.All(g => g.Validate(this));
	}

	bool IGoalTriggerable.TryTrigger(object obj, GoalTrigger trigger, object value)
	{
		var set = false;
		foreach (AutoTriggerGoal goal in this.GetGoals<AutoTriggerGoal>())
		{
			// Goals already at full progress, or whose CanTrigger rejects this object and value,
			// are skipped. The result is true if any goal was triggered.
			if (goal.GetProgress() >= 1f || !goal.CanTrigger(obj, trigger, value))
				continue;
			goal.Trigger(value);
			set = true;
		}

		return set;
	}
}

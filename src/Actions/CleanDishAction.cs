/*
 * A person takes a small object to a sink, swaps it for a sponge while at the sink, and gains
 * cleaning skill on each update. The time check uses 5 minutes. Afterwards the sponge is removed,
 * and people below cleaning level 5 sometimes get a dirty-dishes emotion. Non-lazy people with
 * level 2 or more move on to the next cleanable object that ShouldClean accepts.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CleanDishAction : BehaviorAction<SinkBehavior>
{
	public CleanDishAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	/// <summary>
	/// Cancelling is allowed only before any main-phase time has passed.
	/// </summary>
	public override bool CanCancel(Action cancelSource) => this.MainElapsedTime <= TimeSpan.Zero && base.CanCancel(cancelSource);

	protected override IEnumerable<Action> CreateFirstActions()
	{
		return PickUpAndGoTo(this.Info, ObjectCategory.Sink, ObjectCategory.SmallObject);
	}

	protected override void AndThenInitialize()
	{
		// The held item is cleared first so that the sponge is the only thing in hand while
		// washing.
		this.Person.RemoveHeldObject<Furniture>();
		this.Person.SetHeldObject<Furniture>(FurnitureType.Sponge);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.GainSkill(SkillType.Cleaning, 50, this.Info, speedMultiplier);
	}

	protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5), true, SkillType.Cleaning);

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);
		this.Person.RemoveHeldObject<Furniture>();

		// Below level 5, each completed wash has a 40% chance to add the emotion.
		if (type == CompletionType.Completed && !this.Person.HasSkillLevel(SkillType.Cleaning, 5) && Action.Random.NextSingle() <= .4F)
			this.Person.AddEmotion(Emotions.EmotionModifier.DirtyDishes, 3, TimeSpan.FromHours(1), this.Type);
	}

	public override Action GetNextAction(CompletionType completion)
	{
		if (completion == CompletionType.Completed && !this.Person.HasPersonality(PersonalityType.Lazy)
			&& this.Person.HasSkillLevel(SkillType.Cleaning, 2) && Action.FindAllFreeFurniture(this.Person, ObjectCategory.Cleanable).FirstOrDefault(f => ShouldClean(f, true, ObjectCategory.Cleanable))?.GetFreeActionSpotInfo(this.Person) is { } info)
		{
			return ActionType.CleanDish.Construct<Action>(info);
		}

		return null;
	}

	/// <summary>
	/// Manual requests clean anything in the required category. Automatic ones skip only food that
	/// is not expired and still has portions left. For example, fresh food with FoodLeft 0 is
	/// cleaned, while fresh food with FoodLeft 2 is left alone.
	/// </summary>
	public static bool ShouldClean(Furniture furniture, bool automatic, ObjectCategory requiredCategory)
	{
		if (!furniture.Type.HasCategory(requiredCategory))
			return false;

		if (!automatic)
			return true;

		if (furniture is not FoodTypedItem food)
			return true;

		if (food.Expired)
			return true;

		return food is Food { FoodLeft: <= 0 };
	}
}

/*
 * Empties a fridge one item at a time. A nested TakeOutItem moves one non-food item or expired
 * food from the fridge into the person's hands. The next update sees the held item and sends it to
 * a CleanDish action. The cycle repeats until nothing qualifies, then the action completes. Each
 * update does nothing while the underlying action is still active.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Actions.Handlers;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CleanOutFridgeAction : Action
{
	[DataMember]
	private readonly UnderlyingActionHandler underlying;

	public CleanOutFridgeAction(ActionType type, ActionInfo info) : base(type, info)
	{
		this.underlying = new UnderlyingActionHandler(this);
	}

	public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.Update(time, passedInGame, speedMultiplier);
		this.underlying.Update(time, passedInGame, speedMultiplier);

		if (this.underlying.IsCompleted() == CompletionType.Active)
			return;

		// Holding something here means a TakeOutItem just handed over an item. If no CleanDish
		// target exists, or the action cannot start, the whole clean-out fails rather than leaving
		// the item in hand.
		if (this.Person.GetHeldObject<Furniture>() is not null)
		{
			var trash = FindValidActionObjects(this.Person, ActionType.CleanDish, this.StartedAutomatically).FirstOrDefault();

			if (trash is null || this.underlying.Initialize<Action>(ActionType.CleanDish, trash, true) is null)
				this.ForceResult = CompletionType.Failed;
		}
		else if (this.Info.GetActionObject<Fridge>() is { } fridge && fridge.Items.Any(i => i is not Food food || food.Expired))
			this.underlying.InitializeExact(new TakeOutItem(this.Info));
		else
			this.ForceResult = CompletionType.Completed;
	}

	public override bool Validate(Person person) => base.Validate(person) && this.underlying.Validate(this, person);

	public override CompletionType IsCompleted()
	{
		return this.underlying.IsCompleted();
	}

	public override void OnCompleted(CompletionType type)
	{
		this.underlying.OnCompleted(type);
		base.OnCompleted(type);
	}

	/// <summary>
	/// Walks to the fridge and works for one minute. Only on full completion does it take the first
	/// qualifying item, so a cancelled step leaves the fridge unchanged.
	/// </summary>
	private class TakeOutItem(ActionInfo info) : MultiAction(info)
	{
		protected override System.Collections.Generic.IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

		protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			base.AndThenUpdate(time, passedInGame, speedMultiplier);
			this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
		}

		protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(1), true);

		protected override void AndThenOnCompleted(CompletionType type)
		{
			if (type != CompletionType.Completed)
				return;

			if (this.Info.GetInvolvedObject<Fridge>() is { } fridge
				&& fridge.Items.FirstOrDefault(i => i is not Food food || food.Expired) is { } item)
			{
				// The item is removed from the fridge and added to the map before it is held, so
				// it exists in exactly one place.
				fridge.Items.Remove(item);
				this.Person.Map.AddObject(item);
				this.Person.SetHeldObject(item, false);
			}
		}
	}
}

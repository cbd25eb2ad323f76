/*
 * Walks the person to a seat of their seat category and keeps them seated, failing if sitting is
 * no longer possible and slowly lowering Uncomfortable. It only ends when it is the person's sole
 * current action and either ten minutes have passed or an action the player queued is waiting.
 * While other actions run alongside it, it stays active.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

public class SitAction : MultiAction
{
	public SitAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		return this.GoToActionLocation(Action.GetSeatCategory(this.Person));
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		// Sit returns false when the person can no longer be seated on the target, which fails the
		// action.
		if (!this.Sit(this.Info.GetActionObject<Furniture>(true), speedMultiplier))
		{
			this.ForceResult = CompletionType.Failed;
		}

		this.Person.LowerEmotion(EmotionType.Uncomfortable, 0.0001f, speedMultiplier);
	}

	protected override CompletionType AndThenIsCompleted()
	{
		// check if we're the only action
		if (this.Person.CurrentActions.All(a => a == this))
		{
			// finish sitting if nothing to do
			if (this.MainElapsedTime >= TimeSpan.FromMinutes(10))
			{
				return CompletionType.Completed;
			}

			// finish if other actions are queued
			if (this.Person.ActionQueue.Any(a => !a.Item1.StartedAutomatically))
			{
				return CompletionType.Completed;
			}
		}

		return CompletionType.Active;
	}

	/// <summary>
	/// Two sit actions can never run at the same time, but any other action can run alongside.
	/// </summary>
	public override bool CanMultitask(Action other)
	{
		return other is not SitAction;
	}
}

/*
 * Same as the computer chat, but on a phone, with any number of people given up front and a
 * 10-minute time check. It reuses ChatAction's partner selection and friendship payout.
 */
using Microsoft.Xna.Framework;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class ChatOnPhoneAction : BehaviorAction<PhoneBehavior>
{
	public ChatOnPhoneAction(ActionType type, ActionInfo info, params Person[] people) : base(type, info)
	{
		this.Behavior = new PhoneBehavior(this, true, "Text");

		// A params array is null only when a caller passes null explicitly, so that case adds no
		// one.
		if (people != null)
		{
			foreach (var person in people)
			{
				this.Info.AddAuxiliaryObject(person);
			}
		}
	}

	protected override void AndThenInitialize()
	{
		base.AndThenInitialize();
		ChatAction.Initialize(this.Info);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.RestoreNeed(NeedType.Entertainment, 5, this.Info, speedMultiplier);
		this.Person.RestoreNeed(NeedType.Social, 15, this.Info, speedMultiplier);
	}

	protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10), false);

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);
		// The friendship factor still divides by 15 minutes, so a full 10-minute call gives 10/15
		// ≈ 0.67, or about 1333 per pair.
		ChatAction.OnCompleted(this);
	}
}

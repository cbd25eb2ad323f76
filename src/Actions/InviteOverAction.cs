/*
 * Runs a phone call that invites the other involved people over. Only a completed call checks each
 * invitee for work, friendship, travel and needs, and anyone who passes has their trip home
 * stopped and a lot visit queued.
 */
using Microsoft.Xna.Framework;
using System;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// Phone action to invite person(s) to your house.
/// </summary>
class InviteOverAction : BehaviorAction<PhoneBehavior>
{
	/// <summary>
	/// Each passed person becomes an auxiliary object, which is how the invitees are found again
	/// later; a null array adds none.
	/// </summary>
	public InviteOverAction(ActionType type, ActionInfo info, params Person[] people) : base(type, info)
	{
		this.Behavior = new PhoneBehavior(this, false, "Call");
		if (people != null)
			foreach (var p in people)
				this.Info.AddAuxiliaryObject(p);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.SpeakAlone(time, speedMultiplier, EmoteCategory.General | EmoteCategory.Travel,
			SpeakStyle.Affirmative | SpeakStyle.Excited | SpeakStyle.Happy | SpeakStyle.Questioning, int.MaxValue, 1, 3, 1, 3);
	}

	protected override CompletionType AndThenIsCompleted()
	{
		// The time limit grows with the number of invitees: inviting three people gives a
		// 15-minute call.
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(5 * this.Info.GetInvolvedObjects<Person>(~ObjectCategory.Self).Count()));
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);

		// A canceled or failed call sends no invites and no notifications.
		if (type != CompletionType.Completed)
			return;

		foreach (var p in this.Info.GetInvolvedObjects<Person>(~ObjectCategory.Self))
		{
			if (p.LotEmployment != null && p.LotEmployment.ShouldWorkRightNow())
			{
				this.Decline(p, "LotEmployment", Localization.Get(LnCategory.Ui, p.LotEmployment.Type.Name));
				continue;
			}

			// With no relationship, the lifted comparison is false, so only a known friendship
			// below -15% declines.
			if (p.GetRelationship(this.Person, false)?.FriendPercentage < -0.15f)
			{
				this.Decline(p, "Friendship");
				continue;
			}

			// Going-home and away-from-employment actions don't count here, because they are
			// cancelled below instead.
			if (p.AllActions.Any(a => a is OutOfTownAction and not VisitorGoHomeAction and not BeAwayFromLotEmploymentAction))
			{
				this.Decline(p, "OutOfTown");
				continue;
			}

			// Sleeping, or having three or more needs at 35% or lower, declines.
			if (p.AllActions.Any(a => a is SleepAction) || p.Needs.Values.Count(n => n.Percentage <= 0.35f) >= 3)
			{
				this.Decline(p, "Needs");
				continue;
			}

			var info = ActionInfo.FromLocation(p, this.Person.Map, (this.Person.CurrentLot ?? this.Person.HomeLot).Area.Center);
			// Iterates a copy, so cancelling actions can't change the sequence being walked.
			foreach (var action in p.AllActions.ToArray())
			{
				// stop any 'going back' actions :)
				if (action is VisitorGoHomeAction or BeAwayFromLotEmploymentAction)
					p.CancelAction(action);
			}

			p.EnqueueAction<Action>(ActionType.VisitLot, info, false, true, true);

			if (this.Person.IsCurrentHousehold)
				Notifications.Add(p, Localization.Get(LnCategory.Ui, "InviteOverSuccess", p.FirstName));
		}
	}

	/// <summary>
	/// Notifies only for the current household, passing the inviter's and invitee's first names and
	/// then any extra arguments, such as the localized employment name.
	/// </summary>
	private void Decline(Person partner, string name, params object[] additionalArgs)
	{
		if (this.Person.IsCurrentHousehold)
			Notifications.Add(partner, Localization.Get(LnCategory.Ui, "InviteOverDeclined" + name,
				new[] { this.Person.FirstName, partner.FirstName }.Concat(additionalArgs).ToArray()));
	}
}

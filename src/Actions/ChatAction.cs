/*
 * A person chats through a computer, and each update restores some of their entertainment and
 * social needs. The time check uses 15 in-game minutes. If no partner is given, Initialize picks a
 * random person from another household who is at their home lot. On completion, OnCompleted raises
 * friendship between everyone involved. ChatOnPhoneAction reuses both static helpers.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Actions.Behaviors;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ChatAction : BehaviorAction<ComputerBehavior>
{
	public ChatAction(ActionType type, ActionInfo info, Person person = null) : base(type, info)
	{
		this.Behavior = new ComputerBehavior(this, "Text", TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5));

		if (person != null)
			this.Info.AddAuxiliaryObject(person);
	}

	protected override void AndThenInitialize()
	{
		base.AndThenInitialize();
		Initialize(this.Info);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.RestoreNeed(NeedType.Entertainment, 5, this.Info, speedMultiplier);
		this.Person.RestoreNeed(NeedType.Social, 15, this.Info, speedMultiplier);
	}

	protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), false);

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);
		OnCompleted(this);
	}

	public static IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, bool automatic)
	{
		// Offers only relationship partners who are outside the person's household and on their
		// own home lot. This is the same filter Initialize uses, narrowed to people the person
		// already knows.
		return info.Person.Relationships.Where(r => r.Partner is { } partner && partner.Household != info.Person.Household
			&& partner.CurrentLot == partner.HomeLot).Select(r =>
		{
			return new ActionArgument(r.Partner.FullNamePronouns, r.Partner)
			{
				CustomLayout = ActionArgument.PortraitLayout(r.Partner),
				DisplayName = () => r.Partner.FullNamePronouns,
			};
		});
	}
	public static void Initialize(ActionInfo info)
	{
		// Runs only when no person is involved yet, so a partner passed to the constructor or
		// chosen as an argument is kept. If nobody in the neighborhood qualifies, no partner is
		// added, and OnCompleted then sees only the acting person and changes nothing.
		if (!info.GetInvolvedObjects<Person>().Any())
		{
			var validPeople = info.Person.Map.Neighborhood.Values.SelectMany(m => m.GetPeople()).Where(p => p.Household != info.Person.Household && p.CurrentLot == p.HomeLot).ToArray();
			if (validPeople.Length != 0)
				info.AddAuxiliaryObject(Random.GetRandomEntry(validPeople));
		}
	}
	public static void OnCompleted(Action action)
	{
		// Scales the gain by the share of 15 minutes spent, capped at 1. For example, 6 minutes
		// gives 0.4, so each pair gains 800; 20 minutes gives 1, so each pair gains 2000.
		var faktor = Math.Min(1, (float)action.InProgressTime.TotalMinutes / 15);
		// The acting person is appended so that every ordered pair of distinct people is changed,
		// which raises friendship in both directions.
		var people = action.Info.GetInvolvedObjects<Person>().Append(action.Person).ToList();
		foreach (var person in people)
		{
			foreach (var other in people)
			{
				if (person != other)
					person.ChangeFriendship(other, 2000F * faktor);
			}
		}
	}
}

/*
 * A person walks to a piece of furniture, holds a sponge and works standing, losing hygiene and
 * gaining cleaning skill on each update. The time check uses 10 minutes and is tied to the
 * cleaning skill. On full completion, the dirty flag is cleared on every involved furniture
 * object. A person who is not lazy and has at least cleaning level 2 then chains straight into
 * cleaning the first free dirty furniture found.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CleanAction : MultiAction
{
	public CleanAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

	protected override void AndThenInitialize()
	{
		this.Person.SetHeldObject<Furniture>(FurnitureType.Sponge);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.CurrentPose = Pose.WorkingStanding;
		this.Person.DepleteNeed(NeedType.Hygiene, 20, speedMultiplier);
		this.Person.GainSkill(SkillType.Cleaning, 30, this.Info, speedMultiplier);
		this.Person.OccupyFreeActionSpot(this.Info);
	}

	protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10), true, SkillType.Cleaning);

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);
		// The sponge is removed whatever the outcome. Only a full completion below clears the
		// dirt, so cancelled or failed cleaning leaves the furniture dirty.
		this.Person.RemoveHeldObject<Furniture>();

		if (type == CompletionType.Completed)
		{
			foreach (var f in this.Info.GetInvolvedObjects<Furniture>())
				f.Dirty = false;
		}
	}

	public override Action GetNextAction(CompletionType completion)
	{
		// The chain stops when the person is lazy, has low skill, no dirty free furniture exists,
		// or that furniture has no free action spot.
		if (completion == CompletionType.Completed && !this.Person.HasPersonality(PersonalityType.Lazy)
			&& this.Person.HasSkillLevel(SkillType.Cleaning, 2) && Action.FindAllFreeFurniture(this.Person, null, null, true).FirstOrDefault(f => f.Dirty)?.GetFreeActionSpotInfo(this.Person) is { } info)
		{
			return ActionType.Clean.Construct<Action>(info);
		}

		return null;
	}
}

/*
 * Walks to a light furniture item, works at it for one minute and then toggles whether it is
 * disabled.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// A simple action to light or extinguish furniture like lamps or candles.
/// </summary>
class LightAction : MultiAction
{
	public LightAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		return this.GoToActionLocation();
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.CurrentPose = Pose.WorkingStanding;
		// Claims a free action spot on each update while working at the light.
		this.Person.OccupyFreeActionSpot(this.Info);
	}

	protected override CompletionType AndThenIsCompleted()
	{
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(1));
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		if (type == CompletionType.Completed && this.Info.GetActionObject<LightFurniture>() is { } light)
		{
			// Only a completed action toggles the light, and the fireplace sound plays only when
			// the light was just turned on, at its position and floor.
			light.IsDisabled = !light.IsDisabled;
			if (!light.IsDisabled)
				this.Person.Map.PlaySound("Sounds/LightFireplace", light.Position, light.Floor, 1);
		}
	}
}

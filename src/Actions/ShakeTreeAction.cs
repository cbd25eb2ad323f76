/*
 * Has a person walk to a target and shake it for three in-game minutes in a working pose, which
 * trains Fitness. Only when the action ends as Completed is there a small chance of a random
 * buyable piece of furniture with random colors. That furniture goes into the household's storage,
 * and the current household gets a notification.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class ShakeTreeAction : MultiAction
{
	public ShakeTreeAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		return this.GoToActionLocation();
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
		this.Person.OccupyFreeActionSpot(this.Info);
	}

	protected override CompletionType AndThenIsCompleted()
	{
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3), true, SkillType.Fitness);
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		if (type != CompletionType.Completed)
		{
			return;
		}

		// Next(75) returns 0 to 74, so this only passes on 0, a chance of 1 in 75.
		if (Action.Random.Next(75) <= 0)
		{
			// pick a random furniture type that is not non-buyable
			var types = FurnitureType.Types.Values.Where(t => !t.HasCategory(ObjectCategory.NonBuyable)).ToArray();
			var furnitureType = Action.Random.GetRandomEntry(types);
			// One random color index is picked for each color scheme, within that scheme's count.
			var selections = furnitureType.Settings.ColorSchemes.Select(c => Action.Random.Next(c.Count)).ToArray();
			var furni = furnitureType.Construct<Furniture>(selections, this.Person.Map, new Vector2(-1));
			// The drop goes into storage rather than onto the map, so the map position given above
			// is never used.
			this.Person.Household.FurnitureStorage.Add(furni);

			if (this.Person.IsCurrentHousehold)
			{
				Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "ShakeTreeDrop", this.Person.FirstName, furni.DisplayName));
			}
		}
	}
}

/*
 * The person stands in a working pose for a 3-minute time check. Only on full completion is
 * whatever they hold replaced by bottled sunlight.
 */
using Microsoft.Xna.Framework;
using System;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CollectSunlightAction : Action
{
	public CollectSunlightAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.Update(time, passedInGame, speedMultiplier);

		this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
	}

	public override CompletionType IsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(3), false);

	public override void OnCompleted(CompletionType type)
	{
		base.OnCompleted(type);

		// A cancelled or failed collection leaves the held object unchanged.
		if (type == CompletionType.Completed)
		{
			this.Person.RemoveHeldObject<Furniture>();
			this.Person.SetHeldObject<Furniture>(FurnitureType.BottledSunlight, null, null, false);
		}
	}
}

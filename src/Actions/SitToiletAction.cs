/*
 * Extends sitting for toilets. After the approach it makes others leave the room, then it removes
 * the pants layer and restores the Toilet need. It lasts at least five minutes and then until the
 * need is full, and it cannot be canceled once fully in progress. Completion plays a flush. The
 * next action is hand washing at a free sink, or a dirty-hands emotion if no sink is free.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class SitToiletAction : SitAction
{
	public SitToiletAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		var ret = base.CreateFirstActions().ToList();
		// The leave-room request is only added when the base produced approach actions; an empty
		// list stays empty.
		if (ret.Count > 0)
		{
			ret.Add(new TellPeopleToLeaveRoomAction(this.Info));
		}

		return ret;
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		this.Person.WornLayers &= ~ClothesLayer.Pants;
		this.Person.RestoreNeed(NeedType.Toilet, 100, this.Info, speedMultiplier);
	}

	protected override CompletionType AndThenIsCompleted()
	{
		// This replaces SitAction's rule, so queued actions do not end a toilet visit early.
		if (this.MainElapsedTime < TimeSpan.FromMinutes(5))
		{
			return CompletionType.Active;
		}

		return this.CompleteIfNeedFull(NeedType.Toilet);
	}

	public override bool CanCancel(Action cancelSource)
	{
		return !this.FullyInProgress;
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		if (type == CompletionType.Completed)
		{
			var furni = this.Info.GetActionObject<Furniture>(true);
			if (furni != null)
			{
				this.Person.Map.PlaySound("Sounds/Flush", furni.Position, furni.Floor);
			}
		}
	}

	public override Action GetNextAction(CompletionType completion)
	{
		// in case we didn't wash our hands, do it now
		if (this.FullyInProgress)
		{
			// Without a free sink, the person gets the dirty-hands emotion and no follow-up action
			// is returned.
			var sink = Action.FindFreeFurniture(this.Person, ObjectCategory.Sink);
			if (sink != null)
			{
				return ActionType.WashHands.Construct<Action>(sink);
			}
			else
			{
				this.Person.AddEmotion(EmotionModifier.DirtyHandsAfterToilet, 5, TimeSpan.FromMinutes(30), this.Type);
			}
		}

		return null;
	}
}

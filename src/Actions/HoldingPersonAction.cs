using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Objects;

namespace TinyLife.Actions;

/// <summary>
/// An action where one person is holding another.
/// </summary>
public abstract class HoldingPersonAction : SocialAction
{
	/// <summary>
	/// Whether this action's person is holding the <see cref="SocialAction.Partner"/>
	/// </summary>
	protected virtual bool IsHoldingParty => this.IsMain;

	[DataMember]
	private Guid talkId;

	public HoldingPersonAction(ActionInfo info) : base(info)
	{
	}

	public HoldingPersonAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		var talk = new TalkAndPickUp(this.Info);
		this.talkId = talk.Id;
		return base.CreateFirstActions().Append(talk);
	}

	/// <summary>
	/// The person is only put down if they are still the held object; otherwise null is yielded in
	/// place of an action.
	/// </summary>
	protected override IEnumerable<Action> CreateLastActions()
	{
		if (this.Person.GetHeldObject<Person>() == this.Partner)
			yield return ActionType.PutDownPerson.Construct<Action>(ActionInfo.FromObjectGeneric(this.Person, (MapObject)this.Partner));
		else
			yield return null;
	}

	public override bool CanCancel(Action cancelSource)
	{
		// another action couldn't be started, most likely
		if (this.ElapsedTime <= TimeSpan.Zero || this.PartnerAction == null)
			return true;

		// Only the holder may cancel once the pair has begun, so the held person cannot drop out
		// on their own.
		return this.IsHoldingParty && base.CanCancel(cancelSource);
	}

	public override bool CanMultitask(Action other)
	{
		return false;
	}

	private class TalkAndPickUp : Action
	{
		public TalkAndPickUp(ActionInfo info) : base(info)
		{
		}

		public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			base.Update(time, passedInGame, speedMultiplier);

			if (!(this.Parent is HoldingPersonAction parent) || parent.Partner == null)
				return;

			this.FacePartner(parent.Partner);

			if (parent.IsMain)
			{
				// we don't have friendship change settings here, so it's just a neutral interaction
				if (this.SpeakInConversation(parent.Partner, time, speedMultiplier,
					    EmoteCategory.General | EmoteCategory.Travel, SpeakStyle.Neutral | SpeakStyle.Questioning))
					this.ForceResult = CompletionType.Completed;
			}
		}

		public override void OnCompleted(CompletionType type)
		{
			base.OnCompleted(type);

			// if this action was canceled for whatever reason, also stop the other talking action
			if (this.Parent is HoldingPersonAction parent)
			{
				if (parent.IsMain)
				{
					if (parent.PartnerAction is HoldingPersonAction partner)
						partner.GetChild<Action>(partner.talkId)?.TryForceResult(type);
				}

				// Picking up happens only when the talk completes and only for the holder. The
				// partner is also added as an auxiliary object, so the pair stays part of the
				// action info.
				if (type == CompletionType.Completed && parent.IsHoldingParty)
				{
					parent.Partner.OccupyActionSpot();
					parent.Person.SetHeldObject(parent.Partner);
					parent.Info.AddAuxiliaryObject(parent.Partner);
				}
			}
		}
	}
}

/*
 * A two-person action between a baby and a caregiver. Whether this side is the helper and the
 * holding party depends on IsHelper with the stored wasOffered flag. The helper's first actions
 * add a 15-minute UseSink step that washes the baby. When both sides finish, the helper clears the
 * baby's dirty diaper, calls SetHeldObject with the baby, and has a 40% chance of a no-bathtub
 * emotion.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class CleanUpBabyAction : HoldingPersonAction
{
	[DataMember]
	private readonly bool wasOffered;

	protected override bool IsHoldingParty => this.IsHelper(this.wasOffered);

	public CleanUpBabyAction(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info)
	{
		this.wasOffered = wasOffered;

		if (person != null)
			this.Info.AddAuxiliaryObject(person);
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		var enumerable = base.CreateFirstActions();
		if (this.IsHelper(this.wasOffered))
		{
			// Without a main action there is no sink info to go to, so the helper gets no first
			// actions.
			if (this.MainAction is null)
				return [];
			enumerable = enumerable.Append(new UseSink(ActionInfo.FromActionInfo(this.Person, this.MainAction.Info)));
		}

		return enumerable;
	}

	/// <summary>
	/// The conversation part ends at once; the sink step holds the real duration.
	/// </summary>
	protected override CompletionType IsConversationCompleted() => CompletionType.Completed;

	protected override void OnBothCompleted(CompletionType type)
	{
		base.OnBothCompleted(type);

		if (this.IsHelper(this.wasOffered))
		{
			this.Partner.DiaperDirty = false;
			this.Person.SetHeldObject(this.Partner, false);

			if (Action.Random.NextSingle() <= .4F)
				this.Person.AddEmotion(EmotionModifier.NoBabyBathtub, 2, TimeSpan.FromHours(1), this.Type);
		}
	}

	private class UseSink(ActionInfo info) : BehaviorAction<SinkBehavior>(info)
	{
		protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			// Acts only when nested in a CleanUpBabyAction. It drains the helper's hygiene, strips
			// the baby down to body, eyes, arms, facial hair and hair layers, and restores the
			// baby's hygiene.
			if (this.Parent is CleanUpBabyAction parent)
			{
				var sink = this.Info.GetActionObject<Furniture>();

				parent.Person.AnimationSpeed = .25F;
				parent.Person.DepleteNeed(NeedType.Hygiene, 5, speedMultiplier);

				parent.Partner.WornLayers = ClothesLayer.Body | ClothesLayer.Eyes | ClothesLayer.Arms | ClothesLayer.FacialHair | ClothesLayer.Hair;
				parent.Partner.RestoreNeed(NeedType.Hygiene, 50, this.Info, speedMultiplier);
				// The baby is drawn an eighth of the way from its position toward the sink, then
				// shifted by -0.09375 through ToVisualY.
				parent.Partner.VisualPosition = Vector2.Lerp(parent.Partner.Position, sink!.Position, .125F) + new Vector2(-.09375F).ToVisualY();
			}

			base.AndThenUpdate(time, passedInGame, speedMultiplier);
		}

		protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15), false);
	}
}

/*
 * Plays a three-minute kiss between two people. The main side first runs a flirty talk that can
 * cancel the kiss, and both people are then posed facing each other. Completion grants a
 * first-kiss emotion and memory once per relationship and gives nearby children an emotion.
 */
using Microsoft.Xna.Framework;
using System;
using System.Collections.Generic;
using System.Linq;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using MLEM.Misc;

namespace TinyLife.Actions;

class KissAction : SocialAction
{
	public KissAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		foreach (var a in base.CreateFirstActions())
			yield return a;

		// Only the main side talks, so the exchange is evaluated once.
		if (this.IsMain)
			yield return new Talk(this.Info);
	}

	protected override void UpdateConversation(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.UpdateConversation(time, passedInGame, speedMultiplier);

		this.InvokeForBoth((p, o) => {
			var between = Vector2.Lerp(p.Position, o.Position, 0.5f);
			// Each person is placed 0.15 units from the midpoint, along the direction to their own
			// position rotated by π/8 about the Z axis, so the two end up close together but
			// offset.
			p.VisualPosition = between + (Vector2.Transform(Vector2.Normalize(p.Position - between), Quaternion.CreateFromYawPitchRoll(0, 0, MathHelper.Pi / 8)) * 0.15f);
			p.CurrentPose = Pose.StandingArmsOut;
			p.WornLayers &= ~ClothesLayer.Eyes;
		});
	}

	public override bool CanMultitask(Action other)
	{
		return false;
	}

	protected override CompletionType IsConversationCompleted()
	{
		return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3));
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		base.AndThenOnCompleted(type);

		if (type == CompletionType.Completed)
		{
			this.InvokeForBoth((p, o) => {
				var rel = p.GetRelationship(o, true);
				// The memory check limits the first-kiss emotion to once per relationship for each
				// side.
				if (!rel.GetMemories<Memory>(MemoryType.HadFirstKiss).Any())
				{
					p.AddEmotion(EmotionModifier.FirstKiss, 8, TimeSpan.FromHours(5), this.Type);
					rel.AddMemory<Memory>(MemoryType.HadFirstKiss);
				}
			});

			var bounds = new RectangleF(this.Person.Position, Vector2.Zero);
			// A zero-size rectangle grown by 8 each way covers a 16 by 16 area around the person.
			bounds.Inflate(8, 8);
			foreach (var p in this.Person.Map.GetObjects<Person>(bounds))
			{
				if (p.CurrentRoom == this.Person.CurrentRoom && p.Age <= AgeGroup.Child)
					p.AddEmotion(EmotionModifier.SawPeopleKissing, 3, TimeSpan.FromMinutes(30));
			}
		}
	}

	private class Talk : Action
	{
		public Talk(ActionInfo info) : base(info)
		{
		}

		public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
		{
			base.Update(time, passedInGame, speedMultiplier);

			if (!(this.Parent is SocialAction parent))
				return;

			if (this.SpeakInConversation(parent.Partner, time, speedMultiplier,
				    EmoteCategory.Negative | EmoteCategory.Flirty, SpeakStyle.Affirmative | SpeakStyle.Confident | SpeakStyle.Excited))
			{
				// The talk has a go-badly chance of 0.75; success completes this talk and failure
				// cancels it.
				new TalkAction.TalkSettings { GoBadlyChance = _ => 0.75f, FriendshipGain = _ => 2000, GainRomancePercentage = _ => 1, OnSuccess = (_, _) => this.ForceResult = CompletionType.Completed, OnFailure = (_,_)=>this.ForceResult=CompletionType.Canceled }
					.EvaluateSimple(parent, parent.Partner);
			}
		}
	}
}

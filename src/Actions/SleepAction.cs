/*
 * Makes a person sleep in a single or double bed. Initialization adds the Asleep emotion and
 * switches to the sleep outfit, and completion removes the emotion and restores the outfit saved
 * in lastOutfit. Each update keeps the person laying on the bed, restores Energy, records a
 * memory, spawns sleep particles and lets them think. Losing the bed fails the action. Completion
 * can come early for work, Toilet or Hunger; otherwise sleep lasts a minimum time and then until
 * Energy is full. CanExecute rejects stunned people and bed partners with too little romance.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

internal class SleepAction : MultiAction
{
	/// <summary>
	/// Marked for serialization, so the outfit from before sleep can still be restored after
	/// loading a save made during sleep.
	/// </summary>
	[DataMember]
	private int lastOutfit;
	private TimeSpan particleTime;

	public SleepAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		return this.GoToActionLocation(ObjectCategory.SingleBed | ObjectCategory.DoubleBed);
	}

	protected override void AndThenInitialize()
	{
		// Maximum strength and duration keep Asleep in place until AndThenOnCompleted removes it
		// explicitly.
		this.Person.AddEmotion(EmotionModifier.Asleep, int.MaxValue, TimeSpan.MaxValue, this.Type);
		this.lastOutfit = this.Person.CurrentOutfitIndex;
		this.Person.SetCurrentOutfit(ClothesIntention.Sleep);
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		var bed = this.Info.GetActionObject<Furniture>(true);
		if (bed != null
		    && this.Person.OccupyFreeActionSpot(bed, ObjectCategory.SingleBed | ObjectCategory.DoubleBed, true, bed.Rotation.Opposite()))
		{
			this.Person.CurrentPose = Pose.Laying;
			this.Person.WornLayers &= ~ClothesLayer.Shoes;
			this.Person.RestoreNeed(NeedType.Energy, this.Person.HasPersonality(PersonalityType.Lazy) ? 6 : 3, this.Info, speedMultiplier);
			this.Person.AddMemory<Memory>(MemoryType.Slept, this.Info);

			// Scaled by speedMultiplier, so particles come every 1.25 scaled seconds. Resetting to
			// zero discards any overshoot.
			this.particleTime += time.ElapsedGameTime * speedMultiplier;

			if (this.particleTime.TotalSeconds >= 1.25)
			{
				SleepAction.SpawnParticle(this.Person.Map, this.Person);
				this.particleTime = TimeSpan.Zero;
			}

			this.ThinkAlone(time, speedMultiplier, ~default(EmoteCategory), 5, 10, 0, 15, int.MaxValue);
		}
		else
		{
			this.ForceResult = CompletionType.Failed;
		}
	}

	protected override CompletionType AndThenIsCompleted()
	{
		// wake up before work time
		if (this.StartedAutomatically
		    && this.Person.Jobs.Any(j => j.DaysOnVacation <= 0 && j.Type.IsTimeToWork(this.Person.Map.Time + TimeSpan.FromHours(1))))
		{
			return CompletionType.Canceled;
		}

		// wake up if we're hungry or need to go to toilet really bad
		if (this.Person.GetNeedPercentage(NeedType.Toilet) <= 0.3f || this.Person.GetNeedPercentage(NeedType.Hunger) <= 0.2f)
		{
			// but not too early
			if (this.MainElapsedTime.TotalMinutes >= 30)
			{
				return CompletionType.Canceled;
			}
		}

		// The minimum sleep is 270 minutes for lazy people and 90 for others, then sleep lasts
		// until Energy is full. The Toilet and Hunger wake-up above can still end sleep after 30
		// minutes.
		if (this.MainElapsedTime < TimeSpan.FromMinutes(this.Person.HasPersonality(PersonalityType.Lazy) ? 270 : 90))
		{
			return CompletionType.Active;
		}

		return this.CompleteIfNeedFull(NeedType.Energy);
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		this.Person.RemoveEmotion(EmotionModifier.Asleep);
		this.Person.SetCurrentOutfit(this.lastOutfit);

		this.ResetSpeech();

		var bed = this.Info.GetActionObject<Furniture>(true);
		if (bed != null)
		{
			// A null room also counts as sleeping outside, not just a room without a full roof.
			if (bed.CurrentRoom?.FullyRoofed != true)
			{
				this.Person.AddEmotion(EmotionModifier.SleptOutside, 8, TimeSpan.FromHours(5), this.Type);
			}

			// only remember the "normal" bed as "home" bed
			if (bed.CurrentLot?.Household?.HasMember(this.Person.Id) != false)
			{
				this.Person.LastBedSleptIn = bed.Id;
			}
		}
	}

	public override bool CanEnqueueConversation(Person person, ActionType type)
	{
		// While sleeping, only a ThisIsInappropriate conversation can be queued.
		return type == ActionType.ThisIsInappropriate;
	}

	public override bool CausesExtremelyFastSpeed()
	{
		return this.FullyInProgress;
	}

	public static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
	{
		if (info.Person.EmotionModifiers.Any(m => m.Type.Emotion == EmotionType.Stunned))
		{
			return new CanExecuteResult("SleepStunned", CanExecuteResult.ResultType.Invalid);
		}

		var bed = info.GetActionObject<Furniture>(true);
		if (bed == null)
		{
			return CanExecuteResult.Hidden;
		}

		var occupants = bed.GetOccupants(ObjectCategory.SingleBed | ObjectCategory.DoubleBed);

		// only share a bed with people we have enough romance with
		var minRomance = info.Person.HasPersonality(PersonalityType.Aromantic) ? 0.75f : 0;
		// A missing relationship gives null, and a null comparison is false, so strangers never
		// block here. Otherwise romance of at most 0 blocks, or at most 0.75 for aromantic people.
		if (occupants.Any(o => info.Person.GetRelationship(o)?.RomancePercentage <= minRomance))
		{
			return new CanExecuteResult("NotEnoughRomance", CanExecuteResult.ResultType.Invalid);
		}

		return ActionType.IsNotHoldingPerson(info, automatic);
	}

	/// <summary>
	/// Shared with crib sleep. It spawns a five-second particle that rises slowly and grows then
	/// shrinks, peaking at 0.75 scale.
	/// </summary>
	public static void SpawnParticle(Map map, Person person)
	{
		Particle.Spawn(
			map,
			person.VisualPosition,
			p => new Particle(
				     TextureHandler.ParticleTexture[2, 1],
				     TimeSpan.FromSeconds(5),
				     p,
				     person.Floor)
			     {
				     DrawOffset = -person.GetPivot()
				                  + TextureHandler.ParticleTexture[2, 1].Size.ToVector2() / 2,
				     DepthPosOffset = new Vector2(0.75f),
				     Motion = new Vector2(0, -0.0025f),
				     Friction = Vector2.One,
				     ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 0.75f)),
			     });
	}
}

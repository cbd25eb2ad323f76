/*
 * Keeps a person who is already in a crib asleep; it has no approach step. It fails as soon as the
 * furniture the person visually occupies is not the target. Each update sets the laying pose,
 * restores Energy, records a memory and spawns SleepAction's particles. Every ten in-game minutes
 * there is a small random chance of waking. Hunger can end it after ten minutes; otherwise it
 * lasts at least 30 minutes and then until Energy is full.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.World;

namespace TinyLife.Actions;

internal class SleepInCribAction : Action
{
	private TimeSpan particleTime;
	/// <summary>
	/// Adds up in-game time (passedInGame), unlike particleTime, which adds elapsed real time
	/// scaled by speed.
	/// </summary>
	private TimeSpan wakeUpTimer;

	public SleepInCribAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	public override void Initialize()
	{
		this.Person.AddEmotion(EmotionModifier.Asleep, int.MaxValue, TimeSpan.MaxValue, this.Type);
	}

	public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.Update(time, passedInGame, speedMultiplier);

		// stop if we're not in the crib anymore
		var (parent, occupiedSpot, _) = this.Person.VisuallyOccupiedSpot;
		if (parent == null || parent != this.Info.GetActionObject<Furniture>(true))
		{
			this.ForceResult = CompletionType.Failed;
			return;
		}

		// The person faces the occupied spot's visual direction, relative to the crib's rotation.
		this.Person.Rotation = occupiedSpot.GetVisualDirection(parent.Rotation);
		this.Person.CurrentPose = Pose.Laying;
		this.Person.WornLayers &= ~ClothesLayer.Shoes;
		this.Person.RestoreNeed(NeedType.Energy, 3, this.Info, speedMultiplier);
		this.Person.AddMemory<Memory>(MemoryType.Slept, this.Info);

		this.particleTime += time.ElapsedGameTime * speedMultiplier;
		if (this.particleTime.TotalSeconds >= 1.25)
		{
			SleepAction.SpawnParticle(this.Person.Map, this.Person);
			this.particleTime = TimeSpan.Zero;
		}

		this.ThinkAlone(time, speedMultiplier, ~default(EmoteCategory), 5, 10, 0, 20, int.MaxValue);

		// the child will occasionally wake up
		this.wakeUpTimer += passedInGame;
		if (this.wakeUpTimer.TotalMinutes >= 10)
		{
			this.wakeUpTimer = TimeSpan.Zero;

			// only 2.5% chance to wake up
			if (Action.Random.NextSingle() <= 0.025f)
			{
				this.ForceResult = CompletionType.Canceled;
			}
		}
	}

	public override CompletionType IsCompleted()
	{
		// wake up if we're very hungry
		if (this.Person.GetNeedPercentage(NeedType.Hunger) <= 0.35f)
		{
			// but not too early
			if (this.ElapsedTime.TotalMinutes >= 10)
			{
				return CompletionType.Canceled;
			}
		}

		// After the first 30 minutes, sleep ends only once Energy is full, unless waking happens
		// earlier.
		if (this.ElapsedTime < TimeSpan.FromMinutes(30))
		{
			return CompletionType.Active;
		}

		return this.CompleteIfNeedFull(NeedType.Energy);
	}

	public override void OnCompleted(CompletionType type)
	{
		this.Person.RemoveEmotion(EmotionModifier.Asleep);
	}

	public override bool CausesExtremelyFastSpeed()
	{
		return this.FullyInProgress;
	}

	public override bool CanMultitask(Action other)
	{
		// Only diaper changes can run while the person sleeps in the crib.
		return other is UseDiaperAction;
	}
}

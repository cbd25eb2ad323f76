/*
 * Advances one person by one simulation tick and draws them. Update first resets the per-tick
 * visual state (pose, worn layers, tint), then advances running actions, starts at most one queued
 * action, and ticks the AI, needs, jobs, memories and goals. It then handles day rollover, aging
 * and pregnancy, runs timed room and emotion checks, expires emotion modifiers and decays
 * relationships. Last come particles, the final pose, animations, emotes and speech. Because the
 * reset happens first, actions must set pose and tint again on every tick. Draw renders the looks
 * and the emote, plus an optional debug preview of the occupied seat on similar furniture nearby.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Graphics;
using MLEM.Extensions;
using MLEM.Graphics;
using MLEM.Misc;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Utilities;
using TinyLife.World;
using TinyLife.Uis;
using TinyLife.Tools;

namespace TinyLife.Objects;

public partial class Person : MapObject, IUpdatingObject
{
	/// <summary>
	/// time drives the real-time check timers and animation, passedInGame drives needs, pregnancy,
	/// lot visits and day rollover, and speedMultiplier scales the per-tick decrements.
	/// </summary>
	public virtual void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		// Captured before any action runs, so the comparison at the end can tell whether anything
		// moved the person this tick.
		var position = this.Position;

		this.CurrentPose = this.Age.GetDefaultPose();
		// ~None sets every flag, so all clothes layers count as worn unless an action clears some;
		// the particle block below is skipped when the value is None.
		this.WornLayers = ~ClothesLayer.None;
		this.AnimateHeldObject = true;
		this.HeldObjectRotation = null;
		this.AnimationSpeed = 1f;
		this.Tint = null;

		// Iterates backwards so RemoveAt does not skip entries. Drops spots that are no longer
		// sitting or whose furniture is gone from the map.
		for (var i = this.occupiedFurniture.Count - 1; i >= 0; i--)
			if (!this.occupiedFurniture[i].IsSitting || this.Map.GetObject<Furniture>(this.occupiedFurniture[i].FurnitureId) == null)
				this.occupiedFurniture.RemoveAt(i);

		if (!this.visuallyOccupiedSpot.IsSitting || Map.GetObject<Furniture>(this.visuallyOccupiedSpot.FurnitureId) == null)
		{
			this.visuallyOccupiedSpot = default;
			this.visualPosition = null;
		}
		else
		{
			// The spot location is recomputed every tick so the person follows the furniture's
			// current placement.
			this.visualPosition = this.VisuallyOccupiedSpot.spot.GetLocation(this.VisuallyOccupiedSpot.furniture, true);
		}

		// Fetched once and shared by every action update and the goal trigger below.
		var goals = this.GetCurrentGoals();

		for (var i = this.CurrentActions.Count - 1; i >= 0; i--)
		{
			// CancelAction further down can remove other entries, which can leave i past the end
			// of the shrunken list.
			if (i >= this.CurrentActions.Count)
				continue;

			var action = this.CurrentActions[i];
			try
			{
				this.UpdateAction(action, time, passedInGame, speedMultiplier, goals);

				// A finished action is reported first; its follow-up then takes the same slot and
				// inherits StartedAutomatically. Any other action that cannot multitask with the
				// follow-up is cancelled. The follow-up is initialized and updated in this same
				// tick.
				var completionType = action.IsCompleted();
				if (completionType != CompletionType.Active)
				{
					this.OnActionCompleted(action, completionType);

					var next = action.GetNextAction(completionType);
					if (next == null)
					{
						this.CurrentActions.RemoveAt(i);
					}
					else
					{
						next.StartedAutomatically = action.StartedAutomatically;
						this.CurrentActions[i] = next;

						foreach (var a in this.CurrentActions.Where(a => a != next).ToArray())
							if (!Actions.Action.CanMultitask(a, next))
								this.CancelAction(a, null, false);

						this.InitializeAction(next);
						this.UpdateAction(next, time, passedInGame, speedMultiplier, goals);
					}

					this.OnActionsChanged?.Invoke(this);
				}
			}
			catch (Exception e)
			{
				// The action is reported by its settings name, and the break stops processing the
				// remaining actions for this tick.
				this.HandleActionException(action.Type.Settings.Name, e);
				break;
			}
		}

		if (this.ActionQueue.Count > 0)
		{
			// Only the first queued entry that can start now is considered, so at most one action
			// starts per tick. It stays queued while any running action cannot multitask with it.
			var queueIndex = this.ActionQueue.FindIndex(a => a.Action.CanStartNow());
			if (queueIndex >= 0)
			{
				var (next, nextForce) = this.ActionQueue[queueIndex];

				try
				{
					if (this.CurrentActions.All(a => Actions.Action.CanMultitask(a, next)))
					{
						this.ActionQueue.RemoveAt(queueIndex);

						// Forced entries skip the CanExecuteAction check. Unforced entries that
						// fail it are dropped from the queue and reported as Failed.
						if (!nextForce && this.CanExecuteAction(next.Type, next.Info, next.StartedAutomatically).Type != CanExecuteResult.ResultType.Valid)
						{
							this.OnActionCompleted(next, CompletionType.Failed);
						}
						else
						{
							this.CurrentActions.Add(next);
							this.InitializeAction(next);
							this.UpdateAction(next, time, passedInGame, speedMultiplier, goals);
						}

						this.OnActionsChanged?.Invoke(this);
					}
				}
				catch (Exception e)
				{
					this.HandleActionException(next.Type.Settings.Name, e);
				}
			}
		}

		this.ai.Update(time, speedMultiplier);

		foreach (var need in this.Needs.Values)
		{
			var loss = need.Type.GetPassiveReduction(this);
			// Example: a passive loss of 1 becomes 0.35 while on the employment lot.
			if (this.LotEmployment != null && this.CurrentLot == this.LotEmployment.Lot) // lose slightly less need at the workplace
				loss *= 0.35f;

			this.DepleteNeed(need.Type, loss, speedMultiplier);

			if (need.Percentage <= Person.DefaultWalkSpeed)
			{
				// LowTime accumulates while the need stays low and resets as soon as it recovers.
				// It is also reset when the low-need action was enqueued, so a failed enqueue is
				// retried on every later tick.
				need.LowTime += passedInGame;

				if (need.LowTime >= need.Type.NeedLowTime(this))
					if (need.EnqueueLowAction(this))
						need.LowTime = TimeSpan.Zero;
			}
			else
			{
				need.LowTime = TimeSpan.Zero;
			}
		}

		// Backward iteration keeps indexes valid if an entry is removed during its own update.
		for (var i = this.Jobs.Count - 1; i >= 0; i--)
			this.Jobs[i].Update(passedInGame);

		for (var i = this.UpdatingMemories.Count - 1; i >= 0; i--)
			this.UpdatingMemories[i].Update(time, passedInGame, speedMultiplier);

		this.LifeGoal?.Update();

		IGoalTriggerable.Trigger(goals, this, GoalTrigger.PersonUpdate, passedInGame, true);

		var oldTime = Map.Time;
		// Map.Time is read before this tick's time is added. Example: 15:50 plus 20 minutes gives
		// 16:10, which crosses hour 16 and triggers OnNewDay once.
		if (oldTime.Hours < 16 && (oldTime + passedInGame).Hours >= 16) // on new day
			Project.OnNewDay(this);

		if (oldTime.Days != (oldTime + passedInGame).Days)
		{
			this.DaysLived++;
			this.CurrentAgeDays++;

			// Adults, the last age group, never age further, so no birthday or age-up is checked for them.
			if (this.Age < AgeGroup.Adult)
			{
				// Example: with 10 days before aging, day 10 shows the birthday notification and
				// day 11 starts the AgeUp action.
				var daysBeforeAging = this.Age.GetDaysBeforeAging(this.LifeSpan);
				if (this.CurrentAgeDays == daysBeforeAging && this.IsCurrentHousehold)
					Notifications.Add(this, Localization.Get(LnCategory.Ui, "Birthday", this.FirstName), NotifType.Info);

				if (this.CurrentAgeDays > daysBeforeAging)
				{
					PersonAi.StartAutomatically(this, ActionType.AgeUp, true);
				}
			}
		}

		if (this.PregnancyHoursRemaining > 0)
		{
			var prev = this.PregnancyHoursRemaining;
			this.PregnancyHoursRemaining -= (float)passedInGame.TotalHours;

			var pregTime = this.LifeSpan.GetPregnancyHours();
			// The person finds out once a quarter of the pregnancy has passed. Example: with 72
			// total hours, this fires when the remaining hours drop from above 54 to 54 or below.
			if (prev > pregTime * 0.75f && this.PregnancyHoursRemaining <= pregTime * 0.75f)
			{
				// The memory check stops the reaction from repeating if the threshold is crossed
				// again.
				if (!this.GetMemories<Memory>(MemoryType.FoundOutPregnancy).Any())
				{
					// we just learned that we are pregnant
					this.AddEmotion(EmotionModifier.SuddenlyPregnant, 4, TimeSpan.FromHours(3));
					this.AddMemory<Memory>(MemoryType.FoundOutPregnancy);
					this.RemoveMemory<Memory>(MemoryType.MayBePregnant);

					if (this.IsCurrentHousehold)
						Notifications.Add(this, Localization.Get(LnCategory.Ui, "RealizedPregnancy", this.FirstName), NotifType.VeryPositive);
				}
			}
			else if (this.PregnancyHoursRemaining <= 0)
			{
				// birthtime!! wooo

				if (Random.NextSingle() <= 0.25f)
				{
					// Each tick at or below zero has a 25% chance of labor; otherwise another hour
					// is added and the countdown resumes.
					this.PregnancyHoursRemaining = 0;
					this.IsInLabor = true;
					if (this.IsCurrentHousehold)
						Notifications.Add(this, Localization.Get(LnCategory.Ui, "InLabor", this.FirstName), NotifType.Warning);
				}
				else
				{
					this.PregnancyHoursRemaining += 1f; // seems like we have to wait a bit longer until the baby is ready!
				}
			}
		}

		// Uses real elapsed time, so the 5-second cadence does not change with game speed.
		this.roomCheckTimer -= time.ElapsedGameTime;
		if (this.roomCheckTimer <= TimeSpan.Zero)
		{
			this.roomCheckTimer = TimeSpan.FromSeconds(5);
			this.CurrentRoomDecorativeRating = this.CurrentRoom?.GetDecorativeRating() ?? 0;

			if (this.CurrentRoom != null)
			{
				if (this.Age >= AgeGroup.Adult)
				{
					// Aromantic persons only react to stronger romance. Every other person in the
					// room whose relationship romance reaches the threshold triggers the reaction.
					// Both sides get an emotion and an emote, and the observer tries to clear the
					// room.
					var minRomance = this.HasPersonality(PersonalityType.Aromantic) ? 0.75f : 0.25f;

					var foundInappropriateness = this.CurrentRoom.GetObjects<Person>().Where(p => p != this && this.GetRelationship(p, false) is { } r && r.RomancePercentage >= minRomance).ToArray();

					if (foundInappropriateness.Length != 0)
					{
						this.AddEmotion(EmotionModifier.SawSomethingPersonal, 3, TimeSpan.FromHours(1));
						this.DisplayEmoteAndSpeak(EmoteCategory.Negative, SpeakStyle.Confused | SpeakStyle.Scared, minimumSeconds: 1, maximumSeconds: 3);
						TellPeopleToLeaveRoomAction.TryToLeaveRoom(this.CurrentRoom, this);

						foreach (var f in foundInappropriateness)
						{
							f.AddEmotion(EmotionModifier.CaughtBeingInappropriate, 3, TimeSpan.FromHours(1));
							f.DisplayEmoteAndSpeak(EmoteCategory.Negative, SpeakStyle.Confused | SpeakStyle.Scared, minimumSeconds: 1, maximumSeconds: 3);
						}
					}
				}
			}
			else
			{
				// Outdoors, this memory is added on every 5-second check.
				this.AddMemory<Memory>(MemoryType.WasOutside);
			}
		}

		this.emotionCheckTimer -= time.ElapsedGameTime;
		if (this.emotionCheckTimer <= TimeSpan.Zero)
		{
			// A positive level adds the modifier with a MaxValue duration. A zero level removes
			// only a MaxValue entry of that type, which leaves timed modifiers of the same type in
			// place.
			this.emotionCheckTimer = TimeSpan.FromSeconds(2);

			foreach (var emotion in EmotionModifier.ConditionedTypes)
			{
				var (source, level) = emotion.Condition(this);
				if (level > 0)
				{
					this.AddEmotion(emotion, level, TimeSpan.MaxValue, source);
				}
				else
				{
					var current = this.EmotionModifiers.FirstOrDefault(m => m.Type == emotion && m.Time == TimeSpan.MaxValue);
					if (current != null)
					{
						this.EmotionModifiers.Remove(current);
						emotion.OnConditionUnmet?.Invoke(current);
						this.InvokeOnEmotionModifiersChanged(current, true);
					}
				}
			}
		}

		for (var i = this.EmotionModifiers.Count - 1; i >= 0; i--)
		{
			// The removal callbacks below may change the list, so the index is checked again.
			if (i >= this.EmotionModifiers.Count)
				continue;

			var mod = this.EmotionModifiers[i];
			mod.PassTime(passedInGame);

			if (mod.Time <= TimeSpan.Zero)
			{
				this.EmotionModifiers.RemoveAt(i);
				mod.Type.OnRanOut?.Invoke(mod);
				this.InvokeOnEmotionModifiersChanged(mod, true);
			}
		}

		foreach (var rel in this.Relationships)
		{
			var friendDecrement =  0.01f * speedMultiplier;
			// Friend level is floored at zero: 0.005 with a decrement of 0.01 becomes 0. Romance
			// has no floor here and is not reduced at all for Asexual persons.
			if (rel.FriendLevel >= friendDecrement)
				rel.FriendLevel -= friendDecrement;
			else if (rel.FriendLevel > 0)
				rel.FriendLevel = 0;

			if (!this.HasPersonality(PersonalityType.Asexual))
				rel.RomanceLevel -= 0.015f * speedMultiplier;
		}

		if (this.LotVisitCooldown > TimeSpan.Zero)
		{
			this.LotVisitCooldown -= passedInGame;

			// The emotion is added only on the tick the cooldown expires, and only for introverts
			// who are at home.
			if (this.LotVisitCooldown <= TimeSpan.Zero && this.CurrentLot == this.HomeLot && this.HasPersonality(PersonalityType.Introverted))
				this.AddEmotion(EmotionModifier.IntrovertedHomeLong, 3, TimeSpan.FromHours(2), PersonalityType.Introverted);
		}

		if (this.CurrentLot is { } b)
			this.VisitLot(b);

		if (this.WornLayers != ClothesLayer.None)
		{
			// smell
			var hygiene = this.DiaperDirty ? 0 : this.GetNeedPercentage(NeedType.Hygiene);
			if (hygiene < 0.25f && Random.NextSingle() <= 0.2f * (1 - hygiene / 0.25f))
			{
				Particle.Spawn(this.Map, this.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[3, 0], TimeSpan.FromSeconds(Random.NextSingle(1, 5)), p, this.Floor)
				{
					CameraOffset = new Vector2(Random.NextSingle(-0.2f, 0.2f), Random.NextSingle(-0.2f, 0.2f)),
					CameraMotion = new Vector2(-0.003f * Random.NextSingle(1f, 1.5f), -0.003f * Random.NextSingle(1f, 1.5f)),
					DrawOffset = new Vector2(0, -(.5f + 1 * Random.NextSingle() - (this.Age < AgeGroup.Adult ? 0.5f : 0)) * Tile.Height),
					ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, .75f)),
					DepthPosOffset = new Vector2(1),
					ParentInfo = this.ParentInfo,
				});
			}

			if (this.HasEmotionModifier(EmotionModifier.RepairFail) && Random.NextSingle() <= Person.DefaultWalkSpeed)
			{
				Particle.Spawn(this.Map, this.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[1, 0], TimeSpan.FromSeconds(Random.NextSingle(0.25f, 0.5f)), p, this.Floor)
				{
					DrawOffset = new Vector2(Random.NextSingle(-0.5f, 0.5f) * Person.DrawSize.X, Random.NextSingle(-1f, 0) * Person.DrawSize.Y),
					DepthPosOffset = new Vector2(1.5f),
					ScaleFunction = Easings.ScaleOutput(Easings.OutQuad, 0, 0.5f),
					ParentInfo = this.ParentInfo,
				});
			}

			// Applied only when nothing set a tint this tick. The sine of the in-game minutes is
			// mapped to 0..1 and blends between white and the fixed color.
			if (this.HasEmotionModifier(EmotionModifier.TooMuchProtein) && this.Tint == null)
			{
				var value = (MathF.Sin((float)oldTime.TotalMinutes) + 1) / 2;
				this.Tint = Color.Lerp(Color.White, ColorHelper.FromHexRgb(0xddff00), value);
			}

			if (this.Emotion == Emotions.EmotionType.Angry && Random.NextSingle() <= Person.DefaultWalkSpeed)
			{
				Particle.Spawn(this.Map, this.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[2, 0], TimeSpan.FromSeconds(Random.NextSingle(0.5f, 2f)), p, this.Floor)
				{
					CameraMotion = new Vector2(-0.009f * Random.NextSingle(1f, 1.5f), -0.009f * Random.NextSingle(1f, 1.5f)),
					DrawOffset = new Vector2(0, -(1.1f + 0.25f * Random.NextSingle()) * Tile.Height),
					ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, .75f)),
					DepthPosOffset = new Vector2(1),
					ParentInfo = this.ParentInfo,
				});
			}
		}

		// Carrying arms-out furniture or a person keeps WorkingStanding, turns walking poses into
		// WalkingArmsOut and turns everything else into StandingArmsOut. A person who is being
		// held faces opposite to the holder.
		if (this.GetHeldObject<MapObject>(true) is Furniture { Type.Settings.HeldArmsOut: true } or Person)
		{

			this.CurrentPose = this.CurrentPose == Pose.WorkingStanding ? Pose.WorkingStanding : this.CurrentPose is Pose.Walking or Pose.WalkingArmsOut ? Pose.WalkingArmsOut : Pose.StandingArmsOut;
		}
		else if (this.HoldingPerson is { } p)
		{
			this.CurrentPose = Pose.StandingArmsOut;
			this.Rotation = p.Rotation.Opposite();
		}

		// Runs after the pose is final, so animations use this tick's pose and rotation.
		this.UpdateAnimations(time.ElapsedGameTime, speedMultiplier);
		this.UpdateHeldPosition();

		if (this.emoteTime > TimeSpan.Zero)
		{
			// Scaled by speedMultiplier, so emotes end faster at higher game speeds.
			this.emoteTime -= time.ElapsedGameTime * speedMultiplier;
			if (this.emoteTime <= TimeSpan.Zero)
				this.StopEmoting();
		}

		if (this.speakTime > TimeSpan.Zero)
		{
			this.speakTime -= time.ElapsedGameTime * speedMultiplier;
			if (this.speakTime > TimeSpan.Zero)
			{
				// A new clip starts only when the previous one has stopped and the position is
				// audible. Babies and children use their age voice, and the last three clips are
				// passed along when picking the next sound.
				if ((this.speakSound == null || this.speakSound.State == SoundState.Stopped) && this.Map.GetSoundVolumeModForPos(this.VisualPosition, this.Floor) > 0)
				{
					var sound = GetRandomSpeakSound(this.Age switch { AgeGroup.Baby => VoiceStyle.Baby, AgeGroup.Child => VoiceStyle.Child, _ => this.VoiceStyle }, this.CurrentSpeakStyle!.Value, lastSpeakSounds, this.speakTime);
					if (sound != null)
					{
						var pitch = MathHelper.Clamp(Random.NextSingle(-0.1f, 0.1f) + this.VoicePitch, -1, 1);
						this.speakSound = this.Map.PlaySound(sound, this.VisualPosition, this.Floor, Options.Instance.SpeechVolume, pitch);
						this.lastSpeakSounds.Add(sound);
						while (this.lastSpeakSounds.Count > 3)
							this.lastSpeakSounds.RemoveAt(0);
					}
				}
			}
			else
			{
				this.StopSpeaking();
			}
		}

		// True only if the position changed during this tick's update.
		this.IsMoving = this.Position != position;
	}

	/// <summary>
	/// Requires a SpriteBatch and throws otherwise. The emote is drawn only in the normal pass
	/// without overrideColor, and is raised by one tile unless the person is laying.
	/// </summary>
	public override void Draw(GameTime time, object batch, Vector2 a, Color? overrideColor, List<StaticSpriteBatch.Item> items)
	{
		if (batch is not SpriteBatch spriteBatch)
			throw new ArgumentException($"Cannot draw a person with a {batch}");

		var ositionVis = this.VisualPosition;
		var pos = ositionVis.ToScreenPos(floor: this.Floor);
		var vanePos = pos - this.GetPivot();

		this.DrawLooks(spriteBatch, vanePos, ositionVis, this.Floor, this.ParentInfo, overrideColor);

		if (overrideColor == null)
		{
			if (this.CurrentEmote != null && this.WornLayers != ClothesLayer.None)
			{
				var emotePos = ositionVis + new Vector2(0, 0.25f);
				var drawPos = vanePos + (this.CurrentPose == Pose.Laying ? Vector2.Zero : new Vector2(0, -Tile.Height));
				this.CurrentEmote.Draw(this.Map, emotePos, this.Floor, spriteBatch, drawPos, this.emoteThought, this.ParentInfo);
			}

			// Debug aid for the selected person: marks the screen position, then draws a ghost
			// copy in the same spot on every furniture of the same type within 5 units, rotated
			// relative to it.
			if (Debug.EditCurrentActionSpot && this == Tool.PlayModeTool.SelectedPerson)
			{
				spriteBatch.Draw(spriteBatch.GetBlankTexture(), pos, null, Color.Green, 0, Vector2.Zero, 1, SpriteEffects.None, 1);

				var (furniture, spot, lying) = this.VisuallyOccupiedSpot;
				if (furniture != null || spot != null || lying)
				{
					var oldRotation = this.Rotation;

					var area = new RectangleF(this.Position, Vector2.Zero);
					area.Inflate(5, 5);

					foreach (var fur in this.Map.GetObjects<Furniture>(area))
					{
						if (fur != this.VisuallyOccupiedSpot.furniture && fur.Type == this.VisuallyOccupiedSpot.furniture.Type)
						{
							var newPos = this.VisuallyOccupiedSpot.spot.GetLocation(fur, true);

							this.Rotation = oldRotation.RotateBy(fur.Rotation, this.VisuallyOccupiedSpot.furniture.Rotation);
							// Zero time and speed recompute the animation for the temporary
							// rotation without advancing it. The original rotation is restored
							// afterwards.
							this.UpdateAnimations(TimeSpan.Zero, 0);
							this.DrawLooks(spriteBatch, newPos.ToScreenPos(floor: this.Floor) - this.GetPivot(), newPos, fur.Floor, new ParentInfo(fur, this.VisuallyOccupiedSpot.spot), null);
						}
					}

					this.Rotation = oldRotation;
					this.UpdateAnimations(TimeSpan.Zero, 0);
				}
			}
		}
	}
}

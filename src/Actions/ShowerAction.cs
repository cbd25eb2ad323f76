/*
 * Walks the person to a free shower spot and tells others to leave the room. It then keeps the
 * person in the shower on each update: it strips them to body layers, restores Hygiene, lowers
 * Stunned, plays a looping sound and spawns water particles. Losing the spot fails the action. It
 * ends when Hygiene is full or after ten minutes, and the looping sound is stopped on completion.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ShowerAction : MultiAction
{
	/// <summary>
	/// Created on the first update in the shower and stopped in AndThenOnCompleted. Because it
	/// loops, it keeps playing until that stop call.
	/// </summary>
	private SoundEffectInstance playingSound;

	public ShowerAction(ActionType type, ActionInfo info) : base(type, info)
	{
	}

	protected override IEnumerable<Action> CreateFirstActions()
	{
		var spot = this.Info.ToFreeActionSpot(ObjectCategory.Shower);
		// If no free shower spot is found, no approach actions are yielded.
		if (spot != null)
		{
			yield return ActionType.GoHere.Construct<Action>(spot);
			yield return new TellPeopleToLeaveRoomAction(this.Info);
		}
	}

	protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
	{
		base.AndThenUpdate(time, passedInGame, speedMultiplier);

		if (this.Person.OccupyFreeActionSpot(this.Info, ObjectCategory.Shower, true))
		{
			this.Person.CurrentPose = Pose.Standing;
			// Assigning rather than masking removes every other clothes layer while showering.
			this.Person.WornLayers = ClothesLayer.Body | ClothesLayer.Eyes | ClothesLayer.Arms | ClothesLayer.FacialHair | ClothesLayer.Hair;
			this.Person.RestoreNeed(NeedType.Hygiene, 80, this.Info, speedMultiplier);
			this.Person.LowerEmotion(EmotionType.Stunned, 0.0007f, speedMultiplier);

			// The null check keeps a single looping instance instead of starting a new one each
			// update.
			if (this.playingSound == null)
			{
				this.playingSound = this.Person.Map.PlaySound("Sounds/Shower", this.Person.VisualPosition, this.Person.Floor, loop: true);
			}

			// About 30% of updates spawn a droplet, so the droplet rate follows the update rate.
			if (Action.Random.NextSingle() <= 0.3f)
			{
				Particle.Spawn(
					this.Person.Map,
					this.Person.VisualPosition,
					p => new Particle(
						     TextureHandler.ParticleTexture[0, 0],
						     TimeSpan.FromSeconds(1),
						     p,
						     this.Person.Floor)
					     {
						     CameraMotion = new Vector2(
							                                    0.04f
							                                    * Action.Random.NextSingle(1, 1.2f),
							                                    0.04f
							                                    * Action.Random.NextSingle(1, 1.2f)),
						     CameraOffset = new Vector2(
							                                    Action.Random.NextSingle(-0.1f, 0.1f) - 1.65f,
							                                    -1.65f),
						     Gravity = 0.0006f,
						     ScaleFunction = Easings.AndReverse(Easings.OutExpo),
						     ParentInfo = this.Person.ParentInfo,
						     IgnoreParentDrawPos = true,
						     DepthOffset = 0.09f,
					     });
			}
		}
		else
		{
			// Not being able to hold the shower spot ends the action as Failed.
			this.ForceResult = CompletionType.Failed;
		}
	}

	protected override CompletionType AndThenIsCompleted()
	{
		// The ten-minute limit applies alongside the full-Hygiene check, so a shower cannot last
		// longer than that.
		return this.CompleteIfNeedFull(NeedType.Hygiene)
				.AnyActive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10), true));
	}

	protected override void AndThenOnCompleted(CompletionType type)
	{
		this.playingSound?.Stop();
	}
}

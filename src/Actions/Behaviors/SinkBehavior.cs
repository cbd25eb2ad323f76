/*
 * Runs a sink use: it walks to a free sink spot, then on every update re-occupies the sink, sets a
 * working pose, starts a sound once and spawns water particles. A missing or broken sink instead
 * forces the action to fail with ObjectBroken, and OnCompleted stops the sound.
 */
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Utilities;

namespace TinyLife.Actions.Behaviors;

/// <summary>
/// A behavior that goes to a sink and occupies it, playing a sound and spawning water particles while it is used.
/// </summary>
public class SinkBehavior : ActionBehavior
{
	/// <summary>
	/// Kept from the first update until completion so the sound is started once, not every frame.
	/// </summary>
	private Microsoft.Xna.Framework.Audio.SoundEffectInstance playingSound;

    public SinkBehavior(Action action) : base(action)
    {
    }

    public override IEnumerable<Action> CreateFirstActions()
    {
        var info = this.Action.Info.ToFreeActionSpot(ObjectCategory.Sink);
        if (info != null)
            yield return ActionType.GoHere.Construct<Action>(info);
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
		var sink = this.Action.Info.GetInvolvedObject<BreakableFurniture>(ObjectCategory.Sink, true, true);
		// A missing sink takes the same failure path as a broken one.
		if (sink != null && !sink.Broken)
		{
			this.Action.Person.OccupyFreeActionSpot(sink, null, false);
			this.Action.Person.CurrentPose = this.Action.Person.CurrentPose.ToWorking();

			if (this.playingSound == null)
				this.playingSound = this.Action.Person.Map.PlaySound("Sounds/Sink", sink.Position, sink.Floor, 1, 0, true, true);
			
			// NextSingle is compared against 0.5, so roughly half of all updates spawn a particle.
			if (Action.Random.NextSingle() <= 0.5f)
			{
				// Up or Left rotations shift the particle by -0.9, other rotations by -1.16; the X
				// offset also adds a random amount within ±0.1.
				var offset = (sink.VisualRotation == Direction2.Up || sink.VisualRotation == Direction2.Left) ? -0.9f : -1.16f;
				Particle.Spawn(sink.Map, sink.Position, p => new Particle(TextureHandler.ParticleTexture[0, 0], TimeSpan.FromSeconds(0.2f), p, sink.Floor)
				{
					CameraMotion = new Vector2(0.03f * Action.Random.NextSingle(1f, 1.2f), 0.03f * Action.Random.NextSingle(1f, 1.2f)),
					CameraOffset = new Vector2(Action.Random.NextSingle(-0.1f, 0.1f) + offset, offset),
					ScaleFunction = MLEM.Misc.Easings.ScaleOutput(MLEM.Misc.Easings.AndReverse(MLEM.Misc.Easings.OutExpo), 0, 0.75f),
					ParentInfo = sink.ParentInfo,
					IgnoreParentDrawPos = true,
					DepthOffset = 0.095f
				});
			}
		}
		else
            this.Action.TryForceResult(CompletionType.Failed, CanExecuteResult.ObjectBroken, sink);
    }

	public override void OnCompleted(CompletionType completion)
	{
		this.playingSound?.Stop();
	}
}

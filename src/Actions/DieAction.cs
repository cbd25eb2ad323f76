/*
 * Plays out a person's death over ten in-game minutes and calls Die only when that time has fully
 * run. Enqueue defers to a later update event, queues this action and cancels every other queued
 * action, and CanCancel refuses all cancel sources. Each Update draws effects for the death reason
 * and then applies time-based stages: the person sits on the ground from 3 minutes, loses the
 * shirt layer from 5, and has the tint scaled down from 8.
 */
using System;
using System.Linq;
using System.Runtime.Serialization;
using Coroutine;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;
using static TinyLife.Actions.Action;

namespace TinyLife.Actions;

[DataContract]
public class DieAction : Action
{
    [DataMember]
    public DeathReason Reason;
    
    public DieAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public override void Initialize()
    {
        this.Person.OccupyActionSpot();
        this.Person.FocusCameraOnEvent(false, true);
    }

    public override string GetDisplayName() =>
        string.Format(base.GetDisplayName(), Localization.Get(LnCategory.Ui, this.Reason.ToString()));

    public override bool CanCancel(Action cancelSource) => false;
    public override bool CanEnqueueConversation(Person person, ActionType type)
    {
        return false;
    }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        // Reasons without a case here get only the shared timed stages below.
        switch (this.Reason)
        {
            case DeathReason.Electrocution:
            {
                // Roughly 45% of updates spawn a short spark and a longer drifting particle, so
                // effects appear in irregular bursts.
                if ((Random.NextSingle() <= .45F))
                {
                    Particle.Spawn(this.Person.Map, this.Person.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[1, 0], TimeSpan.FromSeconds(Random.NextSingle(0.25F, 0.5F)), p, this.Person.Floor)
                    {
                        DrawOffset = new Vector2(Random.NextSingle(-0.25F, 0.25F) * Tile.Width, Random.NextSingle(-1F, 0F) * Tile.Height),
                        DepthPosOffset = new Vector2(1.5F),
                        ScaleFunction = Easings.ScaleOutput(Easings.OutQuad, 0F, 0.5F),
                    });
                    Particle.Spawn(this.Person.Map, this.Person.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[2, 0], TimeSpan.FromSeconds(Random.NextSingle(2F, 4F)), p, this.Person.Floor)
                    {
                        CameraOffset = new Vector2(Random.NextSingle(-0.15F, 0.15F), Random.NextSingle(-0.15F, 0.15F)),
                        CameraMotion = new Vector2(-0.005F * Random.NextSingle(1F, 1.5F), -0.005F * Random.NextSingle(1F, 1.5F)),
                        DrawOffset = new Vector2(0, -Tile.Height * 0.65F),
                        ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0F, 0.75F)),
                        DepthPosOffset = new Vector2(1.65F),
                    });
                }

                break;
            }

            case DeathReason.TooMuchProtein:
            {
                // The tint blends from white toward the colour over the first five minutes, for
                // example halfway at 2.5 minutes. Because this resets Tint every update, the fade
                // below applies to a fresh colour each time for these reasons.
                var perc = Math.Min(this.ElapsedTime.TotalMinutes / 5, 1);
                this.Person.Tint = Color.Lerp(Color.White, 0xDDFF00.FromHexRgb(), (float)perc);
                break;
            }
            case DeathReason.TooMuchBrew:
            {
                var perc = Math.Min(this.ElapsedTime.TotalMinutes / 5, 1);
                this.Person.Tint = Color.Lerp(Color.White, 0xFFCB21.FromHexRgb(), (float)perc);
                break;
            }
        }

        if (this.ElapsedTime.TotalMinutes >= 3)
        {
            this.Person.CurrentPose = Pose.SittingGround;
        }

        if (this.ElapsedTime.TotalMinutes >= 5)
        {
            this.Person.WornLayers &= ~ClothesLayer.Shirt;
        }

        if (this.ElapsedTime.TotalMinutes >= 8)
        {
            // This supplies a tint to scale when none was set.
            this.Person.Tint ??= Color.White;
            // The factor falls by a third per minute past 8, for example 2/3 at 9 minutes. It is
            // applied to whatever Tint already holds.
            this.Person.Tint *= Math.Max(1 - ((float)this.ElapsedTime.TotalMinutes - 8) / 3, 0);
        }
    }

    public override CompletionType IsCompleted() =>
        this.ElapsedTime.TotalMinutes >= 10 ? CompletionType.Completed : CompletionType.Active;

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);
        // Only a run that reaches the ten-minute mark kills the person.
        if (type == CompletionType.Completed)
        {
            this.Person.Die(this.Reason);
        }
    }

    public static void Enqueue(Person person, DeathReason reason)
    {
        // The work runs on a later Update event rather than during the current call.
        CoroutineHandler.InvokeLater(CoroutineEvents.Update, () =>
        {
            var a = person.EnqueueAction<DieAction>(ActionType.Die, ActionInfo.FromSelf(person));
            a.Reason = reason;

            // This iterates over a snapshot of the actions and skips the new DieAction by
            // reference, so only the death remains.
            foreach (var other in person.AllActions.Where(a2 => a2 != a).ToArray())
                person.CancelAction(other);
        });
    }
}

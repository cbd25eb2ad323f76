/*
 * Non-cancellable action that keeps an exhausted person asleep, sitting on the ground, while
 * energy is restored each update. It spawns a rising particle about every 1.25 scaled seconds, and
 * blocks conversations. When energy reaches 15%, the Asleep emotion is replaced by PassedOut for
 * three hours.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action in which a <see cref="Person"/> passes out from exhaustion.
/// </summary>
internal class PassOutAction : Action
{
    private TimeSpan particleTime;

    public PassOutAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public override void Initialize()
    {
        // The amount and duration are maxed, so the emotion ends only when OnCompleted removes it.
        this.Person.AddEmotion(EmotionModifier.Asleep, int.MaxValue, TimeSpan.MaxValue, this.Type);
    }

    public override bool CanCancel(Action cancelSource)
    {
        return false;
    }

    public override bool CanEnqueueConversation(Person person, ActionType type) => false;

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.Update(time, passedInGame, speedMultiplier);

        // Clears only the Eyes bit and leaves every other worn layer set.
        this.Person.WornLayers &= ~ClothesLayer.Eyes;
        this.Person.CurrentPose = Pose.SittingGround;
        this.Person.RestoreNeed(NeedType.Energy, 10, this.Info, speedMultiplier);
        this.Person.AddMemory<Memory>(MemoryType.Slept, this.Info);
        
        // zzzz
        this.particleTime += time.ElapsedGameTime * speedMultiplier;
        if(this.particleTime.TotalSeconds >= 1.25)
        {
            // Reset to zero rather than reduced, so any overshoot past 1.25 is dropped.
            this.particleTime = TimeSpan.Zero;
            Particle.Spawn(this.Person.Map, this.Person.VisualPosition, p => new Particle(TextureHandler.ParticleTexture[2, 1], TimeSpan.FromSeconds(5), p, this.Person.Floor) {
                DrawOffset = new Vector2(-Tile.Width / 6f, -Tile.Height) + TextureHandler.ParticleTexture[2, 1].Size.ToVector2() / 2f,
                DepthPosOffset = new Vector2(0, 1), Motion = new Vector2(0, -0.0025f), Friction = Vector2.One, 
                ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0f, 0.75f))});
        }
    }

    /// <summary>
    /// Stays active only below 15% energy. A person already at or above that completes on the first
    /// check.
    /// </summary>
    public override CompletionType IsCompleted() =>
        this.Person.GetNeedPercentage(NeedType.Energy) < 0.15f ? CompletionType.Active : CompletionType.Completed;

    public override void OnCompleted(CompletionType type)
    {
        base.OnCompleted(type);
        this.Person.RemoveEmotion(EmotionModifier.Asleep);
        this.Person.AddEmotion(EmotionModifier.PassedOut, 6, TimeSpan.FromHours(3), this.Type);
    }
}

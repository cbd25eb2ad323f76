/*
 * Breakable furniture wears down while people use it and can become broken. ActionUpdate calls
 * WearDown only for fully in-progress top-level actions; WearDown adds the passed time to
 * breakTimer and may set Broken at random. While Broken and in the world, Update plays effects
 * chosen by the type's BrokenBehavior flags. Being broken blocks new actions, fails running ones,
 * cuts the price to a quarter and lowers the decorative rating by 3.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Actions;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Objects;

/// <summary>
/// Object that can break.
/// Usually comes with a reliability value in the FurnitureType's Settings.
/// </summary>
public class BreakableFurniture : Furniture, IUpdatingObject
{
    /// <summary>
    /// Each value is a separate bit, so a type's setting can combine several behaviors.
    /// </summary>
    [Flags]
    public enum BrokenBehavior
    {
        Puddles = 1 << 0,
        Dripping = 1 << 1,
        ElectricityCrackle = 1 << 2,
        Smoke = 1 << 3,
        Electrocution = 1 << 4,
    }

    [DataMember]
    public bool Broken;

    /// <summary>
    /// How many in-game hours of repair have been finished so far
    /// </summary>
    [DataMember]
    public float RepairProgress;

    /// <summary>
    /// How much in-game time has passed since the last break down
    /// </summary>
    [DataMember]
    private TimeSpan breakTimer;

    /// <summary>
    /// Gathers in-game time between puddle rolls in Update.
    /// </summary>
    private TimeSpan puddleTimer;
    /// <summary>
    /// Holds the looping sound started by Dripping or ElectricityCrackle. Both check it for null
    /// first, so at most one of them starts a sound.
    /// </summary>
    private SoundEffectInstance? playingBrokenSound;

    /// <summary>
    /// OnWearDown fires on every WearDown call, even for types without a reliability value.
    /// </summary>
    public event Action<TimeSpan>? OnWearDown;
    public event System.Action? OnBreak;

    public BreakableFurniture(Guid id, FurnitureType type, int[] colors, Map map, Vector2 pos, float floor) : base(id, type, colors, map, pos, floor)
    {
    }

    public virtual void Update(Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        if (this.Broken && this.IsInWorld)
        {
            // This camera-relative rotation positions the dripping and smoke particles.
            var rotation = this.Rotation.RotateBy(Options.Instance.CameraRotation);
            var behavior = this.Type.Settings.BrokenBehavior;

            if (behavior.HasFlag(BrokenBehavior.Puddles))
            {
                // Every 10 in-game minutes there is one 15% roll, so a puddle appears on average
                // about every 10 / 0.15 ≈ 67 in-game minutes.
                this.puddleTimer += passedInGame;
                if (this.puddleTimer.TotalMinutes >= 10)
                {
                    if (Random.NextSingle() <= 0.15f)
                    {
                        var around = this.Map.GetClosestEmptyTile(this.Position, 1, 2, true, false);
                        // The puddle goes at the center of the empty tile found; if none is found,
                        // none is placed.
                        if (around.HasValue)
                            this.Map.AddObject(FurnitureType.Puddle.Construct<Furniture>(new int[1], this.Map, around.Value.ToVector2() + Vector2.One / 2, this.Floor));
                    }

                    // Reset whether or not a puddle was placed, so the next roll waits another
                    // full 10 minutes.
                    this.puddleTimer = TimeSpan.Zero;
                }
            }

            if (behavior.HasFlag(BrokenBehavior.Dripping))
            {
                // This roll happens once per Update call and is not scaled by passedInGame, so
                // particle frequency follows the update rate.
                if (Random.NextSingle() <= 0.3f)
                    Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[0, 0], TimeSpan.FromSeconds(2), p, this.Floor)
                    {
                        CameraOffset = -rotation.Offset().ToVector2() * 0.45f - new Vector2(0.5f) + Random.NextSingle() * (this.Type.GetSize(rotation).ToVector2() - Vector2.One),
                        CameraMotion = new Vector2(-0.04f * Random.NextSingle(1, 1.15f), -0.04f * Random.NextSingle(1, 1.15f)),
                        Gravity = 0.0006f,
                        ScaleFunction = Easings.AndReverse(Easings.OutExpo),
                        ParentInfo = this.ParentInfo,
                        IgnoreParentDrawPos = true,
                        DepthOffset = 0.001f
                    });

                // Started only once; later updates reuse the same instance.
                if (this.playingBrokenSound == null)
                    this.playingBrokenSound = this.Map.PlaySound("Sounds/Sink", this.Position, this.Floor, 0.5f, 0, true, true);
            }

            if (behavior.HasFlag(BrokenBehavior.ElectricityCrackle))
            {
                if (Random.NextSingle() <= 0.04f)
                    Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[1, 0], TimeSpan.FromSeconds(Random.NextSingle(0.25f, 0.5f)), p, this.Floor)
                    {
                        CameraOffset = Random.NextSingle() * (this.Type.GetSize(this.Rotation).ToVector2() - Vector2.One),
                        DrawOffset = new Vector2(Random.NextSingle(-0.25f, 0.25f) * Tile.Width, Random.NextSingle(-0.65f, 0) * Tile.Height),
                        DepthPosOffset = new Vector2(1),
                        ScaleFunction = Easings.ScaleOutput(Easings.OutQuad, 0, 0.5f),
                        ParentInfo = this.ParentInfo
                    });

                if (this.playingBrokenSound == null)
                    this.playingBrokenSound = this.Map.PlaySound("Sounds/ElectricityCrackle", this.Position, this.Floor, 0.75f, 0, true, true);
            }

            if (behavior.HasFlag(BrokenBehavior.Smoke))
            {
                if (Random.NextSingle() <= 0.35f)
                    Particle.Spawn(this.Map, this.Position, p => new Particle(TextureHandler.ParticleTexture[2, 0], TimeSpan.FromSeconds(Random.NextSingle(2, 4)), p, this.Floor)
                    {
                        CameraOffset = new Vector2(Random.NextSingle(-0.15f, 0.15f), Random.NextSingle(-0.15f, 0.15f)) + Random.NextSingle() * (this.Type.GetSize(rotation).ToVector2() - Vector2.One),
                        CameraMotion = new Vector2(-0.005f * Random.NextSingle(1, 1.5f), -0.005f * Random.NextSingle(1, 1.5f)),
                        DrawOffset = new Vector2(0, -Tile.Height * 0.65f),
                        ScaleFunction = Easings.AndReverse(Easings.ScaleOutput(Easings.InOutSine, 0, 0.75f)),
                        ParentInfo = this.ParentInfo,
                        DepthOffset = 0.15f
                    });
            }
        }
        else
        {
            // Runs whenever the object is not broken or is out of the world, silencing any broken
            // sound.
            this.playingBrokenSound?.Stop();
        }
    }

    public virtual void WearDown(TimeSpan passedInGame)
    {
        // Fires before the reliability check.
        this.OnWearDown?.Invoke(passedInGame);

        var rel = this.Type.Settings.Reliability;
        // Types without a reliability value never break through wear.
        if (!rel.HasValue)
            return;

        this.breakTimer += passedInGame;
        // The random bound is reliability × 5 minus the accumulated hours, so it shrinks as wear
        // builds. For example, reliability 10 gives a bound of 50 - hours, which reaches 0 after
        // 50 in-game hours of wear.
        if (Random.NextSingle(rel.Value * 5 - (float)this.breakTimer.TotalHours) <= 0)
        {
            // Resetting the timer makes the next breakdown count from zero.
            this.breakTimer = TimeSpan.Zero;
            this.Broken = true;
            this.OnBreak?.Invoke();
        }
    }

    public override CanExecuteResult CanExecuteAction(ActionType action, ActionInfo info, bool automatic, bool isAuxiliary)
        => this.Broken ? CanExecuteResult.ObjectBroken : base.CanExecuteAction(action, info, automatic, isAuxiliary);

    public override void ActionUpdate(Action action, Microsoft.Xna.Framework.GameTime time, TimeSpan passedInGame, float speedMultiplier, bool isAuxiliary)
    {
        base.ActionUpdate(action, time, passedInGame, speedMultiplier, isAuxiliary);

        // Sub-actions (those with a Parent) and actions not yet fully in progress cause no wear
        // and are not failed here.
        if (!action.FullyInProgress || action.Parent != null)
            return;

        if (this.Broken)
        {
            // An action already running on an object that has broken is forced to fail.
            action.TryForceResult(CompletionType.Failed, CanExecuteResult.ObjectBroken, this);
            return;
        }

        // People with the HouseholdHero personality cause no wear.
        if (action.Person.HasPersonality(PersonalityType.HouseholdHero))
            return;

        this.WearDown(passedInGame);
    }

    /// <summary>
    /// A broken object sells for a quarter of its price, so 200 becomes 50.
    /// </summary>
    public override float GetPrice() => base.GetPrice() * (this.Broken ? 0.25f : 1);

    public override void GetDescription(List<string> description, bool forHoverInfo)
    {
        base.GetDescription(description, forHoverInfo);

        // Reliability and broken state show only in the full description, not in hover info.
        if (!forHoverInfo && this.Type.Settings.Reliability.HasValue)
        {
            description.Add(Localization.Get(LnCategory.Ui, "Reliability", this.Type.Settings.Reliability));
            if (this.Broken)
                description.Add(Localization.Get(LnCategory.Ui, "Broken"));
        }
    }

    public override float GetDecorativeRating(Room room)
        => base.GetDecorativeRating(room) + (this.Broken ? -3 : 0);

    /// <summary>
    /// Stops any looping broken sound so it does not keep playing after removal.
    /// </summary>
    public override void OnRemoved()
    {
        base.OnRemoved();
        this.playingBrokenSound?.Stop();
    }
}

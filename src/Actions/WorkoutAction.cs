using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Actions.Handlers;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>Represents an <see cref="Action"/> which is part of the workout cycle.</summary>
abstract class WorkoutAction : MultiAction
{
    /// <summary>
    /// Not serialized, but each subclass passes it again through its constructor.
    /// </summary>
    private readonly int skillGain;

    [DataMember]
    private int lastOutfit;

    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    /// <param name="skillGain">The amount of <see cref="SkillType.Fitness"/> gained every second.</param>
    protected WorkoutAction(ActionType type, ActionInfo info, int skillGain) : base(type, info)
    {
        this.skillGain = skillGain;
    }

    /// <inheritdoc />
    protected override IEnumerable<Action> CreateFirstActions() => this.GoToActionLocation();

    /// <inheritdoc />
    protected override void AndThenInitialize()
    {
        this.lastOutfit = this.Person.CurrentOutfitIndex;
        this.Person.SetCurrentOutfit(ClothesIntention.Workout);
    }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // The level is compared before and after the gain to catch a level-up within this update.
        var oldLevel = this.Person.GetSkillLevel(SkillType.Fitness);
        this.Person.GainSkill(SkillType.Fitness, this.skillGain, this.Info, speedMultiplier);
        if (oldLevel != this.Person.GetSkillLevel(SkillType.Fitness))
            this.Person.AddEmotion(EmotionModifier.FitnessLevelUp, 2, TimeSpan.FromHours(3), this.Type);

        var fitnessPercentage = this.Person.GetSkillTotalPercentage(SkillType.Fitness);
        // Fitter people lose less energy: at 0% fitness the drain is 30, at 50% it is 15, and at
        // 100% it is 0.
        this.Person.DepleteNeed(NeedType.Energy, 30 * (1 - fitnessPercentage), speedMultiplier);
        this.Person.DepleteNeed(NeedType.Hygiene, 20, speedMultiplier);
        this.Person.RestoreNeed(NeedType.Entertainment, 15, this.Info, SkillType.Fitness, speedMultiplier);

        if (this.Person.HasPersonality(PersonalityType.Lazy))
            this.Person.AddEmotion(EmotionModifier.LazyWorkout, 3, TimeSpan.FromHours(1), this.Type);
    }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted()
    {
        var fitnessPercentage = this.Person.GetSkillTotalPercentage(SkillType.Fitness);
        // Duration grows with fitness, from 15 minutes at 0% to 30 minutes at 100%.
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(15 * (fitnessPercentage + 1)))
            .AnyInactive(this.CancelIfEmotional(EmotionType.Uncomfortable));
    }

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        this.Person.SetCurrentOutfit(this.lastOutfit);
        // Sessions of at least 5 minutes have a 15% chance of an injury roll; a better fitness
        // quality roll lowers the chance of a pulled muscle.
        if (this.InProgressTime.TotalMinutes >= 5 && Action.Random.NextSingle() >= 0.85f)
        {
            var quality = SkillType.Fitness.GetRandomQuality(this.Person, Action.Random);
            if (Action.Random.NextSingle() > quality.GetChanceModifier())
                this.Person.AddEmotion(EmotionModifier.PulledMuscle, 4, TimeSpan.FromHours(12), this.Type);
        }
    }

    /// <summary>Checks if the given action can be executed.</summary>
    /// <param name="info">The basic action info.</param>
    /// <param name="automatic">Whether the action is started automatically.</param>
    public static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
    {
        // An existing pulled muscle blocks every workout until it wears off.
        if (info.Person.HasEmotionModifier(EmotionModifier.PulledMuscle))
            return new("BlockedByPulledMuscle", CanExecuteResult.ResultType.Invalid);

        return ActionType.IsNotEmotional(info, EmotionType.Uncomfortable, EmotionType.Stunned)
            .BothValid(() => ActionType.CanExecuteAll(info, automatic, ActionType.IsNotPregnant, ActionType.IsEmptyHanded));
    }
}

/// <summary>An <see cref="Action"/> for going jogging and trying to train fitness.</summary>
class GoJoggingAction : WorkoutAction
{
    /// <summary>
    /// Serialized so the current walk of the jog is restored with the action.
    /// </summary>
    [DataMember]
    private readonly UnderlyingActionHandler underlying;

    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    public GoJoggingAction(ActionType type, ActionInfo info) : base(type, info, 15)
    {
        this.underlying = new(this);
    }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.underlying.Update(time, passedInGame, speedMultiplier);

        // if the underlying action is no longer active, it's time to move to a new one, in this case, another walk
        while (this.underlying.IsCompleted() != CompletionType.Active)
        {
            // find a random point
            var posOpt = this.Person.Map.GetRandomTile(Action.Random, this.Person.Position, 0, 32, false, false, true, p =>
            {
                // don't walk on lots, and avoid water (pathCostModifiers higher than 2)
                if (this.Person.Map.GetLot(p) == null)
                    return this.Person.Map.GetTile(p, 0) is { } tile && tile.PathCostModifier <= 2;
                // Tiles on lots are never chosen.
                return false;
            });
            // found a valid point, continue
            if (posOpt is { } pos)
            {
                // Each leg is one random walk within 32 tiles of the person's current position.
                var walkInfo = ActionInfo.FromLocation(this.Person, this.Person.Map, pos, 0);
                this.underlying.InitializeExact(new WalkAction(walkInfo)
                {
                    // we're faster than normal walking! (normal = 1)
                    SpeedMultiplier = 1.5f + this.Person.GetSkillTotalPercentage(SkillType.Fitness) * 0.25f,
                    DrainEnergy = false
                });
            }
            // no valid points found
            else
            {
                // With no reachable tile the jog fails at once; the return also leaves the loop,
                // which would otherwise never end.
                this.ForceResult = CompletionType.Failed;
                return;
            }
        }
        // pose when walking
        if (this.underlying.Action is WalkAction { PathReady: true })
            this.Person.CurrentPose = Pose.Running;
    }

    /// <inheritdoc />
    public override bool Validate(Person person) => base.Validate(person) && this.underlying.Validate(this, person);

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        this.underlying.OnCompleted(type);
        if (this.InProgressTime.TotalMinutes >= 10 && Action.Random.NextSingle() <= 0.5f)
            this.Person.AddEmotion(EmotionModifier.EnergizingJog, 4, TimeSpan.FromHours(2), this.Type);
    }

    /// <inheritdoc />
    public override Action GetNextAction(CompletionType completion) => completion switch
    {
        // go back to the starting location when jogging is finished (normal)
        CompletionType.Completed => ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, this.Person.Map, this.Info.ActionLocation, this.Info.ActionFloor)),
        _ => null
    };
}

/// <summary>An <see cref="Action"/> for running on a treadmill.</summary>
class RunOnTreadmillAction : WorkoutAction
{
    /// <summary>
    /// Not serialized; the ??= below starts the sound only once per action.
    /// </summary>
    private SoundEffectInstance playingSound;
        
    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    public RunOnTreadmillAction(ActionType type, ActionInfo info) : base(type, info, 25) { }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        // The spot faces away from the treadmill's rotation. If the treadmill is missing or taken,
        // the action fails.
        if (this.Info.GetActionObject<Furniture>() is not { } treadmill || !this.Person.OccupyFreeActionSpot(treadmill, ObjectCategory.Treadmill, true, treadmill.Rotation.Opposite()))
            this.ForceResult = CompletionType.Failed;
        else
        {
            this.Person.CurrentPose = Pose.Running;
            // Animation speed runs from 1x at 0% fitness to 2x at 100%.
            this.Person.AnimationSpeed = 1 + this.Person.GetSkillTotalPercentage(SkillType.Fitness);

            this.playingSound ??= treadmill.Map.PlaySound("Sounds/Treadmill", treadmill.Position, treadmill.Floor);
        }
    }

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        this.playingSound?.Stop();
        if (this.InProgressTime.TotalMinutes >= 10 && Action.Random.NextSingle() <= 0.75f)
            this.Person.AddEmotion(EmotionModifier.EnergizingJog, 4, TimeSpan.FromHours(2), this.Type);
    }
}

/// <summary>An <see cref="Action"/> for lifting weights (dumbbells).</summary>
class LiftWeightsAction : WorkoutAction
{
    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    public LiftWeightsAction(ActionType type, ActionInfo info) : base(type, info, 25) { }

    /// <inheritdoc />
    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();
        // The dumbbell is created in hand here and removed on completion, so cancellation also
        // clears it.
        this.Person.SetHeldObject<Furniture>(FurnitureType.Dumbbell, null, null);
        this.Person.Map.PlaySound("Sounds/PutDownWeights", this.Person.VisualPosition, this.Person.Floor);
    }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.OccupyFreeActionSpot(this.Info, null);
        this.Person.CurrentPose = Pose.WorkingStanding;
        this.Person.AnimationSpeed = 0.15f;
    }

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        this.Person.RemoveHeldObject<Furniture>();
        this.Person.Map.PlaySound("Sounds/PutDownWeights", this.Person.VisualPosition, this.Person.Floor);
        if (this.InProgressTime.TotalMinutes >= 5 && Action.Random.NextSingle() <= 0.75f)
            this.Person.AddEmotion(EmotionModifier.EnergizingDumbbells, 4, TimeSpan.FromHours(2), this.Type);
    }
}

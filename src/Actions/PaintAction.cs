/*
 * Action in which a person paints at an easel. It walks to a free easel spot, starts a new custom
 * painting if none is involved, and holds a paintbrush. Each update then advances the painting's
 * progress until it reaches 1, at which point quality is decided. CanExecute gates access by
 * money, ownership and whether the painting is finished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

/// <summary>
/// An action in which a <see cref="Person"/> creates a <see cref="Painting"/>.
/// </summary>
internal class PaintAction : MultiAction
{
    public PaintAction(ActionType type, ActionInfo info) : base(type, info)
    {
    }

    public override bool CanMultitask(Action other) => other is SocialAction;

    /// <summary>
    /// Progress of the involved painting, or null when no painting is involved yet.
    /// </summary>
    public override float? GetProgress() => this.Info.GetInvolvedObject<Painting>()?.Progress;

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var painting = this.Info.GetInvolvedObject<Painting>();
        // The spot is taken from an existing painting's parent furniture, or otherwise from the
        // action object. If no spot is free, nothing is yielded and no walk happens.
        var spot = (painting != null ? painting.ParentFurniture : this.Info.GetActionObject<Furniture>())
                  .GetFreeActionSpotInfo(this.Person, ObjectCategory.Easel);
        if (spot != null)
            yield return ActionType.GoHere.Construct(spot);
    }

    protected override void AndThenInitialize()
    {
        var painting = this.Info.GetInvolvedObject<Painting>();
        if (painting == null)
        {
            var furniture = this.Info.GetActionObject<Furniture>();
            // The new painting is a child of the easel and uses the easel's rotation.
            painting = furniture.AddChild<Painting>(FurnitureType.CustomPainting, furniture.Rotation);
            var skill = this.Person.GetSkillLevel(SkillType.Painting);
            // Only types whose MinLevel is at or below the skill qualify, weighted by MinLevel +
            // 1. At skill 5, types with MinLevel 0 and 4 get weights 1 and 5.
            painting.PaintingType = Action.Random.GetRandomWeightedEntry(
                PaintingType.Types.Values.Where(t => skill >= t.MinLevel).ToArray(), t => t.MinLevel + 1);
            painting.Progress = 0;
            painting.SetCreator(this.Person);
            // The furniture price is charged only here, when a new painting is started, not when
            // an unfinished one is resumed.
            this.Person.Money -= painting.Type.Settings.Price;
        }

        this.Person.SetHeldObject<Furniture>(FurnitureType.PaintBrush);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var painting = this.Info.GetInvolvedObject<Painting>();
        // A missing painting or one already at progress 1 is not advanced. No skill or need is
        // gained then.
        if (painting is { Progress: < 1 })
        {
            // The progress rate is 0.00015 per update times the efficiency modifier. At a modifier
            // of 1, it takes about 6667 updates to finish.
            painting.Progress +=
                0.00015f * this.Person.GetEfficiencyModifier(speedMultiplier, this.Info, SkillType.Painting);
            this.Person.GainSkill(SkillType.Painting, 50, this.Info, speedMultiplier);
            this.Person.RestoreNeed(NeedType.Entertainment, 25, this.Info, SkillType.Painting, speedMultiplier);
            this.Person.CurrentPose = Pose.WorkingStanding;
            // The person faces opposite to the painting's rotation, toward its front.
            this.Person.Rotation = painting.Rotation.Opposite();

            // Runs only on the update that reaches 1, since later updates fail the progress check
            // above.
            if (painting.Progress >= 1)
            {
                painting.Quality = SkillType.Painting.GetRandomQuality(this.Person, Action.Random, source: this.Type);
                // This personality overrides the random quality with Masterpiece and sets
                // EmitsCreativeEmotion.
                if (this.Person.HasPersonality(PersonalityType.PerfectPainter))
                {
                    painting.EmitsCreativeEmotion = true;
                    painting.Quality = Quality.Masterpiece;
                }
                painting.SetCreator(this.Person, true);
            }
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        var painting = this.Info.GetInvolvedObject<Painting>();
        // The painting can disappear mid-action, which counts as failure.
        if (painting == null)
            return CompletionType.Failed;
        if (painting.Progress < 1)
            return CompletionType.Active;
        return CompletionType.Completed;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // The brush is removed on every completion type, including failure.
        this.Person.RemoveHeldObject<Furniture>();
    }

    /// <summary>
    /// Returns Hidden without an easel. A new painting requires at least 50 money. Someone else's
    /// painting returns NotYours, and a finished painting returns Hidden.
    /// </summary>
    public static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
    {
        var obj = info.GetInvolvedObject<Furniture>(ObjectCategory.Easel);
        if (obj == null)
            return CanExecuteResult.Hidden;

        var painting = obj.GetChildren<Painting>().FirstOrDefault();
        if (painting == null)
            return info.Person.Money >= 50 ? CanExecuteResult.Valid : CanExecuteResult.NotEnoughMoney;

        if (painting.Creator != info.Person)
            return CanExecuteResult.NotYours;
        return painting.Progress < 1 ? CanExecuteResult.Valid : CanExecuteResult.Hidden;
    }
}

/*
 * Plays with a toy car that the behavior either picks up or spawns with random colors, after first
 * walking to the closest empty tile near the toy. While playing, the person sits on the ground,
 * regains Entertainment, loses boredom and trains Communication. The action completes after 25
 * minutes and may add an emotion.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Actions;

/// <summary>
/// Action which makes the NPC play with a toy.
/// </summary>
class PlayWithToyAction : BehaviorAction<PickUpOrSpawnBehavior>
{
    /// <summary>
    /// Counts as fully in progress only once the person has stopped moving.
    /// </summary>
    public override bool FullyInProgress => base.FullyInProgress && !this.Person.IsMoving;

    public PlayWithToyAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new(
            this,
            () => FurnitureType.ToyCar,
            FurnitureType.ToyCar.Settings.ColorSchemes.Select(s => Random.Next(s.Count)).ToArray());
    }

    protected override IEnumerable<Action> CreateFirstActions()
    {
        var list = base.CreateFirstActions().ToList();
        if (list.Count <= 0)
            yield break;

        var toy = this.Info.GetActionObject<Furniture>();
        var spotToSit = this.Info.GoalMap.GetClosestEmptyTile(toy.Position, toy.Floor, 5, false, true, true, true);
        // If the base produced no steps or no empty tile is found, nothing is yielded at all.
        // Otherwise the base steps come first and the walk to the tile comes last.
        if (spotToSit.HasValue)
        {
            foreach (var action in list)
                yield return action;

            yield return ActionType.GoHere.Construct<Action>(ActionInfo.FromLocation(this.Person, this.Info.GoalMap, spotToSit.Value, toy.Floor));
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = Pose.WorkingSittingGround;
        this.Person.AnimationSpeed = .5f;
        this.Person.RestoreNeed(NeedType.Entertainment, 50, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, .0001f, speedMultiplier);
        this.Person.GainSkill(SkillType.Communication, 5, this.Info, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted()
        => this.CompleteIfTimeUp(TimeSpan.FromMinutes(25));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        // add emotions
        if (this.ElapsedTime.TotalMinutes >= 15)
        {
            // Only reached after at least 15 elapsed minutes. FunPlaying for 1 to 2 hours comes
            // half the time; otherwise InspiringPlaying comes with a 0.75 chance, which is 37.5%
            // overall.
            if (Random.NextSingle() <= .5f)
                this.Person.AddEmotion(EmotionModifier.FunPlaying, 3, TimeSpan.FromHours(Random.NextSingle(1, 2)), this.Type);
            else if (Random.NextSingle() <= .75f)
                this.Person.AddEmotion(EmotionModifier.InspiringPlaying, 4, TimeSpan.FromHours(2), this.Type);
        }
    }

    public override Action GetNextAction(CompletionType completion)
    {
        // Half the time no follow-up action is returned, whatever the completion type.
        if (Random.NextSingle() <= .5f)
            return null;

        return base.GetNextAction(completion);
    }
}

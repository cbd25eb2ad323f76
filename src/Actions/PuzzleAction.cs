/*
 * Works on a desk puzzle. Each update raises the puzzle's completion by an efficiency-scaled
 * amount while restoring entertainment, lowering boredom and training reasoning. It ends at full
 * completion, after thirty minutes, or on discomfort. The outcome may add a positive emotion or,
 * after a long unfinished attempt, a negative one. The nested Shuffle action resets completion to
 * zero.
 */
using Microsoft.Xna.Framework;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for working on a puzzle
/// </summary>
internal class PuzzleAction : BehaviorAction<WorkAtDeskObjectBehavior> {

    public PuzzleAction(ActionType type, ActionInfo info) : base(type, info) {
        this.Behavior = new WorkAtDeskObjectBehavior(this, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(2));
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        var puzzle = this.Info.GetActionObject<Puzzle>();
        // A missing puzzle skips all gains, and the completion check then reports failure.
        if (puzzle == null)
            return;

        // Completion runs from 0 to 1, so at an efficiency modifier of 1 a puzzle takes 10,000
        // updates.
        puzzle.Completion += .0001f * this.Person.GetEfficiencyModifier(speedMultiplier, this.Info, SkillType.Reasoning);

        // People older than child age restore 25; child age and younger restore 10.
        this.Person.RestoreNeed(NeedType.Entertainment, this.Person.Age > AgeGroup.Child ? 25 : 10, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, .0002f, speedMultiplier);
        this.Person.GainSkill(SkillType.Reasoning, 20, this.Info, speedMultiplier);
        this.Person.AnimationSpeed = .35f;
    }

    protected override CompletionType AndThenIsCompleted() {
        var p = this.Info.GetActionObject<Puzzle>();

        if (p == null)
            return CompletionType.Failed;

        // Full completion takes priority; otherwise the thirty-minute timer's result is used when
        // inactive, and the discomfort check when the timer is still active.
        return p.Completion >= 1 ? CompletionType.Completed : this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), false, null, 0.1f, true).AnyInactive(this.CancelIfEmotional(EmotionType.Uncomfortable));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed) {
            // There is an 80% chance of the positive emotion on a solved puzzle.
            if (Random.NextSingle() <= .8F)
                this.Person.AddEmotion(EmotionModifier.PuzzlePositive, 3, TimeSpan.FromHours(2), this.Type);
        } else if (this.InProgressTime.TotalMinutes >= 10 && Random.NextSingle() <= .4F) {
            // Unfinished attempts of at least ten minutes have a 40% chance of a negative emotion,
            // with a separate variant for child age and below.
            var emo = this.Person.Age <= AgeGroup.Child ? EmotionModifier.PuzzleNegativeChild : EmotionModifier.PuzzleNegative;
            this.Person.AddEmotion(emo, 3, TimeSpan.FromHours(2), this.Type);
        }
    }

    public override bool CanMultitask(Action other) {
        // Only social actions can run alongside puzzling.
        return other is SocialAction;
    }

    /// <summary>
    /// An action for shuffling around the pieces of a puzzle, which lowers the in-progress-completion back to zero
    /// </summary>
    public class Shuffle : BehaviorAction<WorkAtDeskObjectBehavior> {

        public Shuffle(ActionType type, ActionInfo info) : base(type, info) { }

        protected override CompletionType AndThenIsCompleted() {
            // A five-minute timer with default options.
            return CompleteIfTimeUp(TimeSpan.FromMinutes(5));
        }

        protected override void AndThenOnCompleted(CompletionType type) {
            base.AndThenOnCompleted(type);

            // Only a completed shuffle resets the puzzle; an interrupted one keeps its progress.
            if (type == CompletionType.Completed) {
                var p = this.Info.GetActionObject<Puzzle>();
                if (p != null)
                    p.Completion = 0;
            }
        }
    }

}

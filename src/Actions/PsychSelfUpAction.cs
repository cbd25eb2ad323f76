/*
 * Makes the person run for three minutes with an animation that speeds up over time. It grants an
 * hour-long emotion only if the timer ran out normally.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using System;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.World;

namespace TinyLife.Actions;

/// <summary>
/// An action for psyching yourself up, by running around for a bit, and then being happy
/// </summary>
internal class PsychSelfUpAction : Action {

    public PsychSelfUpAction(ActionType type, ActionInfo info) : base(type, info) { }

    public override void Update(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.Update(time, passedInGame, speedMultiplier);

        this.Person.CurrentPose = Objects.Pose.Running;
        // The speed grows by half a unit per elapsed minute: 0.5 at the start, 1.0 after one
        // minute and 2.0 at the three-minute end.
        this.Person.AnimationSpeed = .5f + (float)this.ElapsedTime.TotalMinutes * .5f;
    }

    public override CompletionType IsCompleted() {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3));
    }

    public override void OnCompleted(CompletionType type) {
        base.OnCompleted(type);

        // A canceled or failed run gives no emotion.
        if (type == CompletionType.Completed)
            this.Person.AddEmotion(EmotionModifier.PsychedUp, 10, TimeSpan.FromHours(1), this.Type);
    }

}

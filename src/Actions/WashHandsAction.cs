/*
 * Runs the sink behaviour while restoring hygiene on each update, and finishes after three in-game
 * minutes. On normal completion it removes the DirtyHandsAfterToilet emotion.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Emotions;
using TinyLife.Actions.Behaviors;

namespace TinyLife.Actions;

class WashHandsAction : BehaviorAction<SinkBehavior>
{
    public WashHandsAction(ActionType type, ActionInfo info) : base(type, info) {}

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        // The hygiene gain is scaled by speedMultiplier and runs after the base behaviour update.
        this.Person.RestoreNeed(NeedType.Hygiene, 20, this.Info, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(3));
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        if (type == CompletionType.Completed)
            this.Person.RemoveEmotion(EmotionModifier.DirtyHandsAfterToilet);
    }
}

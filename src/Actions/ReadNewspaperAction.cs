/*
 * Has the person fetch and sit down with a Newspaper for 10 in-game minutes, slowly restoring
 * entertainment and allowing social multitasking. Only a full completion rewards it: children and
 * younger get a child-specific emotion, and others get the news emotions 85% of the time.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;

namespace TinyLife.Actions;

internal class ReadNewspaperAction : BehaviorAction<GetAndSitDownBehavior>
{
    public ReadNewspaperAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new GetAndSitDownBehavior(this, false, false, FurnitureType.Newspaper);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.RestoreNeed(NeedType.Entertainment, 5, this.Info, speedMultiplier);
        this.ThinkAlone(time, speedMultiplier, EmoteCategory.Travel | EmoteCategory.Food | EmoteCategory.Object | EmoteCategory.Emotion);
    }

    public override bool CanMultitask(Action other) => other is SocialAction;

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(10));

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // A canceled or failed read gives no emotion at all.
        if (type == CompletionType.Completed)
        {
            // AgeGroup is compared by order, so Child and any earlier group take this branch and
            // never reach the news roll.
            if (this.Person.Age <= AgeGroup.Child)
                this.Person.AddEmotion(EmotionModifier.ReadNewspaperChild, 3, TimeSpan.FromHours(1), this.Type);
            else if (Random.NextSingle() <= 0.85f)
                // same as in WatchTvAction
                WatchTvAction.GiveNewsEmotions(this.Person, this.Type);
        }
    }
}

/*
 * Runs a book-reading activity. A ReadBehavior fetches a Book, and once the person is fully
 * reading, each update restores entertainment, lowers boredom and the WritersBlock modifier, and
 * lets the person think. The action ends after 30 in-game minutes and then grants the ReadBook
 * emotion.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Misc;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.World;

namespace TinyLife.Actions;

internal class ReadAction : BehaviorAction<ReadBehavior>
{
    public ReadAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new ReadBehavior(this, () => FurnitureType.Book);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30));

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.FullyInProgress)
        {
            // Ages below Adult restore entertainment at a rate of 15, while Adult and older ages
            // restore it at 25.
            this.Person.RestoreNeed(NeedType.Entertainment, this.Person.Age < AgeGroup.Adult ? 15 : 25, this.Info, speedMultiplier);
            this.Person.LowerEmotion(EmotionType.Bored, 0.00006f, speedMultiplier);
            this.Person.LowerEmotionModifier(EmotionModifier.WritersBlock, 0.0002f, speedMultiplier);
            this.ThinkAlone(time, speedMultiplier, EmoteCategory.Travel | EmoteCategory.Food | EmoteCategory.Object | EmoteCategory.Emotion);
        }
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // This is added for every completion type, so a canceled read still grants the emotion.
        this.Person.AddEmotion(EmotionModifier.ReadBook, 3, TimeSpan.FromHours(2), this.Type);
    }
}

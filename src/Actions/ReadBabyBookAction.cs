/*
 * Lets a person read a BabyBook for 15 in-game minutes. While fully in progress it restores
 * entertainment, lowers boredom and trains Reading, and at the end it adds a positive or negative
 * emotion. The nested Help class lets a second person assist by building the same ReadBabyBook
 * action for the helped person. Each update it gives both people social need and extra Reading for
 * the helped person, and on completion it changes their friendship by the reading time.
 */
using System;
using Microsoft.Xna.Framework;
using MLEM.Data;
using MLEM.Misc;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

internal class ReadBabyBookAction : BehaviorAction<ReadBehavior>
{
    public ReadBabyBookAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new ReadBehavior(this, () => FurnitureType.BabyBook);
    }

    protected override CompletionType AndThenIsCompleted() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(15));

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.FullyInProgress)
        {
            this.Person.RestoreNeed(NeedType.Entertainment, 25, this.Info, speedMultiplier);
            this.Person.LowerEmotion(EmotionType.Bored, 0.0001f, speedMultiplier);
            this.Person.GainSkill(SkillType.Reading, 10, this.Info, speedMultiplier);
            this.ThinkAlone(time, speedMultiplier, EmoteCategory.Food | EmoteCategory.Object | EmoteCategory.Emotion);
        }
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        // Only the Minutes component of InProgressTime is checked. At 10 or more, the negative
        // modifier is chosen on a 30% roll or whenever the current emotion is in the negative
        // category; otherwise the positive one is added.
        if (this.InProgressTime.Minutes >= 10)
            if (Random.NextSingle() <= 0.3f || this.Person.Emotion.Category == EmotionType.TypeCategory.Negative)
                this.Person.AddEmotion(EmotionModifier.BabyBookNegative, 2, TimeSpan.FromHours(1), this.Type);
            else
                this.Person.AddEmotion(EmotionModifier.BabyBookPositive, 3, TimeSpan.FromHours(1), this.Type);
    }

    public class Help : HelpAction
    {
        public Help(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info, wasOffered, person)
        {
        }

        /// <summary>
        /// The helped action is built from the helper's main info, so it runs as an ordinary
        /// ReadBabyBookAction with its own rewards on top of the help bonuses.
        /// </summary>
        protected override Action CreateHelpedAction(ActionInfo mainInfo) => ActionType.ReadBabyBook.Construct<Action>(mainInfo);

        protected override void UpdateHelpedAction(Action helpedAction, GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            this.InvokeForBoth((p, _) => p.RestoreNeed(NeedType.Social, 10, helpedAction.Info, speedMultiplier));
            helpedAction.Person.GainSkill(SkillType.Reading, 20, helpedAction.Info, speedMultiplier);
        }

        protected override void OnHelpedActionCompleted(Action helpedAction, CompletionType type)
        {
            // Friendship scales with reading time and is applied through InvokeForBoth. For
            // example, 12 minutes in progress gives 12 * 50 = 600.
            this.InvokeForBoth((p, o) => p.ChangeFriendship(o, helpedAction.InProgressTime.Minutes * 50));

            // Partner may be null, hence the null-conditional call. The penalty needs the read to
            // have been fully in progress and then either a cancel or a 25% roll.
            if (helpedAction.FullyInProgress && (type == CompletionType.Canceled || Random.NextSingle() <= 0.25f))
                this.Partner?.AddEmotion(EmotionModifier.BabyBookHelpNegative, 2, TimeSpan.FromMinutes(30), helpedAction.Type);
        }
    }
}

/*
 * Reads a study book, raising reasoning by 15 and writing by 5 on each update, scaled by
 * speedMultiplier. It completes after one hour through a time-up check that uses efficiency and
 * the reasoning skill. When it ends, a random roll picks a good or a bad book emotion.
 */
using System;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;

namespace TinyLife.Actions;

class StudyBookAction : BehaviorAction<ReadBehavior>
{
    public StudyBookAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new ReadBehavior(this, () => FurnitureType.StudyBook);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        this.Person.GainSkill(SkillType.Reasoning, 15, this.Info, speedMultiplier);
        this.Person.GainSkill(SkillType.Writing, 5, this.Info, speedMultiplier);
    }

    protected override CompletionType AndThenIsCompleted()
    {
        return this.CompleteIfTimeUp(TimeSpan.FromHours(1), efficiencyMatters: true, SkillType.Reasoning);
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // This runs for every completion type. Example: in a negative mood a roll of 0.75 or
        // below, a 75% chance, gives the bad-book emotion (strength 2 for 2 hours); otherwise the
        // chance is 25%. Any other roll gives the good-book emotion (strength 3 for 3 hours).
        if (Random.NextSingle() <= (this.Person.Emotion.Category is EmotionType.TypeCategory.Negative ? 0.75f /* likelihood for bad book if going in with bad mood */ : 0.25f))
            this.Person.AddEmotion(EmotionModifier.BadStudyBook, 2, TimeSpan.FromHours(2), this.Type);
        else
            this.Person.AddEmotion(EmotionModifier.GoodStudyBook, 3, TimeSpan.FromHours(3), this.Type);
    }
}

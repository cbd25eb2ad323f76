/*
 * Lets a person color in a coloring book at a desk while holding a pen. Each update advances the
 * book's Completion and adjusts needs and emotions, and for children it also raises painting
 * skill. The action ends when Completion reaches 1, when time is up, or when the person becomes
 * uncomfortable. At the end the pen is taken away and a memory may be rolled.
 */
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

class ColoringBookAction : BehaviorAction<WorkAtDeskObjectBehavior> {
    public ColoringBookAction(ActionType type, ActionInfo info) : base(type, info) {
    }

    protected override void AndThenInitialize() {
        base.AndThenInitialize();
        var book = this.Info.GetActionObject<ColoringBook>();
        // A finished book is reset to 0 so coloring starts over, rather than completing at the
        // first completion check.
        if (book is { Completion: >= 1 }) {
            book.Completion = 0f;
        }
        // The pen is fake and gets one random color index for each of the pen type's color
        // schemes.
        this.Person.SetHeldObject<Furniture>(FurnitureType.Pen, FurnitureType.Pen.Settings.ColorSchemes.Select(s => Random.Next(s.Count)).ToArray(), fake: true);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier) {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        var book = this.Info.GetActionObject<ColoringBook>();
        if (book == null) {
            return;
        }
        // Progress per update is 0.0003 times the efficiency, with the efficiency floored at 0.1.
        // At efficiency 1 the book fills in about 3334 updates, and an efficiency of 0 counts as
        // 0.1.
        book.Completion += 0.0003f * Math.Max(0.1f, this.Person.GetEfficiencyModifier(speedMultiplier, this.Info, SkillType.Painting));
        // Children and younger get 30 entertainment instead of 10.
        this.Person.RestoreNeed(NeedType.Entertainment, this.Person.Age > AgeGroup.Child ? 10 : 30, this.Info, speedMultiplier);
        this.Person.LowerEmotion(EmotionType.Bored, 0.0002f, speedMultiplier);
        if (this.Person.Age > AgeGroup.Child) {
            this.Person.LowerEmotion(EmotionType.Uneasy, 0.0003f, speedMultiplier);
        } else {
            this.Person.GainSkill(SkillType.Painting, 20, this.Info, speedMultiplier);
        }
        this.Person.AnimationSpeed = 0.65f;
    }

    protected override CompletionType AndThenIsCompleted() {
        var book = this.Info.GetActionObject<ColoringBook>();
        if (book == null) {
            return CompletionType.Failed;
        }
        return book.Completion >= 1f
            ? CompletionType.Completed
            : this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), false, null, 0.1f, true).AnyInactive(this.CancelIfEmotional(EmotionType.Uncomfortable));
    }

    protected override void AndThenOnCompleted(CompletionType type) {
        base.AndThenOnCompleted(type);
        this.Person.RemoveHeldObject<Furniture>();

        const float chanceForPositiveMemory = 0.65f;
        const float chanceForNegativeMemory = 0.75f;
        // Memories need at least 10 minutes in progress. A child then gets the negative memory
        // with a chance of 0.35 × 0.75 = 0.2625, while older people get nothing from the second
        // roll.
        if (this.InProgressTime.TotalMinutes >= 10) {
            if (Random.NextSingle() <= chanceForPositiveMemory) {
                var modifier = this.Person.Age <= AgeGroup.Child ? EmotionModifier.ColoringBookPositive : EmotionModifier.ColoringBookRelaxing;
                this.Person.AddEmotion(modifier, 3, TimeSpan.FromHours(2), this.Type);
            } else if (Random.NextSingle() <= chanceForNegativeMemory) {
                if (this.Person.Age <= AgeGroup.Child) {
                    this.Person.AddEmotion(EmotionModifier.ColoringBookNegative, 3, TimeSpan.FromHours(1), this.Type);
                }
            }
        }
    }

    public override bool CanMultitask(Action other) {
        return other is SocialAction;
    }
}

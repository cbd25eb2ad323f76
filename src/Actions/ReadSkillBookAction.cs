/*
 * Trains the skill tied to a skill book. The book type comes from the constructor argument or from
 * an involved furniture listed in FurnitureType.SkillBooks, and the Skill property maps that
 * furniture back to a SkillType. Gains stop at 90% of the skill's points; reaching that also
 * completes the action and blocks it both in CanExecute and in the per-book arguments offered from
 * a bookshelf. On finishing while fully in progress, a random emotion may be added based on the
 * skill's categories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class ReadSkillBookAction : BehaviorAction<ReadBehavior>
{
    /// <summary>
    /// Shared invalid result, returned when the skill is already at or above MaxPointPercentage.
    /// </summary>
    private static readonly CanExecuteResult Result = new CanExecuteResult("SkillTooHighToRead", CanExecuteResult.ResultType.Invalid);

    private const float MaxPointPercentage = 0.9f;

    /// <summary>
    /// Looks up each involved furniture in SkillBooks and takes the first skill found. Types that
    /// are not skill books yield null, so the property is null when nothing matches.
    /// </summary>
    private SkillType Skill => this.Info.GetInvolvedObjects<Furniture>().Select(f => FurnitureType.SkillBooks.GetValueOrDefault(f.Type)).FirstOrDefault(s => s != null);

    public ReadSkillBookAction(ActionType type, ActionInfo info, FurnitureType skillBook = null) : base(type, info)
    {
        // This is resolved lazily inside the lambda. An explicit skillBook wins; otherwise the
        // involved skill book furniture is searched for when the behavior asks.
        this.Behavior = new ReadBehavior(this, () => skillBook ?? info.GetInvolvedObject<Furniture>(null, true, true, b => FurnitureType.SkillBooks.ContainsKey(b.Type))?.Type);
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);

        if (this.FullyInProgress && this.Skill != null && this.Person.GetSkillPointPercentage(this.Skill) < MaxPointPercentage)
        {
            // The ReadBaby personality triples the rate, giving 60 points instead of 20.
            int points = this.Person.HasPersonality(PersonalityType.ReadBaby) ? 60 : 20;
            this.Person.GainSkill(this.Skill, points, this.Info, speedMultiplier);
            this.ThinkAlone(time, speedMultiplier, EmoteCategory.Object | EmoteCategory.Emotion);
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // A missing skill fails the action, and reaching the cap finishes it early, before the
        // 45-minute timer runs out.
        if (this.Skill == null)
            return CompletionType.Failed;
        else if (this.Person.GetSkillPointPercentage(this.Skill) >= MaxPointPercentage)
            return CompletionType.Completed;

        return this.CompleteIfTimeUp(TimeSpan.FromMinutes(45), false, null, 0.1f, true);
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (this.Skill == null)
            return;

        // There is a 75% chance of any emotion. Within that, 45% (about 34% overall) take the
        // category branch, where creative is checked first, then logical, and other categories get
        // nothing. The rest split evenly between stressful and boring.
        if (this.FullyInProgress && Random.NextSingle() <= 0.75f)
        {
            if (Random.NextSingle() <= 0.45f)
            {
                if (this.Skill.Categories.HasFlag(SkillCategory.Creative))
                    this.Person.AddEmotion(EmotionModifier.InspiringSkillBook, 3, TimeSpan.FromHours(2), this.Type);
                else if (this.Skill.Categories.HasFlag(SkillCategory.Logical))
                    this.Person.AddEmotion(EmotionModifier.FocusingSkillBook, 3, TimeSpan.FromHours(2), this.Type);
            }
            else
            {
                if (Random.NextSingle() <= 0.5f)
                    this.Person.AddEmotion(EmotionModifier.StressfulSkillBook, 3, TimeSpan.FromHours(3), this.Type);
                else
                    this.Person.AddEmotion(EmotionModifier.BoringSkillBook, 3, TimeSpan.FromHours(1), this.Type);
            }
        }
    }

    #region action type methods

    internal static CanExecuteResult CanExecute(ActionInfo info, bool automatic)
    {
        Furniture book = info.GetActionObject<Furniture>();
        if (book == null)
            return CanExecuteResult.Hidden;

        if (FurnitureType.SkillBooks.TryGetValue(book.Type, out SkillType skill))
        {
            // A skill book at or above the cap stays visible but invalid. A non-book object is
            // hidden unless it is a bookshelf, which passes on to the shared empty-handed and
            // emotion checks.
            if (info.Person.GetSkillPointPercentage(skill) >= MaxPointPercentage)
                return Result;
        }
        else if (!book.Type.HasCategory(ObjectCategory.Bookshelf))
            return CanExecuteResult.Hidden;

        return ActionType.IsEmptyHanded(info, automatic).BothValid(() => ActionType.IsNotEmotional(info, EmotionType.Uncomfortable, EmotionType.Sad));
    }

    internal static IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, bool automatic)
    {
        if (info.GetInvolvedObject<Furniture>(ObjectCategory.Bookshelf) != null)
            return FurnitureType.SkillBooks.Select(kv => new ActionArgument(kv.Key)
            {
                DisplayName = () => $"<i {kv.Value.Name}> {kv.Key.GetDisplayName()}",
                CanExecute = (_, _) => info.Person.GetSkillPointPercentage(kv.Value) >= MaxPointPercentage ? Result : CanExecuteResult.Valid,
                PassivePriority = p => ActionType.GetSkillPriorityMod(p, kv.Value)
            });

        return null;
    }

    #endregion
}

/*
 * Lets a person with a student job sit with a homework book, advancing the job's manual-progress
 * daily goal and gaining reasoning and writing skill on each update. The book is put in the
 * person's hands before initialization, opened once the behavior reports it as the interacting
 * item, and taken away before completion. Without a student job the action fails and makes no
 * progress. The nested Help action runs a homework action for another person and applies the same
 * goal progress to them, with a larger writing gain. When it ends, it changes friendship and may
 * add an emotion.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;

namespace TinyLife.Actions;

internal class DoHomeworkAction : BehaviorAction<GetAndSitDownBehavior>
{
    public class Help : HelpAction
    {
        public Help(ActionType type, ActionInfo info, bool wasOffered, Person person = null) : base(type, info, wasOffered, person)
        {
        }

        protected override Action CreateHelpedAction(ActionInfo mainInfo) => ActionType.DoHomework.Construct<Action>(mainInfo);

        protected override void UpdateHelpedAction(Action helpedAction, GameTime time, TimeSpan passedInGame, float speedMultiplier)
        {
            var job = helpedAction.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType);
            if (job is not null)
            {
                job.DailyTasks.GetGoal<ManualProgressGoal>().MakeProgress(
                    helpedAction.Person, 0.0005F, speedMultiplier, helpedAction.Info, SkillType.Writing, .1F);
                // Writing gains 10 here, versus 5 when doing homework alone.
                helpedAction.Person.GainSkill(SkillType.Reasoning, 10, helpedAction.Info, speedMultiplier);
                helpedAction.Person.GainSkill(SkillType.Writing, 10, helpedAction.Info, speedMultiplier);
            }
        }

        protected override void OnHelpedActionCompleted(Action helpedAction, CompletionType type)
        {
            // This uses the Minutes component of the time, not the total minutes. So 12 minutes
            // and 1 hour 12 minutes both give 30 × 12 = 360.
            this.InvokeForBoth((p, o) => p.ChangeFriendship(o, 30 * helpedAction.InProgressTime.Minutes));
            // The emotion needs at least five minutes of help and passes a 75% roll. Its strength
            // is 5 after a completed session and 2 otherwise, and it lasts an hour.
            if ((helpedAction.InProgressTime.TotalMinutes >= 5) && (Random.NextSingle() <= .75f))
            {
                helpedAction.Person.AddEmotion(EmotionModifier.HomeworkHelp, type == CompletionType.Completed ? 5 : 2, TimeSpan.FromHours(1), this.Type);
            }
        }
    }

    public DoHomeworkAction(ActionType type, ActionInfo info) : base(type, info)
    {
        this.Behavior = new GetAndSitDownBehavior(this, true, true, FurnitureType.HomeworkBook);
    }

    public override float? GetProgress()
    {
        var job = this.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType);
        // Returns null when there is no student job, so no progress is reported.
        return job?.DailyTasks.GetGoal<ManualProgressGoal>().GetProgress();
    }

    protected override void PreInitialize()
    {
        this.Person.SetHeldObject<Furniture>(FurnitureType.HomeworkBook);
    }

    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();
        if (this.Behavior.GetInteractingItem<Book>() is {} book)
        {
            book.IsOpen = true;
        }
    }

    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        var job = this.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType);
        if (job is not null)
        {
            // Progress is 0.0005 per update, scaled by speedMultiplier.
            job.DailyTasks.GetGoal<ManualProgressGoal>().MakeProgress(
                this.Person, 0.0005F, speedMultiplier, this.Info, SkillType.Writing, .1F);
            this.Person.CurrentPose = this.Person.CurrentPose.ToWorking();
            // The action spot at the interacting furniture is claimed again on every update.
            this.Person.OccupyFreeActionSpot(this.Behavior.GetInteractingItem<Furniture>());
            this.Person.GainSkill(SkillType.Reasoning, 10, this.Info, speedMultiplier);
            this.Person.GainSkill(SkillType.Writing, 5, this.Info, speedMultiplier);
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        var job = this.Person.Jobs.FirstOrDefault(j => j.Type is StudentJobType);
        if (job is null)
        {
            return CompletionType.Failed;
        }

        // Completion waits for all of the job's daily tasks, not only this goal. Until then, the
        // action is cancelled if the person becomes uncomfortable.
        return job.DailyTasks.IsCompleted()
            ? CompletionType.Completed
            : this.CancelIfEmotional(EmotionType.Uncomfortable);
    }

    protected override void PreCompleted(CompletionType type)
    {
        var book = this.Behavior.GetInteractingItem<Book>();
        // A book still in hand leaves the hands; one the behavior placed elsewhere is removed from
        // the world, and a missing book is skipped.
        if (this.Person.GetHeldObject<Book>() == book)
        {
            this.Person.RemoveHeldObject<Book>();
        }
        else
        {
            book?.RemoveAndUnlink();
        }
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        if (type == CompletionType.Completed)
        {
            // After finished homework there is a 75% chance of a strength-4 emotion lasting one
            // hour.
            if (Random.NextSingle() <= .75f)
            {
                this.Person.AddEmotion(EmotionModifier.BoringHomework, 4, TimeSpan.FromHours(1), this.Type);
            }
        }
    }
}

/*
 * A writing action that publishes a finished book project from a computer, either self-published
 * or through a publisher. On completion, a publisher attempt by someone without the Writer
 * personality can fail at random, giving a negative emotion and a failure memory. Any other
 * completion gives the project a daily pay and the person a positive emotion. Create builds the
 * type settings. Those settings block publisher attempts within three days of a failure and only
 * offer completed, unarchived projects that don't yet earn pay.
 */
using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using MLEM.Extensions;
using MLEM.Misc;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using TinyLife.World;
using Extensions = TinyLife.Utilities.Extensions;

namespace TinyLife.Actions;

internal class PublishBookAction : WritingAction
{
    [DataMember]
    private readonly bool selfPublish;

    public PublishBookAction(ActionType type, ActionInfo info, bool selfPublish, string projectName)
        : base(type, info, projectName, default)
    {
        this.selfPublish = selfPublish;
    }

    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        if (type == CompletionType.Completed)
        {
            // if not a maintainer, published books can fail
            if (!this.selfPublish && !this.Person.HasPersonality(PersonalityType.Writer) && Random.NextSingle() >= this.Project.Quality.GetChanceModifier())
            {
                if (this.Person.IsCurrentHousehold)
                    Uis.Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PublishBookFail", this.Person.FirstName, this.Project.Name));
                this.Person.AddEmotion(EmotionModifier.FailedPublishing, 6, TimeSpan.FromDays(1), this.Type, false);
                this.Person.AddMemory<Memory>(MemoryType.PublishFailure, this.Info, 0);
            }
            else
            {
                // Examples: a self-publishing Writer gets 3 * 2 = 6, a non-Writer going through a
                // publisher gets 15, and a Writer going through a publisher gets 30.
                // Self-published books get the larger variance, 0.1 against 0.05.
                var basePay = (this.selfPublish ? 3 : 15) * (this.Person.HasPersonality(PersonalityType.Writer) ? 2 : 1);
                var variance = this.selfPublish ? 0.1f : 0.05f;
                this.Project.SetDailyPay(basePay, variance, true);
                if (this.Person.IsCurrentHousehold)
                    Uis.Notifications.Add(this.Person, Localization.Get(LnCategory.Ui, "PublishedBook", this.Person.FirstName, this.Project.Name));
                this.Person.AddEmotion(EmotionModifier.SuccessfullyPublished, 4, TimeSpan.FromDays(1), this.Type, false);
            }
        }
    }

    protected override CompletionType AndThenIsCompleted()
    {
        // The base completion check is combined through AnyInactive with a 30-minute time limit.
        return base.AndThenIsCompleted().AnyInactive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30)));
    }

    public static ActionType.TypeSettings Create(string name, bool selfPublished)
    {
        return new ActionType.TypeSettings(name, ObjectCategory.Computer, typeof(PublishBookAction))
        {
            ConstructorArguments = (t, i) => new object[] { t, i, selfPublished },
            CanExecute = (i, a) =>
            {
                // Only publisher attempts are blocked, and only while three days or less have
                // passed since the last publishing failure.
                if (!selfPublished && i.Person.GetTimeSinceMemory<Memory>(MemoryType.PublishFailure) is { } fail && fail <= TimeSpan.FromDays(3))
                    return new CanExecuteResult("PublishingFailedRecently", CanExecuteResult.ResultType.Invalid);
                return ActionType.CanWorkAtDeskObject(i, a)
                    .BothValid(ActionType.IsNotEmotional(i, EmotionType.Uncomfortable, EmotionType.Sad));
            },
            PossibleArguments = (i, _) => TinyLife.Goals.Project.GetPossibleArguments(i, "Book", p => p.Completed && !p.Archived && p.DailyPay <= 0),
            RequiredSkill = (SkillType.Writing, selfPublished ? 3 : 6),
            RequiredAges = AgeGroup.Adult
        };
    }
}

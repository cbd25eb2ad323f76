using System;
using System.Runtime.Serialization;
using Microsoft.Xna.Framework;
using TinyLife.Actions.Behaviors;
using TinyLife.Emotions;
using TinyLife.Goals;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Utilities;
using MLEM.Extensions;

namespace TinyLife.Actions;

/// <summary>An <see cref="Action"/> for writing a book.</summary>
abstract class WritingAction : BehaviorAction<ComputerBehavior>
{
    /// <summary>The name of the written project.</summary>
    [DataMember]
    protected string ProjectName;
    /// <summary>
    /// Not serialized, but each subclass passes it again through its constructor.
    /// </summary>
    private readonly int skillGain;

    /// <summary>Gets the written project.</summary>
    protected Project Project => this.ProjectName == null ? null : this.Person.GetProject("Book", this.ProjectName);

    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    /// <param name="projectName">The name of the written project.</param>
    /// <param name="skillGain">The <see cref="SkillType.Writing"/> gain by the person doing this.</param>
    public WritingAction(ActionType type, ActionInfo info, string projectName, int skillGain) : base(type, info)
    {
        this.skillGain = skillGain;
        // Computer use is handled by this behavior for "Text" work; the two times are its timing
        // settings.
        this.Behavior = new ComputerBehavior(this, "Text", TimeSpan.FromMinutes(15), TimeSpan.FromMinutes(5));
        this.ProjectName = projectName;
    }

    /// <inheritdoc />
    public override float? GetProgress() => this.Project == null ? null : this.Project.Progress / 100;

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        this.Person.GainSkill(SkillType.Writing, this.skillGain, this.Info, speedMultiplier);
        this.Person.RestoreNeed(NeedType.Entertainment, 10, this.Info, SkillType.Writing, speedMultiplier);
    }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted() => this.CancelIfEmotional(EmotionType.Uncomfortable);
}

/// <summary>An <see cref="Action"/> for writing, without any actual purpose (besides gaining writing skill).</summary>
class PracticeWritingAction : WritingAction
{
    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    public PracticeWritingAction(ActionType type, ActionInfo info) : base(type, info, null, 10) { }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted() => base.AndThenIsCompleted().AnyInactive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(30), false, null, 0.1f, true));
}

/// <summary>An <see cref="Action"/> for writing a book.</summary>
class WriteBookAction : WritingAction
{
    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    /// <param name="projectName">The name of the written project. Setting this to <see langword="null"/> makes the action prompt the player for a project name.</param>
    public WriteBookAction(ActionType type, ActionInfo info, string projectName = null) : base(type, info, projectName, 10) { }

    /// <inheritdoc />
    protected override void AndThenInitialize()
    {
        base.AndThenInitialize();
        if (this.Project == null)
            Project.OpenNamePrompt(this, "Book", s => this.ProjectName = s.Name);
    }

    /// <inheritdoc />
    protected override void AndThenUpdate(GameTime time, TimeSpan passedInGame, float speedMultiplier)
    {
        base.AndThenUpdate(time, passedInGame, speedMultiplier);
        // Progress is applied only once a project name exists, so no progress is lost to the name
        // prompt except update time.
        this.Project?.MakeProgress(0.0025f, speedMultiplier, this.Info, SkillType.Writing);

        // This chance applies only when Entertainment is at or below 75%: about 1 in 5000 /
        // speedMultiplier per update.
        if (this.Person.GetNeedPercentage(NeedType.Entertainment) <= 0.75f && Action.Random.NextSingle(5000 / speedMultiplier) < 1)
        {
            this.Person.AddEmotion(EmotionModifier.WritersBlock, 3, TimeSpan.FromHours(Action.Random.Next(3, 10)), this.Type);
            this.ForceResult = CompletionType.Canceled;
        }
    }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted() => base.AndThenIsCompleted().AnyInactive(() =>
    {
        // A missing project, including while the name prompt is open, keeps the action active.
        if (this.Project?.Completed ?? false)
            return CompletionType.Completed;
        return CompletionType.Active;
    });

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);
        // The bonus is checked on the project's state, not the completion type, so it also applies
        // after a cancel if the book was already finished.
        if (this.Project?.Completed ?? false)
        {
            this.Person.AddEmotion(EmotionModifier.FinishedBook, 2, TimeSpan.FromDays(1), this.Type);
            this.Project.Quality = SkillType.Writing.GetRandomQuality(this.Person, Action.Random);
        }
    }
}

/// <summary>An <see cref="Action"/> for scrapping a written book.</summary>
class ScrapBookAction : WritingAction
{
    /// <summary>Creates a new instance of this object.</summary>
    /// <param name="type">The action type this is an implementation of.</param>
    /// <param name="info">The basic action info.</param>
    /// <param name="projectName">The name of the book to scrap.</param>
    public ScrapBookAction(ActionType type, ActionInfo info, string projectName) : base(type, info, projectName, 0) { }

    /// <inheritdoc />
    protected override CompletionType AndThenIsCompleted() => base.AndThenIsCompleted().AnyInactive(() => this.CompleteIfTimeUp(TimeSpan.FromMinutes(5), true));

    /// <inheritdoc />
    protected override void AndThenOnCompleted(CompletionType type)
    {
        base.AndThenOnCompleted(type);

        // The scrap prompt is only shown after the full 5 minutes; the mood is added only through
        // the prompt's callback.
        if (type == CompletionType.Completed)
            Project.OpenScrapPrompt(this, "Book", this.ProjectName, () => this.Person.AddEmotion(EmotionModifier.ScrappedBook, 3, TimeSpan.FromHours(3), this.Type));
    }
}

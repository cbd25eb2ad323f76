using Microsoft.Xna.Framework;
using MLEM.Data.Json;
using MLEM.Extensions;
using MLEM.Misc;
using MLEM.Startup;
using MLEM.Textures;
using MLEM.Ui;
using MLEM.Ui.Elements;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using DynamicEnums;
using TinyLife.Actions;
using TinyLife.Emotions;
using TinyLife.Objects;
using TinyLife.Skills;
using TinyLife.Uis;
using TinyLife.Utilities;
using TinyLife.World;
using Action = TinyLife.Actions.Action;

namespace TinyLife.Goals;

/// <summary>
/// The type of a job.
/// Contains info about the job; icon, hourly pay, work hours and off days.
/// </summary>
[JsonConverter(typeof(StaticJsonConverter<JobType>), typeof(JobType), nameof(PrivateTypes))]
public class JobType : GenericDataHolder, IEmotionSource
{
    /// <summary>
    /// All registered job types are stored here, keyed by name. The JSON converter resolves job
    /// types through this field, so a type has to be registered before saved data that names it can
    /// be loaded.
    /// </summary>
    private static readonly Dictionary<string, JobType> PrivateTypes = new();
    /// <summary>
    /// This is a read-only view over the registered types. It reflects every later registration.
    /// </summary>
    public static readonly ReadOnlyDictionary<string, JobType> Types = new(PrivateTypes);

    public readonly string Name;
    public readonly TextureRegion Icon;
    /// <summary>The age group required for this job</summary>
    public AgeGroup RequiredAges { get; init; } = ~AgeGroup.Child;
    public readonly float HourlyPay;
    public readonly (int Start, int End) WorkHours;
    public readonly DayOfWeek[] OffWorkDays;
    /// <summary>The max level a person with this job can achieve</summary>
    public int MaxLevel { get; init; } = 9;
    /// <summary>If the person with this job can quit or be fired</summary>
    public bool CanQuitOrBeFired { get; init; } = true;
    /// <summary>If the person with this job can get a raise</summary>
    public bool CanGetRaise { get; init; } = true;
    /// <summary>The skills required to be promoted to the next level. The value refers to per-level skill increase, e.g. 0.5f is a level 3 skill requirement for a level 6 job</summary>
    public ValueTuple<SkillType, float>[] RequiredPromotionSkills { get; init; }
    /// <summary>How important completing the daily tasks is</summary>
    public float DailyTaskImportance { get; init; } = 0.25f;
    /// <summary>If this job type has spcial localization for e.g. the job performance text</summary>
    public bool HasSpecialLocalization { get; init; }
    /// <summary>The daily task goals for this job</summary>
    public GoalSetInfo DailyTasks { get; init; }
    /// <summary>Possible choice prompts for someone with this job</summary>
    public ChoicePromptInfo[] ChoicePrompts { get; init; }

    /// <summary>
    /// Source of emotion, supplied when employed
    /// </summary>
    public string SourceString => Localization.Get(LnCategory.Ui, "JobSource", GetDisplayName());

    /// <summary>
    /// The off days are stored without being copied.
    /// </summary>
    public JobType(string name, TextureRegion icon, float hourlyPay, (int Start, int End) workHours, params DayOfWeek[] offWorkDays)
    {
        this.Name = name;
        this.Icon = icon;
        this.HourlyPay = hourlyPay;
        this.WorkHours = workHours;
        this.OffWorkDays = offWorkDays;
    }

    /// <summary>
    /// Constructs a new job for the given person with the given level
    /// </summary>
    public Job Construct(Person person, int level = 0) => new(this, person, level);

    /// <summary>
    /// Checks whether or not it's time to work for the given time
    /// </summary>
    public virtual bool IsTimeToWork(TimeSpan time) => !this.OffWorkDays.Contains(time.Weekday()) && this.WorkHours.IsBetween(time.Hours);

    /// <summary>
    /// Creates a schedule string for this job type
    /// </summary>
    public virtual string ToScheduleString(TimeSpan? currentTime = null)
    {
        var days = Localization.Get(LnCategory.Ui, "ShortWeekdays").Split(' ');
        return $"{Localization.Get(LnCategory.Ui, this.GetLocalizationKey("WorkHours"))}: {TimeSpan.FromHours(this.WorkHours.Start).ToTimestampString()} - {TimeSpan.FromHours(this.WorkHours.End).ToTimestampString()}\n"
               + string.Join(' ', EnumHelper.GetValues<DayOfWeek>().Select(d =>
               {
                   // The day names are indexed by the DayOfWeek value, so the localized
                   // "ShortWeekdays" text must list seven space-separated names starting with
                   // Sunday. A shorter list throws here.
                   var off = this.OffWorkDays.Contains(d) ? $"<c Gray>{days[(int)d]}</c>" : $"<c Green><b>{days[(int)d]}</c></b>";
                   // The current weekday is underlined only when a time is passed. With no time,
                   // the null comparison is false for every day and nothing is underlined.
                   return string.Format(d == currentTime?.Weekday() ? "<u>{0}</u>" : "{0}", off);
               }));
    }

    /// <summary>
    /// Gets the display name of this job type
    /// </summary>
    public virtual string GetDisplayName(int? level = null)
    {
        // Level titles are looked up under the job name joined directly to the level number, for
        // example "Doctor0".
        var name = Localization.Get(LnCategory.Jobs, this.Name);
        if (level != null)
            name += ": " + Localization.Get(LnCategory.Jobs, this.Name + level);
        return name;
    }

    /// <summary>
    /// Gets all required promotion skills for this job type and level
    /// </summary>
    public virtual IEnumerable<ValueTuple<SkillType, int>> GetRequiredPromotionSkills(Job job)
    {
        // Job types registered without promotion skills yield an empty sequence, so callers never
        // see null.
        if (this.RequiredPromotionSkills == null)
            yield break;
        foreach ((var type, var level) in this.RequiredPromotionSkills)
        {
            // Worked example: a per-level value of 0.5 at job level 5 gives 0.5 * 6 = 3.0, so the
            // skill level required is 3. The level is zero-based, so the first promotion already
            // multiplies by 1.
            var score = (level * (job.Level + 1)).Floor();
            // A product below 1 floors to 0 and is skipped, so low-level jobs with small factors
            // list no requirement for that skill. The result is then capped at the highest skill
            // level the person's age allows.
            if (score > 0)
                yield return (type, Math.Min(type.GetMaxLevel(job.Person.Age), score));
        }
    }

    /// <summary>
    /// Called an hour before work starts
    /// </summary>
    public virtual void OnWorkStartsInAnHour(Job job)
    {
        // The notification is only shown for people in the current household.
        if (job.Person.IsCurrentHousehold)
            Notifications.Add(job.Person, Localization.Get(LnCategory.Ui, this.GetLocalizationKey("WorkInAnHour"), job.Person.FullName), NotifType.Info);
    }

    /// <summary>
    /// Called when the work shift is over
    /// </summary>
    public virtual void OnWorkHoursOver(Job job)
    {
        // Daily tasks reset after each shift except while the person is on vacation. This keeps
        // their progress over the days off. Jobs without daily tasks skip the reset.
        if (job.DaysOnVacation <= 0)
            job.DailyTasks?.Reset();
    }

    /// <summary>
    /// Called when a work action is finished
    /// </summary>
    public virtual void OnWorkFinished(Job job, WorkAction action)
    {
        // Half of all finished work actions give a boring-work emotion of strength 3 that lasts
        // two hours.
        if (Action.Random.NextSingle() <= 0.5f)
            action.Person.AddEmotion(EmotionModifier.BoringWork, 3, TimeSpan.FromHours(2), action.Type);
    }

    /// <summary>
    /// Called when a work action is started
    /// </summary>
    public virtual void OnWorkStarted(Job job, WorkAction action)
    {
    }

    /// <summary>
    /// Called when the job level is changed
    /// </summary>
    public virtual void OnLevelChanged(Job job, int levelDifference)
    {
        // A negative level means the job no longer has a valid level, so no promotion or demotion
        // emotion is added. Level differences below zero count as a demotion and all others as a
        // promotion.
        if (job.Level >= 0)
            job.Person.AddEmotion(levelDifference < 0 ? EmotionModifier.Demoted : EmotionModifier.Promoted, 3, TimeSpan.FromDays(2), job.Type);
    }

    /// <summary>
    /// Called when a raise is received
    /// </summary>
    public virtual void OnRaiseReceived(Job job)
    {
        job.Person.AddEmotion(EmotionModifier.GotRaise, 3, TimeSpan.FromDays(2), job.Type);
    }

    /// <summary>
    /// Called when the job's person is doing a work action
    /// </summary>
    public virtual void UpdateWorking(Job job, WorkAction action, TimeSpan passedInGame, float speedMultiplier)
    {
    }

    /// <summary>
    /// Job types with special localization prefix the key with their own name, for example a
    /// "WorkHours" key on a job named Doctor. All other job types share the bare key.
    /// </summary>
    internal string GetLocalizationKey(string key) => (this.HasSpecialLocalization ? this.Name : string.Empty) + key;

    /// <summary>
    /// Registers the given job type, so that it can be used in-game
    /// </summary>
    public static JobType Register(JobType type)
    {
        // The name is also the dictionary key. Adding a name that is already registered throws, so
        // every job type name must be unique.
        SaveHandler.EnsureModdedName(type.Name);
        PrivateTypes.Add(type.Name, type);

        // Missing daily tasks, choice prompts or promotion skills are allowed and only logged.
        // Code reading these properties must handle null.
        if (type.DailyTasks == null)
            ProgramConfig.Logger.Debug($"Job type {type.Name} has no daily tasks");
        if (type.ChoicePrompts == null)
            ProgramConfig.Logger.Debug($"Job type {type.Name} has no choice prompts");
        if (type.RequiredPromotionSkills == null)
            ProgramConfig.Logger.Debug($"Job type {type.Name} has no required promotion skills");
        return type;
    }

    internal static IEnumerable<ActionArgument> GetPossibleArguments(ActionInfo info, bool automatic)
    {
        // One selectable argument is built per registered job type. Level 0 is passed so the name
        // shows the entry-level title together with the pay and the schedule.
        return Types.Values.Select(t => new ActionArgument(t.Name, t)
        {
            DisplayName = () => $"<b>{t.GetDisplayName(0)}</b>\n{Localization.Get(LnCategory.Ui, "PerHour", t.HourlyPay.ToString("C"))}\n{t.ToScheduleString()}",
            Description = () => Localization.Get(LnCategory.Jobs, t.Name + "Description"),
            CanExecute = (i, _) => t.RequiredAges.HasFlag(i.Person.Age) ? CanExecuteResult.Valid : CanExecuteResult.Hidden,
            CustomLayout = (l) => l.button.AddChild(new Image(Anchor.CenterLeft, new Vector2(12), t.Icon) { PositionOffset = new Vector2(2, 0), CanBeMoused = false }, -1),
        });
    }

    #region Job types

    /// <summary>
    /// Student in primary school
    /// </summary>
    public static readonly JobType PrimarySchoolStudent = Register(new StudentJobType(nameof(PrimarySchoolStudent), TextureHandler.UiTexture[new Point(15, 15)], 0f, (8, 14), DayOfWeek.Saturday, DayOfWeek.Sunday)
    {
        RequiredAges = AgeGroup.Child,
        RequiredPromotionSkills =
        [
            (SkillType.Reasoning, 0.35f),
            (SkillType.Writing, 0.2f),
        ],
        ChoicePrompts =
        [
            new("ForgotLockerCombination", new ChoicePromptInfo.Option("AskJanitor", EmotionType.Happy, null, 0.1f, 0.1f, 0.5f), new("TryToRemember", EmotionType.Focused, SkillType.Reasoning, 0.1f, 0.25f, 0.5f)),
            new("BoringLesson", new("TakeNotes", EmotionType.Focused, SkillType.Writing, 0.1f, 0.1f, 0.5f), new ChoicePromptInfo.Option("StopPayingAttention", null, null, 0f, 0.1f, 0.5f)),
            new("PlaygroundFight", new("Intervene", EmotionType.Relaxed, SkillType.Charisma, 0.1f, 0.1f, 0.5f), new("Watch", EmotionType.Focused, null, 0.1f, 0.1f, 0.5f), new("Ignore", EmotionType.Fine, null, 0f, 0.1f, 0.5f)),
            new("SubstituteTeacher", new("PlayPrank", null, null, 0.1f, 0.1f, 0.5f), new("BeNice", EmotionType.Happy, SkillType.Charisma, 0.1f, 0.1f, 0.5f)),
            new("FetchProjector", new("PlayHooky", EmotionType.Energetic, SkillType.Fitness, 0.05f, 0.2f, 0.5f), new("Fetch", EmotionType.Energetic, SkillType.Fitness, 0f, 0.1f, 0.5f)),
        ],
    });

    /// <summary>
    /// Businessperson who works in an office
    /// </summary>
    public static readonly JobType Businessperson = Register(new(nameof(Businessperson), TextureHandler.UiTexture[new Point(31, 13)], 18f, (8, 16), DayOfWeek.Saturday, DayOfWeek.Sunday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Charisma, 0.75f),
            (SkillType.Writing, 0.35f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<ResearchBusinessPlansAction>("ResearchBusinessPlans", TimeSpan.FromMinutes(30), null, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("MissingDocuments", new("Search", EmotionType.Focused, SkillType.Reasoning, 0f, 0.1f, 0.5f), new("Ignore", null, null, 0.1f, 0.2f, 0.5f)),
            new("HelplessCoworker", new("Assist", EmotionType.Focused, SkillType.Charisma, 0.1f, 0.1f, 0.5f), new("Ignore", EmotionType.Relaxed, null, 0f, 0.2f, 0.5f)),
        ],
    });

    /// <summary>
    /// Firefighter who works a weird shift
    /// </summary>
    public static readonly JobType Firefighter = Register(new JobType(nameof(Firefighter), TextureHandler.UiTexture[new Point(30, 13)], 15f, (14, 23), DayOfWeek.Tuesday, DayOfWeek.Wednesday, DayOfWeek.Friday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Fitness, 1f),
            (SkillType.Repair, 0.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<WorkoutAction>("WorkOut", TimeSpan.FromHours(1), null, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("StuckCat", new("Rescue", EmotionType.Energetic, SkillType.Fitness, 0.05f, 0.1f, 0.5f), new("Ignore", EmotionType.Relaxed, null, 0f, 0.2f, 0.25f)),
            new("AxeTraining", new("TryHard", EmotionType.Energetic, SkillType.Fitness, 0.1f, 0.1f, 0.5f), new("GoEasy", EmotionType.Focused, SkillType.Fitness, 0.1f, 0.1f, 0.5f)),
        ],
    });

    /// <summary>
    /// Doctor that works at the hospital; good money
    /// </summary>
    public static readonly JobType Doctor = Register(new(nameof(Doctor), TextureHandler.UiTexture[new Point(29, 13)], 25f, (5, 14), DayOfWeek.Monday, DayOfWeek.Wednesday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Fitness, 0.25f),
            (SkillType.Reasoning, 0.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Conditioned<TalkAction>("AskMedicalHistory", a => a.Type == ActionType.AskMedicalHistory, GoalTrigger.ActionCompleted)
        ),
        ChoicePrompts =
        [
            new("MissingUtensils", new("Find", EmotionType.Focused, SkillType.Reasoning, 0.1f, 0.1f, 0.5f), new("WorkWithout", EmotionType.Relaxed, null, 0.1f, 0.1f, 0.5f)),
            new("BrokePatient", new("TreatForFree", EmotionType.Happy, null, 0.05f, 0.2f, 0.5f), new("TurnAway", EmotionType.Relaxed, null, 0f, 0.1f, 0.5f)),
        ],
    });

    /// <summary>
    /// Programmer
    /// </summary>
    public static readonly JobType Programmer = Register(new(nameof(Programmer), TextureHandler.UiTexture[new Point(28, 13)], 18f, (9, 17), DayOfWeek.Saturday, DayOfWeek.Sunday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Programming, 1.25f),
            (SkillType.Reasoning, 0.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<PracticeProgrammingAction>("PracticeProgramming", TimeSpan.FromHours(1), null, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("BrokenCode", new("Fix", EmotionType.Focused, SkillType.Programming, 0.05f, 0.1f, 0.5f), new("Ignore", EmotionType.Relaxed, null, 0f, 0f, 0.25f)),
            new("LoomingDeadline", new("RushCode", EmotionType.Energetic, SkillType.Programming, 0.05f, 0.1f, 0.5f), new("AskForExtension", EmotionType.Happy, SkillType.Charisma, 0.1f, 0.1f, 0.5f)),
        ],
    });

    /// <summary>
    /// Retail worker; has to work on Saturdays
    /// </summary>
    public static readonly JobType RetailWorker = Register(new(nameof(RetailWorker), TextureHandler.UiTexture[new Point(27, 13)], 12f, (8, 16), DayOfWeek.Sunday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Charisma, 0.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<PracticeSalesPitchAction>("PracticeSalesPitch", TimeSpan.FromMinutes(30), null, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("RudeCustomer", new("BanFromStore", EmotionType.Happy, null, 0.1f, 0.1f, 0.5f), new("TryToReason", EmotionType.Relaxed, SkillType.Charisma, 0f, 0.1f, 0.5f)),
            new("OutOfStock", new("Apologize", EmotionType.Happy, SkillType.Charisma, 0f, 0.1f, 0.5f), new("SearchStorage", EmotionType.Focused, SkillType.Reasoning, 0.2f, 0.15f, 0.5f)),
        ],
    });

    /// <summary>
    /// Teacher who works at a school
    /// </summary>
    public static readonly JobType Teacher = Register(new(nameof(Teacher), TextureHandler.UiTexture[new Point(26, 13)], 15f, (7, 15), DayOfWeek.Saturday, DayOfWeek.Sunday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Charisma, 0.25f),
            (SkillType.Writing, 1.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<Action>("Read", TimeSpan.FromHours(1), a => a is ReadAction or ReadSkillBookAction, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("StrugglingStudent", new("Assist", EmotionType.Focused, SkillType.Reasoning, 0.05f, 0.1f, 0.5f), new("Ignore", null, null, 0f, 0.1f, 0.25f)),
            new("OutOfChalk", new("GetYourself", EmotionType.Energetic, SkillType.Fitness, 0f, 0.1f, 0.5f), new("AskStudentToGet", EmotionType.Happy, SkillType.Charisma, 0.05f, 0.2f, 0.5f)),
        ],
    });

    /// <summary>
    /// Scientist who works in a lab
    /// </summary>
    public static readonly JobType Scientist = Register(new(nameof(Scientist), TextureHandler.UiTexture[new Point(25, 13)], 15f, (8, 17), DayOfWeek.Saturday, DayOfWeek.Sunday)
    {
        RequiredPromotionSkills =
        [
            (SkillType.Repair, 1.25f),
            (SkillType.Reasoning, 0.5f),
        ],
        DailyTasks = new
        (
            AutoGoalInfo.Timed<TinkerWithAction>("Tinker", TimeSpan.FromHours(1), null, GoalTrigger.ActionUpdate)
        ),
        ChoicePrompts =
        [
            new("DangerousMixture", new("Discard", EmotionType.Energetic, SkillType.Reasoning, 0f, 0.1f, 0.5f), new("Use", EmotionType.Focused, SkillType.Reasoning, 0.1f, 0.1f, 0.5f)),
            new("MissingGoggles", new("ExperimentAnyway", EmotionType.Focused, null, 0.05f, 0.2f, 0.25f), new("Search", EmotionType.Energetic, null, 0f, 0.2f, 0.5f)),
        ],
    });

    #endregion
}
